using UnityEngine;

namespace Game.AI.Behaviours {
    /// <summary>
    /// Behaviour settings
    /// </summary>
    public abstract class BehaviourSettings : MonoBehaviour {
        /// <summary>
        /// Create behaviour
        /// </summary>
        /// <returns>behaviour</returns>
        public abstract BehaviourBase CreateBehaviour();
    }
}
