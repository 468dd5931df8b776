/*
 * Shows the first unread inbox letter and handles its link. In show-only mode, Open posts
 * UpdateChatProcessed at once when there is nothing unread; otherwise Close posts it. This lets
 * whatever waits for that message continue. Links either grant shemsh or casino chips and close
 * the window, or open a URL.
 */
using UnityEngine;

public class InboxView : BaseWindow
{
    [SerializeField] private LetterView letter;

    /// <summary>
    /// With shouldOnlyShow false nothing happens. Only the first unread item is shown, and its id
    /// is logged to GameAnalytics.
    /// </summary>
    public void Open(InboxItem[] items, bool shouldOnlyShow)
    {
        if (shouldOnlyShow)
        {
            if (items == null || items.Length == 0)
            {
                ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
                return;
            }
            for (int i =0; i<items.Length; i++)
            {
                if (!items[i].read)
                {
                    base.Open();
                    letter.Init(items[i], OnLinkClicked);
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Message shown to player with ID", items[i].id);
                    return;
                }
            }
            // Nothing unread: no window opens, so the next update goes on at once.
            ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
        }
    }

    public override void Close()
    {
        base.Close();
        ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
    }

    private void OnLinkClicked(InboxItem clickedItem, Vector3 sourcePosition)
    {
        // For GiveShemsh and GiveTicket, the link holds the integer amount, e.g. "50" grants 50. A
        // non-numeric link makes int.Parse throw.
        if (clickedItem.linkTitle.Equals("GiveShemsh"))
        {
            ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.ShemshCrafted, intValue = int.Parse(clickedItem.link) });

            // A second ShemshCrafted message with 0 follows the one carrying the real amount.
            ChatEventArgs args = new ChatEventArgs();
            args.chatType = ChatType.ShemshCrafted;
            args.intValue = 0;
            ChatRoom.Chat(args);

            Balabaran.instance.BoroBala(Balabaran.Type.Shemsh, sourcePosition, int.Parse(clickedItem.link));
            Close();
        }
        else if (clickedItem.linkTitle.Equals("GiveTicket"))
        {
            ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.CasinoChipGenerated, intValue = int.Parse(clickedItem.link) });

            Balabaran.instance.BoroBala(Balabaran.Type.casino, sourcePosition, int.Parse(clickedItem.link));
            Close();
        }
        else
        {
            // Any other link title opens the link as a URL and leaves the window open.
            Application.OpenURL(clickedItem.link);
        }
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Message link is clicked with ID", clickedItem.id);
    }
}
