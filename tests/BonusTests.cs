/*
 * Drives whole battles through GameRun and checks the level bonus system: points fill the progress
 * bar, each level's cost raises Player.Level, level-ups change the background and the bonus pickup
 * that drops, and touching a pickup applies its effect for a limited time. Each test starts a
 * fresh run and calls StartBattle first. It then either drags the hero onto coins or adds to
 * Player.Score directly, and advances the engine by frames or seconds before asserting, because
 * score changes reach the labels, bar and level only on later updates. The static helpers read the
 * scene anew on each call, so they stay valid after a restart.
 */
using System.Linq;
using Game.Abilities;
using Game.Entities;
using Store;
using UnityEngine;
using Xunit;

namespace Game.Tests {
    public class BonusTests {
        /// <summary>
        /// Read through AppGame on every use rather than stored, so after a restart the property
        /// yields whatever scene AppGame holds then.
        /// </summary>
        static BattleScene Battle { get { return AppGame.BattleSceneInstance; } }

        /// <summary>
        /// Movement abilities of every Assaulter entity now managed; the array is empty before any
        /// wave starts, and Assert.All over it then passes with nothing checked.
        /// </summary>
        static MoveAbility[] EnemyMoves() {
            return Battle.EntityManager.GetEntities().Where(e => e.PlayerType == Player.Types.Assaulter)
                .Select(e => e.GetAbility<MoveAbility>()).ToArray();
        }

        /// <summary>
        /// A caught coin drops out of this count until it comes back, and the x2 pickup raises the
        /// count to two.
        /// </summary>
        static int ActiveCoins() {
            return Battle.EntityManager.GetEntities().Count(e => e.GetAbility<CoinAbility>() != null && e.gameObject.activeSelf);
        }

        /// <summary>
        /// The first cost is 50, so 25 points put the bar near half. The level-up leaves the bar
        /// near empty again because surplus points are dropped, and only level 2, shown as 3,
        /// changes the background.
        /// </summary>
        [Fact]
        public void CoinsFillTheBarTheFirstCostRaisesTheLevelAndTheThirdLevelChangesTheBackground() {
            using (var run = new GameRun()) {
                run.StartBattle();
                Assert.Equal("1", GameRun.Text("LevelLabel"));
                Assert.False(GameRun.Shown("NewLevelText"));
                UISprite bar = GameRun.Find<UISprite>("Progress");
                // Width at zero progress, the baseline for the later range checks.
                int emptyWidth = bar.width;

                // The condition is checked before each move, so the score may end above 25 by
                // whatever the last coin gave.
                run.CollectCoinsUntil(() => Battle.Player.Score >= 25);
                // The bar eases toward its target, so a second passes before its width is
                // measured; half progress lands at least 100 above empty and not past 200.
                run.Do("seconds 1");
                Assert.InRange(bar.width, emptyWidth + 100, 200);

                run.CollectCoinsUntil(() => Battle.Player.Level == 1);
                run.Do("seconds 1");
                Assert.Equal("2", GameRun.Text("LevelLabel"));
                Assert.Equal("level 2", GameRun.Text("NewLevelText"));
                // Points past the cost are not carried over, so the bar starts again within 40 of
                // empty.
                Assert.InRange(bar.width, emptyWidth, emptyWidth + 40);
                Assert.Equal("bg_normal", GameRun.Find<UISprite>("Background").spriteName);

                run.CollectCoinsUntil(() => Battle.Player.Level == 2);
                // Two frames are enough for the background change of the third shown level.
                run.Do("frames 2");
                Assert.Equal("3", GameRun.Text("LevelLabel"));
                Assert.Equal("level 3", GameRun.Text("NewLevelText"));
                Assert.Equal("bg_night", GameRun.Find<UISprite>("Background").spriteName);
            }
        }

        // Levels cost 50, 50, 150, 250, then the last level again; points past a level's cost are
        // not carried over; the shown level is one more, "5+" from the fifth level up.
        [Theory]
        [InlineData(new[] { 49 }, 0, "1", "ui_lv_clock", "bg_normal")]
        [InlineData(new[] { 50 }, 1, "2", "ui_lv_ice", "bg_normal")]
        [InlineData(new[] { 55, 45 }, 1, "2", "ui_lv_ice", "bg_normal")]
        [InlineData(new[] { 50, 50, 149 }, 2, "3", "ui_lv_x2", "bg_night")]
        [InlineData(new[] { 50, 50, 150, 250 }, 4, "5", null, "bg_night")]
        [InlineData(new[] { 50, 50, 150, 250, 250 }, 5, "5+", null, "bg_night")]
        public void EachLevelCostsItsScoreAndPullsTheNextBonusLevel(int[] gains, int level, string label, string bonusSprite, string background) {
            using (var run = new GameRun()) {
                run.StartBattle();
                // Each gain gets its own frame, so a level-up can happen between gains. For
                // example, with {55, 45} the 55 passes the first 50 and reaches level 1 with 5
                // dropped, and the 45 then falls short of the next 50, so the level stays 1. With
                // {50, 50, 149}, the 149 is below the third cost of 150, so the level stays 2.
                foreach (int gain in gains) {
                    Battle.Player.Score += gain;
                    run.Do("frames 1");
                }
                // One more frame so the labels catch up after the last gain.
                run.Do("frames 1");
                Assert.Equal(level, Battle.Player.Level);
                Assert.Equal(label, GameRun.Text("LevelLabel"));
                // The score label shows the raw total, including points dropped from the bar.
                Assert.Equal(Battle.Player.Score.ToString(), GameRun.Text("ScoreLabel"));
                // Rows with a null sprite skip this check; those are the levels from the fifth up.
                if (bonusSprite != null) {
                    Assert.Equal(bonusSprite, GameRun.Find<UISprite>("BonusSprite").spriteName);
                }
                Assert.Equal(background, GameRun.Find<UISprite>("Background").spriteName);
            }
        }

