/*
 * Fills one day-jump boost card and runs its purchase. SetInfo stores the DaysJump, wires the
 * button, and sets the icon and title. It defers the description and price text to the end of the
 * frame. A click opens a confirmation dialog, and only on confirm does the jump execute. Failure
 * shows an alert or the not-enough-gems dialog. Success logs analytics, posts a tracking chat,
 * closes the boost shop and opens the offline result view.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Boost item view.
/// </summary>
public class BoostItemView : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// The _image.
    /// </summary>
    [SerializeField]
    private Image _image;

    /// <summary>
    /// The _title.
    /// </summary>
    [SerializeField]
    private TextLocalization _title;

    /// <summary>
    /// The _button.
    /// </summary>
    [SerializeField]
    private Button _button;

    /// <summary>
    /// The _desc.
    /// </summary>
    [SerializeField]
    private TextLocalization _desc;

    /// <summary>
    /// The _price counter.
    /// </summary>
    [SerializeField]
    private TextLocalization _priceCounter;

    private DaysJump _jumper;

    #endregion

    #region Internal Methods

    /// <summary>
    /// Sets the info.
    /// </summary>
    /// <param name="dayJumper">Day jumper.</param>    
    public void SetInfo(DaysJump dayJumper)
    {
        _jumper = dayJumper;
        _button.onClick.AddListener(() => Execute());
        _image.sprite = SpriteProvider.instance.GetDayJumperIconWithName(dayJumper.title);
        _title.SetText(true, _jumper.title);
        // The coroutine is started by its name string, so renaming UpdateDescriptionLabel breaks
        // it.
        StartCoroutine("UpdateDescriptionLabel");
    }    

    #endregion

    #region Private Methods

    private IEnumerator UpdateDescriptionLabel()
    {
        yield return new WaitForEndOfFrame();
        _desc.SetText(true, "jumperDesc", _jumper.daysCount);
        _priceCounter.SetText(false, _jumper.neededGem.ToString());
    }

    void Execute()
    {
        // The confirm branch runs the jump; the cancel branch does nothing. The gem cost and day
        // count go to the dialog.
        GUIManager.instance._selectionMenuView.Open("jumper_saftycheck", true, () =>
        {
            _jumper.Execute(OnFail, OnSuccess);
        },()=>
        {
            
        }, _jumper.neededGem, _jumper.daysCount);
    }

    void OnFail(DaysJumpErrorTypes errorType)
    {
        // Only NoManager and NotEnoughGem get a response; any other error type is ignored. The
        // alert text is the enum name.
        if (errorType == DaysJumpErrorTypes.NoManager)
        {
            GUIManager.instance._alertView.Open(errorType.ToString(), null);
        }
        else if (errorType == DaysJumpErrorTypes.NotEnoughGem)
        {
            GUIManager.instance.NotEnoughShemshDialog(null);
        }
    }

    void OnSuccess(double addedMoney)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(_jumper.daysCount + " Days Jumper Boost Used");
        TrackBoost(UserBehaviourTracker.ActionType.Jump_By_Shemsh, _jumper.neededGem);
        GUIManager.instance._boostShopView.Close();
        // The duration is days times 86400 seconds, e.g. a 3-day jump gives 259200.
        GUIManager.instance._offlineActivityResultView.Open(addedMoney, _jumper.daysCount * 86400, CityType.Iran);
    }

    private void TrackBoost(UserBehaviourTracker.ActionType type, int count)
    {
        // The gem cost goes out as intValue in a TrackBehaviour chat.
        ChatEventArgs chatArgs = new ChatEventArgs() { chatType = ChatType.TrackBehaviour };
        chatArgs.intValue = count;
        chatArgs.behaviourType = type;
        ChatRoom.Chat(chatArgs);
    }
    #endregion
}
