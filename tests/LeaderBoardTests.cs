/*
 * Checks the leaderboard end to end. Seed writes server users and a Facebook profile into the
 * run's data folder before start. The tests then open the board from the pause menu, or call
 * LeaderBoardManager inside EngineLoop.Run, and advance game time so the replies arrive before
 * asserting. Expected row orders come from the Users table through NamesBy and are compared with
 * the labels Rows reads off the screen, while StoredScore and AddUsers read and change the user
 * file between steps. Two tests also cover the temporary account's password and when a new best
 * score reaches the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Game.Entities;
using Game.LeaderBoard;
using UnityEngine;
using Xunit;

namespace Game.Tests {
    public class LeaderBoardTests {
        /// <summary>
        /// Home follows the machine's region, which is what the local tab is checked against;
        /// Abroad is another code, so the twelve users split six and six.
        /// </summary>
        static readonly string Home = RegionInfo.CurrentRegion.TwoLetterISORegionName;
        static readonly string Abroad = Home == "DE" ? "FR" : "DE";

        // A dozen users in two countries; those with a Facebook id 1001, 1004, 1007, 1009 are the friends.
        static readonly object[][] Users = {
            new object[] { "Gert", Abroad, 150, 1007 }, new object[] { "Alice", Home, 120, 1001 },
            new object[] { "Hans", Abroad, 110, 0 }, new object[] { "Bob", Home, 95, 1002 },
            new object[] { "Carol", Home, 80, 0 }, new object[] { "Ines", Abroad, 70, 1009 },
            new object[] { "Dave", Home, 60, 1004 }, new object[] { "Jan", Abroad, 50, 0 },
            new object[] { "Erin", Home, 40, 0 }, new object[] { "Karl", Abroad, 30, 1011 },
            new object[] { "Frank", Home, 20, 1006 }, new object[] { "Lena", Abroad, 10, 0 }
        };

        static void Seed(string folder) {
            // Each row becomes a user keyed user0 to user11, with the name also used as username
            // and password; a Facebook id of 0 leaves the facebookId key out.
            var users = Users.Select((u, i) => {
                var user = new Dictionary<string, object> { { "objectId", "user" + i }, { "username", u[0] }, { "password", u[0] },
                    { "name", u[0] }, { "country", u[1] }, { "score", u[2] }, { "updatedAt", "2026-12-01T10:00:00.000Z" } };
                if ((int)u[3] > 0) {
                    user["facebookId"] = u[3];
                }
                return user;
            });
            File.WriteAllText(Path.Combine(folder, "parse_users.json"), JsonSerializer.Serialize(users));
            // The Facebook profile that the Facebook button logs in with: its id, display name and
            // four friend ids.
            File.WriteAllText(Path.Combine(folder, "facebook_user.json"),
                "{\"id\":\"2000\",\"token\":\"t\",\"name\":\"Me On Facebook\",\"picture\":\"\",\"friends\":[\"1001\",\"1004\",\"1007\",\"1009\"]}");
        }

        static List<string> Rows(string field) {
            // Rows from top to bottom, found by sorting the container's children by descending
            // local y and reading the named label of each.
            return GameObject.Find("ItemsContainer").transform.Cast<Transform>().OrderByDescending(t => t.localPosition.y)
                .Select(t => t.Find(field).GetComponent<UILabel>().text).ToList();
        }

        static List<string> NamesBy(Func<object[], bool> which, string me, int myScore) {
            // Expected names are the chosen users plus the player at myScore, highest score first.
            return Users.Where(which).Select(u => Tuple.Create((string)u[0], (int)u[2])).Append(Tuple.Create(me, myScore))
                .OrderByDescending(u => u.Item2).Select(u => u.Item1).ToList();
        }

        static int StoredScore(GameRun run, Func<JsonElement, bool> which) {
            // Single throws unless exactly one user matches, so with IsFacebookUser the file may
            // hold only one linked account.
            using (var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(run.DataFolder, "parse_users.json")))) {
                return doc.RootElement.EnumerateArray().Single(which).GetProperty("score").GetInt32();
            }
        }

        // Players who sign up on the server while the game runs.
        static void AddUsers(GameRun run, params Dictionary<string, object>[] added) {
            string path = Path.Combine(run.DataFolder, "parse_users.json");
            // The whole file is read, extended and written back; users added this way carry only
            // the keys the caller gives.
            var users = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(path));
            users.AddRange(added);
            File.WriteAllText(path, JsonSerializer.Serialize(users));
        }

        static bool IsFacebookUser(JsonElement u) {
            // An authData property marks the account linked by a Facebook login.
            return u.TryGetProperty("authData", out _);
        }

        // Plays as a player: the hero is dragged onto coins up to the points, then into an enemy.
        static int PlayAndLose(GameRun run, int points) {
            BattleScene battle = AppGame.BattleSceneInstance;
            run.CollectCoinsUntil(() => battle.Player.Score >= points);
            // Up to 5000 moves toward the first Assaulter. With no enemy yet, the hero is moved
            // onto its own place, which only lets a frame pass.
            for (int i = 0; i < 5000 && battle.BattleStatus == BattleScene.Status.InProcess; i++) {
                Entity enemy = battle.EntityManager.GetEntities().FirstOrDefault(e => e.PlayerType == Player.Types.Assaulter);
                run.MoveHeroTo(enemy == null ? battle.Player.HeroEntity.Position : enemy.transform.position);
            }
            // The loop must end in a loss, not by running out of moves.
            Assert.Equal(BattleScene.Status.Failed, battle.BattleStatus);
            return battle.Player.Score;
        }

        [Fact]
        public void AfterABattleTheLeaderBoardShowsGlobalLocalAndFriendsAndFacebookLogsInAndOut() {
            using (var run = new GameRun(Seed)) {
                run.StartBattle();
                int score = PlayAndLose(run, 45);
                // Restart from the lose screen, hold the hero, pause, and open the board from the
                // pause menu.
                run.Do("seconds 2\nclick LoseRestartButton\nseconds 1\npress 640 360\nframes 2\nkey escape\nseconds 1\nclick PauseLeaderBoardButton\nseconds 2");

                // Global: everyone by score, the player's own row (selected) before those of the same score.
                string me = "User" + Core.App.Instance.CurrentUserProfile.TempUserLogin;
                // Thirteen rows: the twelve seeded users and the player, ranked 1 to 13.
                Assert.Equal(NamesBy(u => true, me, score), Rows("Name"));
                Assert.Equal(Enumerable.Range(1, 13).Select(i => i.ToString()), Rows("Rank"));
                // The row holding the Selected marker must be the player's, showing the score just
                // played.
                var selected = GameObject.Find("Selected").transform.parent;
                Assert.Equal(me, selected.Find("Name").GetComponent<UILabel>().text);
                Assert.Equal(score.ToString(), selected.Find("Score").GetComponent<UILabel>().text);

                run.Do("click LocalTab\nseconds 2");
                // The local tab keeps only the home-country users and the player.
                Assert.Equal(NamesBy(u => (string)u[1] == Home, me, score), Rows("Name"));

                run.Do("click FriendsTab\nseconds 2");
                // Without a Facebook login, the friends tab warns and offers a challenge, listing
                // only the player.
                Assert.True(GameRun.Shown("WarningLabel") && GameRun.Shown("ChallengeText"));
                Assert.Equal(new[] { me }, Rows("Name"));

                // After logging in, the friends tab lists the four friends and the player under
                // the Facebook profile's name. The score just played must also be on the linked
                // account in the user file.
                run.Do("click FacebookButton\nseconds 2\nclick FriendsTab\nseconds 2");
                Assert.Equal("Log out", GameRun.Text("LoginLabel"));
                Assert.False(GameRun.Shown("WarningLabel"));
                Assert.Equal(NamesBy(u => new[] { 1001, 1004, 1007, 1009 }.Contains((int)u[3]), "Me On Facebook", score), Rows("Name"));
                Assert.Equal(score, StoredScore(run, IsFacebookUser));

                run.Do("click FacebookButton\nseconds 2");
                Assert.Equal("Log in", GameRun.Text("LoginLabel"));
                Assert.False(FB.IsLoggedIn);

                // Add friend logs in first, then invites through the Facebook stand-in.
                var log = new LogCapture();
                // Console output is captured only while the button is clicked; the captured text
                // stays readable after Dispose.
                using (log) {
                    run.Do("click AddFriendButton\nseconds 1");
                }
                Assert.True(FB.IsLoggedIn);
                Assert.Contains("[FB] app request", log.Text);
            }
        }

        /// <summary>
        /// A best of 200 puts the player's row first, above 150, and a best of 5 puts it last,
        /// below 10; the ranks still run 1 to 13 in order.
        /// </summary>
        [Theory]
        [InlineData(200)]
        [InlineData(5)]
        public void ThePlayersRowTakesItsPlaceByScoreAtTheTopOrTheEndAndRowsAreNumberedInOrder(int best) {
            using (var run = new GameRun(Seed)) {
                // Set before the battle, so the board is built with this best score.
                Core.App.Instance.CurrentUserProfile.MaxScore = best;
                run.StartBattle();
                run.Do("key escape\nseconds 1\nclick PauseLeaderBoardButton\nseconds 2");
                string me = "User" + Core.App.Instance.CurrentUserProfile.TempUserLogin;
                Assert.Equal(NamesBy(u => true, me, best), Rows("Name"));
                Assert.Equal(Enumerable.Range(1, 13).Select(i => i.ToString()), Rows("Rank"));
            }
        }

        [Fact]
        public void AWindowInsideACompleteCacheIsServedFromItAndOneBeyondItIsAskedAgain() {
            using (var run = new GameRun(Seed)) {
                run.StartBattle();
                run.Do("key escape\nseconds 1\nclick PauseLeaderBoardButton\nseconds 2");
                // Another player with the best score signs up on the server after the list was loaded.
                AddUsers(run, new Dictionary<string, object> { { "objectId", "newcomer" }, { "username", "newcomer" }, { "name", "Newcomer" }, { "score", 500 } });

                // Window 0 to 8 lies inside what the first load cached, so its first row is still
                // the 150-point user, without the newcomer. Window 10 to 18 goes beyond the cache
                // and is asked again, so the 500-point newcomer counts and pushes every row down
                // by one; zero-based row 10 is then the 30-point user.
                List<UserRank> inside = null, beyond = null;
                EngineLoop.Run(() => {
                    LeaderBoardManager.Instance.GetGlobalUserRanks(0, 8, (list, code) => inside = list);
                    LeaderBoardManager.Instance.GetGlobalUserRanks(10, 18, (list, code) => beyond = list);
                });
                // Replies arrive only as game time passes, so the lists are read after a second.
                run.Do("seconds 1");
                Assert.Equal("Gert", inside[0].Name);
                // Rows 10 on, counted with the newcomer on top: Karl, Frank, Lena, then the player.
                Assert.Equal(new[] { "Karl", "Frank", "Lena" }, beyond.Take(3).Select(r => r.Name));
            }
        }

        [Fact]
        public void FriendRanksComeInRankOrderAndFriendsWhoNeverPlayedStillGetAnAnswer() {
            using (var run = new GameRun(Seed)) {
                run.StartBattle();
                run.Do("key escape\nseconds 1\nclick PauseLeaderBoardButton\nseconds 2");
                List<UserRank> friends = null, strangers = null;
                // Friend ranks are counted among the given ids alone, 1 to 4 by score, not as
                // their global places.
                EngineLoop.Run(() => LeaderBoardManager.Instance.GetUserRanks(new List<long> { 1001, 1004, 1007, 1009 }, 0, 4, (list, code) => friends = list));
                run.Do("seconds 1");
                Assert.Equal(new[] { "Gert", "Alice", "Ines", "Dave" }, friends.Select(r => r.Name));
                Assert.Equal(new[] { 1, 2, 3, 4 }, friends.Select(r => r.Rank));

                // An id that no user has still gets a reply, non-null, without a row for that id.
                EngineLoop.Run(() => LeaderBoardManager.Instance.GetUserRanks(new List<long> { 5555 }, 0, 1, (list, code) => strangers = list));
                run.Do("seconds 1");
                Assert.NotNull(strangers);
                Assert.DoesNotContain(strangers, r => r.FacebookId == 5555);
            }

            // On the friends tab, a friend who never played leaves out a row and repeats none.
            using (var run = new GameRun(folder => {
                Seed(folder);
                // Friends 1001 and 5555. Only 1001 is a seeded user, so the tab shows that friend
                // and the player under the name "Me".
                File.WriteAllText(Path.Combine(folder, "facebook_user.json"), "{\"id\":\"2000\",\"token\":\"t\",\"name\":\"Me\",\"friends\":[\"1001\",\"5555\"]}");
            })) {
                run.StartBattle();
                run.Do("key escape\nseconds 1\nclick PauseLeaderBoardButton\nseconds 2\nclick FacebookButton\nseconds 2\nclick FriendsTab\nseconds 2");
                Assert.Equal(new[] { "Alice", "Me" }, Rows("Name"));
            }
        }

        // Asked without a window, the global ranks start 100 rows above the count of those with
        // the player's best or more who played after the player; near the top, from the first row.
        [Fact]
        public void GlobalRanksWithoutAWindowStartAHundredRowsAboveThePlayersPlace() {
            using (var run = new GameRun(Seed)) {
                run.StartBattle();
                run.Do("key escape\nseconds 1\nclick PauseLeaderBoardButton\nseconds 2\nclick FacebookButton\nseconds 2");
                List<UserRank> top = null, around = null;
                // With the player near the top, the window starts at the first row.
                EngineLoop.Run(() => LeaderBoardManager.Instance.GetGlobalUserRanks((list, code) => top = list));
                run.Do("seconds 1");
                Assert.Equal("Gert", top[0].Name);

                // 150 players with better scores play after the player.
                string later = DateTime.UtcNow.AddMinutes(5).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                // 150 users score 1000 to 1149, with updatedAt five minutes ahead. Sorted
                // descending, "Later i" sits at index 149 - i, so "Later 98" as the first row
                // means the window starts at index 51.
                AddUsers(run, Enumerable.Range(0, 150).Select(i => new Dictionary<string, object> { { "objectId", "later" + i },
                    { "username", "later" + i }, { "name", "Later " + i }, { "score", 1000 + i }, { "updatedAt", later } }).ToArray());
                EngineLoop.Run(() => LeaderBoardManager.Instance.GetGlobalUserRanks((list, code) => around = list));
                run.Do("seconds 1");
                Assert.Equal("Later 98", around[0].Name);
            }
        }

        [Fact]
        public void TheTempUsersPasswordIsASecretKeptInTheProfileAndAnOldProfilesIsReplaced() {
            using (var run = new GameRun()) {
                // A fresh folder with no seed. Ten frames give the temp account a login and a
                // password, which must differ from each other; the login must not work as the
                // password.
                run.Do("frames 10");
                string login = Core.App.Instance.CurrentUserProfile.TempUserLogin;
                string password = Core.App.Instance.CurrentUserProfile.TempUserPassword;
                Assert.False(string.IsNullOrEmpty(password));
                Assert.NotEqual(login, password);
                Assert.True(Parse.ParseUser.LogInAsync(login, login).IsFaulted);

                // A profile saved before it kept a password: the account's password is the login.
                Core.App.Instance.CurrentUserProfile.TempUserPassword = null;
                Core.App.Instance.SaveUserProfile();
                Parse.ParseUser.LogInAsync(login, password).Result.Password = login;
                Parse.ParseUser.CurrentUser.SaveAsync().Wait();
                // On the next start the program still signs in as the same login and replaces the
                // password, after which the login no longer works as one.
                run.Start();
                run.Do("frames 10");
                Assert.Equal(login, Parse.ParseUser.CurrentUser.Username);
                password = Core.App.Instance.CurrentUserProfile.TempUserPassword;
                Assert.NotEqual(login, password);
                Assert.True(Parse.ParseUser.LogInAsync(login, login).IsFaulted);

                // A further start keeps that new password and the same user.
                run.Start();
                run.Do("frames 10");
                Assert.Equal(password, Core.App.Instance.CurrentUserProfile.TempUserPassword);
                Assert.Equal(login, Parse.ParseUser.CurrentUser.Username);
            }
        }

        [Fact]
        public void ANewBestReachesTheServerOnlyOnceOnlineAndThenWaitsForThePushInterval() {
            // There is no connection from the start; the finally clause clears the variable so
            // later tests run online.
            Environment.SetEnvironmentVariable("GAME_INTERNET", "NotReachable");
            try {
                using (var run = new GameRun(Seed)) {
                    run.StartBattle();
                    run.Do("key escape\nseconds 1\nclick PauseLeaderBoardButton\nseconds 2\nclick FacebookButton\nseconds 2");
                    run.Do("click LeaderBoardCloseButton\nseconds 1\nclick ResumeButton\nseconds 1\npress 640 360\nframes 2");
                    int first = PlayAndLose(run, 10);
                    // After six seconds offline, the linked account's score is still 0.
                    run.Do("seconds 6");
                    Assert.Equal(0, StoredScore(run, IsFacebookUser));

                    Environment.SetEnvironmentVariable("GAME_INTERNET", null);
                    // Once online again, the first result reaches the server within six seconds.
                    run.Do("seconds 6");
                    Assert.Equal(first, StoredScore(run, IsFacebookUser));

                    run.Do("click LoseRestartButton\nseconds 1\npress 640 360\nframes 2");
                    // A better second result is kept locally as MaxScore. Two seconds later the
                    // server still holds the first, because the push interval has not passed.
                    int second = PlayAndLose(run, first + 10);
                    run.Do("seconds 2");
                    Assert.True(second > first);
                    Assert.Equal(second, Core.App.Instance.CurrentUserProfile.MaxScore);
                    Assert.Equal(first, StoredScore(run, IsFacebookUser));
                }
            } finally {
                Environment.SetEnvironmentVariable("GAME_INTERNET", null);
            }
        }
    }
}
