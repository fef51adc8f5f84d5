/*
 * Coin pickup with a countdown on AppGame's timer. After Respawn places it and fades it in, Update
 * shows the remaining seconds on its label and fires onEndLifeTime once when the lifetime runs
 * out. Contact with an Assaulter entity lights illumObject until that contact ends.
 */
using UnityEngine;
using Core;
using Game.Entities;
using System;

namespace Game.Abilities {
    /// <summary>
    /// Монета
    /// </summary>
    public class CoinAbility : AbilityBase {
        public Action<CoinAbility> onEndLifeTime;

        public float lifetime;

        public GameObject illumObject;

        public UILabel lifetimeLabel;

        protected override void Awake() {
            base.Awake();
            timer = AppGame.Timer;
            startTime = timer.Time;
            Owner.CollisionEnter2D += OnCollisionEnter2D;
            Owner.CollisionExit2D += OnCollisionExit2D;
            lifetimeLabel.text = string.Format("{0:F0}", lifetime);
        }

        protected override void OnDestroy() {
            Owner.CollisionEnter2D -= OnCollisionEnter2D;
            Owner.CollisionExit2D -= OnCollisionExit2D;
            base.OnDestroy();
        }

        protected override void Update() {
            // alive starts false, so the countdown runs only after Respawn.
            if (!alive) { return; }
            base.Update();
            if (timer.Time > startTime + lifetime) {
                alive = false;
                if (onEndLifeTime != null) {
                    onEndLifeTime( this );
                }
            }
            else {
                // The displayed value is clamped to 1 to 5. With lifetime 10, 3 s elapsed shows 5
                // and 9.6 s elapsed shows 1.
                lifetimeLabel.text = string.Format("{0:F0}", Mathf.Clamp(lifetime - (timer.Time - startTime), 1, 5));
                lifetimeLabel.MarkAsChanged();
            }
        }

        public float CurrentLife {
            get { return Mathf.Clamp(lifetime - (timer.Time - startTime), 1, 5); }
        }

        public void Respawn(Vector3 pos) {
            // Resetting startTime gives the coin a fresh full lifetime.
            startTime = timer.Time;
            Owner.Position = pos;
            alive = true;
            // Needs a TweenAlpha on this same object for the fade-in.
            var anim = GetComponent<TweenAlpha>();
            anim.from = 0;
            anim.to = 1;
            anim.ResetToBeginning();
            anim.enabled = true;
        }

        Core.Timer timer;

        float startTime;

        void OnCollisionEnter2D(Collision2D collision) {
            Entity e = collision.transform.GetComponent<Entity>();
            // Only Assaulter entities toggle the highlight; other contacts are ignored.
            if (e != null && e.PlayerType == Player.Types.Assaulter) {
                illumObject.SetActive( true );
            }
        }

        void OnCollisionExit2D(Collision2D collision) {
            Entity e = collision.transform.GetComponent<Entity>();
            if (e != null && e.PlayerType == Player.Types.Assaulter) {
                illumObject.SetActive( false );
            }
        }

        bool alive;
    }
}
