/*
 * Hosts three panels for a factory slot (a factory shop, a manager list and a gocha panel) and
 * closes the others before opening one, so at most one is open through these methods. The owning
 * slot opens the shop directly with buy and cancel callbacks, while chat messages drive the other
 * two panels and hiding. Init must run to store the factory and subscribe. A disk save or a city
 * load unsubscribes from every channel, so another Init is needed before messages arrive again.
 */
using UnityEngine;

public class SlotMenusView : BaseView {

    [SerializeField]
    private GochaItemView _GochaView = null;
    [SerializeField]
    private FactoryShopView _factoryShopView = null;  
    [SerializeField]
    private ManagerListItemView _managerView = null;

    private Factory _factory;

    /// <summary>
    /// Empty override, so the base Awake does not run; subscription happens in Init instead.
    /// </summary>
    protected override void Awake(){}

    public void Init(Factory factory) {
        _factory = factory;
        RegisterInChatRoom();
    }

    public void ShowPossibleFactories(Factory[] factories, System.Action<string> OnBuyFactory, System.Action OnCancelAction) {
        gameObject.SetActive(true);
        _managerView.Close();
        _GochaView.Close();
        _factoryShopView.Open(factories, OnBuyFactory, OnCancelAction);
    }

    /// <summary>
    /// Any menu value other than the two handled cases leaves every panel closed while the view
    /// stays active.
    /// </summary>
    private void ShowMenu(FactorMenu whichMenu) {
        gameObject.SetActive(true);
        _GochaView.Close();       
        _managerView.Close();
        _factoryShopView.Close();
        switch (whichMenu) {
            case FactorMenu.ManagersList:
                _managerView.Open(_factory);
                break;
            case FactorMenu.GochasList:
                _GochaView.Open(GameManager.instance.GetCurrentCityNextGochaForFactory(_factory.GetName()));
                break;
        }
    }

    private void HideMenu() {
        if(gameObject.activeSelf) {
            _GochaView.Close();
            _managerView.Close();
            _factoryShopView.Close();
            gameObject.SetActive(false);
        }
    }

    private void SaveGame(bool saveInDisk) {
        if (saveInDisk) {
            ChatRoom.UnRegisterFromAllChannels(this);
        }
    }

    public override void RegisterInChatRoom() {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.SaveGame);
        ChatRoom.Register(this, ChatType.StartToLoadCity);
        ChatRoom.Register(this, ChatType.FactoryMenuOpened);
        ChatRoom.Register(this, ChatType.FactoryMenuClosed);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs) {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.FactoryMenuOpened) {
            ShowMenu(receivedArgs.selectedMenu);
        } else if (receivedArgs.chatType == ChatType.FactoryMenuClosed) {
            HideMenu();
        } else if(receivedArgs.chatType == ChatType.SaveGame) {
            SaveGame(receivedArgs.boolValue);
        } else if(receivedArgs.chatType == ChatType.StartToLoadCity) {
            SaveGame(true);
        }
    }
}
