/*
 * Static helpers for a Unity scene that uses NGUI. They cover reparenting that keeps local
 * transform values, depth-first child searches, ancestor checks, conversions between world and
 * NGUI screen coordinates, and reflective calls on every component of an object. They also measure
 * a two-finger pinch and raycast through all active UI cameras, merging and filtering the hits.
 * The only shared state is PlayerTypesCount and NGUI's UICamera.currentCamera, which
 * RaycastUICameras overwrites for each camera it tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Game;

using UnityEngine;

namespace Utils
{
	public class Helpers
	{
        /// <summary>
        /// Count of values in Game.Player.Types, computed once when the class is first used.
        /// </summary>
        public static int PlayerTypesCount = Enum.GetValues (typeof(Game.Player.Types)).Length;

        public static void SetParentRelative(GameObject attachment, GameObject parent)
        {
            if (attachment == null || parent == null) return;
             
            SetParentRelative(attachment.transform, parent.transform);
        }

        /// <summary>
        /// Assigning Transform.parent keeps the world pose and rewrites the local values, so the
        /// local position, rotation and scale are saved first and restored afterwards. The object
        /// therefore keeps its offset relative to the new parent.
        /// </summary>
        public static void SetParentRelative(Transform attachment, Transform parent)
		{
            if (attachment == null || parent == null) return;

            //Save current object state/addtach, set parent, restore object state
            Vector3 tLocalPos = attachment.localPosition;
			Quaternion tLocalRot = attachment.localRotation;
			Vector3 tLocalScale = attachment.localScale;

			attachment.parent = parent;
 
			attachment.localPosition = tLocalPos;
			attachment.localRotation = tLocalRot;
			attachment.localScale = tLocalScale;
		}

		/// <summary>
		/// Depth-first: each child is tested, then its whole subtree is searched before the next
		/// sibling, so the first match in that order wins. With strongMatches false the test is a
		/// substring match, so "Btn" matches "BtnClose". The parent itself is never tested.
		/// </summary>
		public static GameObject FindGameObject (GameObject parent, string name, bool strongMatches = true)
		{
			foreach (Transform child in parent.transform)
			{
                if (strongMatches ? child.name == name : child.name.Contains(name))
				{
					return child.gameObject;
				}  
				GameObject obj = FindGameObject(child.gameObject, name, strongMatches);
				if (obj != null)
				{ 
					return obj;
				}

			}
			return null;
		}
		
		/// <summary>
		/// Same order as FindGameObject, but only children active in the hierarchy can match. The
		/// search still descends into inactive children, yet their descendants are also inactive in
		/// the hierarchy, so nothing under an inactive child is returned.
		/// </summary>
		public static Transform FindChild (Transform parent, string name, bool strongMatches = true)
		{
			foreach (Transform child in parent)
			{
                if (child.gameObject.activeInHierarchy)
                {
                    if (strongMatches ? child.name == name : child.name.Contains(name))
                    {
                        return child;
                    }
                }
				Transform obj = FindChild(child, name, strongMatches);
				if (obj  != null)
				{
                    return obj;
				}
				
			}
			return null;
		}

        public static void SetWidgetColorIgnoreAlpha(UIWidget widget, Color c)
		{
            // Takes only the RGB channels from c and keeps the widget's current alpha.
            widget.color = new Color(c.r,c.g,c.b,widget.alpha);
        }

        public static GameObject FindRootObject(GameObject obj)
        {
            Transform t = obj.transform;
            // An object with no parent returns itself.
            while (t.parent != null)
            {
                t = t.parent;
            }
            return t.gameObject;
        }

        public static bool CheckParent(GameObject obj, GameObject parentObj)
        {
            // True when parentObj is obj itself or any of its ancestors.
            Transform t = obj.transform;
            while (t != null)
            {
                if (t == parentObj.transform)
                {
                    return true;
                }
                t = t.parent;
            }
            return false;
        }

        public static Vector3 WorldObjectToScreenPos(GameObject go)
	    {
	        return WorldPosToScreenPos(go.transform.position,go.layer);
	    }

	    public static Vector3 WorldPosToScreenPos(Vector3 worldPos, int layer)
	    {
            // Pixel scaling comes from the first registered UIRoot.
            UIRoot tRoot = UIRoot.list [0];
		
            //API for NGUI for convert world position to the most qualit a screen resolution 
            UICamera tCamera = UICamera.FindCameraForLayer(layer);
            Camera cam = tCamera.cachedCamera;
            Vector3 pos = cam.WorldToScreenPoint(worldPos);
            float pixelToPoint = tRoot.pixelSizeAdjustment;
            float ScreenWidth = Screen.width * pixelToPoint;
            float ScreenHeight = Screen.height * pixelToPoint;  			
            // Scaling converts pixels to NGUI units, and z is scaled as well. Subtracting half the
            // scaled screen moves the origin from the bottom-left corner to the centre: on a
            // 1920-wide screen with adjustment 1, x 960 becomes 0.
            pos *= pixelToPoint;
            pos.x = pos.x - ScreenWidth * 0.5f;
            pos.y = pos.y - ScreenHeight * 0.5f;

            return pos;
	    }

        public static Vector3 ScreenObjectToWorldPos(Vector3 screenPos,Camera Worldcamera, int height)
        {
            // screenPos.z must hold the distance from the camera, because ScreenToWorldPoint uses
            // it as depth.
            Vector3 pos = Worldcamera.ScreenToWorldPoint(screenPos);
            float lenght = pos.y - height;
            float depth = pos.z;
            // Adds 1.75 times the height difference to z. With pos.y 10 and height 2 the
            // difference is 8, so z grows by 16 - 2 = 14. The result's y is then pinned to height.
            depth += ((lenght * 2f) - (lenght / 4f));
            pos =  new Vector3(pos.x,height,depth);
            return pos;
        }

        /// <summary>
        /// Looks up public or non-public instance methods by name on every component and invokes
        /// each match. value is passed only when the first parameter's type is exactly value's
        /// runtime type; otherwise an empty argument array is passed.
        /// </summary>
        public static void SendMessageForce(GameObject receiver, string methodName, object value)
        {
            if (receiver != null)
            {
                foreach (Component c in receiver.GetComponents<Component>())
                {
                    BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Instance;
                    MethodInfo method = c.GetType().GetMethod(methodName, flags);

                    if (method != null)
                    {
                        var param = method.GetParameters();
                        object[] o = new object[0];
                        if (param.Length > 0 &&
                            param[0].ParameterType == value.GetType())
                        {
                            o = new[] { value };
                        }
                        method.Invoke(c, o);
                    }
                }
            }
        }

        /// <summary>
        /// Gives a signed pinch amount for the first two touches when both moved this frame. Each
        /// delta is projected onto the direction toward the other touch. For touches at (0,0) and
        /// (10,0) with deltas (1,0) and (-1,0), both dots are 10, so the touches close in and the
        /// result is -2. Both moving apart returns +2, and mixed or sideways motion returns 0.
        /// </summary>
        public static float GetTwoTouchMoveMagnitude()
        {
            if (Input.touchCount >= 2)
            {
                var touchZero = Input.GetTouch(0);
                var touchOne = Input.GetTouch(1);

                if (touchZero.phase == TouchPhase.Moved &&
                     touchOne.phase == TouchPhase.Moved)
                {
                    var direction = touchOne.position - touchZero.position;
                    var back = touchZero.position - touchOne.position;

                    var dot1 = Vector2.Dot(direction, touchZero.deltaPosition);
                    var dot2 = Vector2.Dot(back, touchOne.deltaPosition);
                    var deltaMove = touchZero.deltaPosition.magnitude + touchOne.deltaPosition.magnitude;

                    if (dot1 > 0 && dot2 > 0) return -deltaMove;
                    if (dot1 < 0 && dot2 < 0) return deltaMove;
                }
            }

            return 0;
        }

        /// <summary>
        /// Collects hits from each enabled, active UI camera whose viewport contains screenPos,
        /// using NGUI-style event filtering, then orders them so GUI-layer hits come first.
        /// </summary>
        public static RaycastHit[] RaycastUICameras(Vector3 screenPos)
        {
            List<RaycastHit> tHits = new List<RaycastHit>();

            for (int i = 0; i < UICamera.list.size; i++)
            {
                UICamera cam = UICamera.list.buffer[i];

                if (!cam.enabled || !NGUITools.GetActive(cam.gameObject))
                    continue;

                // Side effect: NGUI's shared current camera is left set to the last camera that
                // reached this line.
                UICamera.currentCamera = cam.cachedCamera;

                Vector3 v = UICamera.currentCamera.ScreenToViewportPoint(screenPos);

                // NaN coordinates, or points outside the 0..1 viewport range, skip this camera.
                if (float.IsNaN(v.x) || float.IsNaN(v.y))
                    continue;

                if (v.x < 0f || v.x > 1f || v.y < 0f || v.y > 1f)
                    continue;

                Ray ray = UICamera.currentCamera.ScreenPointToRay(screenPos);

                // Only layers that the camera renders and also accepts as event receivers can be
                // hit. A positive rangeDistance caps the ray; otherwise the clip range is used, so
                // near 0.3 and far 1000 give 999.7.
                int mask = UICamera.currentCamera.cullingMask & (int)cam.eventReceiverMask;
                float dist = (cam.rangeDistance > 0f) ?
                    cam.rangeDistance : UICamera.currentCamera.farClipPlane - UICamera.currentCamera.nearClipPlane;

                // World_3D hits are kept without filtering.
                if (cam.eventType == UICamera.EventType.World_3D)
                {
                    RaycastHit[] hits = Physics.RaycastAll(ray, dist, mask);
                    tHits.AddRange(hits);
                }
                else if (cam.eventType == UICamera.EventType.UI_3D || cam.eventType == UICamera.EventType.UI_2D)
                {
                    RaycastHit[] hits = Physics.RaycastAll(ray, dist, mask);

                    // A hit is dropped when its widget is invisible or its hitCheck rejects the
                    // point. When the hit has no widget, it is dropped if the nearest parent
                    // UIRect is almost fully transparent.
                    if (hits.Length > 1)
                    {
                        for (int b = 0; b < hits.Length; ++b)
                        {
                            GameObject go = hits[b].collider.gameObject;
                            UIWidget w = go.GetComponent<UIWidget>();

                            if (w != null)
                            {
                                if (!w.isVisible) continue;
                                if (w.hitCheck != null && !w.hitCheck(hits[b].point))
                                    continue;
                            }
                            else
                            {
                                UIRect rect = NGUITools.FindInParents<UIRect>(go);
                                if (rect != null && rect.finalAlpha < 0.001f)
                                    continue;
                            }

                            int depth = NGUITools.CalculateRaycastDepth(go);
                            // Hits whose computed raycast depth is int.MaxValue are dropped.
                            if (depth != int.MaxValue)
                                tHits.Add(hits[b]);
                        }
                    }
                    else if (hits.Length == 1)
                    {
                        // A single hit gets the same visibility and alpha checks but no depth
                        // check.
                        Collider co = hits[0].collider;
                        UIWidget w = co.GetComponent<UIWidget>();

                        if (w != null)
                        {
                            // No inner loop encloses this branch, so continue here moves straight
                            // to the next camera.
                            if (!w.isVisible) continue;
                            if (w.hitCheck != null && !w.hitCheck(hits[0].point))
                                continue;
                        }
                        else
                        {
                            UIRect rect = NGUITools.FindInParents<UIRect>(co.gameObject);
                            if (rect != null && rect.finalAlpha < 0.001f)
                                continue;
                        }

                        tHits.Add(hits[0]);
                    }
                }
            }

            // GUI-layer hits sort before all others. Two hits on the same layer compare as equal,
            // so distance decides only between hits on different non-GUI layers. List.Sort is
            // unstable, so the relative order of same-layer hits is not guaranteed.
            tHits.Sort((r1, r2) =>
                {
                    if (r1.collider.gameObject.layer == r2.collider.gameObject.layer)
                    {
                        return 0;
                    }
                    if (r1.collider.gameObject.layer == AppGame.LayerGUI)
                    {
                        return -1;
                    }
                    if (r2.collider.gameObject.layer == AppGame.LayerGUI)
                    {
                        return 1;
                    }
                    return Comparer<float>.Default.Compare(r1.distance, r2.distance);
                }
            ); 
            return tHits.ToArray();
        }
}
}
