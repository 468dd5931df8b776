/*
 * Shows a league leaderboard and a "tops" leaderboard from one server response, in a window. Open
 * either shows a spinner while login, first sync or a fetch is pending, or calls UpdateView, which
 * checks login, gem count and connection before TryToGetData asks UserManager for data.
 * DataIsReady deserializes the JSON and draws the league list. SwitchLeaderboards then toggles
 * between the two lists, and both fill a shared pool of RankingItemView rows through CreateAnItem.
 * Chat events drive the one-second countdown, a refresh after data sync and login-state changes,
 * while Close resets every section and marks the window closed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Newtonsoft.Json;

public class RankingView : BaseWindow {

	[SerializeField]
	private TextLocalization _timeRemainingLabel;
	[SerializeField]
	private Transform _view;
	[SerializeField]
	private GameObject _headerObject;
	[SerializeField]
	private GameObject _leagueNode;
	[SerializeField]
	private GameObject _leagueNode_F;
	[SerializeField]
	private GameObject _topsNode;
	[SerializeField]
	private LoadingObject _loadingObject;
	[SerializeField]
	private RankingItemView _rankingItem;
	[SerializeField]
	private TextLocalization _descLabel;

	[SerializeField]
	private TextLocalization _leagueHeader;
	[SerializeField]
	private Image _leagueIcon;
	[SerializeField]
	private Image _rightRebon;
	[SerializeField]
	private Image _leftRebon;
    [SerializeField]
    private GameObject _leftBilbilak;
    [SerializeField]
    private GameObject _rightBilbilak;
    [SerializeField]
	private Button _switchLeaderboards_left;
	[SerializeField]
	private Button _infoButton;
	[SerializeField]
	private Button _switchLeaderboards_right;
	[SerializeField]
	private Button _goToPlayerProfileButton;
	[SerializeField]
	private GameObject _goToPlayerProfile;
	[SerializeField]
	private GameObject _notEnoughGemSection;
	[SerializeField]
	private GameObject _leagueClosedSection;
	[SerializeField]
	private LeagueChestRewardView _FChestView;
	[SerializeField]
	private LeagueChestRewardView _leftChestView;
	[SerializeField]
	private LeagueChestRewardView _rightChestView;

	[SerializeField]
	private ScrollRect _scrollRect;

	[SerializeField]
	private Button _iconButton;
	[SerializeField]
	private Button _fIconButton;
	[SerializeField]
	private LeagueSequenceView _leagueSequenceView;

	/// <summary>
	/// True while the tops list is on screen; DataIsReady resets it to false because it always
	/// draws the league list.
	/// </summary>
	bool isTops = false;
	/// <summary>
	/// Set in Open and cleared in Close; DataIsReady and Synced read it to decide whether to touch
	/// the view.
	/// </summary>
	bool isOpend = false;
	
	/// <summary>
	/// Seconds counted since the last fetched result; -1 until a result arrives, then reset to 0 by
	/// DataIsReady.
	/// </summary>
	double spentTime = -1;

	/// <summary>
	/// Set only in TryToGetData and cleared in both of its callbacks; Open also reads it to keep
	/// the spinner up.
	/// </summary>
	bool fetchingScores = false;

	/// <summary>
	/// Row pool indexed by list position; rows are hidden by CloseView and reused, never destroyed.
	/// </summary>
	private List<RankingItemView> rankingItemsAray;
	
	/// <summary>
	/// Last result whose league was open; Tick checks it for null before use.
	/// </summary>
	LeagueRankingResult leaderboardInfo;
	static Dictionary<string,int> sc;

	protected override void Awake()
    {
        base.Awake();

		_iconButton.onClick.AddListener(()=>{
			OpenLeagueSequence();
		});
		_fIconButton.onClick.AddListener(()=>{
			OpenLeagueSequence();
		});

		_switchLeaderboards_left.onClick.AddListener(()=>{
			SwitchLeaderboards();
		});
		_switchLeaderboards_right.onClick.AddListener(()=>{
			SwitchLeaderboards();
		});
		_infoButton.onClick.AddListener(()=>{
			ShowInfo();
		});
		// The capacity only preallocates; CreateAnItem grows the pool past 50 when a list is
		// longer.
		rankingItemsAray = new List<RankingItemView>(50);
		// Closes this window before opening user settings, then broadcasts the sign-up click.
		_goToPlayerProfileButton.onClick.AddListener(()=>{
			Close();
			GUIManager.instance._userSettingView.Open();
			ChatRoom.Chat(new ChatEventArgs(ChatType.GoToSignUpButtonClicked));
		});
	}

    public override void Open() {
        base.Open();
		isOpend = true;

        GUIManager.instance._headerView.SetHeader("Leaderboard_Header");

		// Any id card opened by clicking a row is force-closed when the window reopens.
		GUIManager.instance._idCardView.ForceClose();

		// While a silent login, first sync or fetch is pending, only the spinner shows; DataSynced
		// later calls UpdateView.
		if (UserManager.instance.tryingToSilentLogin || ((UserManager.instance.currentUser != null && !UserManager.instance.firstSynced) || fetchingScores))
		{
			_loadingObject.StartLoading();
		}
		else
		{
			UpdateView();
			// Only the immediate path sends the open event; the deferred path through Synced calls
			// UpdateView alone.
			this.SendOpenEvent();
		}
	}

	void UpdateView()
    {
        bool isUserLoggedIn = UserManager.instance.currentUser != null;
        if (!isUserLoggedIn)
        {
            _goToPlayerProfile.SetActive(true);
			_loadingObject.StopLoading();
			return;
        }

        _goToPlayerProfile.SetActive(false);

        // Players with no gems are shown the not-enough-gems section and no request is made.
        if (GameManager.instance.gemCount <= 0)
        {
            _notEnoughGemSection.SetActive(true);
            _loadingObject.StopLoading();
            return;
        }
        _notEnoughGemSection.SetActive(false);
        _descLabel.Clear();

        // The check is asynchronous; when offline, the message key goes to _descLabel instead of
        // fetching.
        InternetConnectionChecker.instance.CkeckInternetConnection((bool connected) => {
            if (connected)
            {
                TryToGetData();
            }
            else
            {
                ErrorExcuse("NotConnectedToInternet");
            }
        });
    }

	private void TryToGetData()
	{
        // Guards against overlapping requests; the flag is cleared in both DataIsReady and
        // FailedToGetData.
        if (fetchingScores)
        {
            return;
        }

        // The spinner started here is stopped by DataIsReady or FailedToGetData.
        _loadingObject.StartLoading();
		fetchingScores = true; 
		UserManager.instance.GetLeagueRankData(DataIsReady, FailedToGetData);
	}
	
	private void DataIsReady(string dataString)
    {
        fetchingScores = false;

        // A response arriving after Close is dropped, but fetchingScores is still cleared so the
        // next Open can fetch.
        if (!isOpend)
        {
            return;
        }
        
        // Newtonsoft maps the response string onto LeagueRankingResult.
        LeagueRankingResult result = JsonConvert.DeserializeObject<LeagueRankingResult>(dataString);
        
        _loadingObject.StopLoading();

		// A closed league shows only the closed section and leaves leaderboardInfo at its previous
		// value.
		if(!result.leagueClosed){
			_headerObject.SetActive(true);
			_leagueHeader.gameObject.SetActive(true);
			leaderboardInfo = result;
			spentTime = 0;
			isTops = false;
			ShowLeagueLeaderboard();
		}else{
			_leagueClosedSection.SetActive(true);
		}
    }

	private void OpenLeagueSequence(){
		// leaderboardInfo stays null until the first successful response.
		_leagueSequenceView.Open(leaderboardInfo.rewards);
	}

	/// <summary>
	/// Shared by SwitchLeaderboards and Close: hides all three layout nodes, the timer and every
	/// pooled row.
	/// </summary>
	void CloseView(){
		_leagueNode.SetActive(false);
		_leagueNode_F.SetActive(false);
		_topsNode.SetActive(false);
		
		_timeRemainingLabel.gameObject.SetActive(false);
		
		foreach (var item in rankingItemsAray) {
			item.gameObject.SetActive(false);
		}
	}

	void SwitchLeaderboards(){
		CloseView();

		// Scrolls back to the top, since the pooled rows are refilled with the other list.
		_scrollRect.verticalNormalizedPosition = 1;

		if (isTops)
		{
			ShowLeagueLeaderboard();
		}
		else
		{	
			ShowTopsLeaderboard();
		}
		// isTops is flipped after showing, so it names the list now on screen.
		isTops = !isTops;
	}

	void ShowInfo(){
		GUIManager.instance._alertView.Open("LeagueInfo");
	}

	void ShowLeagueLeaderboard(){
		// Row i shows entry i with its rank status; rows past the list length keep the hidden
		// state CloseView left them in.
		for (int i = 0; i < leaderboardInfo.leagueData.Length; i++)
		{
			CreateAnItem(leaderboardInfo.leagueData[i],true , i);
		}
		
		_switchLeaderboards_left.gameObject.SetActive(false);
        _switchLeaderboards_right.gameObject.SetActive(true);
        _infoButton.gameObject.SetActive(true);

        _leftBilbilak.SetActive(true);
        _rightBilbilak.SetActive(true);

        // leagueType is expected to hold a '#'; IndexOf returns -1 without one and Substring then
        // throws.
        _leagueHeader.SetText(true, leaderboardInfo.leagueType.Substring(0, leaderboardInfo.leagueType.IndexOf('#')));
        _timeRemainingLabel.gameObject.SetActive(true);
		// Subtracting spentTime keeps the countdown current when the list is shown again. Example:
		// timeRemaining 100 after 40 ticks shows 60.
		SetTime(leaderboardInfo.timeRemaining - spentTime);

		// The league name is the text before '#', so "B2#7" gives "B2".
		string leagueName = leaderboardInfo.leagueType.Substring(0, leaderboardInfo.leagueType.IndexOf('#'));
		
		// The first character of leagueType picks the layout: "F" has its own node, the rest share
		// one with a ribbon.
		string leagueType = leaderboardInfo.leagueType[0].ToString();
		if (leagueType == "F")
		{
			_leagueNode_F.SetActive(true);
			_FChestView.SetCategory(leagueName , leagueType, leaderboardInfo.reward);
		}
		else
		{
			_leagueNode.SetActive(true);
			Sprite rebon;

			// A and B use the bronze ribbon, C silver, and D, E and any other letter gold.
			switch (leagueType)
			{
				case "A":
					rebon = SpriteProvider.instance.bronzRebonSprite;
					break;
				case "B":
					rebon = SpriteProvider.instance.bronzRebonSprite;
					break;
				case "C":
					rebon = SpriteProvider.instance.silverRebonSprite;
					break;
				case "D":
					rebon = SpriteProvider.instance.goldRebonSprite;
					break;
				case "E":
					rebon = SpriteProvider.instance.goldRebonSprite;
					break;
				default:
					rebon = SpriteProvider.instance.goldRebonSprite;
					break;
			}

			// Both side chests get the same name, letter and reward.
			_leftChestView.SetCategory(leagueName , leagueType, leaderboardInfo.reward);
			_rightChestView.SetCategory(leagueName , leagueType, leaderboardInfo.reward);
			_leagueIcon.sprite = SpriteProvider.instance.GetLeagueIconWithName(leagueName);
			_rightRebon.sprite = rebon;
			_leftRebon.sprite = rebon;

			// Loops are added on every call, and SwitchLeaderboards calls this each time the
			// league list is shown again.
			LeagueAnimationStart();
		}
	}

	/// <summary>
	/// The icon punches its scale after a 6 s delay, and the two chests rock by +45 and -45 degrees
	/// on z after 3 s; all three loop.
	/// </summary>
	void LeagueAnimationStart(){
		iTween.PunchScale(
			_leagueIcon.gameObject,
			iTween.Hash(
				"amount", Vector3.one * 0.6f,
				"delay", 6f,
				"time", 1.0f,
				"looptype", iTween.LoopType.loop,
				"easetype", iTween.EaseType.easeInOutCubic
			)
		);

		iTween.PunchRotation(
			_rightChestView.gameObject,
			iTween.Hash(
				"z", 45,
				"delay", 3f,
				"time", 1.0f,
				"looptype", iTween.LoopType.loop,
				"easetype", iTween.EaseType.easeInOutCubic
			)
		);

		iTween.PunchRotation(
			_leftChestView.gameObject,
			iTween.Hash(
				"z", -45,
				"delay", 3f,
				"time", 1.0f,
				"looptype", iTween.LoopType.loop,
				"easetype", iTween.EaseType.easeInOutCubic
			)
		);
	}
	
	void ShowTopsLeaderboard(){
		// Tops rows are drawn without rank status, so SetInfo leaves them uncoloured except the
		// player's own row.
		for (int i = 0; i < leaderboardInfo.topData.Length; i++)
		{
			CreateAnItem(leaderboardInfo.topData[i],false,i);
		}

        _leagueHeader.SetText(true, "MostSuccessfulMayor");

        _topsNode.SetActive(true);
        _leftBilbilak.SetActive(false);
        _rightBilbilak.SetActive(false);

        // The arrows swap sides so the left one leads back to the league list; the info button and
        // the timer stay hidden here.
        _switchLeaderboards_left.gameObject.SetActive(true);
        _switchLeaderboards_right.gameObject.SetActive(false);
        _infoButton.gameObject.SetActive(false);
	}

	void Tick()
	{
		// spentTime restarts at 0 with each fetched timeRemaining; each tick takes one more second
		// off. Example: timeRemaining 3600, after three ticks shows 3597.
		if (leaderboardInfo != null)
			SetTime(leaderboardInfo.timeRemaining - (spentTime += 1));
	}

	void Synced()
	{
		// Handled once only; further DataSynced events are ignored after this.
		ChatRoom.UnRegister(this, ChatType.DataSynced);
		// When closed, nothing is drawn now; the next Open finds the sync done and goes straight
		// to UpdateView.
		if (isOpend)
		{
			UpdateView();
		}
	}

	void PlayerRegisterStatusChanged()
	{
		// On logout the sign-up section shows. On login the spinner starts and waits for
		// DataSynced to call UpdateView.
		if(UserManager.instance.currentUser == null)
		{
			_goToPlayerProfile.SetActive(true);
			
			_loadingObject.StopLoading();
		}
		else
		{
			_loadingObject.StartLoading();
		}
	}

	void SetTime(double timeStamp)
	{
		// Negative remaining time is clamped so the countdown stops at zero.
		if (timeStamp < 0)
		{
			timeStamp = 0;
		}
		string restString =  LocalizationManager.instance.GetString("TimeRemaningToResetLeague");
		// The formatted time comes first, then the localized suffix, separated by two spaces.
		_timeRemainingLabel.SetText(false,string.Format("{0}  {1}",Utilities.ConvertToTimeFormat(timeStamp),restString));
	}

	private void FailedToGetData(string exceptionStr)
	{
		_loadingObject.StopLoading();
		fetchingScores = false;
		// The failure text goes to an alert, and leaderboardInfo keeps any earlier result.
		GUIManager.instance._alertView.Open(exceptionStr);
	}

	private void ErrorExcuse(string textKey)
	{
		// The key is localized into _descLabel, which UpdateView and Close clear.
		_descLabel.SetText(true, textKey);
	}

	public override void Close(){
		// Cleared first so a response still in flight is dropped by DataIsReady.
		isOpend = false;

		CloseView();

        GUIManager.instance._headerView.CloseHeader();
		_switchLeaderboards_right.gameObject.SetActive(false);
        _switchLeaderboards_left.gameObject.SetActive(false);
        _leagueHeader.gameObject.SetActive(false);
        _infoButton.gameObject.SetActive(false);
		
		// Resets every section that UpdateView or DataIsReady may have turned on, so the next Open
		// starts blank.
		_notEnoughGemSection.SetActive(false);
		_leagueClosedSection.SetActive(false);
		_goToPlayerProfile.SetActive(false);
		_headerObject.SetActive(false);
		_descLabel.Clear();
		base.Close();
	}

	RankingItemView CreateAnItem(LeagueRankInfo info,bool showRankStatus , int index)
	{
		RankingItemView item;
		
		// Rows are pooled by index: a new one is made only when the pool is shorter than index +
		// 1, otherwise the existing row is reused.
		if (rankingItemsAray.Count < index + 1) {
			item = Instantiate(_rankingItem);
			item.transform.SetParent(_view);
			// Scale is reset after reparenting into the scroll content under _view.
			item.transform.localScale = Vector3.one;
			rankingItemsAray.Add(item);
		}
		else {
			item = rankingItemsAray[index];
			item.gameObject.SetActive(true);
		}
		item.SetInfo(info,showRankStatus);
		return item;
	}

    public override void RegisterInChatRoom() {
        base.RegisterInChatRoom();

        // DataSynced, OneSecTick and playerRegisterStatus feed ReceivedChat, and Synced removes
        // DataSynced after its first use.
        ChatRoom.Register(this, ChatType.DataSynced);
		ChatRoom.Register(this, ChatType.OneSecTick);
		ChatRoom.Register(this, ChatType.playerRegisterStatus);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs) {
        base.ReceivedChat(receivedArgs);

		// Each handled type returns at once, so one event runs at most one handler.
		if (receivedArgs.chatType == ChatType.OneSecTick)
		{
			Tick();
			return;
		}
		if (receivedArgs.chatType == ChatType.playerRegisterStatus)
		{
			PlayerRegisterStatusChanged();
			return;
		}
		if (receivedArgs.chatType == ChatType.DataSynced)
        {
            Synced();
            return;
        }
    }
}
