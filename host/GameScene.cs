/*
 * Builds the whole game scene in code in one static pass. Build makes the UI root and its
 * orthographic camera, the battle panel with its score and lose form, and each menu view through a
 * Build helper, then wires them all into one views controller. Each helper returns the components
 * it creates, so Build can hand them to the controller and to button callbacks. That is why every
 * view exists before the controller, and the buttons that call the controller come after it.
 * BuildBattle lays out the field, walls, spawn zones, entity prefabs and attack waves.
 * BuildServices adds the background and service objects, and Activate runs last.
 */
using System;
using Core;
using Game;
using Game.Abilities;
using Game.AI.AttackWaves;
using Game.AI.Behaviours;
using Game.Entities;
using Game.LeaderBoard;
using Game.UI;
using UI;
using UI.Views;
using UnityEngine;
using static Host.SceneKit;

namespace Host {
    /// <summary>
    /// The game scene: the menus and their views, the battle field with its prefabs and attack
    /// waves, and the services (leaderboard, push, sign-in, sharing, ads, backgrounds).
    /// </summary>
    public static class GameScene {
        /// <summary>
        /// Layer of the battle field; the UI camera draws it together with the GUI layer.
        /// </summary>
        public const int GameLayer = 8;
        /// <summary>
        /// Play field size in scene units; the tap zone's size, the walls' lengths and, through the
        /// half sizes, the walls' positions are all derived from these two values.
        /// </summary>
        public const float FieldWidth = 1200f;
        public const float FieldHeight = 640f;

        /// <summary>
        /// Order matters here: LayerGUI is set before the root and camera read it, the views and
        /// panel exist before the controller that receives them, and the lose form's buttons are
        /// made after the controller because their callbacks capture it.
        /// </summary>
        public static void Build() {
            // Must be set first, because the root's layer and the camera's culling mask below both
            // read it.
            AppGame.LayerGUI = 5;
            Transform root = Make("UI Root").transform;
            root.gameObject.layer = AppGame.LayerGUI;
            Add<UIRoot>(root.gameObject);
            GameObject cameraObject = Make("UICamera", root);
            // Pulled 100 units back on z so the UI, lying at z zero, is in front of the camera.
            cameraObject.transform.localPosition = new Vector3(0f, 0f, -100f);
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            // Half the screen height makes one world unit cover one pixel. On a 720-pixel-high
            // screen the size is 360, so the view spans y -360 to 360, which fits the 1280 by 720
            // background sprites.
            camera.orthographicSize = Screen.height / 2f;
            // Bit mask of the two layers: with GUI layer 5 and game layer 8 it is 32 | 256 = 288,
            // so this one camera draws both the UI and the field, and no other layer.
            camera.cullingMask = (1 << AppGame.LayerGUI) | (1 << GameLayer);
            cameraObject.AddComponent<UICamera>();

            // Only created here; its controller component is added after all views exist.
            GameObject controllerObject = Make("GameScreen", root);
            Transform misc = Make("MiscPanel", root).transform;
            // No text is set here.
            Label("Version Label", misc, "", 0f, -340f);

            // The game panel holds the battle: field, score and pause fade.
            GameObject gameUI = Make("GameUI", root, active: false);
            // The panel gets its own UIPanel so its alpha can be tweened as one unit. BuildBattle
            // later puts the field under it.
            GameObject gamePanelObject = Make("GamePanel", gameUI.transform);
            UIPanel gamePanel = gamePanelObject.AddComponent<UIPanel>();
            // Sits under GameUI, not the panel, and is later passed to BuildBattle for the battle
            // settings.
            GameBonusUI bonusUI = BuildBonusUI(gameUI.transform);

            View endLoseForm = Add<View>(Make("EndLoseForm", root, active: false));
            UILabel loseScore = Label("LoseScore", endLoseForm.transform, "0", 0f, 60f);
            // Counter effect on the lose score label, with its duration field set to one second.
            UICounterEffect loseCounter = Add<UICounterEffect>(loseScore.gameObject, "_counterDuration", 1f);
            // The score label is parented to the panel, not to the view's object, so its y of 330
            // is measured from the panel.
            BattleScreenView battleScreen = Add<BattleScreenView>(Make("BattleScreenView", gamePanelObject.transform),
                "_scoreLabel", Label("ScoreLabel", gamePanelObject.transform, "0", 0f, 330f),
                "_endLoseForm", endLoseForm, "_loseScoreCounter", loseCounter);

            // The two popups share one builder and differ only in name.
            MainScreenView mainScreen = BuildMainScreen(root);
            TutorialView tutorial = BuildTutorial(root);
            PopupView popup = BuildPopup("Popup", root);
            PopupView updatePopup = BuildPopup("UpdatePopup", root);
            LeaderBoardView leaderBoard = BuildLeaderBoard(root);
            AchievmentsView achievments = BuildAchievments(root);
            UIGamePause pause = BuildPause(root);
            MoreGame moreGame = Add<MoreGame>(Make("MoreGame", root, 560f, -300f));
            // Its result is not kept: only its own tween callback refers to the popup.
            BuildAchievmentPopup(root);

            // Each view goes into the controller field named by the string before it. These names
            // are plain strings, so the compiler cannot catch a misspelling.
            GameScreenViewsController controller = Add<GameScreenViewsController>(controllerObject,
                "_leaderBoardView", leaderBoard, "_popupView", popup, "_updatePopupView", updatePopup,
                "_mainScreenView", mainScreen, "_moreGame", moreGame, "_tutorialView", tutorial,
                "_achievmentsView", achievments, "_gamePause", pause, "_endLoseForm", endLoseForm,
                "_gamePanel", gamePanel, "_gameUI", gameUI, "_battleScreenView", battleScreen, "MiscPanel", misc);
            // Added after the controller because the tween's end callback is a controller method.
            Tween<TweenAlpha>(gamePanelObject, 0.5f, controller.GamePanelAlphaAnimEnd);

            // Hides the form, then asks the controller by message name to restart and to close the
            // modal. The methods are reached through strings, so renaming them breaks these calls
            // without a compile error.
            Button("LoseRestartButton", endLoseForm.transform, () => {
                endLoseForm.SetVisible(false, false);
                controller.SendMessage("GoRestartGame");
                // CloseModal receives a callback; the empty Action supplies one that does nothing.
                controller.SendMessage("CloseModal", new Action(() => { }));
            }, -150f, -100f);
            Button("LoseMenuButton", endLoseForm.transform, () => {
                endLoseForm.SetVisible(false, false);
                controller.GoMainMenu();
            }, 0f, -100f);
            // Sends the lose form itself as the message's argument.
            Button("LoseLeaderBoardButton", endLoseForm.transform, () => controller.SendMessage("ShowLeaderBoard", endLoseForm), 150f, -100f);

            // The battle needs the panel and the bonus UI built above. Services come next, and
            // Activate is called only once the whole tree is in place.
            BuildBattle(gamePanelObject.transform, bonusUI);
            BuildServices(root);
            Activate();
        }

