// Stand-in for the Unity engine (UnityEngine): Time. Game time is advanced only by Engine.Frame;
// realtimeSinceStartup is the real clock of the process.
using System.Diagnostics;

namespace UnityEngine
{
    public class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_Time;
        internal static float s_UnscaledTime;
        internal static float s_LevelLoadTime;
        internal static int s_FrameCount;
        internal static float s_TimeScale = 1f;

        public static float deltaTime => s_DeltaTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float time => s_Time;
        public static float unscaledTime => s_UnscaledTime;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;
        public static int frameCount => s_FrameCount;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0f ? 0f : value; }
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;

        internal static void Advance(float dt)
        {
            if (dt < 0f) dt = 0f;
            s_UnscaledDeltaTime = dt;
            // Time.maximumDeltaTime caps nothing here. Unity clamps deltaTime to maximumDeltaTime,
            // but this stub passes any long frame through whole.
            s_DeltaTime = dt * s_TimeScale;
            s_Time += s_DeltaTime;
            s_UnscaledTime += dt;
            s_FrameCount++;
        }

        internal static void ResetAll()
        {
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_Time = 0f;
            s_UnscaledTime = 0f;
            s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
