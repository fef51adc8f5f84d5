// Stand-in for UnityEngine.Input: one finger and key presses fed by the host (FeedTouch, FeedKey).
// Each fed touch is seen during the next frame only; a fed key is "down" during the next frame.
using System.Collections.Generic;

namespace UnityEngine {
    public enum TouchPhase {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input {
        static readonly Queue<Touch> fedTouches = new Queue<Touch>();
        static readonly List<KeyCode> fedKeys = new List<KeyCode>();
        static readonly List<KeyCode> keysDown = new List<KeyCode>();
        static Touch[] current = new Touch[0];
        static Vector2 lastFedPosition;

        // Host hook: queues a touch of the one finger, in screen pixels (Began, Moved or Ended).
        public static void FeedTouch(TouchPhase phase, Vector2 screenPos) {
            var t = new Touch {
                fingerId = 0,
                position = screenPos,
                deltaPosition = phase == TouchPhase.Began ? Vector2.zero : screenPos - lastFedPosition,
                deltaTime = EngineLoop.FrameTime,
                tapCount = 1,
                phase = phase
            };
            lastFedPosition = screenPos;
            fedTouches.Enqueue(t);
        }

        // Host hook: the key reads as pressed (GetKeyDown, GetKey) during the next frame.
        public static void FeedKey(KeyCode key) { fedKeys.Add(key); }

        internal static void BeginFrame() {
            current = fedTouches.Count > 0 ? new[] { fedTouches.Dequeue() } : new Touch[0];
            keysDown.Clear();
            keysDown.AddRange(fedKeys);
            fedKeys.Clear();
        }

        internal static void Reset() {
            fedTouches.Clear();
            fedKeys.Clear();
            keysDown.Clear();
            current = new Touch[0];
            lastFedPosition = Vector2.zero;
        }

        public static int touchCount { get { return current.Length; } }

        public static Touch GetTouch(int index) { return current[index]; }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

    }

    public enum KeyCode {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Home = 278,
        End = 279,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
