/*
 * Component that creates a FollowEnemyBehaviour for an AIBehaviourAbility; it has no settings
 * fields of its own.
 */
using UnityEngine;

namespace Game.AI.Behaviours {
    public class FollowEnemyBehaviourSettings : BehaviourSettings {
        public override BehaviourBase CreateBehaviour() {
            return new FollowEnemyBehaviour( this );
        }
    }
}
