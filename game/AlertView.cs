/*
 * A window that shows a localized message and runs an optional callback when its button is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class AlertView : BaseWindow {
	[SerializeField]
	private Button _button;
	[SerializeField]
	private TextLocalization _label;

	private Action onClickAction;
	public void Open(string textKey, Action onClick = null) {
		Open();
		onClickAction = onClick;
		_label.SetText(true, textKey);
	}
	void Start () {
		_button.onClick.AddListener(() => {
			if (onClickAction != null) {
				onClickAction();
				// The callback is cleared after it runs, so it fires only once for each Open call.
				onClickAction = null;
			}
			});
	}
}
