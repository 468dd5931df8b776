/*
 * Lets the player pick a number of gems to buy from a mine with city money. The count is kept in
 * _gemCount and priced through FormulaManager.GemPrice. A purchase goes through the mine building
 * with success and failure callbacks. MoneyChanged decides the cost color, whether buying is
 * possible and the server label, and it reruns on chat events for cheating, busy time checks,
 * money and sync state. A negative game gem count is treated as not ready: the loading spinner is
 * shown until a DataSynced chat arrives. Losing the internet closes the window while it is active.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class MineShopView : BaseWindow
{
	[SerializeField] private TextLocalization _gemCounter;
	[SerializeField] private Button _buyButton;
	[SerializeField] private Button _addButton;
	[SerializeField] private Button _subtractButton;
	[SerializeField] private MoneyView _cost;
	[SerializeField] private Color _normalColor;
	[SerializeField] private Color _notEnoughMoneyColor;
	[SerializeField] private GameObject _uiSection;
	[SerializeField] private LoadingObject _loadingObject;
	[SerializeField] private Text _serverConnectingLabel;
	[SerializeField] private Transform _gemHelperPos;

	/// <summary>
	/// Number of gems chosen, never below zero; it resets to zero on each Open and after a
	/// successful buy.
	/// </summary>
	private int _gemCount;
	/// <summary>
	/// True from sending a buy request until its success or failure callback; it keeps the buy
	/// button disabled in the meantime.
	/// </summary>
	private bool _requesting;
	private double _gemPrice;
	private MineBuilding _mineBuilding;

	private void Start()
	{
		_buyButton.onClick.AddListener(() => { BuyCliked(); });
		_addButton.onClick.AddListener(() => { AddClicked(); });
		_subtractButton.onClick.AddListener(() => { SubtractClicked(); });
		InternetConnectionChecker.instance.OnInternetConnectionChanged += Instance_OnInternetConnectionChanged;
	}

	/// <summary>
	/// Skips the open analytics event and the price update while the game gem count is negative;
	/// DataSynced fills the UI later.
	/// </summary>
	public void Open(MineBuilding mineBuilding)
	{
		base.Open();
		SoundManager.instance.PlaySoundEffect(SoundEffectType.MineClicked);
		_gemCount = 0;
		this._mineBuilding = mineBuilding;

		if (GameManager.instance.gemCount < 0)
		{
			ChangeUIs(false);
		}
		else
		{
			ChangeUIs(true);
			SendOpenEvent();
			UpdateUI();
		}
	}

	private void Instance_OnInternetConnectionChanged(bool connectedToInternet)
	{
		if (!gameObject.activeSelf) return;

		if (!connectedToInternet)
		{
			Close();
		}
	}

	private void ChangeUIs(bool status)
	{
		_uiSection.SetActive(status);
		if (status)
		{
			_loadingObject.StopLoading();
		}
		else
		{
			_loadingObject.StartLoading();
		}
	}

	private void BuyCliked()
	{
		InternetConnectionChecker.instance.CkeckInternetConnection(
			(connected) =>
			{
				if (connected)
				{
					// The cost is computed again here from current values, and the click is
					// silently dropped if no gems are chosen or the city money is short.
					if (_gemCount <= 0) return;

					double gemCost = FormulaManager.GemPrice(GameManager.instance.gemCount, _gemCount);
					if (gemCost > GameManager.instance.GetCurrentCityMoney()) return;
					if (UserManager.instance.currentUser == null)
					{
						FailedToBuyGem("MustSignIn");
						return;
					}

					_requesting = true;
					// Sets _requesting before MoneyChanged so the buy button turns off and the
					// server label appears before the request is sent.
					MoneyChanged();

					GameAnalytics.NewDesignEvent("Request to buy gem", _gemCount);

					_mineBuilding.BuyGem(gemCost, _gemCount, _gemHelperPos.position, () =>
					{
						GemBought();
					}, exception =>
					{
						FailedToBuyGem(exception);
					});
					SoundManager.instance.PlaySoundEffect(SoundEffectType.BuyDiamond);
				}
				else
				{
					GUIManager.instance._alertView.Open("NotConnectedToInternet");
				}
			});
	}

	private void GemBought()
	{
		_requesting = false;
		_gemCount = 0;
		UpdateUI();
	}

	private void FailedToBuyGem(string exception)
	{
		_requesting = false;
		GUIManager.instance._alertView.Open(exception);
		UpdateUI();
	}

	private void AddClicked()
	{
		_gemCount++;
		UpdateUI();
	}

	private void SubtractClicked()
	{
		// Keeps the count at zero or above; at 0, (0 - 1) >= 0 is false, so nothing changes.
		if ((_gemCount - 1) >= 0)
		{
			_gemCount--;
			UpdateUI();
		}
	}

	private void UpdateUI()
	{
		_gemPrice = FormulaManager.GemPrice(GameManager.instance.gemCount, _gemCount);
		_gemCounter.SetText(false,_gemCount.ToString());
		// Shows a cost of 0 for zero gems instead of the formula result. With a zero count the buy
		// button stays off anyway.
		if (_gemCount == 0)
		{
			_cost.SetValue(0);
		}
		else
		{
			_cost.SetValue(_gemPrice);
		}
		MoneyChanged();
	}

	private void MoneyChanged()
	{
		if (_gemPrice <= GameManager.instance.GetCurrentCityMoney())
		{
			_cost.SetColor(_normalColor);
		}
		else
		{
			_cost.SetColor(_notEnoughMoneyColor);
		}

		// Cheating, a busy time check or unsynced data disable buying whatever the price.
		// Otherwise buying needs an affordable price, at least one gem and no request in progress.
		if (UserManager.instance.isCheated ||
			UserManager.instance.isBusyTimeChecking ||
			!UserManager.instance.isSynced)
		{
			_buyButton.interactable = false;
		}
		else
		{
			_buyButton.interactable = (_gemPrice <= GameManager.instance.GetCurrentCityMoney()) && _gemCount > 0 && !_requesting;
		}

		_serverConnectingLabel.gameObject.SetActive(
			UserManager.instance.isBusyTimeChecking ||
			_requesting ||
			!UserManager.instance.isSynced
			);
	}

	/// <summary>
	/// Reached once per registration, because ReceivedChat unregisters DataSynced before calling
	/// it.
	/// </summary>
	private void DataSynced()
	{
		ChangeUIs(true);
		UpdateUI();
	}

	#region IParticipant

	public override void RegisterInChatRoom()
	{
		base.RegisterInChatRoom();
		ChatRoom.Register(this, ChatType.IsCheated);
		ChatRoom.Register(this, ChatType.DataSynced);
		ChatRoom.Register(this, ChatType.MoneyChanged);
		ChatRoom.Register(this, ChatType.SyncStateChanged);
		ChatRoom.Register(this, ChatType.BusyTimeCheacking);
	}

	public override void ReceivedChat(ChatEventArgs receivedArgs)
	{
		base.ReceivedChat(receivedArgs);
		switch (receivedArgs.chatType)
		{
			case ChatType.IsCheated:
			case ChatType.BusyTimeCheacking:
			case ChatType.MoneyChanged:
			case ChatType.SyncStateChanged:
				MoneyChanged();
				break;
			case ChatType.DataSynced:
				ChatRoom.UnRegister(this, ChatType.DataSynced);
				DataSynced();
				break;
		}
	}

	#endregion
}
