/*
 * Base for entity AI behaviours, each of which can host one nested sub behaviour. The sub
 * behaviour's Start runs on the first SubBehaviourUpdate after it is set, and the sub behaviour is
 * ended and dropped once its Result leaves InProgress. AIBehaviourAbility drives a top-level
 * behaviour with the same start-then-update pattern, and subclasses report completion through
 * SetResult.
 */
using Game.Entities;

namespace Game.AI.Behaviours {
    /// <summary>
    /// Behaviour base class
    /// </summary>
    public abstract class BehaviourBase {
        /// <summary>
        /// Entity with behaviour
        /// </summary>
        protected Entity owner;

        /// <summary>
        /// Entity with behaviour
        /// </summary>
        public Entity OwnerEntity {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// Behaviour result
        /// </summary>
        BehaviourResult result;

        public BehaviourResult Result {
            get { return result; }
        }

        /// <summary>
        /// Set result to sub behaviour
        /// </summary>
        /// <param name="result">result</param>
        protected void SetResult(BehaviourResult result) {
            this.result = result;
        }

        /// <summary>
        /// Текущее суб поведение
        /// </summary>
        protected BehaviourBase subBehaviour;

        public virtual void Start() {
        }

        /// <summary>
        /// Subclasses that override Update should call base, so the sub behaviour keeps running and
        /// is ended once it finishes.
        /// </summary>
        public virtual void Update() {
            SubBehaviourUpdate();
            if (subBehaviour != null && subBehaviour.Result != BehaviourResult.InProgress) {
                EndSubBehaviour();
            }
        }

        public virtual void FixedUpdate() {
        }

        /// <summary>
        /// Tracks whether the current sub behaviour has been started. EndSubBehaviour checks it so
        /// that End is called only on a sub behaviour that got Start.
        /// </summary>
        bool subBehaviourStartCalled;

        protected void SubBehaviourUpdate() {
            if (subBehaviour != null) {
                // On the first call Start runs, and Update follows in the same call only if Start
                // left Result at InProgress.
                if (!subBehaviourStartCalled) {
                    subBehaviourStartCalled = true;
                    subBehaviour.Start();
                    if (subBehaviour.Result == BehaviourResult.InProgress) {
                        subBehaviour.Update();
                    }
                }
                else {
                    subBehaviour.Update();
                }
            }
        }

        public virtual void End() {
            EndSubBehaviour();
        }


        /// <summary>
        /// The previous sub behaviour is ended first. The new one inherits this behaviour's owner,
        /// so OwnerEntity must be set before this call.
        /// </summary>
        public void SetBehaviour(BehaviourBase behaviour) {
            EndSubBehaviour();

            behaviour.OwnerEntity = owner;

            subBehaviour = behaviour;
        }

        public void EndSubBehaviour() {
            if (subBehaviour != null && subBehaviourStartCalled) {
                subBehaviour.End();
            }
            subBehaviour = null;
            subBehaviourStartCalled = false;
        }
    }
}
