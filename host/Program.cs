/*
 * Runs the game without a screen, driven by a script. Main prepares the engine loop over a data
 * folder, registers the two scene builders and loads the splash, then passes each standard-input
 * line to Execute until input ends, a quit command arrives or the game asks to quit. Execute turns
 * each command into fed input, a message to a named object, or a number of frames; the input and
 * message commands then advance one frame so their effect is processed. Screenshot prints the
 * active object tree as text, and the last touch position is kept between commands.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Parse;
using UnityEngine;

namespace Host {
    /// <summary>
    /// The start: plays the engine's part. Builds the two scenes in code, loads the splash scene,
    /// then runs the commands read from standard input, one a line.
    /// </summary>
    public static class Program {
        public static int Main(string[] args) {
            // With no data folder given, prints the usage line and exits with code 2.
            if (args.Length < 1) {
                Console.Error.WriteLine("usage: Host DATA_DIR < commands.txt");
                return 2;
            }
            Start(args[0]);
            string line;
            while ((line = Console.In.ReadLine()) != null) {
                if (!Execute(line, Console.Out)) {
                    break;
                }
            }
            // Reached only on a normal end; an exception thrown by a command leaves Main before
            // this line.
            PlayerPrefs.Save();
            return 0;
        }

        public static void Start(string dataFolder) {
            Directory.CreateDirectory(dataFolder);
            // The scenes are registered by name before the splash is loaded, and one frame runs
            // before the first command is read.
            EngineLoop.Init(Path.GetFullPath(dataFolder));
            EngineLoop.RegisterScene("Splash", SplashScene.Build);
            EngineLoop.RegisterScene("Game", GameScene.Build);
            Application.LoadLevel("Splash");
            EngineLoop.Frame();
        }

        /// <summary>
        /// Runs one command; false once the program is to end.
        /// </summary>
        public static bool Execute(string line, TextWriter output) {
            int hash = line.IndexOf('#');
            // Text from '#' onward is dropped, and at most three words are kept: the command, the
            // first argument and the rest with its inner spaces. For "send Popup SetText hi # x",
            // the words are send, Popup and "SetText hi".
            string[] words = (hash >= 0 ? line.Substring(0, hash) : line).Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) {
                return true;
            }
            switch (words[0]) {
                case "frames":
                    Frames(int.Parse(words[1]));
                    break;
                case "seconds":
                    // Converts seconds to a frame count, rounded to the nearest frame; with a
                    // frame time of 0.02, "seconds 1.5" would run 75 frames.
                    Frames((int)Math.Round(Number(words[1]) / EngineLoop.FrameTime));
                    break;
                case "press":
                    Touch(TouchPhase.Began, words);
                    break;
                case "move":
                    Touch(TouchPhase.Moved, words);
                    break;
                case "release":
                    // Releases at the last pressed or moved position, so no coordinates are
                    // needed.
                    Input.FeedTouch(TouchPhase.Ended, _finger);
                    Frames(1);
                    break;
                case "click":
                    EngineLoop.Run(() => Find(words[1]).SendMessage("OnClick"));
                    Frames(1);
                    break;
                case "send":
                    string[] rest = words.Length > 2 ? words[2].Split(' ', 2) : new string[0];
                    if (rest.Length > 1) {
                        EngineLoop.Run(() => Find(words[1]).SendMessage(rest[0], Argument(rest[1])));
                    } else {
                        EngineLoop.Run(() => Find(words[1]).SendMessage(rest[0]));
                    }
                    Frames(1);
                    break;
                case "key":
                    if (words[1] != "escape") {
                        throw new ArgumentException("unknown key " + words[1]);
                    }
                    Input.FeedKey(KeyCode.Escape);
                    Frames(1);
                    break;
                case "push":
                    // The payload is cut from the raw line rather than the words, so any '#' after
                    // the command word is passed on with it.
                    string json = line.Substring(line.IndexOf("push", StringComparison.Ordinal) + 4).Trim();
                    EngineLoop.Run(() => ParsePush.Deliver(json));
                    Frames(1);
                    break;
                case "screen":
                    // Writes the tree without advancing a frame.
                    output.Write(Screenshot());
                    break;
                case "quit":
                    return false;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
            return !EngineLoop.QuitRequested;
        }

        /// <summary>
        /// Position of the last press or move, reused by release.
        /// </summary>
        static Vector2 _finger;

        static void Touch(TouchPhase phase, string[] words) {
            // Joins the second and third words back together, so "press 100 200" yields 100 and
            // 200; any coordinates past the second are ignored.
            string[] xy = (words[1] + " " + (words.Length > 2 ? words[2] : "")).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            _finger = new Vector2(Number(xy[0]), Number(xy[1]));
            Input.FeedTouch(phase, _finger);
            Frames(1);
        }

        static void Frames(int count) {
            // Stops early once the game asks to quit.
            for (int i = 0; i < count && !EngineLoop.QuitRequested; i++) {
                EngineLoop.Frame();
            }
        }

        static float Number(string text) {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Tries int first, then float, then bool: "3" becomes the int 3, "3.5" a float, "true" a
        /// bool and anything else stays a string.
        /// </summary>
        static object Argument(string text) {
            int i;
            float f;
            bool b;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) {
                return i;
            }
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
                return f;
            }
            if (bool.TryParse(text, out b)) {
                return b;
            }
            return text;
        }

        static GameObject Find(string name) {
            GameObject go = GameObject.Find(name);
            if (go == null) {
                throw new ArgumentException("no active object named " + name);
            }
            return go;
        }

        /// <summary>
        /// The text stand-in for the screen: every active object of the loaded scene with its
        /// label text, sprite name and position.
        /// </summary>
        public static string Screenshot() {
            var text = new StringBuilder();
            text.AppendLine("== screen: " + Application.loadedLevelName);
            foreach (GameObject root in EngineLoop.RootObjects) {
                Describe(root.transform, 0, text);
            }
            return text.ToString();
        }

        static void Describe(Transform t, int depth, StringBuilder text) {
            // An inactive object is skipped together with all of its children.
            if (!t.gameObject.activeInHierarchy) {
                return;
            }
            Vector3 p = t.position;
            // Indents two spaces per level and writes the world position with at most one decimal,
            // using the invariant culture: (12.34, 5) prints as "(12.3, 5)".
            text.Append(' ', depth * 2).Append(t.name).AppendFormat(CultureInfo.InvariantCulture, " ({0:0.#}, {1:0.#})", p.x, p.y);
            UILabel label = t.GetComponent<UILabel>();
            if (label != null) {
                text.Append(" text=\"").Append(label.text).Append('"');
            }
            UISprite sprite = t.GetComponent<UISprite>();
            if (sprite != null) {
                text.Append(" sprite=").Append(sprite.spriteName);
            }
            text.AppendLine();
            foreach (Transform child in t) {
                Describe(child, depth + 1, text);
            }
        }
    }
}
