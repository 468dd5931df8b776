using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the city loading indicator from the start of a load or download until the city loads or
/// the download fails.
/// </summary>
public class CityLoadingView : MonoBehaviour, IParticipant
{

    [SerializeField]
    private CityLoadingView _loading;

    void Awake()
    {
        RegisterInChatRoom();
    }

    private void ShowLoading(bool status)
    {
        // Toggles the referenced object; if _loading points to this same object, hiding it does
        // not stop it from receiving later messages.
        _loading.gameObject.SetActive(status);
    }

    #region GChat region
    /// <summary>
    /// it will return name of participant. all participants are register in ht Chat system
    /// so we can send them message.
    /// </summary>
    public string GetName()
    {
        return this.name;
    }

    public void RegisterInChatRoom()
    {
        // Registered in Awake so that messages sent before Start are still received.
        ChatRoom.Register(this, ChatType.CityLoaded);
        ChatRoom.Register(this, ChatType.StartToLoadCity);
        ChatRoom.Register(this, ChatType.DownloadCityData);
        ChatRoom.Register(this, ChatType.DownloadCityFailed);
    }

    // will be called by ChatRoom class to send a message to this view
    public void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if(receivedArgs.chatType == ChatType.CityLoaded)
        {
            ShowLoading(false);
        }else if(receivedArgs.chatType == ChatType.DownloadCityFailed)
        {
            ShowLoading(false);
        }
        else if (receivedArgs.chatType == ChatType.StartToLoadCity)
        {
            ShowLoading(true);

        }else if(receivedArgs.chatType == ChatType.DownloadCityData)
        {
            ShowLoading(true);

        }
    }
    #endregion
}
