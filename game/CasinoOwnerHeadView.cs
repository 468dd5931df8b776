/*
 * Each click of the head button plays a half-second iTween punch-scale wobble on the target
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

public class CasinoOwnerHeadView : MonoBehaviour
{
    [SerializeField]
    private Button headButton;
    [SerializeField]
    private GameObject targetObj;

    void Start ()
    {
        headButton.onClick.AddListener(() => { Clicked(); });
    }

    private void Clicked()
    {
        iTween.PunchScale(targetObj, new Vector3(0.35f, 0.15f, 0), 0.5f);
    }
}
