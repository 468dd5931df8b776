using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Scrolls a row of cans sideways every frame. LEFT maps to a negative speed and RIGHT to a
/// positive one.
/// </summary>
public class CanRowView : MonoBehaviour
{
    [SerializeField]
    private float speed;
    [SerializeField]
    private HorizontalDirection direction;

    [SerializeField]
    private RectTransform cansRow;

    private bool isWorking;

    void Start()
    {
        Begin();
    }

    public void Begin()
    {
        isWorking = true;
    }

    void Update()
    {
        if (!isWorking)
                return;

        cansRow.Translate(speed * Time.deltaTime * (direction == HorizontalDirection.LEFT ? -1 : 1), 0, 0);
    }
    
    /// <summary>
    /// Called by CanView through SendMessageUpwards when a can hits the wall. The can is moved to
    /// the last child (the first when the row moves RIGHT) so it re-enters at the far end of the
    /// layout.
    /// </summary>
    private void ChangeCanIndex(GameObject can)
    {
        print(can.name);
        can.GetComponent<LayoutElement>().ignoreLayout = true;
        can.transform.SetSiblingIndex(direction == HorizontalDirection.LEFT ? cansRow.transform.childCount - 1 : 0);
        can.GetComponent<LayoutElement>().ignoreLayout = false;
    }

    IEnumerator MoveCanToRowEnd(GameObject can)
    {
        cansRow.pivot = new Vector2(1, 0.5f);
        can.SetActive(false);
        yield return new WaitForFixedUpdate();
        cansRow.pivot = new Vector2(0, 0.5f);
        can.transform.SetSiblingIndex(cansRow.transform.childCount - 1);
        can.SetActive(true);
    }

    private enum HorizontalDirection
    {
        LEFT,
        RIGHT
    }
}
