// Stand-in for UnityEngine.MonoBehaviour and the coroutine types: a script component whose
// messages (Awake, Start, Update, ...) the engine loop calls by reflection, with coroutines run
// by the loop in game time.
using System;
using System.Collections;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) throw new ArgumentNullException("routine");
            if (!go.IsLive || !go.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        // What the coroutine waits for (set after each step).
        internal Coroutine waitFor;
        internal int resumeFrame;
        internal double resumeTime = -1;
        internal int endOfFrame = -1;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

}
