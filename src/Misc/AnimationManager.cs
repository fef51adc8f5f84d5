using UnityEngine;

namespace Misc {
    /// <summary>
    /// Plays an entity model's default animation at a speed that carries over between models. The
    /// model may have no Animation.
    /// </summary>
    public class AnimationManager {
        private readonly Animation _animation;

        public float AnimSpeed { get; set; }

        public AnimationManager(Animation animation) {
            _animation = animation;
            AnimSpeed = 1f;
        }

        public void PlayDefault() {
            if (_animation != null) {
                _animation.Play();
            }
        }
    }
}
