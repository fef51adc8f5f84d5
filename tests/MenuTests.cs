/*
 * Drives the game through GameRun scripts, which are text commands one per line (frames, seconds,
 * click, key, press, move, release). The tests then assert which views are shown, the audio state,
 * the hero's position and the stored user profile. Each test opens its own GameRun in a using
 * block, so the run is disposed even when an assertion fails. Code that acts on game objects
 * directly, such as completing achievements, showing popups or setting a counter, is wrapped in
 * EngineLoop.Run. Lose is shared by the tests that need a lost battle.
 */
using System;
using System.IO;
using System.Linq;
using Core;
using Game.UI;
using Host;
using Store;
using UI;
using UnityEngine;
using Xunit;
using AchievmentTypes = Store.Achievments.AchievmentTypes;

namespace Game.Tests {
    public class MenuTests {
        /// <summary>
        /// Read from App.Instance on every access, so after run.Start it returns whatever profile
        /// the restarted app holds rather than a stale one.
        /// </summary>
        static UserProfile Profile { get { return App.Instance.CurrentUserProfile; } }

        /// <summary>
        /// The cast throws InvalidCastException if the views controller is of any other type.
        /// </summary>
        static GameScreenViewsController Controller { get { return (GameScreenViewsController)App.Instance.ViewsController; } }

        /// <summary>
        /// From a held hero: catch the first coin (it lets the waves run), then wait in the
        /// enemies' way until the battle is lost; the hold lasts long enough for OneTapHold5.
        /// </summary>
        static void Lose(GameRun run) {
            // The script spans about 22 seconds of game time (1 + 1 + 20), and EndLoseForm is
            // checked only after release, so the loss must come within that span.
            run.Do("move 740 435\nmove 840 510\nseconds 1\nmove 640 360\nseconds 1\nmove 340 360\nseconds 20\nrelease");
            Assert.True(GameRun.Shown("EndLoseForm"), "the battle was not lost");
        }

        [Fact]
        public void PlayShowsTheTutorialThenTheBackKeyPausesAndThePauseResumesRestartsAndOpensTheLists() {
            using (var run = new GameRun()) {
                // The 300 frames let the start sequence reach the main menu before PlayButton is
                // clicked.
                run.Do("frames 300\nclick PlayButton\nseconds 0.5");
                Assert.True(GameRun.Shown("TutorialView"));
                Assert.True(AudioController.IsPaused("mainmenu_music"));
                // Pressing at x 640 and dragging to 740 moves the hero 100 units, which is the x
                // checked after resume.
                run.Do("click TutorialCloseButton\nseconds 0.5\npress 640 360\nmove 740 360\nseconds 0.5");
                Assert.False(GameRun.Shown("TutorialView"));
                Assert.True(AudioController.IsPlaying("battle_music"));
                Assert.False(AudioController.IsPlaying("mainmenu_music"));

                run.Do("key escape\nframes 5");
                Assert.True(GameRun.Shown("GamePause"));
                Assert.True(AudioController.IsPaused("battle_music"));
                // An alpha strictly between 0.05 and 0.95 five frames after the key means the game
                // panel fades out rather than vanishing at once; a second later it must be hidden.
                Assert.InRange(GameRun.Find<UIPanel>("GamePanel").alpha, 0.05f, 0.95f);
                run.Do("seconds 1");
                Assert.False(GameRun.Shown("GamePanel"));

                run.Do("click ResumeButton\nseconds 1");
                Assert.False(GameRun.Shown("GamePause"));
                Assert.True(AudioController.IsPlaying("battle_music"));
                // The hero still at x 100, within a tolerance of 1, shows that pause and resume
                // kept the battle state; the restart below must bring it back to 0.
                Assert.Equal(100f, GameRun.Find<Transform>("Hero(Clone)").position.x, 1f);

                run.Do("key escape\nseconds 1\nclick RestartButton\nseconds 1");
                Assert.False(GameRun.Shown("GamePause"));
                Assert.Equal(0f, GameRun.Find<Transform>("Hero(Clone)").position.x, 1f);
                Assert.True(AudioController.IsPlaying("battle_music"));

                // Opening either list from the pause replaces the pause, and closing the
                // leaderboard must bring the pause back.
                run.Do("key escape\nseconds 1\nclick PauseAchievButton\nseconds 1");
                Assert.True(GameRun.Shown("AchievmentsView"));
                Assert.False(GameRun.Shown("GamePause"));
                run.Do("click AchievCloseButton\nseconds 1\nclick PauseLeaderBoardButton\nseconds 1");
                Assert.True(GameRun.Shown("LeaderBoardView"));
                Assert.False(GameRun.Shown("AchievmentsView"));
                run.Do("click LeaderBoardCloseButton\nseconds 1");
                Assert.False(GameRun.Shown("LeaderBoardView"));
                Assert.True(GameRun.Shown("GamePause"));
            }
        }

