/*
 * Window that fills its item views with the factories offered for sale and reports which one the
 * player buys. Open stores a buy callback and a cancel callback, hands each factory to an item
 * view with AcceptClicked as that item's purchase callback, and hides the unused item views. Close
 * always runs the cancel callback if one is still set, so AcceptClicked clears it first to make a
 * purchase end without a cancel. The window closes itself when a city reset, the main menu or the
 * factory menu is announced.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class FactoryShopView : BaseWindow {
    [SerializeField]
    private FactoryShopItemView [] _factoryShopItem;
    /// <summary>
    /// The _registered flag stops Open from registering chat channels twice. Close clears it after
    /// unregistering, so the next Open registers again.
    /// </summary>
    private int selectedIndex;

    private double selectedFactoryMoneyRequirement;
    private bool _registered;
    private Action _onCancelAction;
    private Action<string> _onBuyAction;

    public void Open(Factory[] factories, Action<string> buyAction, Action cancelAction)
    {
        base.Open();
        _onBuyAction = buyAction;
        _onCancelAction = cancelAction;

        // Items are filled before FactoryShopOpened is announced, so listeners see a populated
        // shop.
        LoadFactories(factories);

        ChatRoom.Chat(new ChatEventArgs(ChatType.FactoryShopOpened));
        RegisterInChatRoom();
    }

    public override void Close()
    {
        // Also runs when the window is closed by a chat or by the player without buying.
        if (_onCancelAction != null)
            _onCancelAction();
        ChatRoom.UnRegisterFromAllChannels(this);
        base.Close();
        _registered = false;
    }

    /// <summary>
    /// Runs as each item's purchase callback, with the factory name and whether shemsh paid for it.
    /// </summary>
    private void AcceptClicked(string selectedFactory, bool withShemsh = false) 
    {
        if (_onBuyAction != null)
            _onBuyAction(selectedFactory);
        ChatRoom.Chat(new ChatEventArgs()
        {
            chatType = ChatType.FactoryBought,
            stringValue = new string[] { selectedFactory },
            boolValue = withShemsh
        });
        // Cleared before Close so a completed purchase does not also report a cancel.
        _onCancelAction = null;
        Close();
    }

    /// <summary>
    /// The factories array must not be longer than _factoryShopItem, or the index throws. Item
    /// views after the last factory are deactivated. For example, 3 factories with 5 slots hides
    /// slots 3 and 4.
    /// </summary>
    private void LoadFactories(Factory [] factories)
    {
        for (int i = 0; i < factories.Length; i++) {
            _factoryShopItem[i].SetInfo(factories[i], AcceptClicked);
        }
        for (int i = factories.Length; i < _factoryShopItem.Length; i++) {
            _factoryShopItem[i].DeActiveIt();
        }
    }

    private void UpdateAcceptButton()
    {


    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        if (_registered)
            return;
        ChatRoom.Register(this, ChatType.ResetCity);
        ChatRoom.Register(this, ChatType.MainMenuOpen);
        ChatRoom.Register(this, ChatType.FactoryMenuOpened);
        _registered = true;
    }
    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        // Any of the three registered chats closes the shop, which also runs the cancel callback.
        if (receivedArgs.chatType == ChatType.ResetCity)
        {
            Close();
        }
        else if (receivedArgs.chatType == ChatType.MainMenuOpen)
        {
            Close();
        }
        else if (receivedArgs.chatType == ChatType.FactoryMenuOpened)
        {
            Close();
        }

    }
}
