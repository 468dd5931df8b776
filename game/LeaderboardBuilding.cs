/*
 * Shows the player's gem count on a clickable building, and clicking opens the ranking view and
 * broadcasts LeaderBoardClicked. The view starts in the disconnected state. A playerRegisterStatus
 * message with a current user switches it to loading and subscribes it to GemUpdated and
 * DataSynced. The first DataSynced shows the gems at once and then unsubscribes from that message.
 * Each later GemUpdated reuses DataSynced(false), which sets a new target that Update counts
 * toward frame by frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardBuilding : BaseView
{
    [SerializeField] private Button _buildingButton;
    [SerializeField] private TextLocalization _gemCounterLabel;
    [SerializeField] private GameObject _gemSectionObject;
    [SerializeField] private GameObject _disconnectObject;
    [SerializeField] private LoadingObject _loadingObject;
    private int targetValue;
    private int shownGem;
    private bool needUpdate;
    /// <summary>
    /// Counting rate in gems per second. Each frame still adds at least one gem.
    /// </summary>
    private int speed = 50;

    /// <summary>
    /// The base Awake is not called. Chat registration is done in Start through RegisterInChatRoom
    /// instead.
    /// </summary>
    protected override void Awake()
    {
    }

    private void Start()
    {
        RegisterInChatRoom();

        _gemSectionObject.SetActive(false);
        _disconnectObject.SetActive(true);

        _buildingButton.onClick.AddListener(() => LeaderboardClicked());
    }

    private void PlayerRegisterStatusChanged()
    {
        if (UserManager.instance.currentUser != null)
        {
            _gemSectionObject.SetActive(false);
            _disconnectObject.SetActive(false);
            _loadingObject.StartLoading();
            ChatRoom.Register(this, ChatType.GemUpdated);
            ChatRoom.Register(this, ChatType.DataSynced);
        }
    }

    private void DataSynced(bool firstSync)
    {
        _gemSectionObject.SetActive(true);
        _disconnectObject.SetActive(false);
        _loadingObject.StopLoading();
        UpdateUI(firstSync);
    }

    private void LeaderboardClicked()
    {
        GUIManager.instance._rankingView.Open();
        ChatRoom.Chat(new ChatEventArgs(ChatType.LeaderBoardClicked));
    }

    private void GemCountChanged()
    {
        DataSynced(false);
    }

    void UpdateUI(bool firstSync)
    {
        if (firstSync)
        {
            // On the first sync the shown value and the target are equal, so Update has nothing to
            // animate.
            targetValue = shownGem = GameManager.instance.gemCount;
            _gemCounterLabel.SetText(false ,GameManager.instance.gemCount.ToString());
        }
        else
        {
            // Later updates only move the target. Update then steps shownGem toward it and clears
            // needUpdate when it gets there.
            needUpdate = true;
            targetValue = GameManager.instance.gemCount;
        }
    }

    private void Update()
    {
        if (needUpdate)
        {
            // The counter only counts upward, never past targetValue. A lower or reached target
            // snaps to targetValue and stops.
            if (targetValue - shownGem <= 0)
            {
                shownGem = targetValue;
                needUpdate = false;
            }
            else
                shownGem = Mathf.Min(targetValue, shownGem + Mathf.Max(1, (int)(Time.deltaTime * speed)));

            _gemCounterLabel.SetText(false, shownGem.ToString());
        }
    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.playerRegisterStatus);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.GemUpdated)
            GemCountChanged();
        else if (receivedArgs.chatType == ChatType.playerRegisterStatus)
            PlayerRegisterStatusChanged();
        else if (receivedArgs.chatType == ChatType.DataSynced)
        {
            DataSynced(true);
            // Only the first sync takes the instant path. After that, gem changes arrive through
            // GemUpdated.
            ChatRoom.UnRegister(this, ChatType.DataSynced);
        }
    }
}
