/*
 * Idle command waiting for a pick. OnObjectPicked takes the first raycast hit and walks up from
 * its collider through parent transforms until it finds an Entity component or runs out of
 * parents. Empty hit arrays are ignored.
 */
using Core;
using Game.AI.Behaviours;
using Game.Entities;
using UnityEngine;

namespace Game.AI.Commands {
    /// <summary>
    /// Ожидание команд
    /// </summary>
    public class ReadyForSelection : CommandBase {
        public ReadyForSelection(EntityManager entityManager) {
        }

        public override void Start() {
        }

        public override void Update() {
        }

        public override void OnObjectPicked(RaycastHit[] hits) {
            if (hits.Length == 0) { return; }
            RaycastHit hit = hits[ 0 ];

            Transform obj = hit.collider.transform;
            Entity entity = null;
            while (obj != null && entity == null) {
                entity = obj.GetComponent<Entity>();
                obj = obj.parent;
            }
        }

        public override void OnCanceled() {
        }
    }
}