        /// <summary>
        /// Both titles fade from alpha 0 to 1 and the three buttons grow from zero scale. The
        /// title's finish starts the second group of tweens, so the menu enters in two steps.
        /// </summary>
        static MainScreenView BuildMainScreen(Transform root) {
            GameObject go = Make("MainScreenView", root, active: false);
            // The blur and the title share one position and size, so the blur lies exactly behind
            // the title.
            TweenAlpha textBlur = Tween<TweenAlpha>(Sprite("TitleBlur", go.transform, "title_blur", 0f, 200f, 600, 120).gameObject, 0.5f);
            TweenAlpha text = Tween<TweenAlpha>(Sprite("Title", go.transform, "title", 0f, 200f, 600, 120).gameObject, 0.5f);
            TweenScale play = Tween<TweenScale>(Button("PlayButton", go.transform, null, 0f, 0f).gameObject, 0.3f);
            TweenScale achiev = Tween<TweenScale>(Button("AchievButton", go.transform, null, -200f, -150f).gameObject, 0.3f);
            TweenScale share = Tween<TweenScale>(Button("ShareButton", go.transform, null, 200f, -150f).gameObject, 0.3f);
            TweenAlpha copyRight = Tween<TweenAlpha>(Label("CopyRight", go.transform, "(c) 2014", 0f, -300f).gameObject, 0.3f);
            UILabel version = Label("VersionLabel", go.transform, "", 560f, -330f);
            TweenAlpha versionTween = Tween<TweenAlpha>(version.gameObject, 0.3f);
            // Every element starts invisible or collapsed, because each tween begins at zero.
            foreach (TweenAlpha t in new[] { textBlur, text, copyRight, versionTween }) {
                t.from = 0f;
                t.to = 1f;
            }
            foreach (TweenScale t in new[] { play, achiev, share }) {
                t.from = Vector3.zero;
                t.to = Vector3.one;
            }
            // The title's end brings in the buttons, the copyright and the version.
            text.onFinished.Add(new EventDelegate(() => {
                // The blur title is not in this list; only the elements meant to follow the title
                // are started here.
                foreach (UITweener t in new UITweener[] { play, achiev, share, copyRight, versionTween }) {
                    t.enabled = true;
                }
            }));
            MainScreenView view = Add<MainScreenView>(go, "_textBlurTween", textBlur, "_textTween", text,
                "_copyRightTween", copyRight, "_playButtonTween", play, "_achievButtonTween", achiev,
                "_shareButtonTween", share, "versionLabel", version, "_versionTween", versionTween);
            // The buttons were created with null callbacks, because their handlers are methods of
            // the view that Add only returns afterwards.
            play.GetComponent<UIButton>().onClick.Add(new EventDelegate(view.OnPlayButtonClick));
            achiev.GetComponent<UIButton>().onClick.Add(new EventDelegate(view.OnAchievButtonClick));
            share.GetComponent<UIButton>().onClick.Add(new EventDelegate(view.OnShareButtonClick));
            return view;
        }

