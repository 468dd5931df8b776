/*
 * Handles one can. SetIsDead swaps its sprite between the normal and dead lists by colour type and
 * toggles the hit decal. On death it also shows the can's score as text that floats up and fades
 * out, and plays a hit sound chosen by size. The bullet reads Score to award points.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class CasinoGunCan : MonoBehaviour
{
    [SerializeField]
    private Image img,
                  decal;

    [SerializeField]
    private RectTransform rectTr,
                          RctTr_ScoreTextStartPos;

    /// <summary>
    /// Both lists are indexed by the CanType value, so each needs one sprite per type in enum
    /// order, five in all.
    /// </summary>
    [SerializeField]
    private List<Sprite> sprsNormal,
                         sprsDead;

    [SerializeField]
    private CanType canType;

    [SerializeField]
    private CanSize canSize;

    [SerializeField]
    private Text txt_Score;

    [SerializeField]
    private TextLocalization txtloc_Score;

    [SerializeField]
    private ObscuredInt score = 0;

    private bool _isDead = false;

    /// <summary>
    /// Alpha lost and height gained per second: from full alpha the text fades in 2 seconds and
    /// rises 10 units.
    /// </summary>
    private float _scoreAlphaDecSpeed = .5f,
                  _scoreYIncSpeed = 5f;

    private enum CanType
    {
        Red,
        Green,
        Blue,
        Yellow,
        Speical
    }

    private enum CanSize
    {
        Big,
        Medium,
        Small
    }


    public bool IsDead
    {
        get { return _isDead; }
    }

    public RectTransform RectTr
    {
        get { return rectTr; }
    }

    public ObscuredInt Score
    {
        get { return score; }
    }


    public void SetIsDead(bool isDead)
    {
        _isDead = isDead;
        if (_isDead)
        {
            img.sprite = sprsDead[(int)canType];
            txtloc_Score.SetText(false, score.ToString());
            // Resets the score text to its start position and restores full alpha so the float-up
            // restarts on every death.
            txt_Score.rectTransform.anchoredPosition = RctTr_ScoreTextStartPos.anchoredPosition;
            txt_Score.color = new Color(txt_Score.color.r, txt_Score.color.g, txtloc_Score.color.b, 1);
            StartCoroutine(TxtScoreUp());
            switch (canSize)
            {
                case CanSize.Big:
                    SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoGunCanHit_Big);
                    break;
                case CanSize.Medium:
                    SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoGunCanHit_Medium);
                    break;
                case CanSize.Small:
                    // Only small cans check for the special type; special cans of other sizes play
                    // their size's sound.
                    if (canType == CanType.Speical)
                    {
                        SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoGunCanHit_Special);
                    }
                    else
                    {
                        SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoGunCanHit_Small);
                    }
                    break;
                default:
                    break;
            }
        }
        else
        {
            img.sprite = sprsNormal[(int)canType];
        }
        // The decal shows exactly while the can is dead.
        decal.gameObject.SetActive(_isDead);
    }

    private IEnumerator TxtScoreUp()
    {
        // Stops once alpha reaches zero or below; the text keeps its last position until the next
        // death.
        while (txt_Score.color.a > 0)
        {
            txt_Score.color -= new Color(0, 0, 0, _scoreAlphaDecSpeed * Time.deltaTime);
            txt_Score.rectTransform.anchoredPosition += new Vector2(0, _scoreYIncSpeed * Time.deltaTime);
            yield return null;
        }
    }
}
