/*
 * Shows the boost shop button and a "new boost offers" badge. The view listens for BoostOffersCome
 * and BoostShopOpened chats; BoostShopView.Open sends the latter. It keeps the last badge state in
 * currentState so OnEnable can restore it. Hiding a badge that was showing reports the offers as
 * seen through UserManager.
 */
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;

public class BoostSectionView : BaseView
{
    /// <summary>
    /// The boost shop button.
    /// </summary>
    [SerializeField]
    private Button _boostShopBtn;

    /// <summary>
    /// The _notification.
    /// </summary>
    [SerializeField]
    private GameObject _notification;

    /// <summary>
    /// The _animator.
    /// </summary>
    [SerializeField]
    private Animator _animator;

    /// <summary>
    /// Last badge state requested by a chat. It is kept while the object is inactive and reapplied
    /// in OnEnable.
    /// </summary>
    bool currentState;


    private void Start()
    {
        _boostShopBtn.onClick.AddListener(() =>
        {
            GUIManager.instance._boostShopView.Open();
        });
    }

    /// <summary>
    /// Changes the section view.
    /// </summary>   
    public void ChangeSectionView(bool shouldEnable)
    {
        gameObject.SetActive(shouldEnable);
    }

    private void OnBoostOffersCome(bool isNew)
    {
        currentState = isNew;
        ChangeNotification(isNew);
    }

    private void OnBoostShopOpened()
    {
        // Opening the shop clears the badge. Clearing it leads ChangeNotification to mark the
        // offers as seen.
        currentState = false;
        ChangeNotification(false);
    }

    void ChangeNotification(bool needNotif)
    {
        var wasShowing = _notification.activeSelf;

        _notification.SetActive(needNotif);

        if (needNotif) _animator.SetTrigger("NewBoost");
        else _animator.SetTrigger("Idle");

        // Offers are marked seen only on a shown-to-hidden change, not on every Idle trigger.
        if (wasShowing && !needNotif)
            UserManager.instance.SeeBoostOffers(null, null);
    }

    public void OnEnable()
    {
        ChangeNotification(currentState);
    }

    #region IParticipant Implementation

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.BoostOffersCome);
        ChatRoom.Register(this, ChatType.BoostShopOpened);
    }    

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.BoostOffersCome)
        {
            OnBoostOffersCome(receivedArgs.boolValue);
        }
        else if (receivedArgs.chatType == ChatType.BoostShopOpened)
        {
            OnBoostShopOpened();
        }
    }

    #endregion
}
