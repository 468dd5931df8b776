/*
 * Mirrors an input field's text into a PersianText label on every change, and clears the label
 * when the text is null or empty.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InputFixer : MonoBehaviour
{
    [SerializeField] private InputField _input;
    [SerializeField] private PersianText _label;

    void Start()
    {
        _input.onValueChanged.AddListener((string text) => ChangeText(text));
    }

    public void ChangeText(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            _label.Clear();
        }
        else
        {
            _label.SetText(input);
        }
    }
}
