// Part of the engine stand-in: runs MonoBehaviour coroutines (null, WaitForSeconds in game time,
// WaitForEndOfFrame, nested IEnumerator/Coroutine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    internal static class Coroutines {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() {
            foreach (var co in running) co.done = true;
            running.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName) {
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            running.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co) {
            bool more;
            try {
                more = co.routine.MoveNext();
            } catch (Exception e) {
                EngineLoop.LogScriptException(e, co.owner, "coroutine");
                more = false;
            }
            if (co.done) return;
            if (!more) {
                co.done = true;
                // A coroutine waiting for this one goes on at once.
                foreach (var waiting in running.ToArray()) {
                    if (waiting.waitFor == co && !waiting.done && OwnerAlive(waiting) && Ready(waiting)) Step(waiting);
                }
                return;
            }
            object y = co.routine.Current;
            co.waitFor = null;
            co.resumeTime = -1;
            co.endOfFrame = -1;
            co.resumeFrame = EngineLoop.frameCount + 1;
            // Any other yielded value, WaitForFixedUpdate included, only waits one frame here,
            // while Unity resumes after WaitForFixedUpdate at the next physics step.
            if (y is WaitForSeconds w) {
                co.resumeTime = EngineLoop.time + w.seconds;
            } else if (y is WaitForEndOfFrame) {
                co.endOfFrame = EngineLoop.inEndOfFrame ? EngineLoop.frameCount + 1 : EngineLoop.frameCount;
                co.resumeFrame = co.endOfFrame;
            } else if (y is Coroutine c) {
                co.waitFor = c;
            } else if (y is IEnumerator nested) {
                co.waitFor = Start(co.owner, nested, null);
            }
        }

        static bool OwnerAlive(Coroutine co) {
            var o = co.owner;
            return !o.destroyed && o.go.IsLive && o.go.activeInHierarchy;
        }

        static bool Ready(Coroutine co) {
            if (EngineLoop.frameCount < co.resumeFrame) return false;
            if (co.waitFor != null && !co.waitFor.done) return false;
            if (co.resumeTime >= 0 && EngineLoop.time < co.resumeTime - 1e-5) return false;
            return true;
        }

        static void Resume(Func<Coroutine, bool> kind) {
            foreach (var co in running.ToArray()) {
                if (co.done || !kind(co)) continue;
                if (!OwnerAlive(co)) {
                    co.done = true;
                    continue;
                }
                if (Ready(co)) Step(co);
            }
            running.RemoveAll(c => c.done);
        }

        // Coroutines waiting for null, WaitForSeconds or another coroutine: after Update.
        internal static void ResumeAfterUpdate() {
            Resume(c => c.endOfFrame < 0);
        }

        internal static void ResumeEndOfFrame() { Resume(c => c.endOfFrame >= 0); }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which) {
            foreach (var co in running) {
                if (ReferenceEquals(co.owner, owner) && which(co)) co.done = true;
            }
        }
    }
}
