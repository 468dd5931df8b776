// Stand-in for Frankfort.Threading's Loom: StartSingleThread runs work on a real background thread;
// DispatchToMainThread runs the work at once when called on the main thread, otherwise queues it for
// the main thread, which the engine stand-in's frame loop drains (UnityEngine.Engine.FrameHook).
// The queue is emptied when the engine is reset (UnityEngine.Engine.ResetHook), and work that a
// thread of the run before the reset dispatches later is dropped, as the process it belonged to is gone.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Frankfort.Threading
{
    public static class Loom
    {
        private static readonly object queueLock = new object();
        private static readonly List<KeyValuePair<int, Action>> mainThreadQueue = new List<KeyValuePair<int, Action>>();
        private static Thread mainThread;
        // The engine run (counted by resets) that work belongs to; it flows into the threads and
        // tasks that work starts.
        private static int run;
        private static readonly AsyncLocal<int?> workRun = new AsyncLocal<int?>();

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
                mainThreadQueue.Add(new KeyValuePair<int, Action>(workRun.Value ?? run, dispatchCall));
            }
        }

        private static void DrainMainThreadQueue()
        {
            // The thread that runs the frames is the main thread.
            mainThread = Thread.CurrentThread;
            KeyValuePair<int, Action>[] pending;
            lock (queueLock)
            {
                if (mainThreadQueue.Count == 0)
                {
                    return;
                }
                pending = mainThreadQueue.ToArray();
                mainThreadQueue.Clear();
            }
            foreach (KeyValuePair<int, Action> entry in pending)
            {
                Action call = entry.Value;
                if (call == null || entry.Key != run)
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
                run++;
            }
            // Reset runs on the main thread: what it starts from now on belongs to the new run.
            workRun.Value = run;
        }
    }
}