        /// <summary>
        /// Builds both language versions of the tutorial under one view, and passes their roots to
        /// it as _enTutorial and _ruTutorial.
        /// </summary>
        static TutorialView BuildTutorial(Transform root) {
            GameObject go = Make("TutorialView", root, active: false);
            GameObject en = Make("TutorialEN", go.transform);
            Label("TutorialTextEN", en.transform, "Hold the hero, collect coins, dodge the enemies", 0f, 250f);
            // The tutorial hero and enemy are plain sprites with their own components, not the
            // battle prefabs.
            Add<HeroTutorial>(Sprite("TutorialHero", en.transform, "hero", 0f, -300f).gameObject);
            Add<HeroEnemy>(Sprite("TutorialEnemy", en.transform, "enemy_yellow", 100f, 0f).gameObject);
            GameObject ru = Make("TutorialRU", go.transform);
            Label("TutorialTextRU", ru.transform, "Держи героя, собирай монеты, уклоняйся от врагов", 0f, 250f);
            TutorialView view = Add<TutorialView>(go, "_enTutorial", en, "_ruTutorial", ru);
            // Needs the view's method, so it comes after Add.
            Button("TutorialCloseButton", go.transform, view.OnCloseClick, 0f, -250f);
            return view;
        }

        /// <summary>
        /// Called twice with different names. Every child name takes the prefix, so a lookup by
        /// object name, such as the host's click command, can tell the two popups' buttons apart.
        /// </summary>
        static PopupView BuildPopup(string name, Transform root) {
            GameObject go = Make(name, root, active: false);
            go.AddComponent<UIPanel>();
            PopupView view = Add<PopupView>(go, "_message", Label(name + "Message", go.transform, "", 0f, 60f));
            // The fade's end calls the view's TweenAlphaAnimEnd.
            Tween<TweenAlpha>(go, 0.3f, view.TweenAlphaAnimEnd);
            Button(name + "OkButton", go.transform, view.OnOkClick, -120f, -80f);
            Button(name + "CancelButton", go.transform, view.OnCancelClick, 120f, -80f);
            return view;
        }

