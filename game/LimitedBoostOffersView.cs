/*
 * Builds the limited boost offers panel from a BoostOffersDataSafe and drives its purchase
 * feedback. Init fills the item views and the timer. TryToCheckBuyBoost shows or hides the
 * connecting dialog with a spinner. OnBoostBuySuccessfuly then reuses that same dialog to show the
 * success text and particles until the exit button is pressed. ShowErrorDialog swaps the header
 * and grid for an error panel, and the next Init swaps them back.
 */
using UnityEngine;
using UnityEngine.UI;

public class LimitedBoostOffersView : BaseView
{
	[SerializeField] TextLocalization	_txt_remainingTime		= null;
	[SerializeField] Button				_btn_exitExtraPanel		= null;
	[SerializeField] GameObject			_header					= null;
	[SerializeField] GameObject			_OffersGrid				= null;
	[SerializeField] GameObject			_errorDialog			= null;
	[SerializeField] GameObject			_dialogPanel			= null;
	[SerializeField] ParticleSystem		_particleShershere		= null;
	[SerializeField] LoadingObject		_loadingObject			= null;
	[SerializeField] TextLocalization	_txt_error				= null;
	[SerializeField] TextLocalization	_txt_boostActivated		= null;
	[SerializeField] TextLocalization	_txt_connectingToServer	= null;
	[SerializeField] LimitedBoostItemView[] _items;

	/// <summary>
	/// Fills item views by position and hides any leftover dialog. There must be at least as many
	/// item views as card entries. Item views past the last card keep whatever they showed before.
	/// </summary>
	public void Init(BoostOffersDataSafe boostOffersData)
	{
		SwitchViewBetweenErrorAndNormal(true);
		_dialogPanel.SetActive(false);

		for (var i = 0; i < boostOffersData.boostCardDatasSafe.Length; i++)
		{
			_items[i].SetInfo(boostOffersData.boostCardDatasSafe[i], boostOffersData.onExecute);
		}

		UpdateTime((float)boostOffersData.offersRemainingTimeSafe);
	}

	public void UpdateTime(float remainingTime)
	{
		_txt_remainingTime.SetText(false, Utilities.ConvertToTimeFormat(remainingTime));
	}

	/// <summary>
	/// Matches by the card's index field rather than array position, so the order of _items does
	/// not have to follow the data order.
	/// </summary>
	public void UpdateCardView(BoostCardDataSafe selectedCard, int newCount)
	{
		for (var i = 0; i < _items.Length; i++)
		{
			if (_items[i].index == selectedCard.index)
				_items[i].UpdateCount(newCount);
		}
	}

	/// <summary>
	/// Passing true shows the dialog in its connecting state with the spinner running. Passing
	/// false stops the spinner, hides the dialog and, if an error key is given, opens the alert
	/// view with it.
	/// </summary>
	internal void TryToCheckBuyBoost(bool isTrying, string error = "")
	{
		_txt_boostActivated.gameObject.SetActive(false);
		_txt_connectingToServer.gameObject.SetActive(true);
		if (isTrying)
		{
			_loadingObject.StartLoading();
		}
		else
		{
			_loadingObject.StopLoading();
			if (!string.IsNullOrEmpty(error))
				GUIManager.instance._alertView.Open(error);
		}

		_dialogPanel.SetActive(isTrying);
	}

	internal void ShowErrorDialog(string errorCode, params object[] args)
	{
		SwitchViewBetweenErrorAndNormal(false);
		_txt_error.SetText(true, errorCode, args);
	}

	/// <summary>
	/// Each object is toggled only when its state differs, so calling this twice in the same mode
	/// changes nothing.
	/// </summary>
	private void SwitchViewBetweenErrorAndNormal(bool inNormalMode)
	{
		if (inNormalMode)
		{
			if (!_header.activeSelf)
				_header.SetActive(true);
			if (!_OffersGrid.activeSelf)
				_OffersGrid.SetActive(true);
			if (_errorDialog.activeSelf)
				_errorDialog.SetActive(false);
		}
		else
		{
			if (_header.activeSelf)
				_header.SetActive(false);
			if (_OffersGrid.activeSelf)
				_OffersGrid.SetActive(false);
			if (!_errorDialog.activeSelf)
				_errorDialog.SetActive(true);
		}
	}

	/// <summary>
	/// TryToCheckBuyBoost(false) hides the dialog, and the next call shows it again with the
	/// success text in place of the connecting text. The displayed count is taken from
	/// selectedCard.countSafe.
	/// </summary>
	internal void OnBoostBuySuccessfuly(BoostCardDataSafe selectedCard, int count)
	{
		UpdateCardView(selectedCard, (int)selectedCard.countSafe);
		TryToCheckBuyBoost(false);

		MakeDialogPanelReadyForBoostActivated();
		_particleShershere.Play();
	}

	private void MakeDialogPanelReadyForBoostActivated()
	{
		_dialogPanel.SetActive(true);
		_txt_connectingToServer.gameObject.SetActive(false);
		_txt_boostActivated.gameObject.SetActive(true);
		_txt_boostActivated.SetText(true, "BoostBuySuccessful");
		// The listener removes every listener from the exit button on the first click, so each
		// successful buy adds exactly one close handler, which lives for a single click.
		_btn_exitExtraPanel.onClick.AddListener(() => {
			_particleShershere.Stop();
			_dialogPanel.SetActive(false);
			_btn_exitExtraPanel.onClick.RemoveAllListeners();
		});
	}
}
