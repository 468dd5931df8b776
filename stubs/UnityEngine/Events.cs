// Part of a stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent with
// runtime listeners only. Listeners run in the order added; Invoke works on a snapshot, so a
// listener may add or remove listeners (its own too) while the event is being invoked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();

        internal void AddDelegate(Delegate d)
        {
            if (d != null) m_Listeners.Add(d);
        }

        internal void RemoveDelegate(Delegate d)
        {
            if (d == null) return;
            int i = m_Listeners.IndexOf(d);
            if (i >= 0) m_Listeners.RemoveAt(i);
        }

        internal Delegate[] Snapshot()
        {
            return m_Listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction call) { AddDelegate(call); }

        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }

        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
