/*
 * Shows one factory entry in the factory shop and decides how it can be bought. SetInfo must run
 * first: it stores the factory and the purchase callback, works out the gem (shemsh) price from
 * how close the city's population is to the factory's requirement, and then refreshes the labels,
 * avatar, lock image and button. A factory counts as locked only while the city lacks the
 * population and has never bought it. Unlocked or previously bought factories are built for money.
 * Locked ones are bought for shemsh after a confirmation dialog. Both paths end in the callback
 * passed to SetInfo, and MoneyChanged chats later re-evaluate the button.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FactoryShopItemView : BaseView
{
    [SerializeField]
    private Button _buyButton;

    [SerializeField]
    private Image _buildingAvatar;

    /// <summary>
    /// Shown instead of the money requirement while the factory is locked.
    /// </summary>
    [SerializeField]
    private MoneyView _populationLabel;
    [SerializeField]
    private MoneyView _moneyLabel;
    [SerializeField]
    private GameObject _lockImage;
    //---Money Requirement View GameObject
    [SerializeField]
    private GameObject _moneyReqObject;
    //---Population Requirement View GameObject
    [SerializeField]
    private GameObject _populationReqObject;

    [SerializeField]
    private TextLocalization _factoryNameLabel;
    [SerializeField]
    private TextLocalization _buyButtonLabel;
    /// <summary>
    /// Population the factory requires, cached by SetInfo; UpdateBuyButton reads it on every
    /// MoneyChanged chat.
    /// </summary>
    private double neededPop;

    /// <summary>
    /// Overwritten by SetInfo before it is shown or charged.
    /// </summary>
    private ObscuredInt _shemshPrice = 2500;

    private Factory _factory;
    private GameManager _gameManager;
    /// <summary>
    /// Receives the factory name and whether it was paid with shemsh.
    /// </summary>
    private Action<string, bool> _BuyAction;

    protected override void Awake()
    {
        base.Awake();
        _gameManager = GameManager.instance;
    }

    public void SetInfo(Factory factoryOBJ, Action<string, bool> factoryBought)
    {
        _factory = factoryOBJ;
        _BuyAction = factoryBought;
        gameObject.SetActive(true);

        int reqShemsh = BalanceDataManager.GetFactoryReqirementShemshWithName(_factory.GetName());
        double cityPop = _gameManager.GetCurrentCityPopulation();
        neededPop = _factory.GetFactoryRequirementPopulation();
        // The shemsh price falls in proportion to the population already reached. With reqShemsh
        // 2500, cityPop 500 and neededPop 1000, the price is 2500 - 0.5 * 2500 = 1250. A city with
        // no population pays the full 2500. The cast to int drops any fraction.
        _shemshPrice = (cityPop == 0) ? (ObscuredInt)(reqShemsh) : (ObscuredInt)(int)(reqShemsh - (cityPop / neededPop) * reqShemsh);

        UpdateNameLabel();
        UpdateMoneyLabel();
        UpdatePopulationLabel();
        UpdateButtonStatus();
        // Lock, silhouette and requirement view all use the same test: locked only while the
        // population is short and the factory has never been bought.
        var isLocked = neededPop > cityPop;
        var isFactoryBought = GameManager.instance.IsFactoryBoughtBefore(_factory.GetName());

        UpdateFactoryAvatar(isLocked && !isFactoryBought);
        _lockImage.SetActive(isLocked && !isFactoryBought);
        SwitchMoneyPopulationView(isLocked && !isFactoryBought);

        UpdateBuyButton();
    }

    private void SwitchMoneyPopulationView(bool isLocked)
    {
        _moneyReqObject.gameObject.SetActive(!isLocked);
        _populationReqObject.gameObject.SetActive(isLocked);
    }

    private void UpdateBuyButton()
    {
        // Starts enabled and is only ever switched off. A locked factory that was never bought
        // stays clickable so the shemsh purchase can be offered.
        var isInteractable = true;

        if (GameManager.instance.IsFactoryBoughtBefore(_factory.GetName()) && GameManager.instance.GetCurrentCityMoney() < _factory.GetFactoryRequirementMoney())
            isInteractable = false;

        // Once the population requirement is met, the money requirement alone decides.
        if (GameManager.instance.GetCurrentCityPopulation() >= neededPop && GameManager.instance.GetCurrentCityMoney() < _factory.GetFactoryRequirementMoney())
            isInteractable = false;

        // In tutorial mode, or whenever the cinema is not open, every factory with a nonzero
        // population requirement is disabled.
        if (TutorialManager.instance.IsInTutorialMode() || !TutorialManager.instance.IsCinemaOpen())
        {
            //Tutorials...
            if (neededPop > 0)
                isInteractable = false;
        }

        _buyButton.interactable = isInteractable;
    }

    internal void DeActiveIt()
    {
        gameObject.SetActive(false);
    }

    private void UpdateFactoryAvatar(bool shouldShowSilhouette)
    {
        _buildingAvatar.sprite = SpriteProvider.instance.GetFactoriesAvatarWithName(_factory.GetName());
        if (shouldShowSilhouette)
        {
            // Dimmed grey tint for the silhouette of a locked factory.
            _buildingAvatar.color = new Color(0.392f, 0.392f, 0.392f);
        }
        else
        {
            _buildingAvatar.color = Color.white;
        }
    }

    private void FactoryBought(bool byShemsh)
    {
        // A money purchase must pass IsBuildingAvailable. A shemsh purchase skips those checks
        // because the price has already been confirmed in the dialog.
        if (!byShemsh && !IsBuildingAvailable())
            return;
        if (_BuyAction != null)
            _BuyAction(_factory.GetName(), byShemsh);
    }

    private void UpdateNameLabel()
    {
        // The localization key joins the city type and the factory name with an underscore.
        _factoryNameLabel.SetText(true, _factory.GetFactoryCityType() + "_" + _factory.GetName());
    }

    private void UpdateMoneyLabel()
    {
        _moneyLabel.SetValue(_factory.GetFactoryRequirementMoney());
    }

    public void UpdateButtonStatus()
    {
        var isShemshNeeded = _factory.GetFactoryRequirementPopulation() > _gameManager.GetCurrentCityPopulation();

        // Money path: the population requirement is met, or the factory was bought before.
        // RemoveAllListeners keeps repeated SetInfo calls from stacking handlers on the reused
        // button.
        if (!isShemshNeeded || GameManager.instance.IsFactoryBoughtBefore(_factory.GetName()))
        {
            _buyButtonLabel.SetText(true, "ClickToBuild");
            _buyButton.onClick.RemoveAllListeners();

            _buyButton.onClick.AddListener(() => {
                // A building bought before is rebuilt for money, so it goes through the same checks.
                FactoryBought(false);
            });
        }
        else
        {
            // The price and the gem word are written in opposite order depending on the target
            // market. The first case puts the price first.
            switch (GameManager.instance._targetMarket)
            {
                case GameManager.TargetMarket.CafeBazaar:
                    _buyButtonLabel.SetText(false, string.Format("{0}  {1}", _shemshPrice, LocalizationManager.instance.GetString("gem")));
                    break;

                default:
                    _buyButtonLabel.SetText(false, string.Format("{1}  {0}", _shemshPrice, LocalizationManager.instance.GetString("gem")));
                    break;
            }

            _buyButton.onClick.RemoveAllListeners();

            _buyButton.onClick.AddListener(() =>
            {
                // Not enough shemsh opens a dialog and buys nothing.
                if (_shemshPrice > GameManager.instance.GetShemshCount()) {
                    GUIManager.instance.NotEnoughShemshDialog();
                }
                else
                {
                    // The purchase runs only in the confirm callback. Cancelling runs an empty
                    // action, so nothing changes.
                    GUIManager.instance._selectionMenuView.Open("BuyFactory_SaftyCheck", true, () =>
                    {
                        // Announces the spent amount, then a second ShemshUsed with 0, before the
                        // purchase is reported.
                        ChatRoom.Chat(new ChatEventArgs()
                        {
                            chatType = ChatType.ShemshUsed,
                            intValue = _shemshPrice
                        });

                        ChatRoom.Chat(new ChatEventArgs()
                        {
                            chatType = ChatType.ShemshUsed,
                            intValue = 0
                        });

                        FactoryBought(true);
                    }, () => { }, _shemshPrice, LocalizationManager.instance.GetString(_factory.GetFactoryCityType() + "_" + _factory.GetName()));
                }
            });
        }
    }

    /// <summary>
    /// Checks in order: the factory must be for sale, must have the population unless it was bought
    /// before, and the city must have the money. The first failing check returns false.
    /// </summary>
    private bool IsBuildingAvailable()
    {
        if (_factory.GetFactoryState() != Factory.State.forSale)
        {
            return false;
        }
        else if (_factory.GetFactoryRequirementPopulation() > _gameManager.GetCurrentCityPopulation() && !_gameManager.IsFactoryBoughtBefore(_factory.GetName()))
        {
            return false;
        }
        else if (_factory.GetFactoryRequirementMoney() > _gameManager.GetCurrentCityMoney())
        {
            return false;
        }
        return true;
    }

    private void UpdatePopulationLabel()
    {
        _populationLabel.SetValue(_factory.GetFactoryRequirementPopulation());
    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        // Money changes can flip whether the buy button is usable.
        ChatRoom.Register(this, ChatType.MoneyChanged);
    }


    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        switch (receivedArgs.chatType)
        {
            case ChatType.MoneyChanged:
                UpdateBuyButton();
                break;
        }
    }
}
