// Part of a stand-in for the Unity engine (UnityEngine): ParticleSystem as plain state; nothing is
// emitted. Play() starts it; it plays for duration seconds of game time (or until Stop() when it
// loops), which is what isPlaying and IsAlive() answer.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool m_Playing;
        float m_StartTime;
        float m_Duration = 5f;
        bool m_Loop;

        public bool isPlaying
        {
            get { return m_Playing && gameObject != null && gameObject.activeInHierarchy && (m_Loop || Time.time - m_StartTime < m_Duration); }
        }

        public void Play()
        {
            if (isPlaying) return;
            m_Playing = true;
            m_StartTime = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        public bool IsAlive()
        {
            return isPlaying;
        }

        /// <summary>Stand-in: how long one play lasts in seconds of game time (Unity's default 5).</summary>
        public float duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }

        /// <summary>Stand-in: a looping system plays until Stop() (default false).</summary>
        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }
    }
}
