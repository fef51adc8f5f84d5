// Stand-in for Audio Toolkit's AudioController: plays sounds by name in categories (there is no sound
// device; it keeps which sounds play, are paused or stopped, and each category's volume).
using System;
using System.Collections.Generic;

public static class AudioController {
    static readonly List<AudioObject> _objects = new List<AudioObject>();
    static readonly Dictionary<string, float> _volumes = new Dictionary<string, float>();

    // "_music" names are Music, "start" is a GUI sound, the rest are gameplay Sounds.
    static string CategoryOf(string name) {
        if (name.EndsWith("_music")) return "Music";
        if (name == "start") return "GUISounds";
        return "Sounds";
    }

    public static AudioObject Play(string name) {
        var obj = new AudioObject(name, CategoryOf(name));
        obj.Play();
        return obj;
    }

    public static void Stop(string name) {
        foreach (var obj in _objects.ToArray()) {
            if (obj.Name == name) obj.Stop();
        }
    }

    public static void PauseCategory(string category, float fadeOut) {
        Log("pause category " + category);
        foreach (var obj in _objects.ToArray()) {
            if (obj.Category == category && !obj.IsPaused()) obj.Pause();
        }
    }

    public static void UnpauseCategory(string category, float fadeIn) {
        Log("unpause category " + category);
        foreach (var obj in _objects.ToArray()) {
            if (obj.Category == category && obj.IsPaused()) obj.Play();
        }
    }

    public static float GetCategoryVolume(string category) {
        float volume;
        return _volumes.TryGetValue(category, out volume) ? volume : 1f;
    }

    public static void SetCategoryVolume(string category, float volume) {
        _volumes[category] = volume;
        Log("volume " + category + " " + volume);
    }

    // Playing and not paused.
    public static bool IsPlaying(string name) {
        return _objects.Exists(o => o.Name == name && !o.IsPaused());
    }

    public static bool IsPaused(string name) {
        return _objects.Exists(o => o.Name == name && o.IsPaused());
    }

    // Forgets every sound and volume.
    public static void Reset() {
        _objects.Clear();
        _volumes.Clear();
    }

    internal static void Started(AudioObject obj) {
        if (!_objects.Contains(obj)) _objects.Add(obj);
    }

    internal static void Stopped(AudioObject obj) {
        _objects.Remove(obj);
    }

    internal static void Log(string text) {
        Console.WriteLine("[Audio] " + text);
    }
}
