/*
 * Avatar picker window. Open binds each cell so clicks report back, preselects the cell whose name
 * matches the current user's avatar, and shows it. A click updates the preview, name and
 * buy/select buttons. Buying goes through the avatars manager; its success callback unlocks the
 * cell and refreshes the view. Selecting passes the chosen cell's sprite to the callback given to
 * Open and closes the window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Avatar shop view.
/// </summary>
public class AvatarShopView : BaseWindow
{
    #region Internal Fields

    [SerializeField]
    private GridLayoutGroup _grid;
    [SerializeField]
    private AvatarCellView[] _avatars;

    /// <summary>
    /// The _price label.
    /// </summary>
    [SerializeField]
    private TextLocalization _priceLabel;

    /// <summary>
    /// The avatar image.
    /// </summary>
    [SerializeField]
    private Image _avatarImage;

    /// <summary>
    /// The _buy avatar button.
    /// </summary>
    [SerializeField]
    private Button _buyAvatar;

    /// <summary>
    /// Confirm button.
    /// </summary>
    [SerializeField]
    private Button _selectButton;

    /// <summary>
    /// The _avatar name label.
    /// </summary>
    [SerializeField]
    private TextLocalization _avatarNameLabel;

    /// <summary>
    /// The on avatar selected.
    /// </summary>
    private Action<Sprite> onAvatarSelected;

    AvatarCellView _selectedAvatar;

    #endregion

    #region Internal Methods

    void Start()
    {
        _buyAvatar.onClick.AddListener(() => BuyAvatar());
        _selectButton.onClick.AddListener(() => ChooseAvatar());
    }

    /// <summary>
    /// Open the specified avatarSelectedCallback.
    /// </summary>
    /// <param name="avatarSelectedCallback">Avatar selected callback.</param>
    public void Open(Action<Sprite> avatarSelectedCallback)
    {
        base.Open();

        foreach (var avatarCell in _avatars)
        {
            // Cells are re-initialised on every Open, so a click on any cell reaches SelectAvatar
            // through AvatarSelected.
            avatarCell.Init(AvatarSelected);
        }

        // If several cells match, the last one wins. If none match, _selectedAvatar keeps its
        // earlier value, which is null on the first Open, and SelectAvatar then hides both
        // buttons.
        for (int i = 0; i < _avatars.Length; i++)
        {
            if (_avatars[i].avatarName == UserManager.instance.currentUser.avatar_name)
            {
                _selectedAvatar = _avatars[i];
            }
        }

        onAvatarSelected = avatarSelectedCallback;
        SelectAvatar(_selectedAvatar);
        SendOpenEvent();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Selects the avatar.
    /// </summary>
    /// <param name="avatar">Avatar.</param>
    void SelectAvatar(AvatarCellView avatar)
    {
        if (avatar != null)
        {
            _avatarImage.sprite = SpriteProvider.instance.GetAvatarIconWithName(avatar.avatarName);
            _avatarNameLabel.SetText(true, avatar.avatarName);
            _selectedAvatar = avatar;
        }

        // The default avatar shows neither button. Otherwise a locked cell shows only Buy and an
        // unlocked cell shows only Select.
        if (avatar != null && avatar.avatarName != "ID_Card_Avatar_Default")
        {
            _buyAvatar.gameObject.SetActive(avatar.isLock);
            _selectButton.gameObject.SetActive(!avatar.isLock);
            // The format puts the price before the localized gem word, e.g. a price of 50 reads
            // "50" followed by that word.
            _priceLabel.SetText(false, string.Format("{1} {0}", LocalizationManager.instance.GetString("gem"), _selectedAvatar.price));
        }
        else
        {
            _buyAvatar.gameObject.SetActive(false);
            _selectButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Buies the avatar.
    /// </summary>
    void BuyAvatar()
    {
        // The price is converted to int for the purchase. On success the cell is unlocked before
        // SelectAvatar runs again, so the buttons switch from Buy to Select.
        UserManager.instance.avatarsManager.BuyAvatar(_selectedAvatar.avatarName, (int)_selectedAvatar.price, () =>
        {
            _selectedAvatar.Unlock();
            SelectAvatar(_selectedAvatar);
        });
    }

    private void AvatarSelected(AvatarCellView avatarView)
    {
        SelectAvatar(avatarView);
    }

    /// <summary>
    /// Chooses the avatar.
    /// </summary>
    private void ChooseAvatar()
    {
        // The callback is optional; the window closes whether or not one was given.
        if (onAvatarSelected != null)
            onAvatarSelected(_selectedAvatar._image.sprite);
        Close();
    }

    #endregion
}