        [Fact]
        public void TheThirdLevelSwitchesToTheBackgroundAfterTheOneShownEvenWhenThePauseRestoredIt() {
            using (var run = new GameRun()) {
                run.StartBattle();
                Battle.Player.Score += 50;
                Battle.Player.Score += 50;
                run.Do("frames 1\nkey escape\nseconds 0.5");
                Assert.Equal("bg_normal", BGChanger.instance.CurrentBG());

                // A restart resets the level to 0 but keeps bg_night. Reaching level 2 again then
                // moves one background further, to bg_space, rather than back to bg_night.
                run.Do("click RestartButton\nseconds 1\npress 640 360\nframes 2");
                Assert.Equal(0, Battle.Player.Level);
                Assert.Equal("bg_night", BGChanger.instance.CurrentBG());
                Battle.Player.Score += 50;
                Battle.Player.Score += 50;
                run.Do("frames 1");
                Assert.Equal("bg_space", GameRun.Find<UISprite>("Background").spriteName);

                // A later pause puts back the background it found, not the one the first pause found.
                run.Do("key escape\nseconds 1\nclick ResumeButton\nseconds 1");
                // Pausing and resuming leaves bg_space in place.
                Assert.Equal("bg_space", GameRun.Find<UISprite>("Background").spriteName);
            }
        }

        /// <summary>
        /// Touching the x2 pickup brings a second coin. The loop then catches the two coins in
        /// turn, up to 8 times or until fewer than two are active, and checks where each caught
        /// coin comes back.
        /// </summary>
        [Fact]
        public void WithTheSecondCoinACaughtCoinComesBackInAZoneWithoutTheHeroOrTheOtherCoin() {
            using (var run = new GameRun()) {
                run.StartBattle();
                Battle.Player.Score += 50;
                Battle.Player.Score += 50;
                // Reaching 100 points gives level 2, whose pickup drops after a while, so frames
                // pass until it appears.
                while (!GameRun.Shown("ScoreMultiplierBonus(Clone)")) {
                    run.Do("frames 1");
                }
                run.MoveHeroTo(GameObject.Find("ScoreMultiplierBonus(Clone)").transform.position);
                // Two frames so the second coin is in the scene before the loop counts active
                // coins.
                run.Do("frames 2");
                // Each spawn zone as an axis-aligned box centred on the zone's position with the
                // zone's size.
                var zones = Battle.Settings.spawnZones.Select(z => new Bounds(z.transform.position, z.size)).ToArray();
                for (int i = 0; i < 8 && ActiveCoins() == 2; i++) {
                    var coins = Battle.EntityManager.GetEntities().Where(e => e.GetAbility<CoinAbility>() != null).ToArray();
                    // i % 2 alternates which of the two coins is caught.
                    Entity caught = coins[i % 2], other = coins[1 - i % 2];
                    // The other coin's place is taken before the catch, because it is compared
                    // with where the caught coin comes back.
                    Vector3 otherPlace = other.transform.position;
                    run.MoveHeroTo(caught.transform.position);
                    // place is read after the catch, so it is the caught coin's new position.
                    Vector3 hero = Battle.Player.HeroEntity.Position, place = caught.transform.position;
                    // No zone that holds the new place may also hold the hero or the other coin.
                    Assert.DoesNotContain(zones, z => z.Contains(place) && (z.Contains(hero) || z.Contains(otherPlace)));
                }
            }
        }

