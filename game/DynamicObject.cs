/*
 * A pooled city character or vehicle driven from outside. SetInfo parents it to a floor and stores
 * a click callback, and RemoveFromAction returns it to a pool with its original scale and state
 * None. Setting currentState fires an Animator trigger named after the state. Animation-end
 * reports through AnimationFinished either run the particle-done callback or spawn a gift.
 * Particles play through either a particle animator or a ParticleSystem, whose end Update polls,
 * and GiveGift spawns a gift and clicks it on the next frame.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DynamicObject : BaseView
{
    public enum SoundType { None, Car, AlTnt, ThiefBike }

    #region fields

    [SerializeField] private Animator _animator;

    [SerializeField] private Button _interactBtn;

    [SerializeField] private Transform _mouth;

    [SerializeField] private SpriteRenderer[] _emojies;

    [SerializeField] private float _offsetY;

    [SerializeField] private Animator _particleAnimator;

    [SerializeField] private ParticleSystem _particleSystem;

    [SerializeField] private GameObject _giftSource;

    [SerializeField] private GameObject _giftPrefab;

    [SerializeField] private SoundType _type;

    /// <summary>
    /// Marks the object as placed on a floor rather than waiting in the pool.
    /// </summary>
    private bool _inAction;
    private bool _colorChanged;
    /// <summary>
    /// Set only when PlayParticle starts the ParticleSystem; Update clears it after calling
    /// _OnParticleDone once the system stops.
    /// </summary>
    private bool _checkForParticleSysEnding;
    private State _currentState;
    private GameObject _giftObject;
    /// <summary>
    /// Local scale captured when the object is added to a floor and restored when it returns to the
    /// pool.
    /// </summary>
    private Vector3 _firstScale;
    private Action _onClick;
    /// <summary>
    /// Used by both particle paths: Update runs it for the ParticleSystem, and AnimationFinished
    /// runs it for CarSmoke and Explosion.
    /// </summary>
    private Action _OnParticleDone;
    private SpriteRenderer _giftSprite;
    private SpriteRenderer[] _allSprites;

    #endregion


    #region properties

    /// <summary>
    /// Setting goes through ChangeState, so assigning the current state fires no trigger.
    /// </summary>
    public State currentState
    {
        get
        {
            return _currentState;
        }
        set
        {
            ChangeState(value);
        }
    }

    public bool inAction
    {
        get { return _inAction; }
        set { _inAction = value; }
    }

    public SpriteRenderer[] emojies
    {
        get { return _emojies; }
    }

    public Transform mouth
    {
        get { return _mouth; }
    }

    public float offsetY
    {
        get { return _offsetY; }
    }

    #endregion


    #region overrides

    private void Start()
    {
        _interactBtn.onClick.AddListener(OnInteract);
        // Cached once, so sprites added later are not affected by Appear.
        _allSprites = _animator.GetComponentsInChildren<SpriteRenderer>();
    }

    void Update()
    {
        if (_checkForParticleSysEnding && !_particleSystem.isPlaying)
        {
            if (_OnParticleDone != null)
            {
                _OnParticleDone();
            }
            _checkForParticleSysEnding = false;
        }
    }

    #endregion


    #region event managements

    internal void PlayParticle(Action onParticleDone)
    {
        if (_particleAnimator)
        {
            // The trigger name equals the particle animator's GameObject name, so its controller
            // needs a trigger with that name.
            _particleAnimator.SetTrigger(_particleAnimator.name);
        }
        else if (_particleSystem)
        {
            _particleSystem.Play();
            _checkForParticleSysEnding = true;
        }

        // Stored after starting; Update or AnimationFinished invokes it later.
        _OnParticleDone = onParticleDone;
    }

    private void OnInteract()
    {
        // With no click callback set, taps play no sound either.
        if (_onClick != null)
        {
            switch (_type)
            {
                case SoundType.None: break;
                case SoundType.Car: SoundManager.instance.PlaySoundEffect(SoundEffectType.Horn); break;
                case SoundType.AlTnt: SoundManager.instance.PlaySoundEffect(SoundEffectType.AlTntExplode); break;
                case SoundType.ThiefBike: SoundManager.instance.PlaySoundEffect(SoundEffectType.ThiefBike); break;
            }
            _onClick();
        }
    }

    #endregion


    #region functionality

    public void AddToAction(Transform targetFloor)
    {
        inAction = true;
        transform.SetParent(targetFloor);
        // Recorded after reparenting; SetParent keeps world scale by default, so this is the local
        // scale under the floor.
        _firstScale = transform.localScale;
    }

    internal void SetInfo(Transform targetFloor, Action onClick)
    {
        AddToAction(targetFloor);
        _onClick = onClick;
    }

    public void RemoveFromAction(Transform pool)
    {
        inAction = false;
        transform.localScale = _firstScale;
        transform.SetParent(pool);
        // Pooled objects sit at the pool's origin.
        transform.localPosition = Vector3.zero;

        // Shows again the gift source sprite that MakeGiftPrefab hid, so the object can be reused.
        if (_giftSprite != null)
        {
            _giftSprite.enabled = true;
        }

        // Goes through ChangeState, so a None trigger fires unless the state is already None.
        currentState = State.None;
    }

    // Animations

    private void ChangeState(State newState)
    {
        if (_currentState == newState)
        {
            return;
        }
        _currentState = newState;
        // Animator trigger names must match State names exactly; for example, State.Walk fires
        // "Walk".
        _animator.SetTrigger(_currentState.ToString());
    }

    internal void Appear(bool value)
    {
        foreach (SpriteRenderer sr in _allSprites)
        {
            sr.enabled = value;
        }
    }

    internal void AnimationFinished(State state)
    {
        if (state == State.CarSmoke || state == State.Explosion)
        {
            if (_OnParticleDone != null)
            {
                _OnParticleDone();
            }
        }
        else if (state == State.ThrowGiftAghab || state == State.ThrowGiftJolo)
        {
            MakeGiftPrefab();
            // The thrown gift moves to this object's parent, so it is not carried along when this
            // object is reparented.
            _giftObject.transform.SetParent(transform.parent);
        }
    }

    #endregion


    #region Gift

    private void MakeGiftPrefab()
    {
        // The clone takes the source's world pose and local scale under the same parent, and the
        // source sprite is then hidden so the clone replaces it visually.
        _giftObject = Instantiate(_giftPrefab, _giftSource.transform.position, _giftSource.transform.rotation);
        _giftObject.transform.SetParent(_giftSource.transform.parent);
        _giftObject.transform.localScale = _giftSource.transform.localScale;
        _giftSprite = _giftSource.GetComponent<SpriteRenderer>();
        _giftSprite.enabled = false;
        ChatRoom.Chat(new ChatEventArgs(ChatType.DynamicGiftThrow));
    }

    internal void GiveGift()
    {
        MakeGiftPrefab();
        StartCoroutine(ClickOnGift());
    }

    IEnumerator ClickOnGift()
    {
        // Waiting a frame lets the new DynamicGift run Start, which reads its count and adds the
        // button listener, before OnClick uses the count.
        yield return null;
        _giftObject.GetComponent<DynamicGift>().OnClick();
    }

    #endregion

    #region Types

    /// <summary>
    /// ChangeState uses these member names as Animator trigger names.
    /// </summary>
    public enum State
    {
        None, Walk, Run, Idle,
        Working01, Working02, Working03,
        Tasbih, Tizi, Jaroo, Paresh, Kandan, Parvaz,
        CarSmoke, Explosion, ByBy, Dance,
        WalkGift, ThrowGiftAghab, ThrowGiftJolo,
        TapHit
    }

    #endregion
}
