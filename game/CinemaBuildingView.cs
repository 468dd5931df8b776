/*
 * Drives a cinema building that offers a rewarded video ad. On CityLoaded it fetches the building
 * and, if no countdown is pending, asks VideoAdManager whether a video is available. The
 * availability reply starts or stops a looping light animation. CinemaTimeChanged events drive a
 * countdown label. A click opens a confirm dialog, or a remaining-time dialog while counting down;
 * both lead to OnOK, which checks the connection, plays the ad and, on success, reports to the
 * building and switches to the countdown display.
 */
using UnityEngine;
using UnityEngine.UI;

public class CinemaBuildingView : BaseView
{
	[SerializeField]
	private TextLocalization cinemaName;
    [SerializeField]
	private Button cinemaButton;
	[SerializeField]
	private TextLocalization remainingTimeLabel;
    private CinemaBuilding _cinema;
    private int currentRemainingTime;
    /// <summary>
    /// Changed only through SetTimeCounting, which also swaps the name and countdown labels and
    /// sets GameManager.cinemaPlaying.
    /// </summary>
    private bool timeCounting;
    #region cinema properties

	public CinemaZenonBoard _zenonBoard;
	public CinemaStartLights _starLights;
	public HolojenLightBlinker _light_1;
	public HolojenLightBlinker _light_2;
	public HolojenLightBlinker _light_3;
	public HolojenLightBlinker _light_4;
	public HolojenLightBlinker _light_5;
	public HolojenLightBlinker _light_6;
	public HolojenLightBlinker _light_7;
	public HolojenLightBlinker _light_8;
	public HolojenLightBlinker _light_9;
	public HolojenLightBlinker _light_10;
	public HolojenLightBlinker _light_11;
	public HolojenLightBlinker _light_12;
	public HolojenLightBlinker _light_13;
	public HolojenLightBlinker _light_14;

	[Header ("--- Lights Section ---")]
	public float frameInterval = 0.24f;
    #endregion

    private void Start()
	{
        cinemaButton.onClick.AddListener(()=> { 
            // While counting down, the dialog shows the last time received by UpdateTime.
            if (timeCounting)
            {
                // show dialog that show remaining time to complete
                GUIManager.instance._watchVideoFinishedView.Open(currentRemainingTime, OnOK);
            }
            else
            {
                GUIManager.instance._watchVideoConfirmView.Open(OnOK);
            }
            ChatRoom.Chat(new ChatEventArgs(ChatType.CinemaBuildingClicked));
        });
    }

    private void StartLighting()
	{
		// The IsInvoking check keeps a repeated availability reply from starting a second
		// repeating Tick, which would double the animation speed.
		if (IsInvoking ("Tick")==false) {
			InvokeRepeating ("Tick",0f,frameInterval);
		}
	}

	private void StopLighting()
	{
		// Tick increments first, so -1 becomes frame 0: the sign rests on play off with no stars
		// and all lights off.
		frameCount = -1;
		Tick();
		if (IsInvoking ("Tick")) {
			CancelInvoke ("Tick");
		}
	}

	private void ShowMutipleOnCinema()
	{
		// The animation is stopped first; otherwise the next Tick would overwrite the MULTIPLE_ON
		// sprite.
		StopLighting();
		_zenonBoard.ChangeBoardStatus(CinemaZenonBoard.BOARD_STATUS.MULTIPLE_ON);
	}
	
    /// <summary>
    /// Cycles through 0..4: from 4, the increment gives 5, which wraps back to 0.
    /// </summary>
    private int frameCount = 0;
	private void Tick()
	{	
		++frameCount;
		if (frameCount > 4) {
			frameCount = 0;
		}

		// The sequence is frame 0 (all off), then 1 and 3 (play on, one star, even lights),
		// alternating with 2 and 4 (play off, two stars, odd lights), before wrapping to 0 again.
		switch (frameCount) 
		{
		case 0:
            // show play off
            _starLights.ActivateLights(0);
            _zenonBoard.ChangeBoardStatus(CinemaZenonBoard.BOARD_STATUS.PLAY_OFF);
            SetLightsStatus(false, false);
            break;
		case 1:
            // show play on
            _starLights.ActivateLights(1);
            _zenonBoard.ChangeBoardStatus(CinemaZenonBoard.BOARD_STATUS.PLAY_ON);
            SetLightsStatus(false, true);
            break;
		case 2:
            // show play off
            _starLights.ActivateLights(2);
            _zenonBoard.ChangeBoardStatus(CinemaZenonBoard.BOARD_STATUS.PLAY_OFF);
            SetLightsStatus(true, false);
            break;
		case 3:
            // show play on
            _starLights.ActivateLights(1);
            _zenonBoard.ChangeBoardStatus(CinemaZenonBoard.BOARD_STATUS.PLAY_ON);
            SetLightsStatus(false, true);
            break;
		case 4:
            // show play off
            _starLights.ActivateLights(2);
            _zenonBoard.ChangeBoardStatus(CinemaZenonBoard.BOARD_STATUS.PLAY_OFF);
            SetLightsStatus(true, false);
            break;
		}
	}