        /// <summary>
        /// Each row gives where the run starts, the commands before the back key, and the object
        /// that must then be shown; null means the back key must request a quit instead.
        /// </summary>
        [Theory]
        [InlineData(false, "", null)]
        [InlineData(false, "click AchievButton", "MainScreenView")]
        [InlineData(false, "click PlayButton", "Hero(Clone)")]
        [InlineData(true, "", "GamePause")]
        [InlineData(true, "key escape", "MainScreenView")]
        [InlineData(true, "key escape\nseconds 1\nclick PauseLeaderBoardButton", "GamePause")]
        [InlineData(true, "lose", "MainScreenView")]
        public void TheBackKeyPausesClosesTheOverlayOrGoesBackAndQuitsFromTheMenu(bool inBattle, string commands, string expected) {
            using (var run = new GameRun()) {
                if (inBattle) {
                    run.StartBattle();
                } else {
                    run.Do("frames 300");
                }
                // "lose" is a marker handled here, not a script passed to Do.
                if (commands == "lose") {
                    Lose(run);
                } else {
                    // The extra second lets the commands' transitions finish before the back key
                    // is pressed.
                    run.Do(commands + "\nseconds 1");
                }
                run.Do("key escape\nseconds 1");
                // QuitRequested must be true exactly when no view is expected, so the back key
                // quits only from the bare main menu.
                Assert.Equal(expected == null, EngineLoop.QuitRequested);
                if (expected != null) {
                    Assert.True(GameRun.Shown(expected), expected + " is not shown");
                    string[] views = { "MainScreenView", "GamePause", "TutorialView", "AchievmentsView", "LeaderBoardView", "EndLoseForm" };
                    // No other listed view may remain visible, so the back key must replace the
                    // current view rather than stack on it; for Hero(Clone) all six must be
                    // hidden.
                    Assert.DoesNotContain(views, v => v != expected && GameRun.Shown(v));
                }
            }
        }

        [Fact]
        public void TheTogglesSetTheCategoryVolumesAndMutedMusicStaysPausedOnResume() {
            using (var run = new GameRun()) {
                run.StartBattle();
                // One click on each toggle in the pause must bring all three categories to 0.
                run.Do("key escape\nseconds 1\nclick SoundToggle\nclick MusicToggle");
                Assert.Equal(0f, AudioController.GetCategoryVolume("Sounds"));
                Assert.Equal(0f, AudioController.GetCategoryVolume("GUISounds"));
                Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
                run.Do("click ResumeButton\nseconds 1");
                // Music muted before resume leaves battle music paused instead of playing at zero
                // volume.
                Assert.True(AudioController.IsPaused("battle_music"));
                // A second MusicToggle click must restore Music to 1, and resuming then plays the
                // music.
                run.Do("key escape\nseconds 1\nclick MusicToggle\nclick ResumeButton\nseconds 1");
                Assert.Equal(1f, AudioController.GetCategoryVolume("Music"));
                Assert.True(AudioController.IsPlaying("battle_music"));
            }
        }

