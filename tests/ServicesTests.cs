/*
 * Checks the services the game starts alongside its menus: store inventory and purchases,
 * authentication, cloud functions, push notifications, ads and the reachability checker. The tests
 * read these through log text gathered by LogCapture, the names of recorded ParseCloud calls and
 * the views shown. CloudCalls copies those names while holding a lock on the call list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

namespace Game.Tests {
    public class ServicesTests {
        [Fact]
        public void AtStartTheServicesRunAndAPushedAlertShowsUntilClosed() {
            // The capture is opened before the run, so the start-up log lines are included.
            using (var log = new LogCapture())
            using (var run = new GameRun()) {
                run.Do("frames 300");
                Assert.Contains("Query inventory succeeded", log.Text);
                Assert.Contains("Authentication failed.", log.Text);
                // Start-up must make exactly these two cloud calls, in this order.
                Assert.Equal(new[] { "updateInstallation", "tomorrowIn18" }, CloudCalls());
                // Hours truncates the offset, so a zone at +5:30 must report 5 as timeZone in the
                // first call.
                Assert.Equal(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours, ParseCloud.Calls[0].Value["timeZone"]);

                // The screen command returns a dump of the current screen, which must list the
                // popup's close button.
                string screen = run.Do("push {\"alert\":\"Come back!\"}\nscreen");
                Assert.Equal("Come back!", GameRun.Text("PushLabel"));
                Assert.Contains("PushCloseButton", screen);
                run.Do("click PushCloseButton");
                Assert.False(GameRun.Shown("PushPopup"));

                // After the send command, scheduledPush must be the latest cloud call.
                run.Do("send PushBehaviour SendPush");
                Assert.Equal("scheduledPush", CloudCalls().Last());
            }
        }

        [Fact]
        public void RemoveAdsInThePauseAnswersUnpaidAndAdsStay() {
            using (var log = new LogCapture())
            using (var run = new GameRun()) {
                run.StartBattle();
                // The hero is released before pausing; with nothing owned the purchase fails, and
                // the ads, the button and the ad handler all stay.
                run.Do("release\nkey escape\nseconds 1\nclick RemoveAdsButton");
                Assert.Contains("Purchase failed", log.Text);
                Assert.False(AdsManager.Instance.IsDisabled);
                Assert.True(GameRun.Shown("RemoveAdsButton"));
                Assert.True(AddealHandler.IsShown);
            }
        }

        /// <summary>
        /// Ownership is either found when the game starts or granted just before the button is
        /// clicked; both paths must turn off the ads and hide the button.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnOwnedNoAdsProductDisablesAdsAndTheButton(bool foundByInventory) {
            using (var run = new GameRun()) {
                if (foundByInventory) {
                    // A returning buyer: the store's inventory holds the purchase when the game starts.
                    OnePF.OpenIAB.MarkOwnedForTest(PurchasesManager.REMOVE_ADS_SKU);
                    // The game is started again after marking the product, so the start-up
                    // inventory query already sees it as owned.
                    Host.Program.Start(run.DataFolder);
                }
                run.StartBattle();
                // Marked again in both rows; in the false row this is the only marking, made
                // before the purchase click.
                OnePF.OpenIAB.MarkOwnedForTest(PurchasesManager.REMOVE_ADS_SKU);
                run.Do("release\nkey escape\nseconds 1");
                if (!foundByInventory) {
                    run.Do("click RemoveAdsButton");
                }
                Assert.True(AdsManager.Instance.IsDisabled);
                Assert.False(GameRun.Shown("RemoveAdsButton"));

                // After resume and a second pause, the ad handler must not be shown.
                run.Do("click ResumeButton\nseconds 1\nkey escape\nseconds 1");
                Assert.True(GameRun.Shown("GamePause"));
                Assert.False(AddealHandler.IsShown);
            }
        }

        [Fact]
        public void StartsAreCountedUpToThreeAndTheNextDayReminderIsAskedOnce() {
            using (var run = new GameRun()) {
                var counts = new List<int>();
                int reminders = 0;
                // Four starts must count 1, 2, 3, 3, so the start count stops at three.
                for (int start = 0; start < 4; start++) {
                    if (start > 0) {
                        run.Start();
                    }
                    run.Do("frames 300");
                    counts.Add(PlayerPrefs.GetInt("countOfStarts"));
                    Assert.Equal(counts.Last(), Core.App.Instance.CurrentUserProfile.CountOfStarts);
                    // Summed over all four starts, the reminder calls must total exactly one.
                    reminders += CloudCalls().Count(name => name == "tomorrowIn18");
                }
                Assert.Equal(new[] { 1, 2, 3, 3 }, counts);
                Assert.Equal(1, reminders);
            }
        }

        [Fact]
        public void APushWithoutAlertIsPassedOnButShowsNothing() {
            using (var log = new LogCapture())
            using (var run = new GameRun()) {
                // A payload with only a badge must reach the push handler, as the log shows,
                // without opening the popup.
                run.Do("frames 300\npush {\"badge\":1}");
                Assert.False(GameRun.Shown("PushPopup"));
                Assert.Contains("handleParsePushNotificationReceived", log.Text);
            }
        }

        [Theory]
        [InlineData("NotReachable", "ReachableViaCarrierDataNetwork")]
        [InlineData("ReachableViaLocalAreaNetwork", "NotReachable")]
        public void TheInternetCheckerReportsOnlyChangesOfReachability(string atStart, string later) {
            // The previous value is restored in finally, so other tests see the variable as it was
            // even if this one fails.
            string setting = Environment.GetEnvironmentVariable("GAME_INTERNET");
            try {
                Environment.SetEnvironmentVariable("GAME_INTERNET", atStart);
                using (var run = new GameRun()) {
                    run.Do("frames 300");
                    Misc.InternetChecker checker = Misc.InternetChecker.Instance;
                    bool online = atStart != "NotReachable";
                    Assert.Equal(online, checker.IsInternetAvailable);
                    int changes = 0;
                    // Subscribed after start-up, so the starting state is not counted as a change.
                    checker.ConnectionStatusChanged += () => changes++;
                    // Six seconds with the same reachability must raise no event.
                    run.Do("seconds 6");
                    Assert.Equal(0, changes);

                    Environment.SetEnvironmentVariable("GAME_INTERNET", later);
                    // After the value flips, availability must follow and exactly one change must
                    // be reported.
                    run.Do("seconds 5.1");
                    Assert.Equal(!online, checker.IsInternetAvailable);
                    Assert.Equal(1, changes);
                }
            } finally {
                Environment.SetEnvironmentVariable("GAME_INTERNET", setting);
            }
        }

        static List<string> CloudCalls() {
            // Reads the names under a lock on the shared call list.
            lock (ParseCloud.Calls) {
                return ParseCloud.Calls.Select(call => call.Key).ToList();
            }
        }
    }
}
