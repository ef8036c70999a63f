// Stand-in for the Unity engine: Time (simulated clock advanced by the player loop).
namespace UnityEngine
{
    public sealed partial class Time
    {
        internal static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime;
        internal static int s_FrameCount;

        public static float time => s_Time;
        public static float deltaTime => s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        /// <summary>Simulated as the unscaled frame clock, so waits measured with it cost frames, not wall time.</summary>
        public static float realtimeSinceStartup => s_UnscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_FrameCount;

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = 0;
            s_FrameCount = 0;
            timeScale = 1f;
        }

        internal static void Advance(float frameTime)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = frameTime;
            s_UnscaledTime += frameTime;
            s_DeltaTime = frameTime * timeScale;
            s_Time += s_DeltaTime;
        }
    }
}