        [Fact]
        public void AchievementsCompletedInARowShowTheirPopupsOneAfterAnother() {
            using (var run = new GameRun()) {
                run.Do("frames 300");
                // Both completions happen in one engine step, so the popups must queue, with the
                // first completed shown first.
                EngineLoop.Run(() => {
                    Profile.Achievments.Complete(AchievmentTypes.Play5Sessions);
                    Profile.Achievments.Complete(AchievmentTypes.Collect44Coins);
                });
                run.Do("seconds 0.3");
                Assert.Equal(Language.Get("achievment_Play5Sessions"), GameRun.Text("AchieveMessage"));
                Assert.True(GameRun.Shown("AchieveIcon"));
                string seen = "";
                // Polls one frame at a time, for at most 300 frames, while the message is shown,
                // and records a text only when it differs from the last one; frames showing A, A,
                // B, B give "|A|B".
                for (int i = 0; i < 300 && GameRun.Shown("AchieveMessage"); i++) {
                    string text = GameRun.Text("AchieveMessage");
                    if (!seen.EndsWith(text)) {
                        seen += "|" + text;
                    }
                    run.Do("frames 1");
                }
                // The loop stops at the first frame without a message, so any hidden gap between
                // the two popups would leave only the first text and fail here.
                Assert.Equal("|" + Language.Get("achievment_Play5Sessions") + "|" + Language.Get("achievment_Collect44Coins"), seen);
                Assert.False(GameRun.Shown("AchieveIcon"));
            }
        }

        /// <summary>
        /// Completes the achievement and counts the frames its message stays shown, not counting
        /// the first frame stepped; the 5000 cap returns 5000 for a popup that never hides instead
        /// of looping forever.
        /// </summary>
        static int FramesShown(GameRun run, AchievmentTypes type) {
            EngineLoop.Run(() => Profile.Achievments.Complete(type));
            int frames = 0;
            for (run.Do("frames 1"); GameRun.Shown("AchieveMessage") && frames < 5000; frames++) {
                run.Do("frames 1");
            }
            return frames;
        }

        [Fact]
        public void AnAchievementPopupStaysAsLongLateInTheGameAsEarly() {
            using (var run = new GameRun()) {
                run.Do("frames 300");
                int early = FramesShown(run, AchievmentTypes.Play5Sessions);
                // 100 seconds of play pass before the second measure, and the two durations may
                // differ by at most one frame.
                run.Do("seconds 100");
                Assert.InRange(FramesShown(run, AchievmentTypes.Collect44Coins), early - 1, early + 1);
            }
        }

        [Fact]
        public void ACounterAskedForTheValueItStartsFromShowsThatValue() {
            using (var run = new GameRun()) {
                UILabel label = new GameObject("Counter").AddComponent<UILabel>();
                UICounterEffect counter = label.gameObject.AddComponent<UICounterEffect>();
                EngineLoop.Run(() => counter.SetValue(7, 7, false));
                // Two frames give the counter effect at least one update after SetValue before the
                // label is read.
                run.Do("frames 2");
                Assert.Equal("7", label.text);
            }
        }

        [Fact]
        public void TheProfileOutlivesAQuitAndResetProgressClearsIt() {
            using (var run = new GameRun()) {
                run.StartBattle();
                Lose(run);
                // int.Parse throws if the lose score label is not a plain integer.
                int score = int.Parse(GameRun.Text("LoseScore"));
                Assert.True(score > 0);
                // After a restart, the session count, best score and the achievement earned by
                // Lose must still be in the profile.
                run.Start();
                run.Do("frames 300");
                Assert.Equal(1, Profile.GameStatistic.SessionsCount);
                Assert.Equal(score, Profile.MaxScore);
                Assert.Contains(AchievmentTypes.OneTapHold5, Profile.Achievments.CompleteAchievments);
                // Kept to check that resetting progress assigns a different login.
                string login = Profile.TempUserLogin;

                // The reset is reached from the pause of a second battle, after closing its
                // tutorial.
                run.Do("click PlayButton\nseconds 0.5\nclick TutorialCloseButton\nseconds 0.5\nkey escape\nseconds 1\nclick ResetProgressButton");
                // Values are read after another restart, so the reset must reach stored data, not
                // only memory.
                run.Start();
                Assert.Equal(0, Profile.GameStatistic.SessionsCount);
                Assert.Equal(0, Profile.MaxScore);
                Assert.Empty(Profile.Achievments.CompleteAchievments);
                Assert.NotEqual(login, Profile.TempUserLogin);
            }
        }

