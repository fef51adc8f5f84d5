/*
 * Holds an entity's health and rewards, and removes the entity once health reaches zero. Changing
 * Health only clamps the value. Death is detected in Update, which calls onDied and then deletes
 * the owner exactly once.
 */
using Core;
using Game.Entities;
using System;
using UnityEngine;

namespace Game.Abilities {
    /// <summary>
    /// Здоровье и награда за уничтожение сущности
    /// </summary>
    public class RoleAbility : AbilityBase {

        [SerializeField]
        private float health = 100;
        /// <summary>
        /// maxHealths caps Health only when Health is next assigned; lowering it leaves a higher
        /// current health as it is.
        /// </summary>
        [SerializeField]
        private float maxHealths = 100;

        [SerializeField]
        float experiencePerDamage;

        [SerializeField]
        [AudioToolkitSoundName]
        string soundDie;
        [SerializeField]
        [AudioToolkitSoundName]
        string soundSelect;

        /// <summary>
        /// Set by Die and never cleared, which stops all later Update checks.
        /// </summary>
        bool dying;

        /// <summary>
        /// In die state
        /// </summary>
        public bool Dying {
            get { return dying; }
        }

        /// <summary>
        /// Max health
        /// </summary>
        public float MaxHealth {
            get { return maxHealths; }
            set { maxHealths = value; }
        }

        /// <summary>
        /// experience per damage
        /// </summary>
        public float ExperiencePerDamage {
            get { return experiencePerDamage; }
            set { experiencePerDamage = value; }
        }

        [SerializeField]
        int moneyForDeath = 100;

        /// <summary>
        /// Награда за уничтожение
        /// </summary>
        public int MoneyForDeath {
            get { return moneyForDeath; }
            set { moneyForDeath = value; }
        }


        protected override void Awake() {
            base.Awake();
        }

        protected override void Start() {
            base.Start();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
        }

        #region Public props

        /// <summary>
        /// Health
        /// </summary>
        public float Health {
            get { return health; }
            // Clamps into 0..MaxHealth. For example, with MaxHealth 100, setting -20 stores 0 and
            // setting 150 stores 100.
            set {
                if (health != value) {
                    health = value;

                    if (health < 0) {
                        health = 0;
                    }

                    if (health > MaxHealth) {
                        health = MaxHealth;
                    }
                }
            }
        }

        /// <summary>
        /// Вызывается при смерти
        /// </summary>
        public Action<Entity> onDied;

        void Die() {
            if (!dying) {
                // onDied runs before the dying flag is set and the owner is deleted, so listeners
                // still see Dying as false.
                if (onDied != null) {
                    onDied( Owner );
                }
                dying = true;
                Owner.Delete();
            }
        }
        #endregion

        #region Update

        protected override void Update() {
            if (dying) {
                return;
            }
            // Death happens on the first Update after health drops to 0, not inside the setter.
            if (health <= 0) {
                Die();
            }
        }
        #endregion
    }
}
