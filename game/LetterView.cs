/*
 * Shows one inbox item's title and body, plus a link button when the item has a link title.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityPersianSupport;

public class LetterView : MonoBehaviour
{
    [SerializeField] private PersianText title;
    [SerializeField] private PersianText body;
    [SerializeField] private PersianText linkTitle;
    [SerializeField] private Button linkButton;

    private Action<InboxItem, Vector3> onLinkClicked;

    public void Init(InboxItem item, Action<InboxItem, Vector3> onLinkClicked)
    {
        body.SetText(item.body);
        title.SetText(item.title);

        // An item without a link title hides the link button.
        if (!string.IsNullOrEmpty(item.linkTitle))
        {
            linkTitle.SetText(item.linkTitle);
            this.onLinkClicked = onLinkClicked;
            // Clearing the listeners first keeps a reused view from firing callbacks for earlier
            // items.
            linkButton.onClick.RemoveAllListeners();
            linkButton.onClick.AddListener(() =>
            {
                // The callback gets the item and the button's world position.
                if (onLinkClicked != null)
                    onLinkClicked(item, linkButton.transform.position);
            });
        }
        else
            linkButton.gameObject.SetActive(false);
    }
}
