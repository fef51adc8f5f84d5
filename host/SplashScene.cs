using Core;
using Game.UI;
using UI.Views;
using UnityEngine;
using static Host.SceneKit;

namespace Host {
    /// <summary>
    /// The splash scene: the application, and the logo that fades in and then loads the game.
    /// </summary>
    public static class SplashScene {
        public static void Build() {
            Add<App>(Make("App"));

            Transform root = Make("UI Root").transform;
            Add<UIRoot>(root.gameObject);
            Transform misc = Make("MiscPanel", root).transform;
            Label("Version Label", misc, "", 0f, -340f);

            GameObject logo = Make("LogoView", root);
            UIWidget leftCorner = Make("LeftCorner", logo.transform, -640f, -360f).AddComponent<UIWidget>();
            UIWidget rightCorner = Make("RightCorner", logo.transform, 640f, 360f).AddComponent<UIWidget>();
            UISprite logo00 = Sprite("Logo00", logo.transform, "logo00", 0f, 40f, 512, 256);
            UISprite logo01 = Sprite("Logo01", logo.transform, "logo01", 0f, -120f, 512, 64);
            LogoView logoView = Add<LogoView>(logo,
                "_leftCorner", leftCorner, "_rightCorner", rightCorner, "_logo00", logo00, "_logo01", logo01);
            logo00.alpha = 0f;
            TweenAlpha fadeIn = Tween<TweenAlpha>(logo00.gameObject, 1f, logoView.LogoAnimationComplete);
            fadeIn.from = 0f;
            fadeIn.to = 1f;

            Add<SplashScreenViewsController>(Make("SplashScreen"), "_logoView", logoView, "MiscPanel", misc);
            Activate();
        }
    }
}
