/*
 * Shows a money amount either as one formatted label or as a split number and unit layout. The
 * choice comes from a static format flag shared by every instance and a boundary value from
 * MonterarySystem. Instances listen for SwitchMoneyClicked chats so they can redraw the last value
 * in the current format. The optional unit, base and multiply fields are null-checked before use.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoneyView : MonoBehaviour, IParticipant
{
	[SerializeField] private CurrencyConverter moneyNumberLabel;
	[SerializeField] private CurrencyConverter moneyUnitLabel;
	[SerializeField] private CurrencyConverter onlyMoneyLabel;
	[SerializeField] private CurrencyConverter onlyMoneyUnit;
	[SerializeField] private Text multiply;
	[SerializeField] private Text baseNumber;

	private double currentValue;
	/// <summary>
	/// Static, so ChangeMoneyFormat flips the format for all MoneyView instances at once; each
	/// instance redraws only when it gets a SwitchMoneyClicked chat.
	/// </summary>
	private static bool showMoneyFormat = true;

	private void Awake()
	{
		RegisterInChatRoom();
	}

	internal static void ChangeMoneyFormat()
	{
		showMoneyFormat = !showMoneyFormat;
	}

	/// <summary>
	/// The split layout is used only when the value is at least the boundary and showMoneyFormat is
	/// false. Values below the boundary always use the single label. The layout is swapped only
	/// when the active label disagrees with the choice.
	/// </summary>
	public void SetValue(double value)
	{
		currentValue = value;
		if (value >= MonterarySystem.boundary && !showMoneyFormat)
		{
			if (onlyMoneyLabel.gameObject.activeSelf)
			{
				ChangeMoneyLabels(true);
			}

			moneyUnitLabel.SetNumber(value);
			moneyNumberLabel.SetNumber(value);
		}
		else
		{
			if (!onlyMoneyLabel.gameObject.activeSelf)
			{
				ChangeMoneyLabels(false);
			}

			onlyMoneyLabel.SetNumber(value);
			if (onlyMoneyUnit != null)
			{
				onlyMoneyUnit.SetNumber(value);
			}
		}
	}

	public void SetColor(Color color)
	{
		moneyNumberLabel.SetColor(color);
		moneyUnitLabel.SetColor(color);
		onlyMoneyLabel.SetColor(color);
		if (onlyMoneyUnit != null) onlyMoneyUnit.SetColor(color);
		if (baseNumber != null) baseNumber.color = color;
		if (multiply != null) multiply.color = color;
	}

	private void ChangeMoneyLabels(bool showSplitLayout)
	{
		onlyMoneyLabel.gameObject.SetActive(!showSplitLayout);
		if (onlyMoneyUnit != null)
		{
			onlyMoneyUnit.gameObject.SetActive(!showSplitLayout);
		}

		moneyUnitLabel.gameObject.SetActive(showSplitLayout);
		moneyNumberLabel.gameObject.SetActive(showSplitLayout);
	}

	#region IParticipant

	public string GetName()
	{
		return "MoneyView";
	}

	public void RegisterInChatRoom()
	{
		ChatRoom.Register(this, ChatType.SwitchMoneyClicked);
	}

	public void ReceivedChat(ChatEventArgs receivedArgs)
	{
		if (receivedArgs.chatType == ChatType.SwitchMoneyClicked)
		{
			// When both labels compare equal to null, as they do once Unity has destroyed them,
			// the instance stops listening instead of touching them.
			if (onlyMoneyLabel == null && moneyUnitLabel == null)
			{
				ChatRoom.UnRegister(this, ChatType.SwitchMoneyClicked);
				return;
			}
			// Sets the layout from the flag first; SetValue then switches it back to the single
			// label if the stored value is below the boundary.
			ChangeMoneyLabels(showMoneyFormat);
			SetValue(currentValue);
		}
	}

	#endregion
}