        /// <summary>
        /// The view itself gets no fields here. The tabs, scroll list and buttons live under
        /// LeaderBoardList and are wired to the LeaderBoardScrollList instead.
        /// </summary>
        static LeaderBoardView BuildLeaderBoard(Transform root) {
            GameObject go = Make("LeaderBoardView", root, active: false);
            go.AddComponent<UIPanel>();
            LeaderBoardView view = go.AddComponent<LeaderBoardView>();
            Tween<TweenAlpha>(go, 0.3f, view.TweenAlphaAnimEnd);

            GameObject listObject = Make("LeaderBoardList", go.transform);
            GameObject container = Make("ItemsContainer", listObject.transform, 0f, 200f);
            // NGUI clip regions are centre x, centre y, width and height. The container sits at y
            // 200 and clips around its local y -200, so the visible window is 900 by 480, centred
            // on the list, from y -240 to 240.
            container.AddComponent<UIPanel>().baseClipRegion = new Vector4(0f, -200f, 900f, 480f);
            UIScrollView scrollView = container.AddComponent<UIScrollView>();

            // Made without a parent and turned into the row template for the list.
            GameObject itemObject = Make("LeaderBoardItem");
            // The row is 900 wide to match the clip width. The end line at y -48 marks the bottom
            // edge of a 96-high row.
            UISprite selected = Sprite("Selected", itemObject.transform, "row_selected", 0f, 0f, 900, 96, false);
            LeaderBoardItem itemPrefab = Prefab(Add<LeaderBoardItem>(itemObject,
                "SelectedBackground", selected,
                "EndLineSprite", Sprite("EndLine", itemObject.transform, "row_line", 0f, -48f, 900, 2),
                "IndexLabel", Label("Rank", itemObject.transform, "", -400f),
                "_picture", Sprite("Picture", itemObject.transform, "default_avatar", -300f, 0f, 80, 80),
                "_nameLabel", Label("Name", itemObject.transform, "", -100f),
                "_scoreLabel", Label("Score", itemObject.transform, "", 350f)));

            // The tabs are made with null callbacks and hooked to the scroll list once it exists.
            UIButton friendsTab = Button("FriendsTab", listObject.transform, null, -300f, 280f);
            UIButton globalTab = Button("GlobalTab", listObject.transform, null, 0f, 280f);
            UIButton localTab = Button("LocalTab", listObject.transform, null, 300f, 280f);
            LeaderBoardTabToggler toggler = Add<LeaderBoardTabToggler>(Make("TabToggler", listObject.transform),
                "_friendsTab", friendsTab, "_globalTab", globalTab, "_localTab", localTab,
                "_friendsTabLabel", Label("FriendsTabLabel", friendsTab.transform, "Friends"),
                "_globalTabLabel", Label("GlobalTabLabel", globalTab.transform, "Global"),
                "_localTabLabel", Label("LocalTabLabel", localTab.transform, "Local"));

            UILabel newRecord = Label("NewRecord", listObject.transform, "New record!", 0f, 330f, false);
            Tween<TweenAlpha>(newRecord.gameObject, 0.5f);
            UILabel challenge = Label("ChallengeText", listObject.transform, Language.Get("ranking_challenge"), 0f, -60f, false);
            Tween<TweenAlpha>(challenge.gameObject, 0.5f);
            UILabel loginLabel = Label("LoginLabel", listObject.transform, "");
            LeaderBoardScrollList list = Add<LeaderBoardScrollList>(listObject,
                "ItemPrefab", itemPrefab, "ItemsContainer", scrollView,
                "_warningLabel", Label("WarningLabel", listObject.transform, Language.Get("ranking_warning"), 0f, 0f, false),
                "_newRecord", newRecord, "_challangeText", challenge, "_loginLabel", loginLabel,
                "_tabToggler", toggler, "scrollView", scrollView);
            friendsTab.onClick.Add(new EventDelegate(list.OnFriendsTabClick));
            globalTab.onClick.Add(new EventDelegate(list.OnGlobalsTabClick));
            localTab.onClick.Add(new EventDelegate(list.OnLocalsTabClick));
            // The login label is moved under the login button made in the same statement, so it
            // follows that button.
            loginLabel.transform.parent = Button("FacebookButton", listObject.transform, list.OnFacebookLoginClick, -300f, -300f).transform;
            Button("AddFriendButton", listObject.transform, list.OnAddFriendClick, -100f, -300f);
            Button("MeButton", listObject.transform, list.OnMeButtonClick, 100f, -300f);
            Button("ShareResultsButton", listObject.transform, list.OnShareResultsClick, 300f, -300f);
            Button("LeaderBoardCloseButton", listObject.transform, list.OnCloseFormClick, 500f, 300f);
            return view;
        }

        /// <summary>
        /// The view gets a row prefab, a list container at y 280 and an item height of 28.
        /// </summary>
        static AchievmentsView BuildAchievments(Transform root) {
            GameObject go = Make("AchievmentsView", root, active: false);
            GameObject itemObject = Make("AchievmentsItem");
            AchievmentsItem itemPrefab = Prefab(Add<AchievmentsItem>(itemObject,
                "_label", Label("Text", itemObject.transform, ""),
                "_icon", Sprite("Icon", itemObject.transform, "achiev_locked", -400f, 0f, 64, 64)));
            AchievmentsView view = Add<AchievmentsView>(go, "_itemPrefab", itemPrefab,
                "_itemsContainer", Make("AchievmentsList", go.transform, 0f, 280f).transform, "_itemHeight", 28f);
            Button("AchievCloseButton", go.transform, view.OnCloseClick, 500f, 320f);
            return view;
        }

