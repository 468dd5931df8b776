using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reset-password form; the email is taken from the field only when editing ends, so Send uses the
/// last finished entry.
/// </summary>
public class ForgetPasswordView : BaseWindow
{
    // UI
    [SerializeField] private Button _sendButton;
    [SerializeField] private InputField _emailInput;

    [SerializeField] private TextLocalization _label;
    [SerializeField] private TextLocalization _placeholder;
    [SerializeField] private TextLocalization _desc;

    // Others
    private string email;

    #region Initialization
    private void Start()
    {
        _sendButton.onClick.AddListener(() => SendLinkToEmail());
        // Caches the text on end-edit; typing without leaving the field does not update email
        // before Send is pressed.
        _emailInput.onEndEdit.AddListener((string email) => EmailFinished(email));
    }

    // Show
    public override void Open()
    {
        base.Open();

        // UI
        _emailInput.text = email = string.Empty;
        ChangeInteractibility(true);
        // Set on every open so the platform keyboard shows the email layout.
        _emailInput.contentType = InputField.ContentType.EmailAddress;

        _desc.gameObject.SetActive(true);
        _placeholder.SetText(true, "email");
    }
    #endregion

    #region Email
    // Send reset password link to email.
    private void SendLinkToEmail()
    {
        // Check validation.
        if (string.IsNullOrEmpty(email))
        {
            _label.SetText(true, "enterEmail");
            return;
        }
        if (!EmailValidator.IsValidEmail(email))
        {
            _label.SetText(true, "invalidEmail");
            return;
        }

        // Sending the request.
        UserManager.instance.ForgetPassword(email, () => SendSucceed(), (string exceptionStr) => SendFailed(exceptionStr));
        // Input and button stay locked after success until the form is opened again; the failure
        // callback unlocks them.
        ChangeInteractibility(false);
    }

    // Show success label.
    private void SendSucceed()
    {
        _label.SetText(true, "checkEmail");
    }

    // Show failure label.
    private void SendFailed(string exceptionStr)
    {
        // The failure text is passed as a localization key, as the other labels are.
        _label.SetText(true, exceptionStr);
        ChangeInteractibility(true);
    }

    // When typed the email.
    private void EmailFinished(string enteredEmail)
    {
        email = enteredEmail;
    }
    #endregion

    // UI interactibility.
    private void ChangeInteractibility(bool newStatus)
    {
        _emailInput.interactable = newStatus;
        _sendButton.interactable = newStatus;
    }
}
