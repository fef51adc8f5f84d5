// Stand-in for UnityEngine.Animation: there are no clips, so it only keeps whether it is playing
// and which clip name was asked for (playAutomatically starts it when enabled).
namespace UnityEngine {
    public class Animation : Behaviour {
        public bool playAutomatically = true;
        public string clipName = "";
        bool playing;
        string playingName;

        void OnEnable() {
            if (playAutomatically) Play();
        }

        void OnDisable() { playing = false; }

        public bool isPlaying { get { return playing; } }

        public bool IsPlaying(string name) { return playing && playingName == name; }

        public bool Play() { return Play(clipName); }

        public bool Play(string animation) {
            playing = true;
            playingName = animation;
            return true;
        }

        public void Stop() { playing = false; }

        public void Stop(string name) {
            if (playingName == name) playing = false;
        }
    }
}
