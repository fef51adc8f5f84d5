/*
 * Component that runs one AI behaviour for its entity, taking the first from
 * startBehaviourSettings at Awake. The behaviour is started on the first Update after it is set,
 * then updated every frame and fixed frame. It is ended as soon as its Result leaves InProgress or
 * the component is destroyed.
 */
using Game.AI.Behaviours;
using UnityEngine;

namespace Game.Abilities {
    /// <summary>
    /// Устанавливает повеление Entity
    /// </summary>
    public class AIBehaviourAbility : AbilityBase {
        /// <summary>
        /// Настройки
        /// </summary>
        public BehaviourSettings startBehaviourSettings;

        //Флаг вызова метода начала поведения
        bool behaviourStartCalled;

        /// <summary>
        /// Текущее активное поведение
        /// </summary>
        BehaviourBase currentBehaviour;

        protected override void Awake() {
            base.Awake();
            // Builds the start behaviour only when none was set earlier and settings are assigned.
            if (currentBehaviour == null && startBehaviourSettings != null) {
                BehaviourBase behaviour = startBehaviourSettings.CreateBehaviour();
                if (behaviour != null) {
                    SetBehaviour(behaviour);
                }
            }
        }

        protected override void Update() {
            if (currentBehaviour != null) {
                UpdateBehaviour();
            }
        }

        protected override void FixedUpdate() {
            if (currentBehaviour != null) {
                FixedUpdateBehaviour();
            }
        }

        protected override void OnDestroy() {
            EndBehaviour();
            base.OnDestroy();
        }

        /// <summary>
        /// Установить поведение
        /// </summary>
        public void SetBehaviour(BehaviourBase behaviour) {
            EndBehaviour();

            // The new behaviour gets this component's Owner entity, and its Start is deferred to
            // the next Update.
            behaviour.OwnerEntity = Owner;

            currentBehaviour = behaviour;
        }

        /// <summary>
        /// Закончить поведение
        /// </summary>
        public void EndBehaviour() {
            // End is skipped for a behaviour that was set but never started.
            if (currentBehaviour != null && behaviourStartCalled) {
                currentBehaviour.End();
            }
            currentBehaviour = null;
            behaviourStartCalled = false;
        }

        void UpdateBehaviour() {
            if (!behaviourStartCalled) {
                //на момент вызова Updat'а команда еще может быть не начата, проаеряем и если что вызываем
                behaviourStartCalled = true;
                currentBehaviour.Start();

                // Update runs in the same frame as Start only if Start left the behaviour in
                // progress.
                if (currentBehaviour.Result == BehaviourResult.InProgress) {
                    currentBehaviour.Update();
                }
            }
            else {
                currentBehaviour.Update();
            }

            // Ending here leaves no current behaviour, so Update and FixedUpdate do nothing until
            // SetBehaviour is called again.
            if (currentBehaviour.Result != BehaviourResult.InProgress)
                EndBehaviour();
        }

        void FixedUpdateBehaviour() {
            if (behaviourStartCalled) {
                currentBehaviour.FixedUpdate();
            }
        }
    }
}
