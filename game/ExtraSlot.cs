/*
 * Extra factory slot that stays hidden until a factory of the last slot category loads. It then
 * activates, broadcasts Act to its children, and shows either its main view, announcing
 * ExtraSlotLoaded as true, or the sign view, depending on whether the current city has the extra
 * slot loaded. Pressing the sign button switches to main and announces the load. A city reset
 * announces false and hides the slot again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtraSlot : BaseView
{
	[SerializeField] private Button signButton;
	[SerializeField] private GameObject signView;
	[SerializeField] private GameObject mainView;

	private int numberOfSlots;

	protected override void Awake ()
	{
		base.Awake ();

		// Read once in Awake; the last category index is this count minus one.
		numberOfSlots = SlotManager.instance.GetSlotViews ().Length;
		signButton.onClick.AddListener(() => { SwitchView(true); SendLoadSlotChat(true); });

		gameObject.SetActive (false);
	}

	internal void SwitchView(bool isMain)
	{
		mainView.SetActive(isMain);
		signView.SetActive(!isMain);
	}

	private void OnFactoryLoad (string factoryName)
	{
        Factory factory = GameManager.instance.GetCurrentCityFactoryObject(factoryName);
        int category = factory.GetFactoryCategory();

        // For example, with 5 slot views only a factory of category 4 loads this slot.
        if (category == numberOfSlots - 1)
        {
            LoadSlot();
        }
    }

    private void OnResetCity()
    {
        SendLoadSlotChat(false);
        gameObject.SetActive(false);
    }

    private void LoadSlot ()
	{
		if (!gameObject.activeSelf)
        {
            gameObject.SetActive (true);
        }

        // Sends Act with 0 to this object and all its children; objects without an Act method are
        // ignored.
        BroadcastMessage ("Act", 0f, SendMessageOptions.DontRequireReceiver);

		if(GameManager.instance.GetCurrentExtraSlotLoaded () == true)
		{
			SwitchView (true);
			SendLoadSlotChat (true);
		}
		else
		{
			SwitchView (false);
		}
	}

	private void SendLoadSlotChat (bool isLoaded)
	{
		ChatRoom.Chat (new ChatEventArgs { chatType = ChatType.ExtraSlotLoaded, boolValue = isLoaded });
	}

	public override void RegisterInChatRoom ()
	{
		base.RegisterInChatRoom ();

        ChatRoom.Register(this, ChatType.ResetCity);
        ChatRoom.Register (this, ChatType.FactoryLoaded);
	}

	public override void ReceivedChat (ChatEventArgs receivedArgs)
	{
		base.ReceivedChat (receivedArgs);

		if (receivedArgs.chatType == ChatType.FactoryLoaded)
		{
			// The factory name is the first element of stringValue.
			OnFactoryLoad (receivedArgs.stringValue [0]);
		}
		else if (receivedArgs.chatType == ChatType.ResetCity)
		{
			OnResetCity ();
		}
	}
}
