/*
 * Moves the owner entity each LateUpdate along DesireMoveDirection at speed, capped by maxSpeed
 * and scaled by the game timer's Delta.
 */
using Game.Entities;
using UnityEngine;


namespace Game.Abilities {
    /// <summary>
    /// Способность сущности к перемещению
    /// </summary>
    public class MoveAbility : AbilityBase {
        /// <summary>
        /// maxSpeed
        /// </summary>
        public float maxSpeed;
        /// <summary>
        /// Скорость
        /// </summary>
        [System.NonSerialized]
        public float speed;

        Core.Timer timer;
        Vector3 desireMoveDirection;
        bool inCollision;

        /// <summary>
        /// Желаемое направление
        /// </summary>
        public Vector3 DesireMoveDirection {
            get { return desireMoveDirection; }
            set { desireMoveDirection = value; }
        }

        protected override void Awake() {
            base.Awake();
            speed = maxSpeed;
            timer = AppGame.Timer;
        }

        void LateUpdate() {
            // Touching any entity halves the cap. maxSpeed 4 gives 2, and a 0.03 Delta then moves
            // 0.06 units per unit of direction length, so the direction's length also scales the
            // step.
            float userMaxSpeed = inCollision ? maxSpeed * .5f : maxSpeed;
            var tmpSpeed = speed < userMaxSpeed ? speed : userMaxSpeed;
            Owner.Position += desireMoveDirection * tmpSpeed * timer.Delta;
        }

        void OnCollisionStay2D(Collision2D collision) {
            Entity e = collision.transform.GetComponent<Entity>();
            if (e != null) {
                inCollision = true;
            }
        }

        void OnCollisionExit2D(Collision2D coll) {
            // Any contact ending clears the flag. An entity still touching sets it again on its
            // next OnCollisionStay2D.
            inCollision = false;
        }
    }
}
