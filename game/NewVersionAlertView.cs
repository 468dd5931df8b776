/*
 * Shows an alert with a localized message and an action button. When the forceAlert flag is set,
 * Close does nothing, and only ForceClose can dismiss it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NewVersionAlertView : BaseWindow
{
	[SerializeField] private TextLocalization _label;
	[SerializeField] private Button _button;

	private bool forceAlert;
	private Action _clickAction;

	private void Start()
	{
		_button.onClick.AddListener(() =>
		{
			// The click action is whatever the last Open passed and may be null; the button does
			// not close the window itself.
			if (_clickAction != null) _clickAction();
		});
	}
	
	public void Open(string textKey, bool forceAlert, Action clickAction = null)
	{
		base.Open();
		this.forceAlert = forceAlert;
		this._clickAction = clickAction;
		_label.SetText(true,textKey);
	}

	public override void Close()
	{
		if (!forceAlert) base.Close();
	}

	public void ForceClose()
	{
		forceAlert = false;
		Close();
	}
}
