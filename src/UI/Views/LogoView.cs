/*
 * Implements the logo splash view, which is destroyed when hidden. Its start-up coroutine waits
 * frame by frame until the two corner widgets are at least 10 units apart vertically. PlayLogo
 * starts the first logo sprite's fade. LogoAnimationComplete loads the game scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Views {
    public class LogoView : View {
        [SerializeField] private UIWidget _leftCorner;
        [SerializeField] private UIWidget _rightCorner;
        [SerializeField] private UISprite _logo00;
        [SerializeField] private UISprite _logo01;

        protected void Awake() {
            Init(Options.DestroyOnHide);
        }

        private IEnumerator Start() {
            while (true) {
                Vector3 leftPos = _leftCorner.transform.localPosition;
                Vector3 rightPos = _rightCorner.transform.localPosition;
                float diffY = Mathf.Abs(rightPos.y - leftPos.y);
                // For example, corners at y = 0 and y = 5 keep the loop waiting another frame,
                // while y = 0 and y = 12 end it.
                if (diffY < 10) {
                    yield return new WaitForEndOfFrame();
                    continue;
                }
                break;
            }
        }

        public void PlayLogo() {
            // This looks up the child by the exact name "Logo00", so renaming that child breaks
            // the lookup.
            transform.FindChild("Logo00").GetComponent<TweenAlpha>().enabled = true;
        }

        public void LogoAnimationComplete() {
            Core.App.Instance.LoadScene(Core.App.Scenes.Game);
        }
    }
}
