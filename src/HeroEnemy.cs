/*
 * Plays a wall-kick sound once each time the object moves past the outer bounds, then waits until
 * it is back inside the inner bounds before it can play again.
 */
using UnityEngine;

public class HeroEnemy : MonoBehaviour {
    private bool _tap;

    private void Update() {
        var pos = this.transform.localPosition;
        if (_tap) {
            if (pos.x > -280 && pos.x < 280f && pos.y < 200 && pos.y > -200) {
                _tap = false;
            }
        } else {
            // The outer trigger bounds lie a few units beyond the rearm bounds. For example, x =
            // 285 plays the sound once, and it cannot play again until x drops below 280.
            if (pos.x <= -282f || pos.x >= 284f || pos.y >= 203f || pos.y <= -204f) {
                _tap = true;
                AudioController.Play("yellow_kick_wall");
            }   
        }
    }
}
