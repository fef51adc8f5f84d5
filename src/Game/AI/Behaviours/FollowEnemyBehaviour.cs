/*
 * Steers the owner straight at the first enemy entity and makes it phase out and back in as the
 * player levels up. Phase changes are scheduled on the battle scene's timer 2 to 5 s ahead. Once
 * the player has gained kLevelPhase levels since the owner's last appearance, the owner fades out
 * and its collider is disabled. When the player reaches the stored return level, it fades back in
 * at a random corner.
 */
using Core;
using Game.Abilities;
using Game.Entities;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace Game.AI.Behaviours {
    /// <summary>
    /// Car behaviour, follow to enemy
    /// </summary>
    public class FollowEnemyBehaviour : BehaviourBase {
        const int kLevelPhase = 2;

        Entity enemy;

        /// <summary>
        /// Движение
        /// </summary>
        MoveAbility moveAbility;

        /// <summary>
        /// Battle timer time of the next scheduled phase change. A negative value means none is
        /// scheduled.
        /// </summary>
        float _timer = -1f;
        bool _isActive;
        /// <summary>
        /// Player level at the last appearance while active, or the level at which to reappear
        /// while hidden.
        /// </summary>
        int _appearLevel;

        /// <summary>
        /// Конcтруктор
        /// </summary>
        /// <param name="settings">Settings</param>
        public FollowEnemyBehaviour(Game.AI.Behaviours.FollowEnemyBehaviourSettings settings) {
        }

        public override void Start() {
            base.Start();
            // Takes the first entity whose player relationship to the owner is Enemy. The target
            // is chosen only here, in Start.
            enemy = FindEnemy();
            moveAbility = owner.GetAbility<MoveAbility>();

            _appearLevel = AppGame.BattleSceneInstance.Player.Level;
            _isActive = true;
        }

        public override void Update() {
            base.Update();

            var battleScene = AppGame.BattleSceneInstance;
            if (_isActive) {
                Vector3 dir = (enemy.Position - owner.Position).normalized;

                moveAbility.DesireMoveDirection = dir;
                // For example, after appearing at level 3, the fade-out is scheduled once the
                // player reaches level 5.
                if (_timer < 0 && battleScene.Player.Level - _appearLevel >= kLevelPhase) {
                    _timer = battleScene.Timer.Time + Random.Range( 2f, 5f );
                }
            }
            else {
                // While hidden, the move direction is not updated. The return is scheduled only
                // when the player level equals the stored return level.
                if (battleScene.Player.Level == _appearLevel && _timer < 0) {
                    _timer = battleScene.Timer.Time + Random.Range( 2f, 5f );
                }
            }

            if (_timer > 0 && _timer < battleScene.Timer.Time) {
                _timer = -1f;
                var obj = moveAbility.gameObject;
                var alphaAnim = obj.transform.GetChild( 0 ).GetComponent<TweenAlpha>();
                if (_isActive) {
                    // стал невидимым
                    alphaAnim.from = 1.0f;
                    alphaAnim.to = 0.0f;
                    alphaAnim.ResetToBeginning();
                    alphaAnim.enabled = true;
                    obj.GetComponent<CircleCollider2D>().enabled = false;
                    // The return level is two above the level at the moment of vanishing. For
                    // example, vanishing at level 5 sets it to 7.
                    _appearLevel = AppGame.BattleSceneInstance.Player.Level + kLevelPhase;
                }
                else {
                    alphaAnim.from = 0.0f;
                    alphaAnim.to = 1.0f;
                    alphaAnim.ResetToBeginning();
                    alphaAnim.enabled = true;
                    obj.GetComponent<CircleCollider2D>().enabled = true;
                    var pos = new Vector3();
                    // The owner reappears at one of four corner offsets in its parent's local
                    // space, each equally likely.
                    switch (Random.Range( 0, 4 )) {
                        case 0:
                            pos = new Vector3( 500f, 300f, obj.transform.localPosition.z );
                            break;
                        case 1:
                            pos = new Vector3( -500f, 300f, obj.transform.localPosition.z );
                            break;
                        case 2:
                            pos = new Vector3( 500f, -300f, obj.transform.localPosition.z );
                            break;
                        default:
                            pos = new Vector3( -500f, -300f, obj.transform.localPosition.z );
                            break;
                    }
                    obj.transform.localPosition = pos;
                }
                _isActive = !_isActive;
            }
        }

        /// <summary>
        /// Поиск врага
        /// </summary>
        Entity FindEnemy() {
            return owner.EntityManager.GetEntities().Find( e => Player.GetRelationship( e.PlayerType, owner.PlayerType ) == Player.Relationships.Enemy );
        }
    }

}
