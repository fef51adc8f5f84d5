/*
 * Shows a highlight object for about one second of game time. ShowIllum restarts it by switching
 * it off and then on, and Update hides it once AppGame.Timer passes the start time plus one.
 */
using Core;
using UnityEngine;

namespace Game.Abilities {
    public class HeroAbility : AbilityBase {
        public GameObject illumObject;

        private float showIllumStartTime;

        protected override void Awake() {
            base.Awake();
            showIllumStartTime = AppGame.Timer.Time;
        }

        protected override void Update() {
            base.Update();
            if (illumObject.activeSelf && AppGame.Timer.Time > showIllumStartTime + 1) {
                illumObject.SetActive(false);
            }
        }

        public void ShowIllum() {
            illumObject.SetActive(false);
            illumObject.SetActive(true);
            showIllumStartTime = AppGame.Timer.Time;
        }
    }
}
