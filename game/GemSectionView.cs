using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Header gem counter that counts up toward the new total.
/// </summary>
public class GemSectionView : BaseView
{
    // UI...
    [SerializeField] private Button _button;
    [SerializeField] private TextLocalization _gemCounter;

    // Others...
    private int targetValue;
    /// <summary>
    /// The value currently displayed while animating toward targetValue.
    /// </summary>
    private int shownShemsh;

    private int speed = 100;
    private bool needUpdate;
    private bool isRegisteredForGemEvents;

    #region Initiation
    protected override void Awake()
    {
        base.Awake();
        _button.onClick.AddListener(() => ButtonClicked());
    }

    private void ButtonClicked()
    {
        GUIManager.instance._gemShopView.Open();
    }

    private void CityLoaded()
    {
        UpdateGemLabel(false);
        // Guards against double registration, since CityLoaded can arrive more than once.
        if (!isRegisteredForGemEvents)
        {
            ChatRoom.Register(this, ChatType.ShemshUsed);
            ChatRoom.Register(this, ChatType.ShemshSectionUpdate);
            isRegisteredForGemEvents = true;
        }
    }
    #endregion

    #region Upadting UI...
    private void UpdateGemLabel(bool shouldAdd = true)
    {
        if (shouldAdd)
        {
            needUpdate = true;
            targetValue = GameManager.instance.GetShemshCount();
        }
        else
        {
            // Spending jumps the counter straight to the new total with no animation.
            shownShemsh = targetValue = GameManager.instance.GetShemshCount();
            _gemCounter.SetText(false, GameManager.instance.GetShemshCount().ToString());
        }
    }

    private void Update()
    {
        if (needUpdate)
        {
            // A reached target or a drop snaps to the target and stops animating.
            if (targetValue - shownShemsh <= 0)
            {
                shownShemsh = targetValue;
                needUpdate = false;
            }
            else if (targetValue - shownShemsh > 60)
            {
                // Large gaps close at a rate proportional to the gap, e.g. a gap of 600 at 60 fps
                // adds 10 per frame; at least 1 at any frame rate.
                shownShemsh += Mathf.Max(1, (int)((targetValue - shownShemsh) * Time.deltaTime));
            }
            else
            {
                // Small gaps add about speed*deltaTime, e.g. 100*0.016 truncates to 1 per frame
                // (at least 1), never past the target.
                shownShemsh = Mathf.Min(targetValue, shownShemsh + Mathf.Max(1, (int)(Time.deltaTime * speed)));
            }
            _gemCounter.SetText(false, shownShemsh.ToString());
        }
    }
    #endregion

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.CityLoaded);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);

        if (receivedArgs.chatType == ChatType.CityLoaded)
        {
            CityLoaded();
        }
        else if (receivedArgs.chatType == ChatType.ShemshSectionUpdate)
        {
            UpdateGemLabel();
        }
        else if (receivedArgs.chatType == ChatType.ShemshUsed)
        {
            UpdateGemLabel(false);
        }
    }
}
