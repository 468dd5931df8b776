/*
 * Shows one row of the upgrade list. UpgradeView calls SetData and then Appear, which fills the
 * icon and text, enables the buy button from city money and shows the row. While enabled, the row
 * listens for MoneyChanged to refresh the button. A click passes the upgrade and the row to the
 * callback set in Appear.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeItemTemplate : BaseView {

    [SerializeField]
    private Image pic = null;
    [SerializeField]
    private MoneyView price = null;
    [SerializeField]
    private TextLocalization target = null;
    [SerializeField]
    private Button buyButton = null;

    private Upgrade upgrade;

    private System.Action<Upgrade, UpgradeItemTemplate> onBuy;

    private void Start() {
        buyButton.onClick.AddListener(() => {
            if(onBuy != null) {
                onBuy(upgrade, this);
            }
        });
    }

    private void OnEnable() {
        ChatRoom.Register(this, ChatType.MoneyChanged);
    }

    private void OnDisable() {
        ChatRoom.UnRegister(this, ChatType.MoneyChanged);
    }

    internal void SetData(Upgrade upgrade) {
        this.upgrade = upgrade;
    }

    private IEnumerator UpdatePriceLabel() {
        // The price is written at the end of the frame in which Appear activated the row.
        yield return new WaitForEndOfFrame();
        price.SetValue(upgrade.GetPrice());
    }

    internal bool Appear(System.Action<Upgrade, UpgradeItemTemplate> OnUpgradeBuy) {

        // A factory upgrade whose factory is still for sale is refused before the callback or
        // visuals are set, so the row keeps its previous state.
        if(upgrade.GetTargetType() == Upgrade.TargetType.FACTORY && GameManager.instance.GetCurrentCityFactoryObject(upgrade.GetTargetName()).GetFactoryState() == Factory.State.forSale) {
            return false;
        }

        onBuy = OnUpgradeBuy;

        // The text is the localized effect, the localized city-type-prefixed target name, and the
        // multiplier followed by x.
        target.SetText(false, string.Format("{0} {1}  {2}x ", LocalizationManager.instance.GetString(upgrade.GetTargetEffect().ToString())
       , LocalizationManager.instance.GetString(GameManager.instance.GetCurrentCityType() + "_" + upgrade.GetTargetName()), upgrade.GetMultiplier()));

        if(upgrade.GetTargetType() == Upgrade.TargetType.ALL) {
            pic.sprite = SpriteProvider.instance.allFactories;
        } else if(upgrade.GetTargetType() == Upgrade.TargetType.FACTORY) {
            pic.sprite = SpriteProvider.instance.GetFactoriesIconWithName(upgrade.GetTargetName());
        }

        // Buyable only when the price is strictly below current money; equal amounts leave the
        // button disabled.
        bool isAvailable = (upgrade.GetPrice() < GameManager.instance.GetCurrentCityMoney()) ? true : false;
        buyButton.interactable = isAvailable;

        gameObject.SetActive(true);
        StartCoroutine("UpdatePriceLabel");

        return true;
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs) {
        base.ReceivedChat(receivedArgs);
        if(receivedArgs.chatType == ChatType.MoneyChanged) {
            MoneyChanged();
        }
    }

    private void MoneyChanged() {
        bool isAvailable = (upgrade.GetPrice() < GameManager.instance.GetCurrentCityMoney()) ? true : false;
        buyButton.interactable = isAvailable;
    }
}
