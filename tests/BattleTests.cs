/*
 * End-to-end tests that start a battle through GameRun and drive it with scripted input: hero
 * drags, press and release, and waiting a number of seconds or frames. They check scores, pausing,
 * enemy waves, coin respawns, deaths and session achievements. The static helpers read the live
 * battle from AppGame.BattleSceneInstance on each access, so a test must create a GameRun and call
 * StartBattle before using them. Each run is disposed through using. Labels and forms are checked
 * by name with GameRun.Text and GameRun.Shown, and the saved profile through Core.App.Instance.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Game.Abilities;
using Game.AI.AttackWaves;
using Game.Entities;
using Store;
using UnityEngine;
using Xunit;

namespace Game.Tests {
    public class BattleTests {
        /// <summary>
        /// Read afresh on every access, so after a restart the helpers follow the current scene
        /// rather than a kept reference.
        /// </summary>
        static BattleScene Battle { get { return AppGame.BattleSceneInstance; } }

        static Entity Hero { get { return Battle.Player.HeroEntity; } }

        static CoinAbility Coin {
            // Picks the first entity whose CoinAbility is active, skipping inactive ones; First
            // throws InvalidOperationException when no active coin exists.
            get { return Battle.EntityManager.GetEntities().Select(e => e.GetAbility<CoinAbility>()).First(c => c != null && c.gameObject.activeSelf); }
        }

        static List<Entity> Enemies {
            // Builds a new list on each call, so callers may keep or iterate it while the battle
            // changes the entity set.
            get { return Battle.EntityManager.GetEntities().Where(e => e.PlayerType == Player.Types.Assaulter).ToList(); }
        }

        /// <summary>
        /// Records the score, collects coins until it rises, and returns the gain, which is the
        /// value of the coin caught.
        /// </summary>
        static int CatchCoin(GameRun run) {
            int score = Battle.Player.Score;
            run.CollectCoinsUntil(() => Battle.Player.Score > score);
            return Battle.Player.Score - score;
        }

        [Fact]
        public void ABattleRunsFromTheTouchpadToTheLoseForm() {
            using (var run = new GameRun()) {
                run.StartBattle();
                Assert.Equal(BattleScene.Status.InProcess, Battle.BattleStatus);
                Assert.False(Battle.IsPaused);

                Vector3 coinBefore = Coin.transform.position;
                int points = CatchCoin(run);
                // One coin is worth between 1 and 5 points, its remaining life as checked in the
                // coin test below.
                Assert.InRange(points, 1, 5);
                Assert.Equal(points.ToString(), GameRun.Text("ScoreLabel"));
                // A caught coin respawns somewhere else, so its position must change.
                Assert.NotEqual(coinBefore, Coin.transform.position);

                // The drag moves the hero by the finger's move; the left wall (at -600) stops it a
                // radius short of where the finger went.
                run.MoveHeroTo(new Vector3(-590f, Hero.Position.y, 0f));
                // The finger goes to -590, but the hero stops at about -570, 30 units inside the
                // wall at -600; the range allows one unit either way.
                Assert.InRange(Hero.Position.x, -571f, -569f);

                // Releasing the finger pauses the battle: the fade shows and the timer scale drops
                // to about zero.
                run.Do("release");
                Assert.True(Battle.Settings.PauseFade.activeSelf);
                Assert.True(Battle.Timer.Scale < 0.001f);
                // Pressing at the hero's position shifted by (640, 360) resumes the battle, which
                // then runs at a timer scale of 1.35.
                run.Do(string.Format(CultureInfo.InvariantCulture, "press {0} {1}", Hero.Position.x + 640f, Hero.Position.y + 360f));
                Assert.False(Battle.Settings.PauseFade.activeSelf);
                Assert.Equal(1.35f, Battle.Timer.Scale);

                // The first coin lets the waves run: the markers show, then the enemies come.
                run.Do("seconds 1");
                // One second after the first coin the wave markers are shown; by 3.2 seconds they
                // are gone and enemies exist.
                Assert.True(GameRun.Shown("FormPos"));
                run.Do("seconds 2.2");
                Assert.False(GameRun.Shown("FormPos"));
                Assert.NotEmpty(Enemies);

                // Steering the hero onto the nearest enemy on each step, until the status leaves
                // InProcess, ends the battle by contact.
                while (Battle.BattleStatus == BattleScene.Status.InProcess) {
                    run.MoveHeroTo(Enemies.OrderBy(e => (e.Position - Hero.Position).magnitude).First().Position);
                }
                // The score is taken before the lose form appears, so the form must show exactly
                // the final score.
                int score = Battle.Player.Score;
                run.Do("seconds 2");
                Assert.True(GameRun.Shown("EndLoseForm"));
                Assert.Equal(score.ToString(), GameRun.Text("LoseScore"));

                // After the battle the profile holds one session and a best score equal to that
                // final score.
                run.Start();
                run.Do("frames 2");
                UserProfile profile = Core.App.Instance.CurrentUserProfile;
                Assert.Equal(1, profile.GameStatistic.SessionsCount);
                Assert.Equal(score, profile.MaxScore);
            }
        }

        [Fact]
        public void EnemiesBounceOffTheWallsAndTheRedOneChasesTheHero() {
            // LogCapture gathers the log text, which must contain no "Exception" once the loop
            // ends.
            using (var log = new LogCapture())
            using (var run = new GameRun()) {
                run.StartBattle();
                CatchCoin(run);
                bool bounced = false, chased = false;
                var last = new Dictionary<Entity, Vector3>();
                var lastMove = new Dictionary<Entity, Vector3>();
                // Samples every 5 frames until both behaviours are seen or the battle ends; if it
                // ends first, the asserts after the loop fail.
                while (Battle.BattleStatus == BattleScene.Status.InProcess && !(bounced && chased)) {
                    run.Do("frames 5");
                    foreach (Entity e in Enemies) {
                        // Every enemy must stay within 600 units of the centre on x and 320 on y.
                        Assert.InRange(Mathf.Abs(e.Position.x), 0f, 600f);
                        Assert.InRange(Mathf.Abs(e.Position.y), 0f, 320f);
                        Vector3 previous, previousMove;
                        if (last.TryGetValue(e, out previous)) {
                            Vector3 move = e.Position - previous;
                            // A bounce is a reversal near a wall: the band is 60 units inside the
                            // limits, and the dot of two successive moves must be negative, e.g.
                            // (10, 0) then (-10, 0) gives -100.
                            bool nearWall = Mathf.Abs(e.Position.x) > 540f || Mathf.Abs(e.Position.y) > 260f;
                            if (e.EntityType == "YellowEnemy" && nearWall && lastMove.TryGetValue(e, out previousMove) && Vector3.Dot(move, previousMove) < 0f) {
                                bounced = true;
                            }
                            // A chase is any 5-frame step that brings a red enemy closer to the
                            // hero.
                            if (e.EntityType == "RedEnemy" && (e.Position - Hero.Position).magnitude < (previous - Hero.Position).magnitude) {
                                chased = true;
                            }
                            // Only set once an earlier position exists, so an enemy's first sample
                            // just seeds last.
                            lastMove[e] = move;
                        }
                        last[e] = e.Position;
                    }
                }
                Assert.True(bounced);
                Assert.True(chased);
                Assert.DoesNotContain("Exception", log.Text);
            }
        }

        [Fact]
        public void AnEnemyWhoseHealthFallsToZeroDiesAndIsRemoved() {
            using (var run = new GameRun()) {
                run.StartBattle();
                CatchCoin(run);
                // Waiting 3.5 seconds lets the first wave's enemies appear, since enemies already
                // exist at 3.2 seconds in the first test.
                run.Do("seconds 3.5");
                Entity enemy = Enemies.First();
                var died = new List<Entity>();
                // Subscribed before the damage so that the death event is recorded.
                Battle.EntityManager.onEntityDied += died.Add;
                enemy.RoleAbility.Health -= 1000f;
                run.Do("frames 2");
                // The enemy must die exactly once within 2 frames and leave the entity list.
                Assert.Equal(new[] { enemy }, died);
                Assert.DoesNotContain(enemy, Enemies);
                // enemy still holds its reference here, so this passes only if the Entity's ==
                // treats the removed entity as null.
                Assert.True(enemy == null);
            }
        }

        [Theory]
        [InlineData(Player.Types.Defender, Player.Types.Assaulter, Player.Relationships.Enemy)]
        [InlineData(Player.Types.Assaulter, Player.Types.Defender, Player.Relationships.Enemy)]
        [InlineData(Player.Types.Neutral, Player.Types.Assaulter, Player.Relationships.Ally)]
        [InlineData(Player.Types.Assaulter, Player.Types.Assaulter, Player.Relationships.Ally)]
        public void OnlyADefenderAndAnAssaulterAreEnemies(Player.Types a, Player.Types b, Player.Relationships expected) {
            // Only a Defender and an Assaulter are enemies, in either order; Neutral and two
            // Assaulters are allies.
            Assert.Equal(expected, Player.GetRelationship(a, b));
        }

        [Fact]
        public void WavesStartAfterTheirDelaysWithAWarningAndLaterWavesWaitForLevelOne() {
            using (var run = new GameRun()) {
                run.StartBattle();
                // A separate wave manager with its own timer, advanced by hand through Update,
                // spawns into the battle's entity manager, so Enemies grows.
                var waves = new AttackWaveManager(new Core.Timer(), Battle.EntityManager);
                Assert.Equal(new[] { 4f, 8f, 13f, 18f }, waves.WavesSpawnTime);

                var events = new List<string>();
                waves.onPrepareSpawnWave += w => events.Add("prepare " + w + " at " + Mathf.Round(waves.TimeLine));
                waves.onCurrentAttackWaveChanged += w => events.Add("wave " + w + " at " + Mathf.Round(waves.TimeLine));
                int enemies = Enemies.Count;
                while (waves.TimeLine < 30f) {
                    waves.Update();
                }
                // Each prepare comes 3 seconds before its wave (1 to 4, 5 to 8, 10 to 13); the
                // fourth wave, due at 18, neither prepares nor starts before 30.
                Assert.Equal(new[] { "prepare 0 at 1", "wave 0 at 4", "prepare 1 at 5", "wave 1 at 8", "prepare 2 at 10", "wave 2 at 13" }, events);
                // Waves 0, 1 and 2 add 2, 2 and 3 enemies, 7 in all.
                Assert.Equal(enemies + 2 + 2 + 3, Enemies.Count);
            }
        }

        [Fact]
        public void ACoinIsWorthItsRemainingLifeFromFiveDownToOneThenRespawnsAwayFromTheHero() {
            using (var run = new GameRun()) {
                run.StartBattle();
                CoinAbility coin = Coin;
                // A new coin starts with a life of 5, and after 2.5 seconds its life is between
                // 2.5 and 3.
                Assert.Equal(5f, coin.CurrentLife);
                run.Do("seconds 2.5");
                Assert.InRange(coin.CurrentLife, 2.5f, 3f);

                // Each spawn zone becomes Bounds centred on its position with its size; the hero
                // is then put at the centre of the first.
                var zones = Battle.Settings.spawnZones.Select(z => new Bounds(z.transform.position, z.size)).ToArray();
                var heroZone = zones[0];
                run.MoveHeroTo(heroZone.center);
                var places = new HashSet<Vector3>();
                // Over 40 one-second samples the life stays within 1 to 5, so an expired coin
                // respawns instead of running below 1.
                for (int i = 0; i < 40; i++) {
                    run.Do("seconds 1");
                    places.Add(coin.transform.position);
                    Assert.InRange(coin.CurrentLife, 1f, 5f);
                }
                // At least 6 distinct places; none in the hero's zone, and each inside some zone.
                Assert.True(places.Count > 5);
                Assert.All(places, p => Assert.False(heroZone.Contains(p)));
                Assert.All(places, p => Assert.Contains(zones, z => z.Contains(p)));
            }
        }

        [Theory]
        [InlineData(4, Achievments.AchievmentTypes.Play5Sessions, false)]
        [InlineData(5, Achievments.AchievmentTypes.Play5Sessions, true)]
        [InlineData(25, Achievments.AchievmentTypes.Play25Sessions, true)]
        [InlineData(254, Achievments.AchievmentTypes.Play255Sessions, false)]
        [InlineData(255, Achievments.AchievmentTypes.Play255Sessions, true)]
        public void SessionAchievementsAreCompletedFromTheirThresholds(int sessions, Achievments.AchievmentTypes achievment, bool completed) {
            using (var run = new GameRun()) {
                // The count is set before the battle starts; 4 and 254 sit one below the
                // thresholds of 5 and 255 and must not complete.
                Core.App.Instance.CurrentUserProfile.GameStatistic.SessionsCount = sessions;
                run.StartBattle();
                Assert.Equal(completed, Core.App.Instance.CurrentUserProfile.Achievments.CompleteAchievments.Contains(achievment));
            }
        }
    }
}
