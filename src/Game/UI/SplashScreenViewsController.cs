/*
 * Splash screen controller that uses a coroutine to wait one second after Start before playing the
 * logo.
 */
using System.Collections;
using UI.Views;
using UnityEngine;

namespace Game.UI {
    public sealed class SplashScreenViewsController : ViewsController {
        [SerializeField]
        private LogoView _logoView;

        public SplashScreenViewsController()
            : base() {
        }

        private void Start() {
            StartCoroutine(DeferStart());
        }

        private IEnumerator DeferStart() {
            yield return new WaitForSeconds(1f);
            _logoView.PlayLogo();
        }
    }
}
