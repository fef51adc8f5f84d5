// Stand-in for UnityEngine.MonoBehaviour and the coroutine types: a script component whose
// messages (Awake, Start, Update, ...) the engine loop calls by reflection, with coroutines and
// Invoke run by the loop in game time.
using System;
using System.Collections;
using System.Reflection;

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

        public Coroutine StartCoroutine(string methodName, object value = null) {
            var m = EngineLoop.Messages.Find(GetType(), methodName, value == null ? 0 : 1)
                    ?? EngineLoop.Messages.Find(GetType(), methodName, 1);
            if (m == null) {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            if (routine == null) return null;
            if (!go.IsLive || !go.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.routine == routine); }
        public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

        public void Invoke(string methodName, float time) { Coroutines.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Coroutines.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Coroutines.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Coroutines.CancelInvoke(this, methodName); }
        public bool IsInvoking(string methodName) { return Coroutines.IsInvoking(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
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
        internal bool fixedStep;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
}
