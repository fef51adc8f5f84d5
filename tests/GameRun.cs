using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests {
    /// <summary>
    /// One run of the program as a player starts it: a data folder of its own, the host's scenes,
    /// and the host's commands. The engine and the stand-ins are one world, so tests run one at a
    /// time and each run starts that world anew.
    /// </summary>
    public sealed class GameRun : IDisposable {
        public readonly string DataFolder;

        public GameRun(Action<string> seed = null) {
            DataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            if (seed != null) {
                seed(DataFolder);
            }
            Start();
        }

        /// <summary>
        /// Starts the program again on the same data folder, as after quitting.
        /// </summary>
        public void Start() {
            UICamera.onPress = null;
            UICamera.onDrag = null;
            Parse.ParseUser.ResetClient();
            FB.ResetForTest();
            OnePF.OpenIAB.ResetForTest();
            AudioController.Reset();
            UnityEngine.Random.InitState(7);
            Program.Start(DataFolder);
        }

        /// <summary>
        /// Runs the commands, one a line, and gives back what `screen` printed.
        /// </summary>
        public string Do(string commands) {
            var output = new StringWriter();
            foreach (string line in commands.Split('\n')) {
                Program.Execute(line, output);
            }
            return output.ToString();
        }

        /// <summary>
        /// From the start to the battle: the menu, Play, the tutorial closed, the hero held.
        /// </summary>
        public void StartBattle() {
            Do("frames 300\nclick PlayButton\nseconds 0.5");
            if (GameObject.Find("TutorialCloseButton") != null) {
                Do("click TutorialCloseButton\nseconds 0.5");
            }
            Do("press 640 360\nframes 2");
        }

        /// <summary>
        /// Drags the held hero onto a point of the field: the finger, on the hero, moves to that
        /// point's place on the screen (the field is the screen moved by (640, 360)); then a frame.
        /// </summary>
        public void MoveHeroTo(Vector3 world) {
            Do(string.Format(CultureInfo.InvariantCulture, "move {0} {1}\nframes 1", world.x + 640f, world.y + 360f));
        }

        public void CollectCoinsUntil(Func<bool> done) {
            while (!done()) {
                MoveHeroTo(GameObject.Find("Coin(Clone)").transform.position);
            }
        }

        public static T Find<T>(string name) where T : Component {
            GameObject go = GameObject.Find(name);
            Assert.True(go != null, name + " is not on screen");
            return go.GetComponent<T>();
        }

        public static bool Shown(string name) {
            return GameObject.Find(name) != null;
        }

        public static string Text(string name) {
            return Find<UILabel>(name).text;
        }

        public void Dispose() {
            Program.Execute("quit", TextWriter.Null);
            EngineLoop.Init(DataFolder);
            try {
                Directory.Delete(DataFolder, true);
            } catch (IOException) {
            }
        }
    }

    /// <summary>
    /// The log (standard output) while it is open.
    /// </summary>
    sealed class LogCapture : IDisposable {
        readonly TextWriter _console = Console.Out;
        readonly StringWriter _text = new StringWriter();

        public LogCapture() {
            Console.SetOut(_text);
        }

        public string Text {
            get { return _text.ToString(); }
        }

        public void Dispose() {
            Console.SetOut(_console);
        }
    }
}
