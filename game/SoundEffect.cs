/*
 * Wraps one AudioSource for one-shot playback and tags the last clip with an effect type and
 * owner. Callers can then ask whether a given owner's effect is still playing, or stop it and
 * clear the tags; sounds with no owner count as stoppable.
 */
using UnityEngine;

public class SoundEffect : MonoBehaviour
{
    [SerializeField]
    AudioSource _audioSource;

    SoundEffectType _type;
    GameObject _owner;

    public void Play(AudioClip clip, SoundEffectType type, GameObject owner = null) {
        _type = type;
        _owner = owner;
        _audioSource.PlayOneShot(clip);
    }

    public bool IsPlaying() {
        return _audioSource.isPlaying;
    }

    public bool IsPlayingWantedEffect(SoundEffectType type, GameObject owner) {
        return (_audioSource.isPlaying & _type == type & _owner == owner) ? true : false;
    }

    public void Stop() {
        _audioSource.Stop();

        _type = SoundEffectType.None;
        _owner = null;
    }

    public bool CanStop() {
        return _owner == null ? true : false;
    }
}
