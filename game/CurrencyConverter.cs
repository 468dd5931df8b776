/*
 * Formats a number with Utilities.FormatDouble and writes it to either a PersianText or a
 * TextLocalization label on the same object, chosen by the localize flag. The label is looked up
 * lazily, in Awake and before every SetNumber call, and a serialized reference takes priority over
 * GetComponent.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Text))]
public class CurrencyConverter : MonoBehaviour
{
    public enum showType { All, Number, Unit, Zeros }

    [SerializeField]
    private showType _type;

    [SerializeField]
    private TextLocalization _label;

    [SerializeField]
    private PersianText _persianLabel;

    [SerializeField]
    private bool localize;

    [SerializeField] private bool forPopulation;

    void Awake ()
    {
        GetLabel ();
    }

    private void GetLabel ()
    {
        if (localize)
        {
            // Only the label matching the localize mode is resolved; the other may stay null,
            // which SetColor tolerates.
            if (_persianLabel == null)
            {
                _persianLabel = GetComponent<PersianText> ();
            }
        }
        else
        {
            if (_label == null)
            {
                _label = GetComponent<TextLocalization> (); 
            }
        }
    }

    public void SetColor (Color color)
    {
        if (_persianLabel != null)
        {
            _persianLabel.color = color;
        }

        if (_label != null)
        {
            _label.color = color;
        }
    }

    public void SetNumber (double value)
    {
        GetLabel ();

        string formatted = Utilities.FormatDouble (localize, value, _type, forPopulation);

        if (localize)
        {
            _persianLabel.SetText (formatted);
        }
        else
        {
            _label.SetText (false, formatted);
        }
    }
}
