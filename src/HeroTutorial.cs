/*
 * Plays a coin sound once when the object rises to y = -220, and rearms only after it falls below
 * -230.
 */
using UnityEngine;

public class HeroTutorial : MonoBehaviour {
    private bool _tap;

    private void Update() {
        var pos = this.transform.localPosition;
        if (_tap) {
            if (pos.y < -230) {
                _tap = false;
            }
        } else {
            if (pos.y >= -220f) {
                _tap = true;
                AudioController.Play("catch_coin");
            }   
        }
    }
}
