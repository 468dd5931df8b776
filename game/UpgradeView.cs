/*
 * Shows a fixed number of the city's unbought upgrades, cheapest first. CityLoaded builds the
 * sorted list and enough grid rows. Open resets the cursor and fills each row through
 * FindNextUpgrade. Buying removes that upgrade and refills the same row with the next one.
 * currentIndexOfItems is the shared cursor into upgrades, so CityLoaded must arrive before Open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeView : BaseWindow {

    [SerializeField]
    private GridLayoutGroup grid = null;
    [SerializeField]
    private ScrollRect scrollRect = null;
    [SerializeField]
    private GameObject itemTemplate = null;
    [SerializeField]
    private TextLocalization upgradeCounts = null;
    [SerializeField]
    private int numberOfItemsInGrid = 0;

    private int numberOfAllUpgrades = 0;
    private int currentIndexOfItems = 0;
    private int numberOfDoneUpgrades = 0;
    private List<Upgrade> upgrades;
    private List<UpgradeItemTemplate> upgradeItems;

    public override void Open() {
        base.Open();
        scrollRect.verticalNormalizedPosition = 0;
        currentIndexOfItems = 0;
        LoadGrid();
        RefreshNumberOfUpdates();
        SendOpenEvent();
    }

    private void LoadCity(Upgrade[] upgrades) {
        numberOfDoneUpgrades = 0;
        // numberOfAllUpgrades counts the whole array, bought ones included, so the label reads
        // done over total.
        this.upgrades = SortUpgradeList(upgrades);
        MakeGridObject();
        numberOfAllUpgrades = upgrades.Length;
    }

    private List<Upgrade> SortUpgradeList(Upgrade[] upgrades) {
        // Sorts the caller's array in place by ascending price, e.g. prices 30, 10, 20 become 10,
        // 20, 30.
        Upgrade swap = new Upgrade();
        for(int i = 0; i < upgrades.Length - 1; i++) {
            for(int j = i + 1; j < upgrades.Length; j++) {
                if(upgrades[i].GetPrice() > upgrades[j].GetPrice()) {
                    swap = upgrades[i];
                    upgrades[i] = upgrades[j];
                    upgrades[j] = swap;
                }
            }
        }

        // Bought upgrades are added to numberOfDoneUpgrades, which LoadCity zeroed first, and left
        // out of the returned list.
        int count = 0;
        foreach(Upgrade u in upgrades) {
            if(!(u.boughtYet)) {
                count++;
            } else {
                numberOfDoneUpgrades++;
            }
        }

        List<Upgrade> res = new List<Upgrade>(count);
        foreach(Upgrade u in upgrades) {
            if(!u.boughtYet) {
                res.Add(u);
            }
        }

        return res;

    }

    private void MakeGridObject() {

        // Only the shortfall is created, so repeated city loads reuse existing rows; new rows
        // start inactive.
        int missingItemCount = numberOfItemsInGrid - grid.transform.childCount;
        for(int i = 0; i < missingItemCount; i++) {
            GameObject item = Instantiate(itemTemplate);
            item.transform.SetParent(grid.transform);
            item.transform.localScale = Vector3.one;
            item.SetActive(false);
        }
    }

    internal void Init() {
        ChatRoom.Register(this, ChatType.CityLoaded);
        ChatRoom.Register(this, ChatType.ResetCity);
        ChatRoom.Register(this, ChatType.SaveGame);
    }

    private void LoadGrid() {
        for(int i = 0; i < numberOfItemsInGrid; i++) {
            Upgrade nextUpgrade = FindNextUpgrade();
            LoadItemInGrid(nextUpgrade, grid.transform.GetChild(i).GetComponent<UpgradeItemTemplate>());
        }
    }

    private void OnUpgradeItemBought(Upgrade selectedUpgrade, UpgradeItemTemplate item) {

        SoundManager.instance.PlaySoundEffect(SoundEffectType.Upgrade);
       
        selectedUpgrade.BuyUpgrade();
        numberOfDoneUpgrades++;
        RefreshNumberOfUpdates();
        upgrades.Remove(selectedUpgrade);
        // Removing an entry before the cursor shifts later ones down, so the cursor steps back.
        // Example: grid of 3, list A B C D E, cursor 3; buying B leaves A C D E, cursor 2, so D
        // comes next.
        currentIndexOfItems--;
        Upgrade nextUpgrade = FindNextUpgrade();
        // The refilled row moves to the end of the grid, after the rows still showing.
        item.transform.SetAsLastSibling();
        LoadItemInGrid(nextUpgrade, item);
    }

    private void LoadItemInGrid(Upgrade nextUpgrade, UpgradeItemTemplate nextItem) {
        if(nextUpgrade == null) {
            nextItem.gameObject.SetActive(false);
            return;
        }
        nextItem.SetData(nextUpgrade);
        nextItem.Appear(OnUpgradeItemBought);
    }

    private Upgrade FindNextUpgrade() {
        // Skips bought upgrades and those whose factory is still for sale; skipped ones are not
        // revisited until Open resets the cursor.
        while(currentIndexOfItems < upgrades.Count) {
            Upgrade selectedUpgrade = upgrades[currentIndexOfItems];
            currentIndexOfItems++;
            if(!(selectedUpgrade.boughtYet)) {
                if(selectedUpgrade.GetTargetType() == Upgrade.TargetType.FACTORY && GameManager.instance.GetCurrentCityFactoryObject(selectedUpgrade.GetTargetName()).GetFactoryState() == Factory.State.forSale) {
                    continue;
                }

                return selectedUpgrade;
            }
        }

        Debug.LogWarning("No Upgrade");
        return null;
    }

    private void RefreshNumberOfUpdates() {
        upgradeCounts.SetText(false, string.Format("{0} / {1}", numberOfDoneUpgrades, numberOfAllUpgrades));
    }

    private IEnumerator ScrollRectForceUpdate() {
        yield return new WaitForEndOfFrame();
        float position = scrollRect.verticalNormalizedPosition;
        float change = position / 10000;
        if(position > 0.5) {
            position -= change;
        } else {
            position += change;
        }
        scrollRect.verticalNormalizedPosition = position;
    }

    public override void Close() {
        base.Close();
        // Hides every row so the next Open reactivates only the ones it fills.
        for(int i = 0; i < grid.transform.childCount; i++) {
            grid.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    private void OnReset() {
        // Only the done count is cleared; the list and total stay until LoadCity runs.
        numberOfDoneUpgrades = 0;
    }

    private void OnSave(bool savedInDisk) {
        if(savedInDisk && gameObject.activeSelf) {
            Close();
        }
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs) {
        base.ReceivedChat(receivedArgs);
        if(receivedArgs.chatType == ChatType.CityLoaded) {
            LoadCity(receivedArgs.cityValue.GetUpgradesList());
        } else if(receivedArgs.chatType == ChatType.ResetCity) {
            OnReset();
        } else if(receivedArgs.chatType == ChatType.SaveGame) {
            OnSave(receivedArgs.boolValue);
        }
    }
}
