// Stand-in for NGUI's NGUITools: the helpers the game calls for activity, parent search,
// raycast depth and adding children.
using UnityEngine;

public static class NGUITools {
    public static bool GetActive(GameObject go) {
        return go != null && go.activeInHierarchy;
    }

    public static bool GetActive(Behaviour mb) {
        return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    // The first T on the object or on one of its parents.
    public static T FindInParents<T>(GameObject go) where T : Component {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent) {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    // The depth of the widget on the object, else the lowest depth of the enabled widgets below
    // it; int.MaxValue when there is none.
    public static int CalculateRaycastDepth(GameObject go) {
        UIWidget w = go.GetComponent<UIWidget>();
        if (w != null) return w.depth;
        int depth = int.MaxValue;
        foreach (UIWidget child in go.GetComponentsInChildren<UIWidget>())
            if (child.enabled && child.depth < depth) depth = child.depth;
        return depth;
    }

    // A copy of the prefab under the parent, keeping the prefab's local pose, on the parent's layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab) {
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
        if (go != null && parent != null) {
            Transform t = go.transform;
            Transform p = prefab.transform;
            t.parent = parent.transform;
            t.localPosition = p.localPosition;
            t.localRotation = p.localRotation;
            t.localScale = p.localScale;
            go.layer = parent.layer;
        }
        return go;
    }
}
