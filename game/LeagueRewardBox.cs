/*
 * Drives an animated reward chest whose body and door sprites come from a category letter. Appear
 * resets the box to zero scale, stores the prize count and appear callback, and sets the "Appear"
 * trigger. Open stores its callback, sets the "Open" trigger, plays the prize sound and fires
 * fireworks 0.4 s later. OnAppearEnd and OnOpenEnd run the stored callbacks when invoked;
 * OnOpenEnd first sends the Shemsh prize count to Balabaran at the animator's position.
 */
using UnityEngine;
using System;


public class LeagueRewardBox : MonoBehaviour
{
    [SerializeField] private SpriteRenderer _bodyImage;
    [SerializeField] private SpriteRenderer _doorImage;
    [SerializeField] private Animator _animator;
    [SerializeField] GameObject _box;
    [SerializeField] Transform[] _particlePos;
    private Action _onOpenEnd;
    private Action _onAppearEnd;
    private int _shemshPrizeCount;

    internal void Appear(string category, int shemshPrizeCount, Action callback)
    {
        _box.SetActive(true);
        // The box starts at zero scale before the Appear trigger fires.
        _box.transform.localScale = Vector3.zero;
        _shemshPrizeCount = shemshPrizeCount;
        _onAppearEnd = callback;
        _bodyImage.sprite = SpriteProvider.instance.GetLeagueChestBodyIconWithName(category + "_Box");
        _doorImage.sprite = SpriteProvider.instance.GetLeagueChestDoorIconWithName(category + "_Door");
        _animator.SetTrigger("Appear");
    }

    internal void Open(Action callback)
    {
        _onOpenEnd = callback;
        _animator.SetTrigger("Open");
        SoundManager.instance.PlaySoundEffect(SoundEffectType.LeaguePrize);
        // Invoke calls Jaraghe by its string name, so renaming that method silently stops the
        // fireworks.
        Invoke("Jaraghe",0.4f);
    }

    private void OnAppearEnd()
    {
        if (_onAppearEnd != null)
            _onAppearEnd();
    }

    private void OnOpenEnd()
    {
        Balabaran.instance.BoroBala(Balabaran.Type.Shemsh, _animator.transform.position, _shemshPrizeCount,true);
        if (_onOpenEnd != null)
            _onOpenEnd();
    }

    private void Jaraghe()
    {
        // One firework plays at each transform in _particlePos.
        for (int i = 0; i < _particlePos.Length; i++)
        {
            ParticleManager.instance.PlayParticle(ParticleManager.Type.FireWork, _particlePos[i]);
        }        
    }

    /// <summary>
    /// Disapear hides the box, clears the prize count and sets the "None" trigger.
    /// </summary>
    internal void Disapear()
    {
        _box.SetActive(false);
        _shemshPrizeCount = 0;
        _animator.SetTrigger("None");
    }
}