	// odd numbered lights take the first value, even numbered lights the second
	private void SetLightsStatus(bool oddOn, bool evenOn)
	{
		_light_1.ChangeStatus(oddOn);
		_light_2.ChangeStatus(evenOn);
		_light_3.ChangeStatus(oddOn);
		_light_4.ChangeStatus(evenOn);
		_light_5.ChangeStatus(oddOn);
		_light_6.ChangeStatus(evenOn);
		_light_7.ChangeStatus(oddOn);
		_light_8.ChangeStatus(evenOn);
		_light_9.ChangeStatus(oddOn);
		_light_10.ChangeStatus(evenOn);
		_light_11.ChangeStatus(oddOn);
		_light_12.ChangeStatus(evenOn);
		_light_13.ChangeStatus(oddOn);
		_light_14.ChangeStatus(evenOn);
	}

    private void OnOK()
    {
        // The ad is requested only when connected; otherwise an alert opens and the confirm dialog
        // closes.
        InternetConnectionChecker.instance.CkeckInternetConnection((connected) => {
            if (connected)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Request to Play a Video Ad");
                VideoAdManager.instance.Play(result => {
                    // The confirm dialog closes whether or not the video succeeded.
                    GUIManager.instance._watchVideoConfirmView.Close();
                    if (result)
                    {
                        _cinema.VideoWatched();
                        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Video Succeed");
                        // The countdown display and MULTIPLE_ON sign are set at once, before any
                        // CinemaTimeChanged arrives; UpdateTime then skips this switch because
                        // timeCounting is already true.
                        SetTimeCounting(true);
                        ShowMutipleOnCinema();
                        SoundManager.instance.PlaySoundEffect(SoundEffectType.Encouragement);

                    }
                    else
                    {
                        _cinema.NoVideoToWatch();
                        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Video Failed");
                    }
                });
            }
            else
            {
                GUIManager.instance._alertView.Open("NotConnectedToInternet");
                GUIManager.instance._watchVideoConfirmView.Close();
            }
        });
    }

    private void OnGetVideoStatus(bool isAvailable)
	{
        // While a countdown is pending, availability replies are ignored so the lights don't start
        // over the MULTIPLE_ON sign.
        if (_cinema.remainingTime > 0)
        {
            return;
        }

        if (isAvailable)
		{
            StartLighting();
        }
		else
		{
            StopLighting();
        }
	}

    private void UpdateTime(int remainingTime)
    {
        // The end of the countdown restores the name, stops the lights and asks again for a video;
        // the reply comes back through VideoAvailablityStatus and may restart the lights.
        if(remainingTime <= 0)
        {
            SetTimeCounting(false);
            StopLighting();
            VideoAdManager.instance.CheckIfVideoAvailable();
        }
        else
        {
            // Only the first positive time after the countdown was off switches the display; later
            // ticks only refresh the label.
            if (!timeCounting)
            {
                SetTimeCounting(true);
                ShowMutipleOnCinema();
            }
        }

        remainingTimeLabel.SetText(false, Utilities.ConvertToTimeFormat(remainingTime));
        currentRemainingTime = remainingTime;
    }

    private void Init(City cityValue)
	{
        _cinema = cityValue.GetCinemaBuilding();

        // With time still remaining, no check is made; the CinemaTimeChanged events drive the
        // display instead.
        if (_cinema.remainingTime <= 0)
        {
            VideoAdManager.instance.CheckIfVideoAvailable();
        }
	}

    private void SetTimeCounting(bool isEnable)
    {
        remainingTimeLabel.gameObject.SetActive(isEnable);
        timeCounting = isEnable;
        cinemaName.gameObject.SetActive(!isEnable);
        GameManager.instance.cinemaPlaying = isEnable;
    }


    public override void RegisterInChatRoom()
    {
        ChatRoom.Register(this, ChatType.CityLoaded);
        ChatRoom.Register(this, ChatType.CinemaTimeChanged);
        ChatRoom.Register(this, ChatType.VideoAvailablityStatus);
        ChatRoom.Register(this,ChatType.ShowVideoSuccessfullView);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if (receivedArgs.chatType == ChatType.CinemaTimeChanged)
        {
            UpdateTime(receivedArgs.intValue);
        }
        else if (receivedArgs.chatType == ChatType.CityLoaded)
        {
            Init(receivedArgs.cityValue);
        }
        else if (receivedArgs.chatType == ChatType.VideoAvailablityStatus)
            OnGetVideoStatus(receivedArgs.boolValue);
        else if(receivedArgs.chatType == ChatType.ShowVideoSuccessfullView)
        {
            // Opens the same dialog as a click during the countdown, with the time taken from the
            // event, and OK again goes through OnOK.
            GUIManager.instance._watchVideoFinishedView.Open(receivedArgs.intValue,this.OnOK);
        }
    }
}