        [Fact]
        public void TheBarWidthFollowsTheProgressWithA1PercentFloorAndShowsFullOnLevelUp() {
            using (var run = new GameRun()) {
                run.StartBattle();
                UISprite bar = GameRun.Find<UISprite>("Progress");
                Transform pointer = GameObject.Find("ProgressIcon").transform;
                // 1% of the full width, 326: 25.5% of the 1280 wide background.
                Assert.Equal(3, bar.width);

                Battle.Player.Score += 25;
                run.Do("frames 1");
                // One frame after 25 points the bar has only begun to grow from 3, showing that it
                // animates rather than jumping.
                Assert.InRange(bar.width, 4, 20);
                run.Do("seconds 2");
                // After two seconds it rests at 164 for half progress, with the pointer at x 1.
                Assert.Equal(164, bar.width);
                Assert.Equal(1f, pointer.localPosition.x);

                Battle.Player.Score += 25;
                run.Do("frames 1");
                // On the frame the cost is reached, the bar shows its full 326 and the pointer
                // sits at 163.
                Assert.Equal(326, bar.width);
                Assert.Equal(163f, pointer.localPosition.x);
                run.Do("seconds 1");
                // A second later the new level starts empty: the width is back at the floor of 3
                // and the pointer at -160.
                Assert.Equal(3, bar.width);
                Assert.Equal(-160f, pointer.localPosition.x);
            }
        }

        /// <summary>
        /// When nothing touches it, the first freeze pickup appears at 10 s and stays for 5 s. The
        /// next one appears 10 s after the first has gone, so the interval counts from the
        /// disappearance.
        /// </summary>
        [Fact]
        public void APickupDropsEachIntervalAndGoesAfterTheLevelDurationWhenNotTouched() {
            using (var run = new GameRun()) {
                run.StartBattle();
                // Times come from AppGame.Timer at the first frame each change is seen.
                float[] shown = new float[2], hidden = new float[2];
                for (int i = 0; i < 2; i++) {
                    while (!GameRun.Shown("FreezeBonus(Clone)")) {
                        run.Do("frames 1");
                    }
                    shown[i] = AppGame.Timer.Time;
                    while (GameRun.Shown("FreezeBonus(Clone)")) {
                        run.Do("frames 1");
                    }
                    hidden[i] = AppGame.Timer.Time;
                }
                // The 0.05 s slack allows for the frame on which the loop notices the change.
                Assert.InRange(shown[0], 10f, 10.05f);
                Assert.InRange(hidden[0] - shown[0], 5f, 5.05f);
                Assert.InRange(shown[1] - hidden[0], 10f, 10.05f);
                // Pickups that vanish untouched are not recorded.
                Assert.Empty(Battle.BattleStatistic.BonusesCollected);
            }
        }

        // Stop time holds the enemies, the slow pickup halves their speed, x2 shows the second
        // coin; each for the level's 5 s, then all is as before. (The first coin starts the waves.)
        [Theory]
        [InlineData(true, new int[0], "FreezeBonus(Clone)", BonusSettings.BonusTypes.StopTime, 0f)]
        [InlineData(true, new[] { 45 }, "SpeedSlowBonus(Clone)", BonusSettings.BonusTypes.Freeze, 0.5f)]
        [InlineData(false, new[] { 50, 50 }, "ScoreMultiplierBonus(Clone)", BonusSettings.BonusTypes.ScoreMultiplier, 1f)]
        public void TouchingAPickupWorksForTheLevelDurationAndIsRecorded(bool waves, int[] gains, string pickup, BonusSettings.BonusTypes type, float speed) {
            using (var run = new GameRun()) {
                run.StartBattle();
                // Only a collected coin starts the enemy waves, so the x2 row runs with no enemies
                // at all.
                if (waves) {
                    run.CollectCoinsUntil(() => Battle.Player.Score > 0);
                }
                // Scores are added without frames in between. The x2 row adds the first two costs
                // of 50 to reach level 2. In the slow row, the 45 together with the first coin's
                // points must reach the first cost of 50.
                foreach (int gain in gains) {
                    Battle.Player.Score += gain;
                }
                while (!GameRun.Shown(pickup)) {
                    run.Do("frames 1");
                }
                run.MoveHeroTo(GameObject.Find(pickup).transform.position);
                // The pickup is gone in the same frame the hero reaches it.
                Assert.False(GameRun.Shown(pickup));
                // Exactly one record, of this row's bonus type.
                Assert.Equal(new[] { type }, Battle.BattleStatistic.BonusesCollected);

                // After 3.5 s the effect still holds: each speed is maxSpeed times the row's
                // factor (0 for stop time, 0.5 for slow, unchanged for x2), and x2 shows two
                // coins.
                run.Do("seconds 3.5");
                // Enemies exist exactly when the waves were started.
                Assert.Equal(waves, EnemyMoves().Any());
                Assert.All(EnemyMoves(), m => Assert.Equal(m.maxSpeed * speed, m.speed));
                Assert.Equal(type == BonusSettings.BonusTypes.ScoreMultiplier ? 2 : 1, ActiveCoins());

                // Half a second later the effect is over: the battle goes on, speeds are back at
                // maxSpeed, and one coin is left.
                run.Do("seconds 0.5");
                Assert.Equal(BattleScene.Status.InProcess, Battle.BattleStatus);
                Assert.All(EnemyMoves(), m => Assert.Equal(m.maxSpeed, m.speed));
                Assert.Equal(1, ActiveCoins());
            }
        }
    }
}
