using UnityEngine;

namespace Game.AI.Behaviours {
    /// <summary>
    /// Component that creates a SimpleMoveBehaviour and exposes a wall collision sound name picked
    /// in the inspector.
    /// </summary>
    public class SimpleMoveBehaviourSettings : BehaviourSettings {
        [SerializeField]
        [AudioToolkitSoundName]
        public string wallCollisionSound;

        public override BehaviourBase CreateBehaviour()
        { return new SimpleMoveBehaviour( this ); }
    }
}
