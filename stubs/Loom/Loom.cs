// Stand-in for Frankfort.Threading's Loom: StartSingleThread runs work on a real background thread;
// DispatchToMainThread runs the work at once when called on the main thread, otherwise queues it for
// the main thread, which the engine stand-in's frame loop drains (UnityEngine.Engine.FrameHook).
// The queue is emptied when the engine is reset (UnityEngine.Engine.ResetHook).
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Frankfort.Threading
{
    public static class Loom
    {
        private static readonly object queueLock = new object();
        private static readonly List<Action> mainThreadQueue = new List<Action>();
        private static Thread mainThread;

        static Loom()
        {
            // First touched from a worker thread, the main thread is learnt at the next frame.
            Thread current = Thread.CurrentThread;
            if (!current.IsBackground && !current.IsThreadPoolThread)
            {
                mainThread = current;
            }
            Engine.FrameHook += DrainMainThreadQueue;
            Engine.ResetHook += ClearMainThreadQueue;
        }

        public static Thread StartSingleThread(Action targetMethod)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    targetMethod();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        public static void DispatchToMainThread(Action dispatchCall)
        {
            if (Thread.CurrentThread == mainThread)
            {
                if (dispatchCall != null)
                {
                    dispatchCall();
                }
                return;
            }
            lock (queueLock)
            {
                mainThreadQueue.Add(dispatchCall);
            }
        }

        private static void DrainMainThreadQueue()
        {
            // The thread that runs the frames is the main thread.
            mainThread = Thread.CurrentThread;
            Action[] pending;
            lock (queueLock)
            {
                if (mainThreadQueue.Count == 0)
                {
                    return;
                }
                pending = mainThreadQueue.ToArray();
                mainThreadQueue.Clear();
            }
            foreach (Action call in pending)
            {
                if (call == null)
                {
                    continue;
                }
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void ClearMainThreadQueue()
        {
            lock (queueLock)
            {
                mainThreadQueue.Clear();
            }
        }
    }
}
