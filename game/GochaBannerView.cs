/*
 * Shows a banner on one factory when a matching gocha message arrives. Init stores the factory and
 * registers for gocha messages once. EarnedGocha ignores gochas that target other types or other
 * factories, or that are not meant to be shown. Otherwise it sets the effect text and triggers the
 * banner, but only from the Idle state.
 */
using System;
using UnityEngine;

public class GochaBannerView : BaseView
{
    // UI.
    [SerializeField] private Animator _animator;
    [SerializeField] private TextLocalization _effectDescLabel;

    // Others.
    private Factory _factory;
    #region Initialization
    protected override void Awake() { } // It helps HeaderView was not destroying when user scroll.

    /// <summary>
    /// Keeps repeated Init calls from registering in the chat room more than once.
    /// </summary>
    bool isRegistered = false;
    public void Init(Factory factory)
    {
        _factory = factory;

        if (!isRegistered)
        {
            isRegistered = true;
            RegisterInChatRoom();
        }
    }
    private void EarnedGocha(Gocha gocha)
    {
        if (gocha.GetTargetType() != BaseUpgrade.TargetType.FACTORY || !gocha.GetTargetName().Equals(_factory.GetName()) || !gocha.MustShow())
        {
            return;
        }
        // The text is the localized effect name, two spaces, then the multiplier, e.g. a
        // multiplier of 2 ends in "2x".
        _effectDescLabel.SetText(false, string.Format("{0}  {1}x", LocalizationManager.instance.GetString(gocha.GetTargetEffect().ToString()), gocha.GetMultiplier()));
        // Checking Idle on layer 0 keeps a banner that is already playing from retriggering,
        // though its text still updates.
        if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            _animator.SetTrigger("happened");
        }
    }
    #endregion

    #region ChatRoom
    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.gocha);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.gocha)
        {
            EarnedGocha(receivedArgs.gochaValue);
        }
    }
    #endregion
}