        /// <summary>
        /// Each toggle callback reads UIToggle.current, which NGUI sets to the toggle being
        /// reported, so the new state is what gets passed. Sound and music start on, and test mode
        /// starts off.
        /// </summary>
        static UIGamePause BuildPause(Transform root) {
            GameObject go = Make("GamePause", root, active: false);
            go.AddComponent<UIPanel>();
            // The "no ads" purchase: once bought, ads stop and the button goes.
            UIButton ads = Button("RemoveAdsButton", go.transform, null, 0f, -250f);
            // On a successful purchase the callback turns ads off and hides the button, which the
            // closure captures for that purpose.
            ads.onClick.Add(new EventDelegate(() =>
                PurchasesManager.BuyProduct(PurchasesManager.REMOVE_ADS_SKU, () => {
                    AdsManager.Instance.IsDisabled = true;
                    ads.gameObject.SetActive(false);
                })));
            // The button's transform goes to the pause component under the field name addeals.
            UIGamePause pause = Add<UIGamePause>(go, "addeals", ads.transform);
            Tween<TweenAlpha>(go, 0.3f, pause.TweenAlphaAnimEnd);
            Button("ResumeButton", go.transform, pause.OnPlayClick, 0f, 150f);
            Button("RestartButton", go.transform, pause.Restart, 0f, 50f);
            // Reaches the controller through App.Instance rather than a captured reference. The
            // cast throws if the app's views controller is of another type.
            Button("MenuButton", go.transform, () => ((GameScreenViewsController)App.Instance.ViewsController).GoMainMenu(), 0f, -50f);
            Button("PauseLeaderBoardButton", go.transform, pause.OnLeaderBoardClick, -200f, -150f);
            Button("PauseAchievButton", go.transform, pause.OnAchievButtonClick, 200f, -150f);
            Toggle("SoundToggle", go.transform, true, () => pause.MuteSound(UIToggle.current.value), -400f, 250f);
            Toggle("MusicToggle", go.transform, true, () => pause.MuteMusic(UIToggle.current.value), -250f, 250f);
            Toggle("TestModeToggle", go.transform, false, () => pause.SetTestMode(UIToggle.current.value), 400f, 250f);
            Button("ResetProgressButton", go.transform, pause.ResetProgress, 400f, -250f);
            return pause;
        }

        static void BuildAchievmentPopup(Transform root) {
            // Placed 250 units up. The message fades in while sliding down from 60 units above to
            // its resting place, and the fade's end calls the popup's AchieveAnimationEnd.
            GameObject go = Make("AchievmentPopup", root, 0f, 250f);
            UILabel message = Label("AchieveMessage", go.transform, "", 0f, 0f, false);
            AchievmentPopup popup = Add<AchievmentPopup>(go, "_achieveMessage", message,
                "_achieveIcon", Sprite("AchieveIcon", message.transform, "achiev_done", -300f, 0f, 64, 64));
            Tween<TweenAlpha>(message.gameObject, 0.5f, popup.AchieveAnimationEnd);
            TweenPosition move = Tween<TweenPosition>(message.gameObject, 0.5f);
            move.from = new Vector3(0f, 60f, 0f);
            move.to = Vector3.zero;
        }

        /// <summary>
        /// The level label pulses in ping-pong style between 1 and 1.5 times its size and between
        /// white and yellow. The new-level text grows from half size as it fades, and the sparkle
        /// scales up to double size.
        /// </summary>
        static GameBonusUI BuildBonusUI(Transform parent) {
            GameObject go = Make("Game_Bonus_UI", parent, 0f, 300f);
            UILabel levelLabel = Label("LevelLabel", go.transform, "1", -200f);
            TweenScale levelScale = Tween<TweenScale>(levelLabel.gameObject, 0.5f);
            levelScale.from = Vector3.one;
            levelScale.to = new Vector3(1.5f, 1.5f, 1f);
            levelScale.style = UITweener.Style.PingPong;
            TweenColor levelColor = Tween<TweenColor>(levelLabel.gameObject, 0.5f);
            levelColor.from = Color.white;
            levelColor.to = Color.yellow;
            levelColor.style = UITweener.Style.PingPong;
            // Parented to the given parent rather than to this object, so its y of 100 is not
            // shifted by this object's y of 300.
            UILabel newLevel = Label("NewLevelText", parent, "", 0f, 100f);
            Tween<TweenAlpha>(newLevel.gameObject, 0.5f);
            TweenScale newLevelScale = Tween<TweenScale>(newLevel.gameObject, 0.5f);
            newLevelScale.from = new Vector3(0.5f, 0.5f, 1f);
            newLevelScale.to = Vector3.one;
            UISprite sparcle = Sprite("Sparcle", go.transform, "sparcle", 200f, 0f, 40, 40);
            TweenAlpha sparcleAlpha = Tween<TweenAlpha>(sparcle.gameObject, 0.5f);
            // Two alpha tweens on one sprite. Their ranges are not set here, so the component
            // tells them apart only by their field names.
            TweenAlpha sparcleAlpha2 = Tween<TweenAlpha>(sparcle.gameObject, 0.5f);
            TweenScale sparcleScale = Tween<TweenScale>(sparcle.gameObject, 0.5f);
            sparcleScale.from = Vector3.one;
            sparcleScale.to = new Vector3(2f, 2f, 1f);
            return Add<GameBonusUI>(go,
                "_sparcleAlpha", sparcleAlpha, "_sparcleAlpha2", sparcleAlpha2, "_sparcleScale", sparcleScale,
                "_progressSprite", Sprite("Progress", go.transform, "ui_progress", 0f, 0f, 326, 20),
                "_progressIconTransform", Sprite("ProgressIcon", go.transform, "ui_progress_icon", 0f, 0f, 30, 30).transform,
                "_levelLabel", levelLabel, "_newLevelText", newLevel,
                "_bonusSprite", Sprite("BonusSprite", go.transform, "ui_lv_clock", 240f, 0f, 40, 40),
                "_gameBackground", Sprite("BonusBackground", go.transform, "ui_bonus_bg", 0f, 0f, 1280, 60));
        }

