/*
 * Window showing a localized description with a button that opens the referral section. Each close
 * announces UpdateChatProcessed, including the close triggered by the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class FollowerInfoView : BaseWindow {
    [SerializeField]
    private Button _goToReferralViewButton;
    [SerializeField]
    private TextLocalization _desc;

    private void Start()
    {
        _goToReferralViewButton.onClick.AddListener(ButtonClicked);
    }

    public void Open(string descriptionKey) 
    {
        base.Open();
        _desc.SetText(true, descriptionKey);
    }

    public override void Close()
    {
        base.Close();
        ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
    }

    private void ButtonClicked()
    {
        Close();
        // ReferralSectionClicked is announced only after the window has closed.
        ChatRoom.Chat(new ChatEventArgs() {
            chatType = ChatType.ReferralSectionClicked
        });
    }
}
