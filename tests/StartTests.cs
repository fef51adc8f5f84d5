/*
 * Checks the start sequence in one run: 1.5 seconds in, the Splash screen shows Logo00 partway
 * through its fade, and 300 frames later the Game screen lists the menu buttons.
 */
using Xunit;

namespace Game.Tests {
    public class StartTests {
        [Fact]
        public void SplashFadesTheLogoInThenTheMainMenuComesWithItsButtonsAndVersion() {
            using (var run = new GameRun()) {
                string splash = run.Do("seconds 1.5\nscreen");
                Assert.Contains("== screen: Splash", splash);
                Assert.Contains("Logo00", splash);
                Assert.InRange(GameRun.Find<UISprite>("Logo00").alpha, 0.2f, 0.8f);

                string menu = run.Do("frames 300\nscreen");
                Assert.Contains("== screen: Game", menu);
                foreach (string button in new[] { "PlayButton", "AchievButton", "ShareButton" }) {
                    Assert.Contains(button, menu);
                }
                // Two labels, one name with a space and one without, show the same version with
                // different prefixes.
                Assert.Equal("v " + Core.App.Instance.kAppVersion, GameRun.Text("VersionLabel"));
                Assert.Equal("Version: " + Core.App.Instance.kAppVersion, GameRun.Text("Version Label"));
            }
        }
    }
}
