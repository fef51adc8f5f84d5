using UnityEngine;

namespace Game.AI.AttackWaves {
    /// <summary>
    /// Assaulter enemies attack manager
    /// </summary>
    public class AttackManagerSettings : MonoBehaviour {
        /// <summary>
        /// cars waves
        /// </summary>
        public AttackWave[] attackWaves;
    }
}
