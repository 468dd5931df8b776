/*
 * Holds left, right and center arcade views and two navigation buttons. On Start it copies the
 * inspector references into working fields, calls SelectArcade on the center and right arcades,
 * and hooks each button to its side's handler.
 */
using UnityEngine;
using UnityEngine.UI;
public class CasinoArcadeListView : MonoBehaviour
{
    [SerializeField]
    CasinoArcadeView leftArcade;
    [SerializeField]
    CasinoArcadeView rightArcade;
    [SerializeField]
    CasinoArcadeView centerArcade;

    [SerializeField]
    Button leftNavigationButton;

    [SerializeField]
    Button rightNavigationButton;

    /// <summary>
    /// Working references, null until Start copies them from the serialized fields.
    /// </summary>
    CasinoArcadeView _LeftArcade;
    CasinoArcadeView _RightArcade;
    CasinoArcadeView _CenterArcade;

    void Start()
    {
        _LeftArcade = leftArcade;
        _RightArcade = rightArcade;
        _CenterArcade = centerArcade;
        SelectArcade();
        leftNavigationButton.onClick.AddListener(() => SelectLeftArcade());
        rightNavigationButton.onClick.AddListener(() => SelectRightArcade());
    }

    void SelectArcade()
    {
        _CenterArcade.SelectArcade();
        _RightArcade.SelectArcade();
    }
    void SelectRightArcade()
    {
    }
    void SelectLeftArcade()
    {
    }
}
