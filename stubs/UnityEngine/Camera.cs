// Stand-in for UnityEngine.Camera: an orthographic camera mapping screen pixels to world points
// (world = camera position + (screen - screen centre) * 2 * orthographicSize / Screen.height);
// there is no renderer.
namespace UnityEngine {
    public class Camera : Behaviour {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;
        public float depth;

        public float aspect { get { return Screen.height > 0 ? Screen.width / (float)Screen.height : 1f; } }

        float UnitsPerPixel { get { return Screen.height > 0 ? 2f * orthographicSize / Screen.height : 0f; } }

        // position.z is the distance along the camera's forward axis.
        public Vector3 ScreenToWorldPoint(Vector3 position) {
            float k = UnitsPerPixel;
            var local = new Vector3((position.x - Screen.width * 0.5f) * k, (position.y - Screen.height * 0.5f) * k, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            float k = UnitsPerPixel;
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (k == 0f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, local.z);
            return new Vector3(local.x / k + Screen.width * 0.5f, local.y / k + Screen.height * 0.5f, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        // The ray starts at the world point under the screen point, at the camera's depth, and
        // looks along the camera's forward axis (+z unrotated).
        public Ray ScreenPointToRay(Vector3 position) {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), transform.forward);
        }
    }
}
