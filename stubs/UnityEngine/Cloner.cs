// Part of the engine stand-in: Object.Instantiate. Clones a GameObject with its children and
// components (new instances, so field initializers run), then copies the serialized fields
// (public non-[NonSerialized] and [SerializeField], through base classes), pointing references to
// objects inside the original hierarchy at their clones, also inside arrays, List<T> and
// [Serializable] plain classes (deep-copied). Delegates and other unserializable fields are not copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    internal static class Cloner {
        const int MaxDepth = 10;

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation) {
            if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if ((object)src == null) {
                var copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject dst = CloneTree(src, null, map, pairs);
            dst.name = src.name + "(Clone)";
            dst.transform.localPosition = position ?? src.transform.position;
            dst.transform.localRotation = rotation ?? src.transform.rotation;
            dst.transform.localScale = src.transform.localScale;
            foreach (var p in pairs) CopyFields(p.Key, p.Value, p.Key.GetType(), typeof(Object), map, 0);
            dst.activeSelfFlag = src.activeSelfFlag;
            if (dst.activeSelfFlag) EngineLoop.SyncSubtree(dst);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs) {
            var dst = new GameObject(src.name);
            // The root stays inactive until every field is copied; the life cycle starts after.
            dst.activeSelfFlag = (object)parent != null && src.activeSelfFlag;
            dst.layer = src.layer;
            dst.tag = src.tag;
            map[src] = dst;
            map[src.transform] = dst.transform;
            if ((object)parent != null) {
                dst.transform.AttachTo(parent.transform);
                dst.transform.localPosition = src.transform.localPosition;
                dst.transform.localRotation = src.transform.localRotation;
                dst.transform.localScale = src.transform.localScale;
            }
            foreach (var c in src.components) {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.AttachComponent(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in src.transform.children) CloneTree(child.go, dst, map, pairs);
            return dst;
        }

        static void CopyFields(object src, object dst, Type type, Type stopAt, Dictionary<Object, Object> map, int depth) {
            for (var t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!IsSerialized(f)) continue;
                    f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, depth));
                }
            }
        }

        static bool IsSerialized(FieldInfo f) {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializable(f.FieldType);
        }

        static bool IsSerializable(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return IsPlain(t);
        }

        static bool IsElement(Type t) {
            return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(t);
        }

        // A [Serializable] class or struct of the game's (not the framework's collections etc.).
        static bool IsPlain(Type t) {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !t.IsGenericType
                   && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System");
        }

        static object Copy(object value, Type declared, Dictionary<Object, Object> map, int depth) {
            // A null field of a [Serializable] plain class stays null in the clone, while Unity's
            // serializer fills it with a new default instance.
            if (value == null) return null;
            if (value is Object o) {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (t.IsValueType && t.Namespace == "UnityEngine") return value;
            if (t.IsArray) {
                var arr = (Array)value;
                Type et = t.GetElementType();
                var res = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) res.SetValue(Copy(arr.GetValue(i), et, map, depth), i);
                return res;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                Type et = t.GetGenericArguments()[0];
                var res = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) res.Add(Copy(item, et, map, depth));
                return res;
            }
            if (depth >= MaxDepth) return null;
            Type target = IsPlain(declared) ? declared : t;
            object copy;
            try {
                copy = Activator.CreateInstance(target, true);
            } catch (MissingMethodException) {
                copy = RuntimeHelpers.GetUninitializedObject(target);
            }
            CopyFields(value, copy, target, typeof(object), map, depth + 1);
            return copy;
        }
    }
}
