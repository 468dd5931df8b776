// Part of a stand-in for the Unity engine (UnityEngine): a queue of stand-in work run at a later
// frame (animation events, Java-side callbacks). Drained from Engine.FrameHook; cleared on Reset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Deferred
    {
        struct Item
        {
            public int frame;
            public Object owner;
            public bool hasOwner;
            public Func<bool> work;
        }

        static readonly List<Item> s_Items = new List<Item>();

        static Deferred()
        {
            Engine.FrameHook += Drain;
            Engine.ResetHook += () => { lock (s_Items) s_Items.Clear(); };
        }

        /// <summary>Runs work at the next frame (never in the frame that queued it). If work
        /// returns false it is tried again a frame later. Dropped when owner is destroyed.</summary>
        public static void Add(Object owner, Func<bool> work)
        {
            lock (s_Items)
                s_Items.Add(new Item { frame = Time.frameCount, owner = owner, hasOwner = !ReferenceEquals(owner, null), work = work });
        }

        public static void Add(Object owner, Action work)
        {
            Add(owner, () => { work(); return true; });
        }

        /// <summary>Drops the queued work of owner.</summary>
        public static void Cancel(Object owner)
        {
            lock (s_Items) s_Items.RemoveAll(i => ReferenceEquals(i.owner, owner));
        }

        static void Drain()
        {
            List<Item> due = new List<Item>();
            lock (s_Items)
            {
                int now = Time.frameCount;
                for (int i = 0; i < s_Items.Count; i++)
                    if (s_Items[i].frame < now) { due.Add(s_Items[i]); s_Items.RemoveAt(i); i--; }
            }
            foreach (Item it in due)
            {
                if (it.hasOwner && it.owner == null) continue;
                bool done = true;
                try { done = it.work(); }
                catch (Exception e) { Engine.ReportException(e, "deferred stand-in call"); }
                if (!done)
                {
                    Item again = it;
                    again.frame = Time.frameCount;
                    lock (s_Items) s_Items.Add(again);
                }
            }
        }
    }
}
