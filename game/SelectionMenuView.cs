/*
 * Confirmation dialog: Open sets the message and the callbacks for OK and cancel, either button
 * closes the dialog and then runs its callback, and Close puts the default button labels back.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SelectionMenuView : BaseWindow {

    [SerializeField]
    TextLocalization _label;

    [SerializeField]
    Button _okButton;

    [SerializeField]
    Button _cancelButton;

    [SerializeField]
    TextLocalization _okButtonText;

    [SerializeField]
    TextLocalization _cancelButtonText;

    Action _okAction;
    Action _cancelAction;

    private void Start()
    {
        _okButton.onClick.AddListener(() => 
        {
            OkClicked();
        });
        _cancelButton.onClick.AddListener(() => 
        {
            CancelClicked();
        });
    }

    public void Open(string textKey, string okButtonKey, string cancelButtonKey, bool dismiss, Action okAction,
                     Action cancelAction,params object[] args)
    {
        // Custom labels last only until Close resets them to ok_Button and no_Button.
        _okButtonText.SetText(true, okButtonKey);
        _cancelButtonText.SetText(true, cancelButtonKey);
        Open(textKey, dismiss, okAction, cancelAction, args);
    }

    public void Open(string textKey, bool dismiss, Action okAction, Action cancelAction = null, params object[] args){
        base.Open();
        // dismiss decides whether the window's close button can be used.
        _closeButton.interactable = dismiss;
        if(args.Length > 0)
            _label.SetText(true, textKey, args);
        else
            _label.SetText(true, textKey);
        _okAction = okAction;
        _cancelAction = cancelAction;
    }

    void OkClicked() {
        // Closing before the callback lets the callback open the dialog again without Close
        // undoing its new labels.
        CloseView();
        if (_okAction != null)
            _okAction();
    }

    void CancelClicked() {
        CloseView();
        if (_cancelAction != null)
            _cancelAction();
    }

    void CloseView() {
        Close();
    }

    public override void Close()
    {
        _okButtonText.SetText(true, "ok_Button");
        _cancelButtonText.SetText(true, "no_Button");
        base.Close();
    }
}
