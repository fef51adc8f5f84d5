// Stand-in for Audio Toolkit's AudioObject: one playing instance of a sound (no sound device; it only
// keeps whether it plays, is paused or stopped).
using System;

public class AudioObject {
    internal string Name { get; private set; }
    internal string Category { get; private set; }
    bool _playing;
    bool _paused;

    internal AudioObject(string name, string category) {
        Name = name;
        Category = category;
    }

    // Starts again, or resumes when paused.
    public void Play() {
        AudioController.Log((_paused ? "resume " : "play ") + Name);
        _playing = true;
        _paused = false;
        AudioController.Started(this);
    }

    // Toggles: pauses a playing sound, resumes a paused one. A stopped sound stays stopped.
    public void Pause() {
        if (!_playing) return;
        if (_paused) {
            Play();
            return;
        }
        _paused = true;
        AudioController.Log("pause " + Name);
    }

    public bool IsPaused(bool returnTrueIfStillFadingOut = true) {
        return _paused;
    }

    public void Stop() {
        if (!_playing) return;
        _playing = false;
        _paused = false;
        AudioController.Stopped(this);
        AudioController.Log("stop " + Name);
    }
}
