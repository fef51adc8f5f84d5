// Stand-in for NGUI's UICamera: put on a camera's object, it turns the engine's first touch into
// NGUI's press and drag events (onPress/onDrag and the OnPress message to the touched object)
// and keeps the current touch, camera and input scheme.
using UnityEngine;

public class UICamera : MonoBehaviour {
    public enum ControlScheme { Mouse, Touch, Controller }
    public enum EventType { World_3D, UI_3D, World_2D, UI_2D }

    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    // The state of one finger: where it is, how far it moved last, and what it pressed.
    public class MouseOrTouch {
        public Vector2 pos;
        public Vector2 delta;
        public GameObject current;
        public GameObject pressed;
    }

    // The enabled UICameras; only the first one reads input.
    public static BetterList<UICamera> list = new BetterList<UICamera>();

    public static BoolDelegate onPress;
    public static VectorDelegate onDrag;

    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public static Camera currentCamera;
    public static ControlScheme currentScheme = ControlScheme.Touch;

    public EventType eventType = EventType.UI_3D;
    // Layers that receive events (all by default), on top of the camera's culling mask.
    public int eventReceiverMask = -1;
    // Length of the event ray; zero or less means the camera's clip range.
    public float rangeDistance = -1f;

    public Camera cachedCamera {
        get { return GetComponent<Camera>(); }
    }

    // The UICamera whose camera draws the given layer, or null.
    public static UICamera FindCameraForLayer(int layer) {
        int bit = 1 << layer;
        for (int i = 0; i < list.size; ++i) {
            Camera cam = list.buffer[i].cachedCamera;
            if (cam != null && (cam.cullingMask & bit) != 0) return list.buffer[i];
        }
        return null;
    }

    protected void OnEnable() {
        list.Remove(this);
        list.Add(this);
    }

    protected void OnDisable() {
        list.Remove(this);
    }

    protected void Update() {
        if (list.size == 0 || list.buffer[0] != this || Input.touchCount == 0) return;
        Touch touch = Input.GetTouch(0);
        currentScheme = ControlScheme.Touch;
        if (touch.phase == TouchPhase.Began) {
            currentTouch.pos = touch.position;
            currentTouch.delta = Vector2.zero;
            currentCamera = cachedCamera;
            GameObject go = Raycast(touch.position);
            currentTouch.current = go;
            currentTouch.pressed = go;
            if (onPress != null) onPress(go, true);
            if (go != null) go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        } else if (touch.phase == TouchPhase.Moved) {
            currentTouch.pos = touch.position;
            currentTouch.delta = touch.deltaPosition;
            if (onDrag != null) onDrag(currentTouch.pressed, currentTouch.delta);
        } else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
            currentTouch.pos = touch.position;
            currentTouch.delta = Vector2.zero;
            GameObject go = currentTouch.pressed;
            currentTouch.pressed = null;
            if (onPress != null) onPress(go, false);
            if (go != null) go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        }
    }

    // The nearest object under the screen point, trying each UICamera in turn (the camera that
    // finds one becomes currentCamera); null when nothing is hit.
    static GameObject Raycast(Vector2 screenPos) {
        for (int i = 0; i < list.size; ++i) {
            UICamera uiCam = list.buffer[i];
            Camera cam = uiCam.cachedCamera;
            if (cam == null || !NGUITools.GetActive(uiCam)) continue;
            Ray ray = cam.ScreenPointToRay(screenPos);
            float dist = uiCam.rangeDistance > 0f ? uiCam.rangeDistance : cam.farClipPlane - cam.nearClipPlane;
            RaycastHit[] hits = Physics.RaycastAll(ray, dist, cam.cullingMask & uiCam.eventReceiverMask);
            if (hits.Length == 0) continue;
            RaycastHit nearest = hits[0];
            for (int h = 1; h < hits.Length; ++h)
                if (hits[h].distance < nearest.distance) nearest = hits[h];
            currentCamera = cam;
            return nearest.collider.gameObject;
        }
        return null;
    }
}
