// Stand-in for CodeStage Anti-Cheat Toolkit's SpeedHackDetector (CodeStage.AntiCheat.Detectors):
// a component created on demand that, about once a second of real time, compares how far two
// independent clocks moved: the monotonic System.Diagnostics.Stopwatch and the system clock
// (DateTime.UtcNow). A speed hack drives them apart; game time is not used, so stepping frames fast
// (tests) or slowly (the host's real-time loop) never trips it. The callback fires only after
// several intervals in a row disagree by a large factor, then detection stops.
using System;
using System.Diagnostics;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
    public class SpeedHackDetector : MonoBehaviour
    {
        private const double CheckInterval = 1.0;
        private const double MaxRatio = 2.0;
        private const int MaxFalsePositives = 3;

        private static SpeedHackDetector instance;

        private Action detectionAction;
        private Stopwatch monotonic;
        private double lastMonotonic;
        private DateTime lastSystem;
        private int strikes;

        public static void StartDetection(Action callback)
        {
            if (instance == null)
            {
                GameObject go = new GameObject("Anti-Cheat Toolkit Detectors");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<SpeedHackDetector>();
            }
            instance.detectionAction = callback;
            instance.monotonic = Stopwatch.StartNew();
            instance.lastMonotonic = 0;
            instance.lastSystem = DateTime.UtcNow;
            instance.strikes = 0;
        }

        private void Update()
        {
            if (detectionAction == null || monotonic == null)
            {
                return;
            }
            double nowMonotonic = monotonic.Elapsed.TotalSeconds;
            double monotonicDelta = nowMonotonic - lastMonotonic;
            if (monotonicDelta < CheckInterval)
            {
                return;
            }
            DateTime nowSystem = DateTime.UtcNow;
            double systemDelta = (nowSystem - lastSystem).TotalSeconds;
            lastMonotonic = nowMonotonic;
            lastSystem = nowSystem;

            bool apart = systemDelta <= 0 || systemDelta / monotonicDelta > MaxRatio || monotonicDelta / systemDelta > MaxRatio;
            strikes = apart ? strikes + 1 : 0;
            if (strikes >= MaxFalsePositives)
            {
                Action action = detectionAction;
                detectionAction = null;
                UnityEngine.Debug.Log("SpeedHackDetector: speed hack detected");
                action();
            }
        }
    }
}
