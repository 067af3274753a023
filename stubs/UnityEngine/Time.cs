// Stand-in for Unity's Time: advanced only by Engine's frame loop on a simulated clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeField, unscaledTimeField, realtimeField, levelLoadTime;
        static float scale = 1f;
        public static float time => (float)timeField;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity smooths this value over recent frames, but here it is just the last frame's
        /// deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance(float frameTime)
        {
            frameCount++;
            unscaledDeltaTime = frameTime;
            deltaTime = frameTime * scale;
            unscaledTimeField += frameTime;
            realtimeField += frameTime;
            timeField += deltaTime;
        }
        internal static void Reset()
        {
            timeField = unscaledTimeField = realtimeField = levelLoadTime = 0;
            scale = 1f; deltaTime = unscaledDeltaTime = 0; frameCount = 0; fixedDeltaTime = 0.02f;
        }
    }
}
