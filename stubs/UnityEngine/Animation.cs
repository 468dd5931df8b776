// Part of a stand-in for the Unity engine (UnityEngine): Animator and the legacy Animation, with no
// curves. They remember the state played, the triggers and bools set, and answer IsName from that.
// The animator controllers and clips are scene data that no file holds; the host's scene code
// declares what the scripts rely on with the stand-in members (AddEvent, AddState, AddExit,
// SetClipLength): the events a clip would send (by name, with the event's argument if it has one,
// at the next frame, as SendMessage with DontRequireReceiver), the state a trigger or bool leads to,
// and where a one-shot state goes next.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Lists of value tuples, not dictionaries: Instantiate copies a stand-in's lists per clone.
        readonly List<(string Key, string Message, object Argument)> m_Events = new List<(string Key, string Message, object Argument)>();
        readonly List<KeyValuePair<string, string>> m_TriggerStates = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, string>> m_BoolStates = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, string>> m_Exits = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, float>> m_ClipLengths = new List<KeyValuePair<string, float>>();
        readonly List<string> m_TrueBools = new List<string>();
        string m_State = "Idle";
        int m_StateSerial;

        public void SetTrigger(string name)
        {
            string state = Find(m_TriggerStates, name) ?? name;
            SendEvents(name, state);
            Enter(state, false);
        }

        public void SetBool(string name, bool value)
        {
            m_TrueBools.Remove(name);
            if (value) m_TrueBools.Add(name);
            string state = Find(m_BoolStates, name + "=" + (value ? "true" : "false"));
            if (state != null) Enter(state, true);
        }

        public void Play(string stateName)
        {
            Enter(stateName, true);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_State);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = new AnimationClip();
            clip.name = m_State;
            clip.length = ClipLength(m_State);
            return new[] { new AnimatorClipInfo(clip) };
        }

        /// <summary>States change when a trigger or bool is set, so an update has nothing left to apply.</summary>
        public void Update(float deltaTime)
        {
        }

        /// <summary>States change at once, never through a transition.</summary>
        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        // ---------------------------------------------------------------- stand-in members

        /// <summary>Stand-in: when the trigger is set or the state entered, message is sent to this
        /// GameObject at the next frame, as the clip's animation event would be, with the event's
        /// argument when it has one.</summary>
        public void AddEvent(string triggerOrState, string message, object argument = null)
        {
            m_Events.Add((triggerOrState, message, argument));
        }

        /// <summary>Stand-in: SetTrigger(trigger) enters state (by default the state named as the trigger).</summary>
        public void AddState(string trigger, string state)
        {
            m_TriggerStates.Add(new KeyValuePair<string, string>(trigger, state));
        }

        /// <summary>Stand-in: SetBool(parameter, value) enters state (by default a bool changes no state).</summary>
        public void AddState(string parameter, bool value, string state)
        {
            m_BoolStates.Add(new KeyValuePair<string, string>(parameter + "=" + (value ? "true" : "false"), state));
        }

        /// <summary>Stand-in: once state has played (its clip length, at least one frame), the
        /// animator moves on to next, as a transition on exit time does.</summary>
        public void AddExit(string state, string next)
        {
            m_Exits.Add(new KeyValuePair<string, string>(state, next));
        }

        /// <summary>Stand-in: the length GetCurrentAnimatorClipInfo reports for the state's clip (default 0).</summary>
        public void SetClipLength(string state, float length)
        {
            m_ClipLengths.Add(new KeyValuePair<string, float>(state, length));
        }

        // ---------------------------------------------------------------- internals

        void Enter(string state, bool sendEvents)
        {
            m_State = state;
            int serial = ++m_StateSerial;
            if (sendEvents) SendEvents(state, null);
            string next = Find(m_Exits, state);
            if (next == null) return;
            float until = Time.time + ClipLength(state);
            Deferred.Add(this, () =>
            {
                if (serial != m_StateSerial) return true;
                if (Time.time < until) return false;
                Enter(next, true);
                return true;
            });
        }

        void SendEvents(string key1, string key2)
        {
            foreach (var e in m_Events)
            {
                if (e.Key != key1 && (key2 == null || e.Key != key2)) continue;
                string message = e.Message;
                object argument = e.Argument;
                Deferred.Add(this, () =>
                {
                    if (!isActiveAndEnabled) return;
                    if (argument == null) gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
                    else gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
                });
            }
        }

        float ClipLength(string state)
        {
            float length = 0f;
            foreach (var c in m_ClipLengths) if (c.Key == state) length = c.Value;
            return length;
        }

        static string Find(List<KeyValuePair<string, string>> list, string key)
        {
            string found = null;
            foreach (var p in list) if (p.Key == key) found = p.Value;
            return found;
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string m_Name;

        internal AnimatorStateInfo(string name)
        {
            m_Name = name;
        }

        /// <summary>True for the state's name, alone or after its layer ("Base Layer.Idle").</summary>
        public bool IsName(string name)
        {
            if (m_Name == null || name == null) return false;
            return name == m_Name || name == "Base Layer." + m_Name;
        }
    }

    public struct AnimatorClipInfo
    {
        readonly AnimationClip m_Clip;

        internal AnimatorClipInfo(AnimationClip clip)
        {
            m_Clip = clip;
        }

        public AnimationClip clip
        {
            get { return m_Clip; }
        }
    }

    /// <summary>The legacy Animation component. Play() plays the default clip, named "" here.</summary>
    public sealed class Animation : Behaviour
    {
        readonly List<KeyValuePair<string, string>> m_Events = new List<KeyValuePair<string, string>>();
        readonly List<AnimationState> m_States = new List<AnimationState>();

        public bool Play()
        {
            return Play("");
        }

        public bool Play(string animation)
        {
            string clip = animation ?? "";
            Deferred.Cancel(this);
            AnimationState s = this[clip];
            s.normalizedTime = 0f;
            foreach (var e in m_Events)
            {
                if (e.Key != clip) continue;
                string message = e.Value;
                Deferred.Add(this, () =>
                {
                    if (isActiveAndEnabled) gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
                });
            }
            return true;
        }

        public void Stop()
        {
            Deferred.Cancel(this);
        }

        public AnimationState this[string name]
        {
            get
            {
                string key = name ?? "";
                foreach (AnimationState s in m_States) if (s.m_Name == key) return s;
                var ns = new AnimationState(key);
                m_States.Add(ns);
                return ns;
            }
        }

        /// <summary>Stand-in: when the clip is played (clip "" for Play()), message is sent to this
        /// GameObject at the next frame, as the clip's animation event would be. Stop() cancels it.</summary>
        public void AddEvent(string clip, string message)
        {
            m_Events.Add(new KeyValuePair<string, string>(clip ?? "", message));
        }
    }

    public sealed class AnimationState
    {
        internal readonly string m_Name;
        float m_NormalizedTime;

        internal AnimationState(string name)
        {
            m_Name = name;
        }

        public float normalizedTime
        {
            get { return m_NormalizedTime; }
            set { m_NormalizedTime = value; }
        }
    }
}
