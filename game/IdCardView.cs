/*
 * Shows an animated ID card with a city name, population, player name and avatar. Open stores the
 * info. Non-null info activates the card and starts a coroutine that plays the appear animation
 * and fills the fields at the end of the frame; null info plays the dismiss animation.
 * DisappearFinished deactivates the object. In Persian, Start mirrors the layout to right
 * alignment.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class IdCardView : BaseView
{
    // UI.
    [SerializeField] protected Image _playerAvatar;
    [SerializeField] protected MoneyView _populationLabel;
    [SerializeField] protected InputField _playerName;
    [SerializeField] protected InputField _cityName;
    [SerializeField] protected Animation _anim;

    [SerializeField] private GameObject _titlesHelperPos;
    [SerializeField] private Text[] _txtTitles;
    [SerializeField] private GameObject _fieldsHelperPos;
    [SerializeField] private InputField[] _inpFields;
    [SerializeField] private Text[] _txtFieldsTexts;

    [SerializeField] private GameObject _populationHelperPos;
    [SerializeField] private GameObject _population;

    // Others.
    private IdCardInfo _info;

    #region Initialization...
    void Start()
    {
        // For Persian, each title and field is pivoted on its right edge and moved to its helper's
        // x position while keeping its own y. The population object is moved the same way.
        if (GameManager.instance.defualtLanguage == LocalizationManager.Languages.fa)
        {
            for (int i=0; i<_txtTitles.Length; i++)
            {
                _txtTitles[i].alignment = TextAnchor.MiddleRight;
                RectTransform titleTransform = (RectTransform)_txtTitles[i].transform;
                titleTransform.pivot = new Vector2(1f, titleTransform.pivot.y);
                titleTransform.anchoredPosition = new Vector2(((RectTransform)_titlesHelperPos.transform).anchoredPosition.x, titleTransform.anchoredPosition.y);
            }

            for (int i=0; i<_inpFields.Length; i++)
            {
                RectTransform fieldTransform = (RectTransform)_inpFields[i].transform;
                fieldTransform.pivot = new Vector2(1f, fieldTransform.pivot.y);
                fieldTransform.anchoredPosition = new Vector2(((RectTransform)_fieldsHelperPos.transform).anchoredPosition.x, fieldTransform.anchoredPosition.y);
            }

            for (int i=0; i<_txtFieldsTexts.Length; i++)
            {
                _txtFieldsTexts[i].alignment = TextAnchor.MiddleRight;
            }

            ((RectTransform)_population.transform).anchoredPosition = new Vector2(((RectTransform)_populationHelperPos.transform).anchoredPosition.x, ((RectTransform)_population.transform).anchoredPosition.y);
        }
    }

    public void Open(IdCardInfo info)
    {
        _info = info;
        UpdateView();
    }

    private void UpdateView()
    {
        if (_info != null)
        {
            gameObject.SetActive(true);
            // Activation comes first because Unity cannot start a coroutine on an inactive object.
            StartCoroutine("LateUpdateView");
        }
        else
        {
            _anim.Play("ID_Card_Dismiss");
        }
    }
    #endregion

    #region Utility
    public void DisappearFinished()
    {
        gameObject.SetActive(false);
    }

    public virtual void Close()
    {
        _anim.Play("ID_Card_Dismiss");
    }

    public void ForceClose()
    {
        if (gameObject.activeSelf)
        {
            _anim.Play("ID_Card_Dismiss");
            // Jumping to 95% of the dismiss clip finishes it almost at once; this only happens
            // when the card is active.
            _anim["ID_Card_Dismiss"].normalizedTime = 0.95f;
        }
    }

    // Fix for Unity bug of "Animator.Rebind()"
    private IEnumerator LateUpdateView()
    {
        // Playing and filling wait until the end of the current frame.
        yield return new WaitForEndOfFrame();

        _anim.Play("ID_Card_Appear");
        _cityName.text = _info.cityName;
        _populationLabel.SetValue(_info.population);

        // A null or empty player name clears the field.
        if (!string.IsNullOrEmpty(_info.playerName))
        {
            _playerName.text = _info.playerName;
        }
        else
        {
            _playerName.text = string.Empty;
        }

        _playerAvatar.sprite = SpriteProvider.instance.GetAvatarIconWithName(_info.avatarName);
    }
    #endregion

    /// <summary>
    /// Data for one card; population is a double passed to MoneyView.SetValue.
    /// </summary>
    public class IdCardInfo
    {
        public string cityName;
        public string avatarName;
        public string playerName;
        public double population;
    }
}
