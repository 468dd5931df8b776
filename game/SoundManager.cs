/*
 * Drives one shared music AudioSource and a fixed pool of SoundEffect slots. The music clip is
 * chosen per BackGroundMusicType, and its mute flag is restored from disk in Awake and saved again
 * on every button change. For an effect request, the enum value selects a clip array and GetAClip
 * draws one clip at random. That clip goes to the first idle slot, or for GochaHappened to the
 * first slot that agrees to stop. Other scripts reach the component through the static instance
 * accessor, which finds it lazily and caches it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the background music and picks a random clip per effect type, sending it to the first free
/// SoundEffect slot.
/// </summary>
public class SoundManager : MonoBehaviour {

    /// <summary>
    /// Awake dereferences this without a check, so it must be assigned in the Inspector before the
    /// component wakes.
    /// </summary>
    [SerializeField]
    Button _muteButton;
    /// <summary>
    /// MuteButtonClicked turns this on exactly when the music is muted; MuteBackgroundMusic leaves
    /// it alone, so the icon can disagree with the source.
    /// </summary>
    [SerializeField]
    GameObject _muteSprite;

    /// <summary>
    /// This single source is shared by the mute logic and ChangeBackGroundMusic, and its mute flag
    /// is the state the button toggles from.
    /// </summary>
    [SerializeField]
    AudioSource _backgroundMusic;

    /// <summary>
    /// Both play and stop scan this array from index 0, so earlier slots are preferred; with zero
    /// slots every effect is silently dropped.
    /// </summary>
    [SerializeField]
    SoundEffect[] _soundEffects;




    //Here is all the clips
    [Header("Here is all the clips")]
    [SerializeField]
    AudioClip backMusicIran;
    /// <summary>
    /// Used only for BackGroundMusicType.Casino, as backMusicIran is only for City_Iran.
    /// </summary>
    [SerializeField]
    AudioClip backMusicCasino;
    /// <summary>
    /// Each array below is the clip pool for one SoundEffectType; leaving one empty makes that type
    /// play nothing.
    /// </summary>
    [SerializeField]
    AudioClip[] horn;
    [SerializeField] AudioClip[] suprise;
    [SerializeField] AudioClip[] upgrade;
    [SerializeField] AudioClip[] clicked;
    [SerializeField] AudioClip[] levelUpX1;
    [SerializeField] AudioClip[] levelUpX10;
    [SerializeField] AudioClip[] levelUpX100;
    [SerializeField] AudioClip[] buyShemsh;
    [SerializeField] AudioClip[] thiefBike;
    [SerializeField] AudioClip[] shobeCount;
    [SerializeField] AudioClip[] buyDiamond;
    [SerializeField] AudioClip[] buyManager;
    [SerializeField] AudioClip[] mineClicked;
    [SerializeField] AudioClip[] leaguePrize;
    [SerializeField] AudioClip[] chartGrowing;
    [SerializeField] AudioClip[] bigExplosion;
    [SerializeField] AudioClip[] alTntExplode;
    [SerializeField] AudioClip[] leagueResult;
    [SerializeField] AudioClip[] gochaHappened;
    [SerializeField] AudioClip[] menuOpen;
    [SerializeField] AudioClip[] menuClose;
    [SerializeField] AudioClip[] spriteRotator;
    [SerializeField] AudioClip[] jaragheMoving;
    [SerializeField] AudioClip[] encouragement;
    [SerializeField] AudioClip[] dynamiteAppear;
    [SerializeField] AudioClip[] smallExplosion;
    [SerializeField] AudioClip[] factoryClicked;
    [SerializeField] AudioClip[] resetDoneDialog;
    [SerializeField] AudioClip[] blowingBalloons;
    [SerializeField] AudioClip[] mentorOutofPaper;
    [SerializeField] AudioClip[] populationAcceptBtn;
    [SerializeField] AudioClip[] shemshGeneratorClick;
    [SerializeField] AudioClip[] defaultButtonClick;
    [SerializeField] AudioClip[] buildFactoryButtonClick;
    [SerializeField] AudioClip[] shopButtonClick;
    [SerializeField] AudioClip[] menuButtonClick;
    [SerializeField] AudioClip[] timeJumpClick;
    [SerializeField] AudioClip[] casinoBack;
    [SerializeField] AudioClip[] casinoPushButton;
    [SerializeField] AudioClip[] casinoTowerBrickPlace;
    [SerializeField] AudioClip[] casinoTowerBrickMiss;
    [SerializeField] AudioClip[] casinoTowerBrickFall;
    [SerializeField] AudioClip[] casinoTowerBrickCrash;
    [SerializeField] AudioClip[] casinoTowerGameOver;
    [SerializeField] AudioClip[] casinoTowerIntro;
    [SerializeField] AudioClip[] casinoWheelOfForRotate;
    [SerializeField] AudioClip[] casinoWheelOfForLoose;
    [SerializeField] AudioClip[] casinoGunShot;
    [SerializeField] AudioClip[] casinoGunCanHit_Big;
    [SerializeField] AudioClip[] casinoGunCanHit_Medium;
    [SerializeField] AudioClip[] casinoGunCanHit_Small;
    [SerializeField] AudioClip[] casinoGunCanHit_Special;
    [SerializeField] AudioClip[] casinoGunIntro;
















	/// <summary>
	/// Filled only by the instance getter, never in Awake, so it stays null until something asks
	/// for it.
	/// </summary>
	static SoundManager _instance;



    /// <summary>
    /// The listener is added before the saved state is restored, and restoring goes through
    /// MuteButtonClicked, so the loaded value is written straight back to disk.
    /// </summary>
    void Awake()
    {
        // Toggles against the source's current mute state, so the button flips whatever was last
        // applied, including a mute set by MuteBackgroundMusic.
        _muteButton.onClick.AddListener(() =>
        {
            // Example: with the source unmuted this passes true, which mutes it, shows the icon
            // and saves "True".
            MuteButtonClicked(!_backgroundMusic.mute);
            // Sent on every click, whether the click mutes or unmutes.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Try To Mute Sound");
        }
        );

        // A missing key defaults to "false", so music starts unmuted; a stored value other than
        // "True" or "False" makes bool.Parse throw here.
        bool mute = bool.Parse(DataAccessManager.LoadStringFromDisk("BackgroundMusicMute", "false"));
        // This also sets the icon, so the icon matches the saved state from the first frame.
        MuteButtonClicked(mute);

    }

    /// <summary>
    /// Applies the mute state to the source and the icon, then saves it so it survives a restart.
    /// </summary>
    void MuteButtonClicked(bool mute)
    {
        // Setting the flag keeps the clip position; playback resumes audibly where it is when
        // unmuted.
        _backgroundMusic.mute = mute;
        _muteSprite.SetActive(mute);

        // bool.ToString gives "True" or "False", which the bool.Parse in Awake reads back. The key
        // is the second argument here, while LoadStringFromDisk takes it first.
        DataAccessManager.SaveStringToDisk(_backgroundMusic.mute.ToString(), "BackgroundMusicMute");
    }

    /// <summary>
    /// Changes only the audio source; the icon and the saved setting stay as they were.
    /// </summary>
    public void MuteBackgroundMusic(bool mute)
    {
        // A later button press toggles from this value and then persists it, so a temporary mute
        // can end up saved.
        _backgroundMusic.mute = mute;
    }

    /// <summary>
    /// Because of the Stop at the top, asking for the type that is already playing restarts its
    /// track from the beginning.
    /// </summary>
    public void ChangeBackGroundMusic(BackGroundMusicType backGroundType)
    {
        // Stopping first means an unlisted type leaves the music silent rather than continuing the
        // old track.
        _backgroundMusic.Stop();

        switch (backGroundType)
        {
            // The clip must be assigned before Play, which starts whatever clip the source holds.
            case BackGroundMusicType.City_Iran: 
                this._backgroundMusic.clip = backMusicIran;
                _backgroundMusic.Play(); 
               break;
            case BackGroundMusicType.Casino:
                this._backgroundMusic.clip = backMusicCasino;
                _backgroundMusic.Play();
                break;
            default:
                break;
        }
    }


    /// <summary>
    /// Stops only the first slot playing this type for this owner; other matching slots keep
    /// playing.
    /// </summary>
    public void StopSoundEffect(SoundEffectType type, GameObject owner)
    {
        // Matching on type and owner is left to each slot's IsPlayingWantedEffect.
        for (int i = 0; i < _soundEffects.Length; ++i)
        {
            if (_soundEffects[i].IsPlayingWantedEffect(type, owner))
            {
                _soundEffects[i].Stop();
                
                // Leaving after the first match means a sound started twice for the same owner
                // needs two calls to silence both.
                break;
            }
        }
    }

    /// <summary>
    /// Does nothing when the type has no clips assigned; with every slot busy the sound is dropped
    /// unless the type allows replacement.
    /// </summary>
    public void PlaySoundEffect(SoundEffectType type, GameObject owner = null)
    {
        // Set true only in the GochaHappened case; every other type just gives up when all slots
        // are busy.
        bool replaceIfNeeded = false;
        AudioClip clip = null;
        // Each case reads one array through GetAClip. A type with no case here falls to default
        // and, like an empty array, leaves clip null.
        switch (type)
        {
            case SoundEffectType.Horn: clip = GetAClip(horn); break;
            case SoundEffectType.Suprise: clip = GetAClip(suprise); break;
            case SoundEffectType.LevelUpX1: clip = GetAClip(levelUpX1); break;
            case SoundEffectType.LevelUpX10: clip = GetAClip(levelUpX10); break;
            case SoundEffectType.LevelUpX100: clip = GetAClip(levelUpX100); break;
            case SoundEffectType.Upgrade: clip = GetAClip(upgrade); break;
            case SoundEffectType.Clicked: clip = GetAClip(clicked); break;
            case SoundEffectType.BuyShemsh: clip = GetAClip(buyShemsh); break;
            case SoundEffectType.ThiefBike: clip = GetAClip(thiefBike); break;
            case SoundEffectType.ShobeCount: clip = GetAClip(shobeCount); break;
            case SoundEffectType.BuyDiamond: clip = GetAClip(buyDiamond); break;
            case SoundEffectType.BuyManager: clip = GetAClip(buyManager); break;
            case SoundEffectType.MineClicked: clip = GetAClip(mineClicked); break;
            case SoundEffectType.LeaguePrize: clip = GetAClip(leaguePrize); break;
            case SoundEffectType.ChartGrowing: clip = GetAClip(chartGrowing); break;
            case SoundEffectType.BigExplosion: clip = GetAClip(bigExplosion); break;
            case SoundEffectType.AlTntExplode: clip = GetAClip(alTntExplode); break;
            case SoundEffectType.LeagueResult: clip = GetAClip(leagueResult); break;
            case SoundEffectType.MenuOpen: clip = GetAClip(menuOpen); break;
            case SoundEffectType.MenuClose: clip = GetAClip(menuClose); break;
            case SoundEffectType.SpriteRotator: clip = GetAClip(spriteRotator); break;
            case SoundEffectType.JaragheMoving: clip = GetAClip(jaragheMoving); break;
            case SoundEffectType.Encouragement: clip = GetAClip(encouragement); break;
            case SoundEffectType.GochaHappened:
                {
                    // Only this type may cut into a busy slot when none is free.
                    replaceIfNeeded = true;
                    clip = GetAClip(gochaHappened);
                    break;
                }    
            case SoundEffectType.DynamiteAppear: clip = GetAClip(dynamiteAppear); break;
            case SoundEffectType.FactoryClicked: clip = GetAClip(factoryClicked); break;
            case SoundEffectType.SmallExplosion: clip = GetAClip(smallExplosion); break;
            case SoundEffectType.ResetDoneDialog: clip = GetAClip(resetDoneDialog); break;
            case SoundEffectType.BlowingBalloons: clip = GetAClip(blowingBalloons); break;
            case SoundEffectType.MentorOutofPaper: clip = GetAClip(mentorOutofPaper); break;
            case SoundEffectType.PopulationAcceptBtn: clip = GetAClip(populationAcceptBtn); break;
            case SoundEffectType.ShemshGeneratorClick: clip = GetAClip(shemshGeneratorClick); break;
            case SoundEffectType.DefaultButton: clip = GetAClip(defaultButtonClick); break;
            case SoundEffectType.BuildFactoryButton: clip = GetAClip(buildFactoryButtonClick); break;
            case SoundEffectType.ShopButtonClick: clip = GetAClip(shopButtonClick); break;
            case SoundEffectType.MenuButtonClick: clip = GetAClip(menuButtonClick); break;
            case SoundEffectType.TimeJumpClick: clip = GetAClip(timeJumpClick); break;
            
            
            
            // The braced casino cases behave exactly like the one-line cases above; the braces
            // only add a scope.
            case SoundEffectType.CasinoBack:
                {
                    clip = GetAClip(casinoBack);
                    break;
                } 
            case SoundEffectType.CasinoPushButton:
                {
                    clip = GetAClip(casinoPushButton);
                    break;
                } 
            case SoundEffectType.CasinoTowerBrickPlace:
                {
                    clip = GetAClip(casinoTowerBrickPlace);
                    break;
                } 
            case SoundEffectType.CasinoTowerBrickMiss:
                {
                    clip = GetAClip(casinoTowerBrickMiss);
                    break;
                } 
            case SoundEffectType.CasinoTowerBrickFall:
                {
                    clip = GetAClip(casinoTowerBrickFall);
                    break;
                }
            case SoundEffectType.CasinoTowerBrickCrash:
                {
                    clip = GetAClip(casinoTowerBrickCrash);
                    break;
                } 
            case SoundEffectType.CasinoTowerGameOver:
                {
                    clip = GetAClip(casinoTowerGameOver);
                    break;
                }
            case SoundEffectType.CasinoTowerIntro:
                {
                    clip = GetAClip(casinoTowerIntro);
                    break;
                }
            case SoundEffectType.CasinoWheelOfForRotate:
                {
                    clip = GetAClip(casinoWheelOfForRotate);
                    break;
                }
            case SoundEffectType.CasinoWheelOfForLoose:
                {
                    clip = GetAClip(casinoWheelOfForLoose);
                    break;
                }
            case SoundEffectType.CasinoGunShot:
                {
                    clip = GetAClip(casinoGunShot);
                    break;
                }
            case SoundEffectType.CasinoGunCanHit_Big:
                {
                    clip = GetAClip(casinoGunCanHit_Big);
                    break;
                }
            case SoundEffectType.CasinoGunCanHit_Medium:
                {
                    clip = GetAClip(casinoGunCanHit_Medium);
                    break;
                }
            case SoundEffectType.CasinoGunCanHit_Small:
                {
                    clip = GetAClip(casinoGunCanHit_Small);
                    break;
                }
            case SoundEffectType.CasinoGunCanHit_Special:
                {
                    clip = GetAClip(casinoGunCanHit_Special);
                    break;
                }
            case SoundEffectType.CasinoGunIntro:
                {
                    clip = GetAClip(casinoGunIntro);
                    break;
                }

            // Redundant with the initializer, but it makes unknown types explicitly produce no
            // sound.
            default: clip = null; break;
        }

        // Returning before the slot scans means no slot is stopped, even for GochaHappened, when
        // there is nothing to play.
        if (clip == null) 
            return;


        bool clipPlayed = false;
        // Example: slots 0 and 1 are playing and slot 2 is idle, so the clip goes to slot 2 and
        // the scan stops.
        for(int i = 0; i < _soundEffects.Length; ++i)
        {
            if (!_soundEffects[i].IsPlaying())
            {
               clipPlayed = true;
                // The type and owner are handed to the slot so that StopSoundEffect can later find
                // this sound.
                _soundEffects[i].Play(clip, type, owner);
                break;
            }
        }

        // Takes the first slot that reports it can be stopped. If none can, the effect is not
        // played.
        if (!clipPlayed && replaceIfNeeded == true)
        {
            // The loop condition checks clipPlayed, so at most one slot is replaced even if
            // several could stop.
            int i = 0;
            while (clipPlayed != true && i < _soundEffects.Length)
            {
                // The slot itself decides whether it may be interrupted.
                if(_soundEffects[i].CanStop() == true )
                {
                    // The slot is stopped before being reused for the new clip.
                    _soundEffects[i].Stop();
                    _soundEffects[i].Play(clip, type, owner);
                    clipPlayed = true;
                }
                ++i;
            }
        }

    }


    /// <summary>
    /// Picks uniformly: the int Random.Range excludes its upper bound, so 3 clips give an index of
    /// 0, 1 or 2. Returns null for an empty array.
    /// </summary>
    AudioClip GetAClip(AudioClip[] clips)
    {
        // The Length check stops Random.Range(0, 0) from producing an index into an empty array.
        return clips.Length > 0 ? clips[Random.Range(0, clips.Length)] : null;
    }



    #region Accsessor

    /// <summary>
    /// Found lazily once and cached; returns null when no SoundManager is in the scene.
    /// </summary>
    public static SoundManager instance
    {
        get
        {
            // Unity's overloaded == treats a destroyed SoundManager as null, so after a scene
            // unload the next access searches again instead of returning the dead object.
            if (_instance == null)
            {
                // The scene search runs only while the cache is empty; later calls return the
                // cached reference without searching.
                _instance = FindObjectOfType<SoundManager>();
            }
            return _instance;
        }
    }

    #endregion
}
