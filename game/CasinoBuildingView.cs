/*
 * City building that opens the casino window and relays chat-room events to the casino's arcades.
 * It is registered for save, city reset, one-second tick, offline time and arcade-ready chats, and
 * ReceivedChat sends each to a small handler that forwards to CasinoView through GUIManager. An
 * arcade-ready chat starts a repeating flash of the gem and column objects, which continues until
 * the building is clicked while online and signed in. A click first checks the internet connection
 * and the user's sync state, and shows an alert when either fails.
 */
using UnityEngine;
using UnityEngine.UI;

public class CasinoBuildingView : BaseView 
{
    [SerializeField]
    private Button buildingButton;
    [SerializeField]
    private GameObject[] gems;
    [SerializeField]
    private GameObject[] columns;

    /// <summary>
    /// Position in the three-step flash cycle, always 0, 1 or 2.
    /// </summary>
    private int flashIndex;
    private bool isFlashing;

    void Start()
    {
        buildingButton.onClick.AddListener(() => { BuildingClicked(); });
    }

    /// <summary>
    /// The gems and columns arrays must each hold at least two entries. Opening the casino stops
    /// the flash and hides all four objects first, so the next ready chat can start it again.
    /// </summary>
    private void BuildingClicked()
    {
        InternetConnectionChecker.instance.CkeckInternetConnection((bool isConnected) =>
        {
            if(isConnected)
            {
                if(UserManager.instance.isSynced)
                {
                    isFlashing = false;
                    CancelInvoke("Flash");
                    gems[0].SetActive(false);
                    gems[1].SetActive(false);
                    columns[0].SetActive(false);
                    columns[1].SetActive(false);
                    GUIManager.instance._casinoView.Open();
                }
                else
                {
                    GUIManager.instance._alertView.Open("MustSignIn");
                }
            }
            else
            {
                GUIManager.instance._alertView.Open("NotConnectedToInternet");
            }
        });
	}
    
    #region ChatRoom Methods
    private void Tick()
    {
        GUIManager.instance._casinoView.TickArcades();
    }
    
    /// <summary>
    /// Only saves to disk reach the arcades, so the timer is written and the notification scheduled
    /// only then.
    /// </summary>
    private void Save(bool inDisk)
    {
        if (!inDisk)
            return;
        GUIManager.instance._casinoView.SaveArcades();
    }
    
    private void Reset()
    {
        GUIManager.instance._casinoView.ResetArcades();
    }
    
    /// <summary>
    /// The isFlashing guard keeps repeated ready chats from stacking extra InvokeRepeating loops.
    /// </summary>
    private void CasinoArcadeReady()
    {
        if(isFlashing)
            return;
    
        isFlashing = true;
        InvokeRepeating("Flash", 0.2f, 0.2f);
    }
    
    /// <summary>
    /// Cycles every 0.2 seconds: step 0 hides everything, step 1 shows the first gem and column,
    /// step 2 shows the second pair, then it wraps to 0. Flash is invoked by its name string.
    /// </summary>
    private void Flash()
    {
        switch(flashIndex)
        {
            case 0 :
                gems[0].SetActive(false);
                gems[1].SetActive(false);
                columns[0].SetActive(false);
                columns[1].SetActive(false);
                break;
            case 1 :
                gems[0].SetActive(true);
                gems[1].SetActive(false);
                columns[0].SetActive(true);
                columns[1].SetActive(false);
                break;
            case 2 :
                gems[0].SetActive(false);
                gems[1].SetActive(true);
                columns[0].SetActive(false);
                columns[1].SetActive(true);
                break;
        }
        flashIndex++;
        if(flashIndex > 2)
            flashIndex = 0;
    }
    
    private void CountOfflineTime(double offlineTime)
    {
        GUIManager.instance._casinoView.SetOfflineTime(offlineTime);
    }
    
	public override void RegisterInChatRoom()
    {
        ChatRoom.Register(this, ChatType.SaveGame);
        ChatRoom.Register(this, ChatType.ResetCity);
        ChatRoom.Register(this, ChatType.OneSecTick);
        ChatRoom.Register(this, ChatType.OfflineTime);
        ChatRoom.Register(this, ChatType.CasinoArcadeReady);
    }

    /// <summary>
    /// Chat types not listed here are ignored.
    /// </summary>
    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if (receivedArgs.chatType == ChatType.OfflineTime)
        {
            CountOfflineTime(receivedArgs.doubleValue);
        }
        else if (receivedArgs.chatType == ChatType.CasinoArcadeReady)
        {
            CasinoArcadeReady();
        }
        else if (receivedArgs.chatType == ChatType.SaveGame)
        {
            Save(receivedArgs.boolValue);
        }
        else if (receivedArgs.chatType == ChatType.OneSecTick)
        {
            Tick();
        }
        else if (receivedArgs.chatType == ChatType.ResetCity)
        {
            Reset();
        }
    }
    #endregion
}
