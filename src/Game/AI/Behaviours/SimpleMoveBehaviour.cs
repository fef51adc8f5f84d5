/*
 * Moves the owner in a straight line and bounces it off walls and same-team entities. Collision
 * events are subscribed in Start and removed in End. Surfaces still in contact are remembered, so
 * a new bounce is also corrected against them.
 */
using Game.Entities;
using System.Linq;
using System.Collections.Generic;
using Game.Abilities;
using UnityEngine;

namespace Game.AI.Behaviours {
    /// <summary>
    /// Simple move behaviour
    /// </summary>
    public class SimpleMoveBehaviour : BehaviourBase {

        /// <summary>
        /// Перемещение
        /// </summary>
        MoveAbility moveAbility;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">Settings</param>
        public SimpleMoveBehaviour(SimpleMoveBehaviourSettings settings) {
        }

        public override void Start() {
            base.Start();
            moveAbility = owner.GetAbility<MoveAbility>();
            // The initial heading is the owner's local right axis.
            moveAbility.DesireMoveDirection = owner.Rotation * Vector3.right;
            owner.CollisionEnter2D += OnCollisionEnter2D;
            owner.CollisionExit2D += OnCollisionExit2D;
        }

        public override void End() {
            owner.CollisionEnter2D -= OnCollisionEnter2D;
            owner.CollisionExit2D -= OnCollisionExit2D;
            base.End();
        }

        /// <summary>
        /// Maps each collider currently in contact to its contact point, keeping the normals for
        /// later bounces.
        /// </summary>
        readonly Dictionary<Collider2D, ContactPoint2D> _enterCollisions = new Dictionary<Collider2D, ContactPoint2D>();

        void OnCollisionExit2D(Collision2D collision) {
            Collider2D col = collision.collider;
            _enterCollisions.Remove( col );
        }

        /// <summary>
        /// If the direction already points along the normal (dot at least 0), it is either kept
        /// (inDirection) or flipped before reflecting. For example, direction (1,0) against normal
        /// (1,0) flips to (-1,0) and reflects back to (1,0), away from the surface.
        /// </summary>
        Vector3 Reflect(Vector3 direction, Vector3 normal, bool inDirection = false) {
            float predotProd = Vector3.Dot( direction, normal );
            if (predotProd >= 0) {
                if (inDirection) {
                    return direction;
                }
                direction = -direction;
            }

            return Vector3.Reflect( direction, normal );
        }

        void OnCollisionEnter2D(Collision2D collision) {
            Entity e = collision.transform.GetComponent<Entity>();
            // Only objects without an Entity, and entities of the owner's own player type, cause a
            // bounce. Other teams pass without a change.
            if (e == null || e.PlayerType == owner.PlayerType) {
                ContactPoint2D point = collision.contacts[ 0 ];
                Vector3 dir = moveAbility.DesireMoveDirection;
                dir = Reflect( dir, point.normal );
                // Corrects the new heading against every surface still touching, so it does not
                // turn into another wall in a corner.
                if (_enterCollisions.Any())
                {
                    foreach (var collis in _enterCollisions) {
                        dir = Reflect( dir, collis.Value.normal, true );
                    }
                }
                moveAbility.DesireMoveDirection = dir;
                _enterCollisions.Add( point.collider, point );//We only need normals here
                AudioController.Play( "yellow_kick_wall" );

            }
        }
    }
}