        [Fact]
        public void FromTheThirdSessionTheListComesOnceBeforeARestartedBattle() {
            using (var run = new GameRun()) {
                run.StartBattle();
                // Set directly once the battle is running, so the restart below is the first one
                // made at three sessions.
                Profile.GameStatistic.SessionsCount = 3;
                run.Do("move 740 360\nkey escape\nseconds 1\nclick RestartButton\nseconds 1");
                Assert.True(GameRun.Shown("AchievmentsView"));
                // While the list is shown the hero is still at x 100, so the restart waits for the
                // list to be closed.
                Assert.Equal(100f, GameRun.Find<Transform>("Hero(Clone)").position.x, 1f);
                run.Do("click AchievCloseButton\nseconds 1");
                Assert.False(GameRun.Shown("AchievmentsView"));
                Assert.Equal(0f, GameRun.Find<Transform>("Hero(Clone)").position.x, 1f);
                // A second restart in the same run shows no list and resets at once, so the list
                // comes only once.
                run.Do("press 640 360\nmove 740 360\nkey escape\nseconds 1\nclick RestartButton\nseconds 1");
                Assert.False(GameRun.Shown("AchievmentsView"));
                Assert.Equal(0f, GameRun.Find<Transform>("Hero(Clone)").position.x, 1f);
            }
        }

        /// <summary>
        /// Each row picks the plain or update popup, the button or back key that closes it, the
        /// callback text expected, and the view the popup must hide and then restore.
        /// </summary>
        [Theory]
        [InlineData(false, false, "PopupOkButton", "ok", "MainScreenView")]
        [InlineData(false, false, "escape", "", "MainScreenView")]
        [InlineData(true, false, "UpdatePopupOkButton", "ok", "MainScreenView")]
        [InlineData(true, true, "UpdatePopupCancelButton", "cancel", "GamePause")]
        public void APopupRunsItsButtonsActionAndGivesBackTheViewItHid(bool update, bool inBattle, string close, string action, string back) {
            using (var run = new GameRun()) {
                if (inBattle) {
                    run.StartBattle();
                } else {
                    run.Do("frames 300");
                }
                string ran = "";
                // The plain popup is given the main screen as the view to hide; the update popup
                // gets none, yet must still hide the pause in the last row.
                View menu = update ? null : GameRun.Find<View>("MainScreenView");
                EngineLoop.Run(() => {
                    if (update) {
                        // The callbacks append to ran, so the assertion shows which one ran and
                        // that it ran once; closing with the back key must run neither, leaving
                        // ran empty.
                        Controller.ShowUpdatePopup(() => ran += "ok", () => ran += "cancel");
                    } else {
                        Controller.ShowPopup(menu, "hello", () => ran += "ok", () => ran += "cancel");
                    }
                });
                run.Do("seconds 1");
                string popup = update ? "UpdatePopup" : "Popup";
                Assert.True(GameRun.Shown(popup));
                Assert.False(GameRun.Shown(back));
                if (!update) {
                    Assert.Equal("hello", GameRun.Text("PopupMessage"));
                }
                run.Do((close == "escape" ? "key escape" : "click " + close) + "\nseconds 1");
                Assert.Equal(action, ran);
                Assert.False(GameRun.Shown(popup));
                Assert.True(GameRun.Shown(back));
            }
        }

        [Fact]
        public void ShareWritesTheScreenshotAsPngAndHandsItToTheShareIntent() {
            using (var run = new GameRun()) {
                run.Do("frames 300");
                // The capture covers only the share click and two frames; its Text is read after
                // it is disposed.
                var log = new LogCapture();
                using (log) {
                    run.Do("click ShareButton\nframes 2");
                }
                // Single throws unless the data folder holds exactly one PNG file.
                string png = Directory.GetFiles(run.DataFolder, "*.png").Single();
                // The first four bytes must be the standard PNG signature.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(png).Take(4));
                Assert.Contains("parse(\"file://" + png + "\")", log.Text);
                Assert.Contains("currentActivity.startActivity(android.content.Intent)", log.Text);
                Assert.Contains("[Analytics] ShareIt", log.Text);
            }
        }
    }
}
