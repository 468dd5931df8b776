/*
 * Player profile card where the player can change avatar, city name (the username field) and real
 * name, and save them to the server. Open snapshots the current user into _info, and UpdateView
 * writes the values into the widgets at the end of the frame through the LateUpdateView coroutine.
 * Edits change only the pending newAvatar, newUsername and newPlayername fields. CheckForChanges
 * shows accept and discard buttons when any of them differs from the snapshot and is not empty.
 * Accepting checks connectivity, asks for confirmation, locks the inputs and calls ChangeUserInfo.
 * Success re-reads the user and redraws, failure unlocks and shows the error; discard and close
 * redraw from the snapshot.
 */
using GameAnalyticsSDK;
using Parse;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayerIdCardView : IdCardView
{
    /// <summary>
    /// Adds two flags the player card needs: email verification controls the email button and the
    /// stamp, and the username-changed flag locks the city-name field.
    /// </summary>
    public class PlayerIdCardInfo : IdCardInfo
    {
        public bool isEmailVerified;
        public bool isUsernameChanged;
    }

    [SerializeField]
    private Button _emailButton;
    [SerializeField]
    private Button _chooseAvatar;
    [SerializeField]
    private Button _acceptChanges;
    [SerializeField]
    private Button _discardChanges;
    [SerializeField]
    private Button _referralBanner;
    [SerializeField]
    private GameObject _StampObject;
    [SerializeField]
    private EmailAreaView _emailAreaView;

    /// <summary>
    /// Gates UpdateView, so a save callback arriving after the card closed does not reactivate it.
    /// </summary>
    private bool isOpen;

    /// <summary>
    /// Pending values compared by CheckForChanges and sent by ApplyChanges. LateUpdateView resets
    /// them to the snapshot values on every redraw.
    /// </summary>
    private string newAvatar;
    private string newUsername;
    private string newPlayername;

    private PlayerIdCardInfo _info;

    private void Start()
    {
        _chooseAvatar.onClick.AddListener(() => SelectNextAvatar());
        _acceptChanges.onClick.AddListener(() => ApplyChanges());
        _discardChanges.onClick.AddListener(() => DiscardChanges());
        // The referral banner is wired only in the Developer target market; in every other market
        // it is hidden.
        if (GameManager.instance._targetMarket == GameManager.TargetMarket.Developer)
        {
            _referralBanner.onClick.AddListener(delegate ()
            {
                ChatRoom.Chat(new ChatEventArgs(ChatType.ReferralSectionClicked));
            });
        }
        else
        {
            _referralBanner.gameObject.SetActive(false);
        }

        // Edits are committed when the field loses focus or submits, not on each keystroke.
        _cityName.onEndEdit.AddListener((string value) => EditUsernameFinished(value));
        _playerName.onEndEdit.AddListener((string value) => EditPlayernameFinished(value));

        _emailButton.onClick.AddListener(delegate {
            _emailAreaView.Open();
        });
    }

    public void Open()
    {
        isOpen = true;

        // Reads UserManager.currentUser directly, so opening the card needs a logged-in user.
        _info = GetIdCardInfo();
        UpdateView();

        GUIManager.instance._headerView.SetHeader("UserSettingPanel");
    }

    private PlayerIdCardInfo GetIdCardInfo()
    {
        return new PlayerIdCardInfo()
        {
            cityName = UserManager.instance.currentUser.username,
            avatarName = UserManager.instance.currentUser.avatar_name,
            playerName = UserManager.instance.currentUser.realName,
            population = GameManager.instance.GetCurrentCityPopulation(),
            isEmailVerified = UserManager.instance.currentUser.isVerified,
            isUsernameChanged = UserManager.instance.currentUser.isUsernameChanged,
        };
    }

    private void UpdateView()
    {
        if (!isOpen)
        {
            return;
        }
        if (_info != null)
        {
            gameObject.SetActive(true);
            // The coroutine is started by its name string, so the method name must match. It fills
            // the widgets only after the current frame has rendered.
            StartCoroutine("LateUpdateView");
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public override void Close()
    {
        // Reverts unsaved edits by redrawing from the snapshot. This must run before isOpen is
        // cleared, since UpdateView does nothing once the card is closed.
        DiscardChanges();
        GUIManager.instance._headerView.CloseHeader();
        isOpen = false;
    }

    private IEnumerator LateUpdateView()
    {
        yield return new WaitForEndOfFrame();

        newUsername = _info.cityName;
        _cityName.text = newUsername;
        // The username can be changed once: after the server marks it changed, the field is
        // read-only.
        _cityName.interactable = !_info.isUsernameChanged;

        _populationLabel.SetValue(_info.population);

        if (!string.IsNullOrEmpty(_info.playerName))
        {
            newPlayername = _info.playerName;
            _playerName.text = newPlayername;
        }
        else
        {
            newPlayername = string.Empty;
            _playerName.text = string.Empty;
        }

        // The email button appears only in the Developer and GooglePlay markets, and only while
        // the email is unverified.
        if (GameManager.instance._targetMarket == GameManager.TargetMarket.Developer || GameManager.instance._targetMarket == GameManager.TargetMarket.GooglePlay)
        {
            _emailButton.gameObject.SetActive(!_info.isEmailVerified);

        }
        else
        {
            _emailButton.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(_info.avatarName))
        {
            if (_info.isEmailVerified)
            {
                _StampObject.SetActive(true);
            }
            _playerAvatar.gameObject.SetActive(true);
            newAvatar = _info.avatarName;
            _playerAvatar.sprite = SpriteProvider.instance.GetAvatarIconWithName(newAvatar);
        }
        else
        {
            newAvatar = string.Empty;
            _StampObject.SetActive(false);
            _playerAvatar.gameObject.SetActive(false);
        }

        CheckForChanges();
    }

    private void SelectNextAvatar()
    {
        GUIManager.instance._avatarShopView.Open((Sprite avatarSprite) =>
        {
            if (!_playerAvatar.gameObject.activeSelf)
            {
                _playerAvatar.gameObject.SetActive(true);
            }
            _playerAvatar.sprite = avatarSprite;
            iTween.PunchScale(_playerAvatar.gameObject, Vector3.one / 3, 0.25f);
            // The sprite's name is what gets saved as the avatar name when changes are applied.
            newAvatar = _playerAvatar.sprite.name;

            CheckForChanges();
        });
    }

    private void EditUsernameFinished(string value)
    {
        newUsername = value;

        CheckForChanges();
    }

    private void EditPlayernameFinished(string value)
    {
        newPlayername = value;

        CheckForChanges();
    }

    private void CheckForChanges()
    {
        bool changed = false;
        // A field counts as changed only if it differs from the snapshot and is not empty.
        // Example: snapshot city "Harbor" edited to "" keeps the buttons hidden, while "Harbor2"
        // shows them.
        if (!newAvatar.Equals(_info.avatarName) && !string.IsNullOrEmpty(newAvatar))
        {
            changed = true;
        }
        if (!newPlayername.Equals(_info.playerName) && !string.IsNullOrEmpty(newPlayername))
        {
            changed = true;
        }
        if (!newUsername.Equals(_info.cityName) && !string.IsNullOrEmpty(newUsername))
        {
            changed = true;
        }

        _acceptChanges.gameObject.SetActive(changed);
        _discardChanges.gameObject.SetActive(changed);
    }

    private void DiscardChanges()
    {
        UpdateView();
    }

    private void ApplyChanges()
    {
        InternetConnectionChecker.instance.CkeckInternetConnection(delegate (bool connected)
        {
            if (connected)
            {
                // The last argument adds an extra warning line only when the username differs from
                // the one on the current user.
                GUIManager.instance._selectionMenuView.Open("SureToSaveInfo", false,
                    delegate ()
                    {
                        // Inputs are locked before the request and unlocked in both
                        // SavedSuccessfully and SaveFailed.
                        ChangeUIInteractivity(false);
                        UserManager.instance.ChangeUserInfo(newUsername, newPlayername, newAvatar, SavedSuccessfully, SaveFailed);
                        // Each changed field logs its own analytics event, compared against the
                        // snapshot taken at Open or after the last save.
                        if (newAvatar != _info.avatarName)
                        {
                            GameAnalytics.NewDesignEvent("User info changed : Avatar");
                        }
                        if (newUsername != _info.cityName)
                        {
                            GameAnalytics.NewDesignEvent("User info changed : Username");
                        }
                        if (newPlayername != _info.playerName)
                        {
                            GameAnalytics.NewDesignEvent("User info changed : Realname");
                        }
                    },
                    null, newUsername != UserManager.instance.currentUser.username ? LocalizationManager.instance.GetString("ChangeUsernameOnce") : string.Empty);
            }
            else
            {
                GUIManager.instance._alertView.Open("NotConnectedToInternet", null);
            }
        });
    }

    private void SavedSuccessfully(ParseUser user)
    {
        // Re-reading after the save makes the redraw and later change checks use the saved values,
        // including a now-set username-changed flag.
        _info = GetIdCardInfo();
        UpdateView();
        ChangeUIInteractivity(true);
    }

    private void SaveFailed(string exception)
    {
        ChangeUIInteractivity(true);
        GUIManager.instance._alertView.Open(exception, null);
    }

    private void ChangeUIInteractivity(bool newStatus)
    {
        // Unlocking still keeps the city field read-only once the username has been changed.
        _cityName.interactable = newStatus && !_info.isUsernameChanged;
        _playerName.interactable = newStatus;
        _chooseAvatar.interactable = newStatus;
        _acceptChanges.interactable = newStatus;
        _discardChanges.interactable = newStatus;
    }
}
