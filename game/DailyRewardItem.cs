/*
 * One day cell of the daily reward window. It shows an ordinal day label and a reward count, and
 * shows either a tick or the count depending on completion. Only the current cell gets an enabled
 * button and a playing animation. Its first click marks it done, restores the scale, removes its
 * listener and reports the cell's helper position to the caller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardItem : MonoBehaviour
{
    [SerializeField] private GameObject tick;
    [SerializeField] private GameObject countSection;
    [SerializeField] private TextLocalization dayNumber;
    [SerializeField] private TextLocalization countOfReward;
    [SerializeField] private Button itemButton;
    [SerializeField] private Animation anim;
    [SerializeField] private Transform helperForShemshPos;

    private Vector3 oldScale;

    public void Init (int day, int count, bool isDone, bool isCurrent, Action<Vector3> onClicked)
    {
        dayNumber.SetText (false, MakeDayString (day));
        // The format puts the count before the localized word, so count 3 gives 3 followed by that
        // word.
        countOfReward.SetText (false, string.Format ("{1} {0}", LocalizationManager.instance.GetString ("DailyReward_RewardCount"), count));

        // The current cell's tick state is set on click instead, so until then it keeps whatever
        // it showed before.
        if (!isCurrent)
        {
            SetDone (isDone);
        }

        if (isCurrent)
        {
            itemButton.interactable = true;

            itemButton.onClick.AddListener (() =>
            {
                SetDone (true);
                anim.Stop ();
                anim.transform.localScale = oldScale;
                // Removing the listeners makes the reward claimable once per Init.
                itemButton.onClick.RemoveAllListeners ();

                if (onClicked != null)
                {
                    onClicked (helperForShemshPos.position);
                }
            });

            // Moves the cell to the end of its parent so it draws above sibling cells while
            // animating.
            transform.SetAsLastSibling ();

            anim.Play ();
            // The click handler restores this scale after stopping the animation.
            oldScale = anim.transform.localScale;
        }
        else
        {
            itemButton.interactable = false;
        }
    }

    private string MakeDayString (int day)
    {
        string dayText = LocalizationManager.instance.GetString ("DailyReward_DayText");
        string ordinal = string.Empty;

        // Days outside 1 to 5 leave the ordinal empty, giving the day text followed by a space.
        switch (day)
        {
            case 1:
                ordinal = LocalizationManager.instance.GetString ("first");
                break;
            case 2:
                ordinal = LocalizationManager.instance.GetString ("second");
                break;
            case 3:
                ordinal = LocalizationManager.instance.GetString ("third");
                break;
            case 4:
                ordinal = LocalizationManager.instance.GetString ("forth");
                break;
            case 5:
                ordinal = LocalizationManager.instance.GetString ("fifth");
                break;
        }

        return string.Format ("{1} {0}", ordinal, dayText);
    }

    public void SetDone (bool done)
    {
        tick.SetActive (done);
        countSection.SetActive (!done);
    }

}
