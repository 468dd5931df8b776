/*
 * Casino panel that sells a wheel spin for chips. The price is read from BalanceDataManager on
 * each use of wheelPrice. Playing with enough chips disables the start button, broadcasts
 * CasinoChipUsed with the price, waits one second and then calls Play on the IMiniGame found on
 * minigameParent. The finish and cancel callbacks re-enable the button. The lamps blink while the
 * player can afford a spin and are rechecked on every chip event.
 */
using UnityEngine;
using UnityEngine.UI;

public class WheelOfFortunePanelView : BaseView {
    [SerializeField]
    private GameObject minigameParent;
    [SerializeField]
    private Button infoButton;
    [SerializeField]
    private Button startButton;
    [SerializeField]
    private BlinkingLamp[] blinkingItems;
    [SerializeField]
    private TextLocalization titleText;
    [SerializeField]
    private TextLocalization playText;


    private int wheelPrice
    {
        get
        {
            return (int) BalanceDataManager.GetWheelofFortunePrice();
        }
    }

    private void Start()
    {
        infoButton.onClick.AddListener(()=> { InfoButtonClicked(); });
        startButton.onClick.AddListener(() => { PlayButtonClicked(); });
        // The price label is filled once in Start, so a later price change won't appear in it.
        playText.SetText(true, "wheelPrice", new object[] { wheelPrice});
        CheckAvailability();
    }

    private void PlayButtonClicked()
    {
        // check if player has enough chips
        if(GameManager.instance.GetChipCount()>= wheelPrice)
        {
            startButton.interactable = false;

            // The chips are deducted by a broadcast event rather than by a direct call; the same
            // event also triggers CheckAvailability here.
            ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.CasinoChipUsed,intValue = wheelPrice });
            Balabaran.instance.GenerateInfo(Balabaran.Type.casinoChip, startButton.transform.position, -wheelPrice);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Casino : Start Wheel Of Fortune");
            // Invoke by method name delays the minigame by one second; the start button stays
            // disabled until a callback runs.
            Invoke("RollTheWheel", 1);

        }
        else
        {
            GUIManager.instance._alertView.Open("WheelOfFortune_notenoughchip");
        }


    }

    private void RollTheWheel()
    {
        // run the wheel of fortune

        minigameParent.GetComponent<IMiniGame>().Play(GameFinished,GameCancel);
    }

    private void GameFinished(int score)
    {
        startButton.interactable = true;
    }

    private void GameCancel()
    {
        startButton.interactable = true;
    }

    private void InfoButtonClicked()
    {
        GUIManager.instance._alertView.Open("WheelOfFortune_info");
    }

    private void CheckAvailability()
    {
        // The same check as PlayButtonClicked, so the lamps blink exactly when a push would be
        // accepted.
        bool canAfford= GameManager.instance.GetChipCount() >= wheelPrice;

        for (int i = 0; i < blinkingItems.Length; i++)
        {
            if (canAfford)
            {
                blinkingItems[i].StartBlinking();
            }
            else
            {
                blinkingItems[i].StopBlinking();

            }
        }
    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.CasinoChipUsed);
        ChatRoom.Register(this, ChatType.CasinoChipGenerated);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if(receivedArgs.chatType == ChatType.CasinoChipUsed || receivedArgs.chatType == ChatType.CasinoChipGenerated)
        {
            CheckAvailability();
        }
    }
}
