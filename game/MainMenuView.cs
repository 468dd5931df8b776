/*
 * Drives the slide-out main menu through an Animator bool and links each menu button to a target
 * screen. Open works only in the "Idle" state and Close only in the "Open" state, so clicks during
 * a transition are ignored. While the menu is open it enables the GUI block image and sits on the
 * window stack. Each button closes the menu first, then either opens a GUIManager view or sends a
 * FactoryMenuOpened chat that names the factory menu.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class MainMenuView : BaseWindow 
{
	[SerializeField] private Button _managerButton;
	[SerializeField] private Button _gochaButton;
	[SerializeField] private Button _upgradeButton;
	[SerializeField] private Button _populationButton;
	[SerializeField] private Button _leagueButton;
	[SerializeField] private Button _shopButton;
	[SerializeField] private Animator _anim;
	private bool isOpen;

	protected override void Awake()
	{
		base.Awake();
		_shopButton.onClick.AddListener(() => { ShopClicked(); });
		_gochaButton.onClick.AddListener(() => { GochaClicked(); });
		_leagueButton.onClick.AddListener(() => { LeagueClicked(); });
		_managerButton.onClick.AddListener(() => { ManagerClicked(); });
		_upgradeButton.onClick.AddListener(() => { UpgradeClicked(); });
		_populationButton.onClick.AddListener(() => { PopulationClicked(); });
	}

	public bool IsOpen()
	{
		return isOpen;
	}

	/// <summary>
	/// Returns early unless animator layer 0 is in "Idle", so a second Open before the close
	/// animation ends does nothing and the stack is not pushed twice.
	/// </summary>
	public override void Open()
	{
		if (!_anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
			return;
		GUIManager.instance.blockImage.enabled = true;
		isOpen = true;
		_anim.SetBool("open", isOpen);
		PushToStack();
		SoundManager.instance.PlaySoundEffect(SoundEffectType.MenuOpen);
	}

	/// <summary>
	/// Only works from the "Open" state, which keeps PopFromStack paired with the single
	/// PushToStack from Open.
	/// </summary>
	public override void Close()
	{
		if (!_anim.GetCurrentAnimatorStateInfo(0).IsName("Open"))
			return;
		GUIManager.instance.blockImage.enabled = false;
		isOpen = false;
		_anim.SetBool("open", isOpen);
		PopFromStack();
		SoundManager.instance.PlaySoundEffect(SoundEffectType.MenuClose);
	}

	private void ShopClicked()
	{
		Close();
		GUIManager.instance._gemShopView.Open();
	}

	/// <summary>
	/// Sends no view open request directly; it broadcasts FactoryMenuOpened with ManagersList
	/// through ChatRoom for registered listeners, and logs an analytics design event.
	/// </summary>
	private void ManagerClicked()
	{
		Close();
		ChatEventArgs e = new ChatEventArgs();
		e.chatType = ChatType.FactoryMenuOpened;
		e.selectedMenu = FactorMenu.ManagersList;
		GameAnalytics.NewDesignEvent("View Opened  :  Managers View");
		ChatRoom.Chat(e);
	}

	/// <summary>
	/// Same chat path as ManagerClicked, but selects GochasList.
	/// </summary>
	private void GochaClicked()
	{
		Close();
		ChatEventArgs e = new ChatEventArgs();
		e.chatType = ChatType.FactoryMenuOpened;
		e.selectedMenu = FactorMenu.GochasList;
		GameAnalytics.NewDesignEvent("View Opened  :  Gochas View");
		ChatRoom.Chat(e);

	}

	private void UpgradeClicked()
	{
		Close();
		GUIManager.instance._upgradeView.Open();
	}

	private void PopulationClicked()
	{
		Close();
		GUIManager.instance._resetView.Open();
	}

	private void LeagueClicked()
	{
		Close();
		GUIManager.instance._rankingView.Open();
	}

}