        /// <summary>
        /// Everything the battle uses is built under the field, on the game layer. The prefabs and
        /// the waves are handed to BattleSceneSettings, AppGame and AttackManagerSettings.
        /// </summary>
        static void BuildBattle(Transform gamePanel, GameBonusUI bonusUI) {
            Transform field = Make("Field", gamePanel).transform;
            field.gameObject.layer = GameLayer;
            Transform entitiesRoot = Make("Entities", field).transform;

            // The tap zone is the only 3D collider: a press counts when it is the one hit.
            BoxCollider tapZone = Make("TapZone", field).AddComponent<BoxCollider>();
            tapZone.size = new Vector3(FieldWidth, FieldHeight, 1f);

            // Each wall is 20 thick and centred 10 beyond an edge, so its inner face lies on the
            // border: the left wall at x -610 spans -620 to -600. The extra 40 of length makes the
            // walls overlap at the corners.
            float halfW = FieldWidth / 2f, halfH = FieldHeight / 2f;
            Wall("WallLeft", field, -halfW - 10f, 0f, 20f, FieldHeight + 40f);
            Wall("WallRight", field, halfW + 10f, 0f, 20f, FieldHeight + 40f);
            Wall("WallTop", field, 0f, halfH + 10f, FieldWidth + 40f, 20f);
            Wall("WallBottom", field, 0f, -halfH - 10f, FieldWidth + 40f, 20f);

            var zones = new BoxCollider2D[4];
            // Index parity picks the side and the index range picks the half: 0 is at (-300, 160),
            // 1 at (300, 160), 2 at (-300, -160) and 3 at (300, -160). Each zone is 480 by 240, so
            // the left zones span x -540 to -60, leaving a 120-wide gap in the middle, and the top
            // zones span y 40 to 280.
            for (int i = 0; i < 4; i++) {
                float x = i % 2 == 0 ? -300f : 300f;
                float y = i < 2 ? 160f : -160f;
                zones[i] = Make("SpawnZone" + i, field, x, y).AddComponent<BoxCollider2D>();
                zones[i].size = new Vector2(480f, 240f);
            }

            // Full-screen fade, handed to the battle settings as PauseFade.
            GameObject pauseFade = Sprite("PauseFade", gamePanel, "pause_fade", 0f, 0f, 1280, 720).gameObject;

            // Radius 30 gives a 60-square model and a kinematic body.
            Entity hero = Prefab(EntityPrefab("Hero", "hero", 30f, true));
            Add<HeroAbility>(hero.gameObject, "illumObject", Sprite("Illum", hero.transform, "hero_illum", 0f, 0f, 80, 80, false).gameObject);

            // The coin has no body; its lifetime field is set to 6.
            Entity coin = Prefab(EntityPrefab("Coin", "coin", 25f, false));
            Add<CoinAbility>(coin.gameObject, "lifetime", 6f,
                "illumObject", Sprite("Illum", coin.transform, "coin_illum", 0f, 0f, 70, 70, false).gameObject,
                "lifetimeLabel", Label("Lifetime", coin.transform, "5"));
            Tween<TweenAlpha>(coin.gameObject, 0.3f);

            Entity slow = Prefab(BonusPrefab("SpeedSlowBonus", "bonus_ice"));
            Entity freeze = Prefab(BonusPrefab("FreezeBonus", "bonus_clock"));
            Entity scoreX2 = Prefab(BonusPrefab("ScoreMultiplierBonus", "bonus_x2"));

            // Yellow enemies use simple movement, play a sound on hitting a wall and move at up to
            // 160.
            Entity yellow = EntityPrefab("YellowEnemy", "enemy_yellow", 20f, true);
            Add<SimpleMoveBehaviourSettings>(yellow.gameObject, "wallCollisionSound", "yellow_kick_wall");
            EnemyAbilities(yellow, 160f);
            Prefab(yellow);

            // A null sprite means EntityPrefab adds no model. The red enemy gets its own Model
            // instead, 44 square for its radius of 22, with an alpha tween, and it follows at up
            // to 90.
            Entity red = EntityPrefab("RedEnemy", null, 22f, true);
            Tween<TweenAlpha>(Sprite("Model", red.transform, "enemy_red", 0f, 0f, 44, 44).gameObject, 0.5f);
            // Must be added before EnemyAbilities, which looks up the enemy's BehaviourSettings
            // component at the moment it is called.
            Add<FollowEnemyBehaviourSettings>(red.gameObject);
            EnemyAbilities(red, 90f);
            Prefab(red);

            // The hero starts at the field's centre, and the first coin at (200, 150).
            Transform heroStart = Make("HeroStart", field).transform;
            Transform coinStart = Make("CoinStart", field, 200f, 150f).transform;

            GameObject appGame = Make("AppGame");
            // The battle settings sit on a child of the AppGame object. The sounds are given as
            // names.
            Add<BattleSceneSettings>(Make("BattleSceneSettings", appGame.transform),
                "PauseFade", pauseFade, "PlayerPrefab", hero, "EntitiesRoot", entitiesRoot,
                "coinStartPosition", coinStart, "heroStartPosition", heroStart, "coinPrefab", coin,
                "speedSlowEntityPrefab", slow, "freezeBonusPrefab", freeze, "scoreMultplierPrefab", scoreX2,
                "spawnZones", zones, "playerTapZone", tapZone, "_gameBonusUI", bonusUI,
                "battleThemeSound", "battle_music", "catchCoinSound", "catch_coin",
                "speedSlowBoostSound", "speed_slow_boost", "playerTapSound", "start");
            // Lists the same two enemy prefabs that the waves below use.
            Add<AppGame>(appGame, "_entitiesPrefabs", new[] { yellow, red });

            // Each spawn is rotated so its local x axis points into the field: 0 for the left, 180
            // for the right, -90 for the top and 90 for the bottom.
            SpawnPosition left = Spawn("SpawnLeft", field, -560f, 0f, 0f);
            SpawnPosition right = Spawn("SpawnRight", field, 560f, 0f, 180f);
            SpawnPosition top = Spawn("SpawnTop", field, 0f, 280f, -90f);
            SpawnPosition bottom = Spawn("SpawnBottom", field, 0f, -280f, 90f);
            // Four waves, in order. The second, for example, has a spawn delay of 2 and two
            // sub-waves: one yellow from the right with delay 0, count 1 and spawn time 1, and one
            // red from the bottom with delay 1.
            Add<AttackManagerSettings>(Make("AttackManagerSettings"), "attackWaves", new[] {
                Wave(4f, SubWave("yellow", yellow, top, 0f, 2, 2f)),
                Wave(2f, SubWave("yellow", yellow, right, 0f, 1, 1f), SubWave("red", red, bottom, 1f, 1, 1f)),
                Wave(3f, SubWave("yellow", yellow, left, 0f, 2, 2f), SubWave("yellow", yellow, top, 1f, 1, 1f)),
                Wave(3f, SubWave("yellow", yellow, bottom, 0f, 3, 3f), SubWave("red", red, left, 2f, 1, 1f))
            });
        }

