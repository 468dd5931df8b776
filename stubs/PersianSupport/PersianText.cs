// Stand-in for UnityPersianSupport: the PersianText component (a UI Text that shapes Persian text
// itself) and PersianFixer.FixText. Letter joining and right-to-left ordering belong to text
// rendering, which this headless build does not do, so the text is kept unshaped.
// PersianText is declared in the global namespace: several scripts name it with no using directive.
using UnityEngine.UI;

namespace UnityPersianSupport
{
    public static class PersianFixer
    {
        public static string FixText(string str)
        {
            return str;
        }
    }
}

public class PersianText : Text
{
    /// <summary>Shaping on or off for every PersianText; the game sets it when a language loads.</summary>
    public static bool _enablePersianFix;

    public void SetText(string input)
    {
        text = _enablePersianFix ? UnityPersianSupport.PersianFixer.FixText(input) : input;
    }

    public void Clear()
    {
        text = string.Empty;
    }
}
