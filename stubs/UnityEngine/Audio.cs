// Part of a stand-in for the Unity engine (UnityEngine): AudioSource as plain state; no sound is
// made. isPlaying is true from Play() until Stop() (clips have no length here); PlayOneShot does not
// set it, as a one-shot does not in Unity.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Playing;
        bool m_Mute;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public bool isPlaying
        {
            get { return m_Playing && isActiveAndEnabled; }
        }

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        public void Play()
        {
            m_Playing = true;
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