        static void Wall(string name, Transform field, float x, float y, float width, float height) {
            // A static 2D box of the given size at the given field position.
            Make(name, field, x, y).AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        }

        /// <summary>
        /// The model sprite is sized to the collider's diameter, truncated to whole units, so
        /// radius 25 gives 50 by 50. Only entities with body set get a kinematic Rigidbody2D, which
        /// code moves rather than physics.
        /// </summary>
        static Entity EntityPrefab(string name, string sprite, float radius, bool body) {
            GameObject go = Make(name);
            if (sprite != null) {
                Sprite("Model", go.transform, sprite, 0f, 0f, (int)(radius * 2f), (int)(radius * 2f));
            }
            go.AddComponent<CircleCollider2D>().radius = radius;
            if (body) {
                go.AddComponent<Rigidbody2D>().isKinematic = true;
            }
            return go.AddComponent<Entity>();
        }

        static Entity BonusPrefab(string name, string sprite) {
            // Every bonus has radius 25, no body and an alpha tween.
            Entity bonus = EntityPrefab(name, sprite, 25f, false);
            bonus.gameObject.AddComponent<BonusAbility>();
            Tween<TweenAlpha>(bonus.gameObject, 0.3f);
            return bonus;
        }

        static void EnemyAbilities(Entity enemy, float speed) {
            Add<MoveAbility>(enemy.gameObject, "maxSpeed", speed);
            // Gets whichever BehaviourSettings component the enemy holds at this point, which is
            // why callers add it first.
            Add<AIBehaviourAbility>(enemy.gameObject, "startBehaviourSettings", enemy.GetComponent<BehaviourSettings>());
            enemy.gameObject.AddComponent<RoleAbility>();
        }

