/*
 * Email entry window that validates the typed address, sends it through UserManager and shows the
 * result in the alert view. The input is locked while a send is pending and unlocked only on
 * failure. Opening clears the field. If the current user already has an email, it shows the
 * verification text with that address filled in.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmailAreaView : BaseWindow
{
    [SerializeField] private InputField _emailInput;
    [SerializeField] private Button _sendEmail;
    [SerializeField] private TextLocalization _desc;

    private string email;

    /// <summary>
    /// Stores the address when editing ends or the field is filled from the account; Send uses that
    /// stored value.
    /// </summary>
    void Start()
    {
        _sendEmail.onClick.AddListener(() => { EmailSent(); });
        _emailInput.onEndEdit.AddListener((string email) => { EmailFinished(email); });
    }

    public override void Open()
    {
        base.Open();
        Clear();
        UpdateView();
    }

    public void UpdateView()
    {
        if (!string.IsNullOrEmpty(UserManager.instance.currentUser.email))
        {
            // An email already on file switches the text to the verification prompt and fills the
            // field and the stored address.
            _desc.SetText(true, "validateEmail");
            email = _emailInput.text = UserManager.instance.currentUser.email;
        }
    }

    private void Clear()
    {
        email = string.Empty;
        _emailInput.text = email;
    }

    private void EmailFinished(string email)
    {
        this.email = email;
    }

    private void EmailSent()
    {
        // Empty and malformed addresses both raise an alert and clear the field without calling
        // UserManager.
        if (string.IsNullOrEmpty(email))
        {
            GUIManager.instance._alertView.Open("enterEmail");
            Clear();
            return;
        }
        else if (!EmailValidator.IsValidEmail(email))
        {
            GUIManager.instance._alertView.Open("invalidEmail");
            Clear();
            return;
        }

        UserManager.instance.SendEmail(email, OnSucceed, OnFailed);
        
        // Locked after the send request. OnSucceed leaves it locked, and OnFailed unlocks and
        // clears it.
        SetInputInteractable(false);
    }

    private void OnSucceed()
    {
        // Success switches to the same verification text that UpdateView shows.
        _desc.SetText(true, "validateEmail");
        GUIManager.instance._alertView.Open("validateEmail");
    }

    private void OnFailed(string exceptionStr)
    {
        GUIManager.instance._alertView.Open(exceptionStr);
        
        SetInputInteractable(true);
        Clear();
    }

    private void SetInputInteractable(bool interactable)
    {
        _sendEmail.interactable = interactable;
        _emailInput.interactable = interactable;
    }
}
