/*
 * Keeps a pausable, scalable game clock: each Poll adds Delta to Time, where Delta is the frame
 * time times Scale, or zero while paused. At Scale 1.5 a 0.02 s frame adds 0.03.
 */
using UnityEngine;

namespace Core {
public class Timer {
    private float time = 0;
    private bool paused;
    private float scale = 1.0f;

    public Timer() {
    }

    public bool Paused { get { return paused; } set { paused = value; } }

    public float Time { get { return time; } }

    public float Scale {
        get { return scale; }
        set { scale = Mathf.Clamp( value, 0.0f, value ); }
    }

    public float Delta { get { return paused ? 0.0f : UnityEngine.Time.deltaTime * Scale; } }

    public void Reset() {
        time = 0;
    }

    public void Poll() {
        time += Delta;
    }
}
}
