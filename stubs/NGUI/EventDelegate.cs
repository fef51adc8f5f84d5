// Stand-in for NGUI's EventDelegate: a call kept as a target behaviour and a method name (so a
// cloned object calls its own copy), or as a plain delegate when the target is no behaviour.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate {
    public delegate void Callback();

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [NonSerialized] Callback mCachedCallback;

    public EventDelegate() { }

    public EventDelegate(Callback call) {
        mTarget = call.Target as MonoBehaviour;
        mMethodName = mTarget != null ? call.Method.Name : null;
        mCachedCallback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName) {
        mTarget = target;
        mMethodName = methodName;
    }

    // The delegate to run: rebuilt from target and name when the cached one is not bound to the
    // current target (e.g. after the owner was cloned); null when the target was destroyed.
    Callback GetCallback() {
        if (string.IsNullOrEmpty(mMethodName)) return mCachedCallback;
        if (mTarget == null) return null;
        if (mCachedCallback == null || !ReferenceEquals(mCachedCallback.Target, mTarget)) {
            mCachedCallback = null;
            for (Type t = mTarget.GetType(); t != null && mCachedCallback == null; t = t.BaseType) {
                MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null && m.ReturnType == typeof(void))
                    mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, m);
            }
            if (mCachedCallback == null)
                Debug.LogError("[EventDelegate] " + mTarget.GetType().Name + " has no method " + mMethodName + "()");
        }
        return mCachedCallback;
    }

    public bool Execute() {
        Callback call = GetCallback();
        if (call == null) return false;
        call();
        return true;
    }

    // Runs each delegate of the list; a handler may change the list while it runs.
    public static void Execute(List<EventDelegate> list) {
        if (list == null) return;
        for (int i = 0; i < list.Count; ++i) {
            EventDelegate del = list[i];
            if (del != null) del.Execute();
        }
    }
}
