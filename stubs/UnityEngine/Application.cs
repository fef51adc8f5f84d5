// Stand-in for UnityEngine.Application, Screen and Resources: the data folder, level loading
// through the builders the host registered (see EngineLoop), network reachability from the
// GAME_INTERNET setting, Quit, and the screen size.
using System;

namespace UnityEngine {
    public enum NetworkReachability {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum RuntimePlatform {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application {
        internal static string dataFolder = "";

        public static string persistentDataPath { get { return dataFolder; } }
        public static string loadedLevelName { get; internal set; } = "";
        public static int loadedLevel { get; internal set; } = -1;
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        // Read from the GAME_INTERNET environment variable at each call.
        public static NetworkReachability internetReachability {
            get {
                switch (Environment.GetEnvironmentVariable("GAME_INTERNET")) {
                    case "NotReachable": return NetworkReachability.NotReachable;
                    case "ReachableViaCarrierDataNetwork": return NetworkReachability.ReachableViaCarrierDataNetwork;
                    default: return NetworkReachability.ReachableViaLocalAreaNetwork;
                }
            }
        }

        // The level is loaded at the end of the current frame.
        public static void LoadLevel(string name) { EngineLoop.RequestLoad(name); }

        public static void LoadLevel(int index) { EngineLoop.RequestLoad(EngineLoop.SceneName(index)); }

        public static void Quit() {
            Debug.Log("Application.Quit()");
            PlayerPrefs.Save();
            EngineLoop.QuitRequested = true;
        }
    }

    public static class Screen {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public class AsyncOperation : YieldInstruction {
    }

    public static class Resources {
        // Nothing is loaded from asset files, so nothing is left to unload; the operation is done.
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
