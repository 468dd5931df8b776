/*
 * Runs a shooting mini-game window in which three rows of cans scroll sideways at random speeds
 * and directions, and each press of the next button fires one bullet from a limited supply. The
 * bullet reports each hit back through AddScore and the end of its flight through
 * SetShootingFinished. After a short pause, Update ends the game once no bullets remain. Enabling
 * the window restarts the round, loads the saved best score and ignores input for a loading
 * period; disabling it passes the final score to the callback given to Play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class CasinoGun : BaseWindow, IMiniGame
{
    /// <summary>
    /// Tag that the bullet's raycast hits are compared against to recognise cans.
    /// </summary>
    public const string TAG__CAN = "CasinoGunCan";
    /// <summary>
    /// Key under which the best score is saved to and loaded from disk as a string.
    /// </summary>
    private const string NAME__BEST_SCORE = "CasinoGunBest";
    /// <summary>
    /// Animator bool parameter that stays true while the shot animation runs.
    /// </summary>
    private const string NAME__SHOT = "Shot";

    public CasinoGunBullet bullet;

    /// <summary>
    /// Speeds are in anchored units per second, and each round picks one speed per row from its
    /// min/max pair. Each DIST value is both the spacing between cans in a row and how far past the
    /// half screen width a can travels before it wraps. AFTER_SHOOTING_MAX_TIME is the pause in
    /// seconds after a bullet stops.
    /// </summary>
    private ObscuredFloat MOVE_SPEED_BIG_MIN = 8 * 10,
                          MOVE_SPEED_BIG_MAX = 12 * 10,
                          MOVE_SPEED_MEDIUM_MIN = 24 * 10,
                          MOVE_SPEED_MEDIUM_MAX = 30 * 10,
                          MOVE_SPEED_SMALL_MIN = 50 * 10,
                          MOVE_SPEED_SMALL_MAX = 60 * 10,
                          DIST_BIG = 25 * 10,
                          DIST_MEDIUM = 33 * 10,
                          DIST_SMALL = 38 * 10,
                          AFTER_SHOOTING_MAX_TIME = 0.1f;

    /// <summary>
    /// Seconds during which both buttons are ignored after each enable.
    /// </summary>
    public ObscuredFloat loadingTime = 2;



    /// <summary>
    /// Direction of each row; true moves its cans toward positive x.
    /// </summary>
    private ObscuredBool _bigIsRight = true,
                         _mediumIsRight = true,
                         _smallIsRight = true;

    public List<CasinoGunCan> bigCans = new List<CasinoGunCan>(),
                          mediumCans = new List<CasinoGunCan>(),
                          smallCans = new List<CasinoGunCan>();

    public Image imgGameOver;

    public Button btnNext,
                   btnFinish;

    public GameObject objLoading,
                       objGun;
    /// <summary>
    /// Cached in Awake from objGun, so that object needs an Animator component.
    /// </summary>
    private Animator _gunAnimator;

    /// <summary>
    /// The number of icons sets the bullets per round, and icons are hidden from the end of the
    /// list as bullets are used.
    /// </summary>
    public List<GameObject> bulletIcons;

    public RectTransform rctTrTitle,
                          rctTr_EnPos_Title,
                          rctTrScoreTitle,
                          rctTr_EnPos_ScoreTitle,
                          rctTrScore,
                          rctTr_EnPos_Score,
                          rctTrHighScoreTitle,
                          rctTr_EnPos_HighScoreTitle,
                          rctTrHighScore,
                          rctTr_EnPos_HighScore,
                          rctTrGameOverScoreTitle,
                          rctTr_EnPos_GameOverScoreTitle,
                          rctTrGameOverScore,
                          rctTr_EnPos_GameOverScore,
                          rctTrGameOverHighScoreTitle,
                          rctTr_EnPos_GameOverHighScoreTitle,
                          rctTrGameOverHighScore,
                          rctTr_EnPos_GameOverHighScore,
                          rctTrBigPos,
                          rctTrMediumPos,
                          rctTrSmallPos,
                          rctTrShootPos;

    public TextLocalization txtlScore,
                             txtlBestScore,
                             txtlGameOverScore,
                             txtlGameOverBestScore;

    /// <summary>
    /// Assigned in Awake; bullets and cans reach the game only through this, so the last awakened
    /// window is the one they talk to.
    /// </summary>
    private static CasinoGun _instance;
    public static CasinoGun Instance { get { return _instance; } }


    /// <summary>
    /// _isShooting is true while a bullet is in flight, and _isAfterShooting covers the pause after
    /// it stops; either one blocks Shoot.
    /// </summary>
    private bool _isShooting = false,
                 _isAfterShooting = false,
                 _isLoading = true,
                 _isOnShotAnim = false;

    private ObscuredInt _score = 0,
                        _bestScore = 0;

    private int _numOfRemainingBullets;

    /// <summary>
    /// _screenHalfWidth is a fixed value in anchored units, not read from the screen.
    /// </summary>
    private float _freezeStepMaxTime = 2f,
                  _screenHalfWidth = 540,
                  _freezeStepTimeCounter,
                  _loadingTimeCounter,
                  _bigCurSpeed,
                  _mediumCurSpeed,
                  _smallCurSpeed,
                  _afterShootingCounter,
                  _gunShotAnimTimeCounter,
                  _gunShotAnimMaxTime = 0.1f;


    private enum GameState
    {
        NotStarted,
        Moving,
        GameOver
    }
    private GameState _curGameState;

    /// <summary>
    /// Set by Play; OnDisable passes the score to _onFinish.
    /// </summary>
    Action<int> _onFinish;
    Action _onCancel;

    protected override void Awake()
    {
        base.Awake();
        _instance = this;
        _gunAnimator = objGun.GetComponent<Animator>();
        // Listeners are added once here, not on every enable, so re-enabling the window does not
        // stack duplicate handlers.
        btnNext.onClick.AddListener(OnClick_BtnGo);
        btnFinish.onClick.AddListener(OnClick_BtnFinish);
    }




    void OnEnable()
    {
        // Each enable resets the loading countdown and starts a fresh round.
        _isLoading = true;
        _loadingTimeCounter = loadingTime;
        objLoading.SetActive(true);
        StartCoroutine(Loading());
        RestartGame();
        // Reads the best score, defaulting to "0" when nothing is stored; Int32.Parse throws on
        // text that is not an integer. SetBestScore also writes the loaded value back and updates
        // the label.
        SetBestScore(Int32.Parse(DataAccessManager.LoadStringFromDisk(NAME__BEST_SCORE, "0")));
        SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoGunIntro);
        SoundManager.instance.MuteBackgroundMusic(true);
    }

    void Start()
    {
        // For English, moves each title and score label to the position of its matching English
        // placeholder transform.
        if (GameManager.instance.defualtLanguage == LocalizationManager.Languages.en)
        {
            rctTrTitle.anchoredPosition = rctTr_EnPos_Title.anchoredPosition;
            rctTrScoreTitle.anchoredPosition = rctTr_EnPos_ScoreTitle.anchoredPosition;
            rctTrScore.anchoredPosition = rctTr_EnPos_Score.anchoredPosition;
            rctTrHighScoreTitle.anchoredPosition = rctTr_EnPos_HighScoreTitle.anchoredPosition;
            rctTrHighScore.anchoredPosition = rctTr_EnPos_HighScore.anchoredPosition;
            rctTrGameOverScoreTitle.anchoredPosition = rctTr_EnPos_GameOverScoreTitle.anchoredPosition;
            rctTrGameOverScore.anchoredPosition = rctTr_EnPos_GameOverScore.anchoredPosition;
            rctTrGameOverHighScoreTitle.anchoredPosition = rctTr_EnPos_GameOverHighScoreTitle.anchoredPosition;
            rctTrGameOverHighScore.anchoredPosition = rctTr_EnPos_GameOverHighScore.anchoredPosition;
        }
    }

    void Update()
    {
        switch (_curGameState)
        {
            case GameState.NotStarted:
                break;
            case GameState.Moving:
                // Cans move only in the Moving state, so they freeze once StartGameOver sets
                // GameOver.
                MoveCansList(bigCans, _bigIsRight, _bigCurSpeed, DIST_BIG);
                MoveCansList(mediumCans, _mediumIsRight, _mediumCurSpeed, DIST_MEDIUM);
                MoveCansList(smallCans, _smallIsRight, _smallCurSpeed, DIST_SMALL);
                break;
            default:
                break;
        }

        // Game over is checked only here, once the pause after a bullet stops has ended, so hits
        // from the last bullet are scored before the round closes.
        if (_isAfterShooting)
        {
            _afterShootingCounter -= Time.deltaTime;
            if (_afterShootingCounter <= 0)
            {
                _isAfterShooting = false;
                if (_numOfRemainingBullets <= 0)
                {
                    StartGameOver();
                }
            }
        }

        if (_isOnShotAnim)
        {
            _gunShotAnimTimeCounter -= Time.deltaTime;
            if (_gunShotAnimTimeCounter <= 0)
            {
                StopShotAnim();
            }
        }
    }

    void OnDisable()
    {
        // The bool cast uses Unity's object check, so a destroyed SoundManager is skipped.
        if ((bool)SoundManager.instance)
        {
            SoundManager.instance.MuteBackgroundMusic(false);
        }
        // The score is reported on every disable, whether or not the round reached game over.
        if (_onFinish != null)
        {
            _onFinish((int)_score);
        }
    }




    /// <summary>
    /// Resets the score, flips a coin for each row's direction, lays the cans out again, revives
    /// them, rerolls speeds, hides the game-over UI and refills the bullets.
    /// </summary>
    private void RestartGame()
    {
        SetScore(0);
        _bigIsRight = UnityEngine.Random.Range(0f, 1f) > 0.5f;
        _mediumIsRight = UnityEngine.Random.Range(0f, 1f) > 0.5f;
        _smallIsRight = UnityEngine.Random.Range(0f, 1f) > 0.5f;
        RelocateCansList(bigCans, rctTrBigPos, _bigIsRight, DIST_BIG);
        RelocateCansList(mediumCans, rctTrMediumPos, _mediumIsRight, DIST_MEDIUM);
        RelocateCansList(smallCans, rctTrSmallPos, _smallIsRight, DIST_SMALL);
        RefreshCansList(bigCans);
        RefreshCansList(mediumCans);
        RefreshCansList(smallCans);
        // Float Random.Range picks within the pair, e.g. a big-row speed between 80 and 120 units
        // per second.
        _bigCurSpeed = UnityEngine.Random.Range(MOVE_SPEED_BIG_MIN, MOVE_SPEED_BIG_MAX);
        _mediumCurSpeed = UnityEngine.Random.Range(MOVE_SPEED_MEDIUM_MIN, MOVE_SPEED_MEDIUM_MAX);
        _smallCurSpeed = UnityEngine.Random.Range(MOVE_SPEED_SMALL_MIN, MOVE_SPEED_SMALL_MAX);

        imgGameOver.gameObject.SetActive(false);
        btnFinish.gameObject.SetActive(false);
        btnNext.interactable = true;
        // Bullet supply equals the number of icons, and all icons are shown again.
        _numOfRemainingBullets = bulletIcons.Count;
        for (int i = 0; i < bulletIcons.Count; i++)
        {
            bulletIcons[i].gameObject.SetActive(true);
        }
        _isAfterShooting = false;
        _afterShootingCounter = AFTER_SHOOTING_MAX_TIME;
        StartMoving();
    }

    /// <summary>
    /// The y of each row comes from its marker transform; only x depends on the index.
    /// </summary>
    private void RelocateCansList(List<CasinoGunCan> cans, RectTransform initPos, bool isRight, float dist)
    {
        float sideCoef = isRight ? 1 : -1;
        for (int i = 0; i < cans.Count; i++)
        {
            RelocateCan(cans[i], initPos.anchoredPosition.y, sideCoef, i, dist);
        }
    }

    /// <summary>
    /// x = sideCoef * (halfWidth + dist - (index + offset) * dist). For a right-moving big row
    /// (540, 250) with the half offset, indexes 0, 1, 2 sit at 665, 415 and 165, half a spacing
    /// inside the wrap line at 790 and 250 apart. Without the offset and with index = count, a can
    /// is placed count spacings behind the wrap line.
    /// </summary>
    private void RelocateCan(CasinoGunCan can, float y, float sideCoef, int index, float dist, bool addBorderOffset = true)
    {
        float addedOffset = addBorderOffset ? 0.5f : 0f;
        can.RectTr.anchoredPosition = new Vector2(sideCoef * (_screenHalfWidth + dist - (index + addedOffset) * dist), y);
    }

    /// <summary>
    /// Revives each can, which restores its normal sprite and hides its decal.
    /// </summary>
    private void RefreshCansList(List<CasinoGunCan> cans)
    {
        for (int i = 0; i < cans.Count; i++)
        {
            cans[i].SetIsDead(false);
        }
    }

    /// <summary>
    /// Moves every can by speed × deltaTime. A can that passes halfWidth + dist on its leading side
    /// is placed count spacings back, so the row loops with its spacing kept. Example: four big
    /// cans moving right wrap past 790 and reappear at 790 − 4 × 250 = −210, one spacing behind the
    /// last can.
    /// </summary>
    private void MoveCansList(List<CasinoGunCan> cans, bool isRight, float moveSpeed, float dist)
    {
        float sideCoef = isRight ? 1 : -1;
        for (int i = 0; i < cans.Count; i++)
        {
            cans[i].RectTr.anchoredPosition += new Vector2(Time.deltaTime * moveSpeed * sideCoef, 0);

            if (isRight && cans[i].RectTr.anchoredPosition.x > _screenHalfWidth + dist || !isRight && cans[i].RectTr.anchoredPosition.x < -(_screenHalfWidth + dist))
            {
                RelocateCan(cans[i], cans[i].RectTr.anchoredPosition.y, sideCoef, cans.Count, dist, false);
            }
        }
    }

    private void StartMoving()
    {
        if (_curGameState == GameState.Moving)
            return;

        _curGameState = GameState.Moving;
    }

    /// <summary>
    /// Fires only when no bullet is in flight, the post-shot pause is over and bullets remain.
    /// </summary>
    private void Shoot()
    {
        if (_isShooting || _isAfterShooting)
            return;

        if (_numOfRemainingBullets <= 0)
            return;

        StartShotAnim();
        SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoGunShot);
        _isShooting = true;
        bullet.Shoot(rctTrShootPos.anchoredPosition);
        _numOfRemainingBullets--;
        // The count, already decremented, indexes the icon to hide; with three icons the first
        // shot hides index 2.
        bulletIcons[_numOfRemainingBullets].gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaving the Moving state stops the cans. The next button is disabled, so only the finish
    /// button remains active.
    /// </summary>
    private void StartGameOver()
    {
        _curGameState = GameState.GameOver;
        txtlGameOverScore.SetText(false, _score.ToString());
        txtlGameOverBestScore.SetText(false, _bestScore.ToString());
        UserManager.instance.SendTowerHighScore("Gun", _score);
        imgGameOver.gameObject.SetActive(true);
        btnFinish.gameObject.SetActive(true);
        btnNext.interactable = false;
        SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoTowerGameOver);
    }

    /// <summary>
    /// Every score change passes through here, so beating the best score saves it at once, not only
    /// at game over.
    /// </summary>
    private void SetScore(int val)
    {
        _score = val;
        txtlScore.SetText(false, _score.ToString());
        if (_score > _bestScore)
        {
            SetBestScore(_score);
        }
    }

    /// <summary>
    /// Saves on every call, including the load in OnEnable.
    /// </summary>
    private void SetBestScore(int val)
    {
        _bestScore = val;
        DataAccessManager.SaveStringToDisk(_bestScore.ToString(), NAME__BEST_SCORE);
        txtlBestScore.SetText(false, _bestScore.ToString());
    }

    private void OnClick_BtnGo()
    {
        // The click sound plays even during loading, before the loading check.
        SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoPushButton);
        if (_isLoading)
            return;
        Shoot();
    }

    private void OnClick_BtnFinish()
    {
        if (_isLoading)
            return;
        Close();
    }

    /// <summary>
    /// The shot animation lasts _gunShotAnimMaxTime seconds and is counted down in Update.
    /// </summary>
    private void StartShotAnim()
    {
        _gunShotAnimTimeCounter = _gunShotAnimMaxTime;
        _isOnShotAnim = true;
        _gunAnimator.SetBool(NAME__SHOT, true);
    }

    private void StopShotAnim()
    {
        _isOnShotAnim = false;
        _gunAnimator.SetBool(NAME__SHOT, false);
    }

    /// <summary>
    /// Called by the bullet once for each can it newly hits.
    /// </summary>
    public void AddScore(int val)
    {
        SetScore(_score + val);
    }

    /// <summary>
    /// Called by the bullet when it leaves range; this starts the pause that Update counts down
    /// before another shot or game over.
    /// </summary>
    public void SetShootingFinished()
    {
        _isShooting = false;
        _isAfterShooting = true;
        _afterShootingCounter = AFTER_SHOOTING_MAX_TIME;
    }
    
    
    /// <summary>
    /// Opens the window, then stores the callbacks; _onFinish later receives the final score on
    /// disable.
    /// </summary>
    public void Play(Action<int> onFinish, Action onCancel)
    {
        Open();
        _onFinish = onFinish;
        _onCancel = onCancel;
    }

    /// <summary>
    /// Counts loadingTime down once per frame, then unlocks the buttons and hides the loading
    /// object.
    /// </summary>
    IEnumerator Loading()
    {
        while (true)
        {
            _loadingTimeCounter -= Time.deltaTime;
            if (_loadingTimeCounter <= 0)
            {
                _isLoading = false;
                objLoading.SetActive(false);
                break;
            }
            yield return null;
        }
    }
}
