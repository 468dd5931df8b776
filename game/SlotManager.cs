using UnityEngine;

/// <summary>
/// Owns the floors' SlotViews, bottom floor first. On CityLoaded it gives each floor its slot of
/// the loaded city, in index order (SlotView.SetInfo relies on that order), and then announces
/// AllCitySlotsLoaded. It registers in Awake: the first CityLoaded is sent while the scene loads,
/// before any Start.
/// </summary>
public class SlotManager : MonoBehaviour, IParticipant
{
    private static SlotManager _slotManager;

    public static SlotManager instance
    {
        get
        {
            if (_slotManager == null)
            {
                _slotManager = FindObjectOfType<SlotManager>();
            }
            return _slotManager;
        }
    }

    // Set in the scene rather than gathered at run time: ExtraSlot reads the count in its own Awake.
    [SerializeField]
    private SlotView[] _slotViews;

    void Awake()
    {
        RegisterInChatRoom();
    }

    public SlotView[] GetSlotViews()
    {
        return _slotViews;
    }

    private void OnCityLoaded(City city)
    {
        Slot[] slots = city.GetSlots();
        for (int i = 0; i < slots.Length && i < _slotViews.Length; i++)
        {
            _slotViews[i].Init(slots[i], city);
        }
        ChatRoom.Chat(new ChatEventArgs(ChatType.AllCitySlotsLoaded));
    }

    #region IParticipant implementation

    public string GetName()
    {
        return "SlotManager";
    }

    public void RegisterInChatRoom()
    {
        ChatRoom.Register(this, ChatType.CityLoaded);
    }

    public void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if (receivedArgs.chatType == ChatType.CityLoaded)
        {
            OnCityLoaded(receivedArgs.cityValue);
        }
    }

    #endregion IParticipant implementation
}