        /// <summary>
        /// Builds an entrance marker plus two flank points 60 units to either side of it along the
        /// marker's rotated up axis.
        /// </summary>
        static SpawnPosition Spawn(string name, Transform field, float x, float y, float angle) {
            GameObject go = Make(name, field, x, y);
            go.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
            // Rotates up by the angle. At angle 0 the side is (0, 60), so the left spawn's flanks
            // land at (-560, 60) and (-560, -60). At -90 it is (60, 0), so the top spawn's flanks
            // land at (60, 280) and (-60, 280).
            Vector3 side = Quaternion.Euler(0f, 0f, angle) * Vector3.up * 60f;
            GameObject form = Sprite("FormPos", go.transform, "spawn_marker", 0f, 0f, 60, 60, false).gameObject;
            form.AddComponent<Animation>();
            // The flanks are children of the field, not of the marker, so the offset is added to
            // the field position by hand and the rotation copied afterwards.
            Transform s1 = Make("SPos1", field, x + side.x, y + side.y).transform;
            Transform s2 = Make("SPos2", field, x - side.x, y - side.y).transform;
            s1.rotation = s2.rotation = go.transform.rotation;
            return Add<SpawnPosition>(go, "formPos", form.transform, "sPos1", s1, "sPos2", s2);
        }

        static AttackWave Wave(float spawnDelay, params AttackSubWave[] subWaves) {
            return new AttackWave { spawnDelay = spawnDelay, attackSubWaves = subWaves };
        }

        /// <summary>
        /// Stores the enemy's GameObject rather than the Entity. The count is a byte, so it caps at
        /// 255.
        /// </summary>
        static AttackSubWave SubWave(string name, Entity enemy, SpawnPosition entrance, float delay, byte count, float spawnTime) {
            return new AttackSubWave {
                name = name, entityObj = enemy.gameObject, entrance = entrance,
                delay = delay, monstersCount = count, monstersSpawnTime = spawnTime
            };
        }

        static void BuildServices(Transform root) {
            Add<LeaderBoardManager>(Make("LeaderBoardManager"));
            // The push popup starts inactive under the push object; its close button calls the
            // behaviour's CloseButton.
            GameObject push = Make("PushBehaviour", root, 0f, 200f);
            Transform pushButton = Make("PushPopup", push.transform, active: false).transform;
            PushBehaviour pushBehaviour = Add<PushBehaviour>(push, "button", pushButton,
                "label", Label("PushLabel", pushButton, ""));
            Button("PushCloseButton", pushButton, pushBehaviour.CloseButton, 0f, -60f);
            Add<GooglePlay>(Make("GooglePlay"));
            Add<ShareItManager>(Make("ShareItManager"));
            Add<AdsManager>(Make("AdsManager"));
            // Both background sprites start as bg_normal on the UI root. BGChanger gets them
            // together with the three background names it may use.
            Add<BGChanger>(Make("BGChanger", root),
                "bg", Sprite("Background", root, "bg_normal", 0f, 0f, 1280, 720),
                "staticBG", Sprite("StaticBackground", root, "bg_normal", 0f, 0f, 1280, 720),
                "_backgrounds", new[] { "bg_normal", "bg_night", "bg_space" });
        }
    }
}
