/*
 * Runs a wheel-of-fortune minigame window. Start collects the wheel slots from the children of
 * _itemsParent and labels the Branch slots with factory names from the current city. Play opens
 * and resets the window and stores the finish callback. Pushing start picks a slot by weighted
 * chance and sends its center marker to the rotator. When the spin ends, RotationEnd shows the
 * localized result and StartShowingResult awards the prize through ChatRoom, animates it and then
 * enables a full-screen panel. Clicking that panel or closing the window finishes the game, but
 * closing before a prize starts the spin instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WheelOfFortuneLogic : BaseWindow,IMiniGame 
{

    [SerializeField]
    private Button _btn_start;
    [SerializeField]
    private Button _clickablePanel;
    [SerializeField]
    private Image[] _listOfFadedImages;
    [SerializeField]
    private Transform _itemsParent;
    [SerializeField]
    private ItemShower _itemShower;

    [SerializeField]
    private TextLocalization _resultText;

    [SerializeField]
    private WheelOfFortuneRotation _rotator;

    [SerializeField]
    private float _resultTime=2;
    private Action<int> _onFinish;

    private WheelOfFortuneItem _selectedItem;

    private WheelOfFortuneItem[] _items;
    /// <summary>
    /// Makes the rotator's Init run only on the first Play, so the default rotation is captured
    /// once, from the wheel's starting pose.
    /// </summary>
    private bool isInitiated;
    /// <summary>
    /// Set once the prize has been awarded; Close uses it to choose between finishing and spinning.
    /// </summary>
    private bool gotPrize;

    private void Start()
    {
        _items = new WheelOfFortuneItem[_itemsParent.childCount];

        string[] names = FindFactoriesName();
        int itemIndex = 0;
        // itemIndex counts only Branch slots, so in child order the first Branch slot takes
        // names[0] and the second takes names[1].
        for (int i = 0; i < _itemsParent.childCount; i++)
        {
            _items[i] = _itemsParent.GetChild(i).GetComponent<WheelOfFortuneItem>();
            if (_items[i].state == WheelOfFortuneItemState.Branch)
            {
                _items[i].SetFactory(SpriteProvider.instance.GetFactoriesIconWithName(names[itemIndex]), names[itemIndex]);
                itemIndex++;
            }
        }

        // Seeds Unity's generator with the current second (0 to 59); this happens after
        // FindFactoriesName has already drawn its indices.
        UnityEngine.Random.seed = DateTime.Now.Second;

        _btn_start.onClick.AddListener(()=> { ButtonPushed(); });
        _clickablePanel.onClick.AddListener(() => { EndIt(); });

        // The panel starts unclickable, so no click can end the game before a prize exists.
        ClickablePanelDisabled();
    }

    private void ButtonPushed()
    {
        // The interactable guard allows one spin per Reset; a Close during a spin calls this again
        // and does nothing.
        if (_btn_start.interactable)
        {
            _btn_start.interactable = false;
            SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoPushButton);
            StartTheGame();
        }
    }

    public void StartTheGame()
    {
        // The result is chosen before the wheel moves; the rotator only computes how far to turn
        // so this slot lands at the end marker.
        _selectedItem = _items[ChooseRandomItem()];

        _rotator.StartRotating(_selectedItem.helperForCenter, RotationEnd);
    }

    public void Play(Action<int> finishCallback, Action cancelCallBack)
    {
        _onFinish = finishCallback;
        Open();

        if (!isInitiated)
        {
            isInitiated = true;
            _rotator.Init();
        }

        // Runs on every Play: intro text, panel off, start button on, faded images back to white,
        // and the wheel back to its default rotation with full speed.
        Reset();
    }

    private void Reset()
    {

        _resultText.SetText(true, "WheelOfFortune_firstInfo");
        gotPrize = false;

        ClickablePanelDisabled();

        _btn_start.interactable = true;

        for (int i = 0; i < _listOfFadedImages.Length; i++)
        {
            _listOfFadedImages[i].color = Color.white;
        }

        _rotator.ResetIt();


    }

    private int ChooseRandomItem()
    {
        // This is a weighted pick over cumulative luckChance. The roll is 0 to 99, so with chances
        // 50, 30 and 20 a roll of 65 passes 50, reaches 80 and returns index 1. If the chances sum
        // to no more than the roll, it logs an error and returns slot 0.
        int selectedChance = UnityEngine.Random.Range(0, 100);
        int totalChance = 0;
        for (int i = 0; i < _items.Length; i++)
        {
            totalChance += _items[i].luckChance;
            if (totalChance > selectedChance)
            {
                return i;
            }
        }

        Debug.LogError("No Suitable item found in wheel of fortune.");
        return 0;
    }

    /// <summary>
    /// With one factory both Branch slots show the same factory. With three or more, two different
    /// random indices are drawn. With zero factories both names stay null.
    /// </summary>
    private string[] FindFactoriesName()
    {
        string[] result = new string[2];
        Factory[] factories = GameManager.instance.GetCurrentCityAvailableFactories();

        if (factories.Length == 1)
        {
            result[0] = result[1] = factories[0].GetName();
        }
        else if (factories.Length == 2)
        {
            // With exactly two factories, the names keep the order returned by GameManager.
            result[0] = factories[0].GetName();
            result[1] = factories[1].GetName();
        }
        else if (factories.Length > 2)
        {
            // Redraws index2 until it differs from index1, which terminates because there are at
            // least three choices.
            int index1 = UnityEngine.Random.Range(0, factories.Length);
            int index2;
            while (true)
            {
                index2 = UnityEngine.Random.Range(0, factories.Length);
                if (index1 !=index2)
                {
                    break;
                }
            }
            result[0] = factories[index1].GetName();
            result[1] = factories[index2].GetName();
        }


        return result;
    }

    private void RotationEnd()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Wheel Of Fortune result: " + _selectedItem.state.ToString()+" Count: "+_selectedItem.countString);
        string resultMessage = string.Empty;
        string giftText = string.Empty;

        bool isSuccessed = false;
        switch (_selectedItem.state)
        {
            case WheelOfFortuneItemState.Nothing:
                resultMessage = LocalizationManager.instance.GetString("WheelOfFortune_YouGainNothing");
                isSuccessed = false;
                break;
            case WheelOfFortuneItemState.Shemsh_Little:
                // "{1} {0}" places the count before the localized word, as in "5 gem"; the same
                // form is used for the other gem sizes.
                giftText = string.Format("{1} {0}", LocalizationManager.instance.GetString("gem"), _selectedItem.count);
                resultMessage = LocalizationManager.instance.GetString("WheelOfFortune_YouGainSth", giftText);
                isSuccessed = true;

                break;
            case WheelOfFortuneItemState.Shemsh_Medium:
                giftText = string.Format("{1} {0}", LocalizationManager.instance.GetString("gem"), _selectedItem.count);
                resultMessage = LocalizationManager.instance.GetString("WheelOfFortune_YouGainSth", giftText);
                isSuccessed = true;
                break;
            case WheelOfFortuneItemState.Shemsh_Alot:
                giftText = string.Format("{1} {0}", LocalizationManager.instance.GetString("gem"), _selectedItem.count);
                resultMessage = LocalizationManager.instance.GetString("WheelOfFortune_YouGainSthGood", giftText);
                isSuccessed = true;
                break;
            case WheelOfFortuneItemState.Population:
                // Population shows a percentage, so a count of 10 gives "10%".
                giftText = string.Format("{1}{0}", "%", _selectedItem.count);
                resultMessage = LocalizationManager.instance.GetString("WheelOfFortune_YouGainSthPopul", giftText);
                isSuccessed = true;
                break;
            case WheelOfFortuneItemState.Branch:
                // The factory name is used as a localization key, so the slot's name must have a
                // matching entry.
                giftText = string.Format("{1} {0}", LocalizationManager.instance.GetString(_selectedItem.relatedFactoryName), _selectedItem.count);
                resultMessage = LocalizationManager.instance.GetString("WheelOfFortune_YouGainSth", giftText);
                isSuccessed = true;
                break;
            default:
                break;
        }


        // The message is already built here, whereas Reset passes a key with true.
        _resultText.SetText(false, resultMessage);
        if (isSuccessed)
        {
            SoundManager.instance.PlaySoundEffect(SoundEffectType.ResetDoneDialog);
        }
        else
        {
            SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoWheelOfForLoose);
        }

        StartShowingResult();
    }

    private void StartShowingResult()
    {

        // give the prize to the player

        ChatEventArgs args = null;

        switch (_selectedItem.state)
        {
            case WheelOfFortuneItemState.Nothing:
                break;
            case WheelOfFortuneItemState.Shemsh_Little:
            case WheelOfFortuneItemState.Shemsh_Medium:
            case WheelOfFortuneItemState.Shemsh_Alot:
                // All three gem sizes award the same way, differing only in count.
                args = new ChatEventArgs();
                args.chatType = ChatType.ShemshCrafted;
                args.intValue = _selectedItem.count;
                ChatRoom.Chat(args);
                Balabaran.instance.BoroBala(Balabaran.Type.Shemsh, _itemShower.transform.position, _selectedItem.count);
                break;
            case WheelOfFortuneItemState.Population:
                args = new ChatEventArgs(ChatType.GetPopulationReward);
                args.intValue = _selectedItem.count;
                ChatRoom.Chat(args);
                break;
            case WheelOfFortuneItemState.Branch:
                args = new ChatEventArgs(ChatType.GetBranchReward);
                // Branch rewards carry the factory name in a one-element string array next to the
                // count.
                args.stringValue = new string[1];
                args.stringValue[0] = _selectedItem.relatedFactoryName;
                args.intValue = _selectedItem.count;
                ChatRoom.Chat(args);
                break;
            default:
                break;
        }


        // Set before the panel can be enabled, so any Close from here on finishes the game rather
        // than spinning.
        gotPrize = true;
        // The panel is made transparent so it catches clicks without covering the result.
        _clickablePanel.GetComponent<Image>().color = Color.clear;
        if(_selectedItem.state == WheelOfFortuneItemState.Nothing)
        {
            // With nothing won, no item is animated and the panel becomes clickable after 1.2
            // seconds.
            Invoke("ClickablePanelEnabled", 1.2f);
        }
        else
        {
            _itemShower.Init(_selectedItem.imageSprite, string.Format("{0}{1}", "+",_selectedItem.countString));
            // The panel becomes clickable only when the item has reached the center, _resultTime
            // seconds later.
            _itemShower.MoveTowardsCenter(_selectedItem.imagePosition, _resultTime, ClickablePanelEnabled);

            FadeInToBlack();
        }
    }

    private void ClickablePanelEnabled()
    {
        // Both flags are set because raycastTarget controls whether the panel receives clicks and
        // interactable controls whether the button reacts to them.
        _clickablePanel.image.raycastTarget = true;
        _clickablePanel.interactable = true;
    }

    private void ClickablePanelDisabled()
    {

        _clickablePanel.image.raycastTarget = false;
        _clickablePanel.interactable = false;

    }

    private void FadeInToBlack()
    {
        for (int i = 0; i < _listOfFadedImages.Length; i++)
        {
            _listOfFadedImages[i].color = Color.grey;
        }
    }

    public override void Close()
    {
        if (gotPrize)
        {
            base.Close();
            if (_onFinish!=null)
            {
                // The finish callback always receives 0 as the score.
                _onFinish(0);
            }
        }
        else
        {
            // Before a prize, Close acts like pushing start: it begins the spin if the start
            // button is still active, and otherwise does nothing.
            ButtonPushed();
        }
    }
    private void EndIt()
    {
        // The item animation is cut short before closing; the panel is clickable only after
        // gotPrize is set, so this Close finishes the game.
        _itemShower.EndQuick();
        Close();
    }
}
