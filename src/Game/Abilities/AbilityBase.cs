using UnityEngine;
using Game.Entities;

namespace Game.Abilities {
    /// <summary>
    /// Ability base component
    /// </summary>
    [RequireComponent(typeof(Entity))]
    public abstract class AbilityBase : MonoBehaviour {
        /// <summary>
        /// Cached on first access; assumes the Entity is on the same GameObject, which
        /// RequireComponent guarantees.
        /// </summary>
        Entity _owner;
        /// <summary>
        /// Owner entity
        /// </summary>
        public virtual Entity Owner {
            get {
                if (_owner == null)
                    _owner = GetComponent<Entity>();
                return _owner;
            }
            // Derived classes can set the owner to another Entity instead of the local one.
            protected set { _owner = value; }
        }

        /// <summary>
        /// Awake.
        /// </summary>
        protected virtual void Awake() {
        }
        /// <summary>
        /// Start.
        /// </summary>
        protected virtual void Start() {
        }
        /// <summary>
        /// Update.
        /// </summary>
        protected virtual void Update() {
        }

        /// <summary>
        /// FixedUpdate.
        /// </summary>
        protected virtual void FixedUpdate() {
        }

        /// <summary>
        /// OnDestroy.
        /// </summary>
        protected virtual void OnDestroy() {
        }
    }
}
