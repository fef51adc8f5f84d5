using UnityEngine;
using Game.Entities;

namespace Game.AI.Commands {
    /// <summary>
    /// Base class for command
    /// </summary>
    public abstract class CommandBase {
        bool canceled;
        protected int createdFrame;

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandBase() {
            // Frame number at creation, so subclasses can ignore input from the frame that created
            // them.
            createdFrame = Time.frameCount;
        }

        public bool Canceled {
            get { return canceled; }
        }


        /// <summary>
        /// Обработать выбор объекта
        /// </summary>
        /// <param name="hits">Raycast output</param>
        public virtual void OnObjectPicked(RaycastHit[] hits) {
        }


        /// <summary>
        /// Вызывается при обработке команды
        /// </summary>
        public virtual void Start() {
        }

        /// <summary>
        /// Отменить команду
        /// </summary>
        public void Cancel() {
            // Guarantees OnCanceled runs at most once.
            if (!canceled) {
                canceled = true;
                OnCanceled();
            }
        }

        /// <summary>
        /// Вызывается после того как команда отменена
        /// </summary>
        public virtual void OnCanceled() {
        }

        /// <summary>
        /// Вызывается по мере выполнения команды
        /// </summary>
        public virtual void Update() {
        }
    }
}
