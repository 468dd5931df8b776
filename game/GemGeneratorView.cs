/*
 * Runs a per-city gem generator view that reacts to chat-room messages. A loaded message fetches
 * the current city's generator and the box's animator. Time-change messages refresh the countdown
 * label, and a prize message swaps the action button for a pick-prize button. Tapping the action
 * button passes the tap to the generator and locks further taps until OnCompleteLockAnim clears
 * the lock. Collecting the prize passes the generator this object's position and swaps back to the
 * countdown view. OnExtraSlotLoaded must run before any tap or view change, because both use the
 * generator and animator it assigns.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GemGeneratorView : BaseView
{
    // UI.
    [SerializeField] private Button actionButton;
    [SerializeField] private Button pickPrizeButton;
    [SerializeField] private GameObject shemshGenObj;
    [SerializeField] private GameObject shemshGenBox;

    [Header("Remaining Time Options")]
    [SerializeField] private TextLocalization remainingTimeText;

    // Others.
    private bool _cantClicked;

    private Animator _shemshGenAnimator;
    private GemGenerator _gemGen;
    private System.Random _rand;

    #region Initialization
    private void Start()
    {
        actionButton.onClick.AddListener(() => Clicked());
        pickPrizeButton.onClick.AddListener(() =>
        {
            _gemGen.CollectPrize(shemshGenObj.transform.position);
            ChangeView(true);
        });
    }

    private void Clicked()
    {
        if (_cantClicked)
        {
            return;
        }
        // The tutorial chat message is sent only while the tutorial flag says the generator has
        // not been played before.
        if (!TutorialManager.instance.IsShemshGenPlayBefore)
        {
            ChatRoom.Chat(new ChatEventArgs(ChatType.ShemshGenClicked));
        }
        // The generator receives the generator object's world position along with the tap, and the
        // Tap trigger plays on the box animator.
        _gemGen.OnClicked(shemshGenObj.transform.position);
        _shemshGenAnimator.SetTrigger("Tap");
        _cantClicked = true;
    }

    internal void OnCompleteLockAnim()
    {
        _cantClicked = false;
    }
    #endregion
    #region Events

    private void OnExtraSlotLoaded()
    {
        _shemshGenAnimator = shemshGenBox.GetComponent<Animator>();
        _gemGen = GameManager.instance.GetCurrentCityGemGenerator();
        // A positive remaining time means the generator is still counting, so the countdown view
        // is shown. Otherwise the current view is left as it is.
        if(_gemGen.remainingTime > 0)
        {
            ChangeView(true);
        }
    }

    /// <summary>
    /// prizeAmount is not used; any prize message switches to the pick-prize view.
    /// </summary>
    private void GeneratePrize(int prizeAmount)
    {
        ChangeView(false);
    }

    private void UpdateRemainingTime(int remainingTime)
    {
        // The int carried by the chat message is formatted by Utilities.ConvertToTimeFormat before
        // it is shown.
        remainingTimeText.SetText(false, Utilities.ConvertToTimeFormat(remainingTime));
    }
    #endregion

    #region UI Methods

    // True: Show action button and remaining time.
    // False: Show pick prize button.
    private void ChangeView(bool countTime)
    {
        if (countTime)
        {
            pickPrizeButton.gameObject.SetActive(false);
            actionButton.gameObject.SetActive(true);
            remainingTimeText.gameObject.SetActive(true);
            _shemshGenAnimator.SetTrigger("Close");
        }
        else
        {
            actionButton.gameObject.SetActive(false);
            remainingTimeText.gameObject.SetActive(false);
            pickPrizeButton.gameObject.SetActive(true);
            _shemshGenAnimator.SetTrigger("Open");
        }
    }
    #endregion

    #region Overridings
    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.GemGeneratorLoaded);
        ChatRoom.Register(this, ChatType.GemGeneratorTimeChanged);
        ChatRoom.Register(this, ChatType.GemGeneratorGeneratePrize);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);

        if (receivedArgs.chatType == ChatType.GemGeneratorTimeChanged)
        {
            UpdateRemainingTime(receivedArgs.intValue);
        }
        else if (receivedArgs.chatType == ChatType.GemGeneratorGeneratePrize)
        {
            GeneratePrize(receivedArgs.intValue);
        }
        else if (receivedArgs.chatType == ChatType.GemGeneratorLoaded)
        {
            OnExtraSlotLoaded();
        }
    }
    #endregion
}
