/*
 * A selectable avatar cell that reports clicks to a callback, shows a lock overlay until the
 * avatar is owned, and looks up its price once.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using System;

public class AvatarCellView : MonoBehaviour {
	public Image _image;
	[SerializeField]
	private Button _selectButton;
	[SerializeField]
	private GameObject _lockView;

	/// <summary>
	/// The avatar is identified by the name of its image's sprite.
	/// </summary>
	public string avatarName {
		get {
			return _image.sprite.name;
		}
	}
	public bool isLock;
	private Action<AvatarCellView> _callback;

	/// <summary>
	/// -1 marks the price as not yet looked up, so the balance lookup happens on first read only.
	/// </summary>
	private ObscuredInt _price = -1;
	public ObscuredInt price {
		get {
			if (_price == -1) {
				_price = BalanceDataManager.GetShemshCountForAvatarWithName(avatarName);
			}
			return _price;
		}
	}
	void Start () {
		_selectButton.onClick.AddListener(() => {
			Select();
			});
	}

	public void Init(Action<AvatarCellView> callback) {
		_callback = callback;
		// A locked cell is left as it is; only an owned avatar gets the unlocked look here.
		isLock = !UserManager.instance.avatarsManager.OwnAvatar(avatarName);
		if (!isLock) {
			Unlock();
		}
	}

	private void Select() {
		if (_callback != null) {
			_callback(this);
		}
	}

	public void Unlock() {
		isLock = false;
		_image.color = Color.white;
		if (_lockView.activeSelf) {
			_lockView.SetActive(false);
		}
	}
}
