// Stand-in for UnityEngine.Time: game time advanced by the engine loop's fixed frame step (never the
// wall clock). Inside FixedUpdate, deltaTime and time report the fixed step, as in Unity.
namespace UnityEngine {
    public static class Time {
        static float fixedStep = 0.02f;
        static float scale = 1f;

        public static float time { get { return (float)(EngineLoop.inFixed ? EngineLoop.fixedTime : EngineLoop.time); } }
        public static float deltaTime { get { return EngineLoop.inFixed ? fixedStep : EngineLoop.deltaTime; } }
        public static float unscaledDeltaTime { get { return EngineLoop.unscaledDeltaTime; } }
        public static float unscaledTime { get { return (float)EngineLoop.unscaledTime; } }
        public static float fixedTime { get { return (float)EngineLoop.fixedTime; } }
        public static float fixedDeltaTime { get { return fixedStep; } set { fixedStep = value; } }
        public static int frameCount { get { return EngineLoop.frameCount; } }

        public static float timeScale {
            get { return scale; }
            set { scale = value < 0 ? 0 : value; }
        }
    }
}
