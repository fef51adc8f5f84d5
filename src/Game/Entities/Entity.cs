/*
 * Component for spawned game objects. On Awake it caches its transform, indexes the ability
 * components in its children, and builds or reuses a visual model that starts its default
 * animation. Unity's destroy and 2D collision callbacks are forwarded to public delegate fields,
 * and EntityManager subscribes to Destroy to track lifetime. Position writes go through the
 * Rigidbody2D when one exists, so physics and transform agree. GetAbility answers from the hash
 * built in InitializeAbilities once Awake has run.
 */
using System;
using System.Collections;
using Game.Abilities;
using Misc;
using UnityEngine;

namespace Game.Entities {
    public class Entity : MonoBehaviour {
        /// <summary>
        /// Raised from OnDestroy with this entity; EntityManager uses it to drop the entity from
        /// its lists.
        /// </summary>
        public Action<Entity> Destroy;
        public Action<Collision2D> CollisionEnter2D;
        public Action<Collision2D> CollisionExit2D;
        public Action<Collision2D> CollisionStay2D;

        [SerializeField]
        private Player.Types _playerType;

        [SerializeField]
        private GameObject _modelPrefab;

        private string _entityType;

        private AnimationManager _animationManager;


        private Transform _transform;
        /// <summary>
        /// Maps each ability's concrete type and every base type below AbilityBase to the component
        /// instance; null until Awake runs.
        /// </summary>
        private Hashtable _abilitiesHash;
        private GameObject _model;
        [HideInInspector]
        public MoveAbility MoveAbility;
        [HideInInspector]
        public RoleAbility RoleAbility;

        public Player.Types PlayerType {
            get {
                return _playerType;
            }
            set {
                _playerType = value;
            }
        }
        public EntityManager EntityManager { get; set; }

        /// <summary>
        /// Fades the entity in from alpha 0 to 1 and activates it; a TweenAlpha must be on the same
        /// GameObject.
        /// </summary>
        public void ShowEntity()
        {
            var tAlpha = GetComponent<TweenAlpha>();
            tAlpha.from = 0f;
            tAlpha.to = 1f;
            // Reset before enabling so the tween replays from the start even if it ran before.
            tAlpha.ResetToBeginning();
            tAlpha.enabled = true;
            gameObject.SetActive(true);
        }

        

        /// <summary>
        /// EntityManager sets this to the prefab name on creation; otherwise the first read caches
        /// the GameObject name, which for an instantiated copy carries Unity's "(Clone)" suffix.
        /// </summary>
        public string EntityType {
            get {
                if (string.IsNullOrEmpty(_entityType)) {
                    _entityType = gameObject.name;
                }
                return _entityType;
            }
            set {
                _entityType = value;
            }
        }

        public bool Enabled {
            get {
                return gameObject.activeSelf;
            }
            set {
                gameObject.SetActive(value);
            }
        }

        public Quaternion Rotation {
            get {
                return _transform.rotation;
            }
            set {
                _transform.rotation = value;
            }
        }

        /// <summary>
        /// Half the collider's world bounds width, e.g. a width of 2 gives a radius of 1.
        /// </summary>
        public Single Radius {
            get {
                return collider2D.bounds.size.x * 0.5f;
            }
        }

        public Vector3 Position {
            get {
                return _transform.position;
            }
            set {
                // Sleep, move both transform and body, then WakeUp, so the body is teleported
                // rather than keeping its old physics position; only x and y reach the 2D body.
                if (rigidbody2D != null) {
                    rigidbody2D.Sleep();
                    _transform.position = value;
                    rigidbody2D.position = new Vector2(value.x, value.y);
                    rigidbody2D.WakeUp();
                }
                else {
                    _transform.position = value;
                }
            }
        }


        /// <summary>
        /// Order matters: Position and Rotation need the cached transform, and GetAbility needs the
        /// hash built before the model starts animating.
        /// </summary>
        void Awake() {
            _transform = transform;
            InitializeAbilities();
            InitializeModel();
        }

        void InitializeAbilities() {
            _abilitiesHash = new Hashtable();
            // true includes abilities on inactive children.
            AbilityBase[] _abilties = GetComponentsInChildren<AbilityBase>(true);
            foreach (var abilityBase in _abilties) {
                var type = abilityBase.GetType();
                // Walks up the inheritance chain, so GetAbility<MoveAbility>() also finds a
                // subclass of MoveAbility; if two components share a type, the later one in
                // iteration wins.
                while (type != typeof (AbilityBase)) {
                    _abilitiesHash[type] = abilityBase;
                    type = type.BaseType;
                }

                // The last MoveAbility or RoleAbility found is also kept in the public shortcut
                // fields.
                if (abilityBase is MoveAbility) {
                    MoveAbility = (MoveAbility) abilityBase;
                }
                else if (abilityBase is RoleAbility) {
                    RoleAbility = (RoleAbility)abilityBase;
                }
            }
        }

        void InitializeModel() {
            // Without a model prefab the entity's own GameObject is the model; otherwise a copy is
            // parented under this entity.
            if (_modelPrefab == null) {
                _model = gameObject;
            }
            else {
                // Local pose is read from the prefab first because assigning parent keeps the
                // world pose, which would change the copy's local offset and rotation.
                var pos = _modelPrefab.transform.localPosition;
                var rot = _modelPrefab.transform.localRotation;
                _model = (GameObject)Instantiate(_modelPrefab);

                _model.transform.parent = _transform;
                _model.transform.localPosition = pos;
                _model.transform.localRotation = rot;
            }

            // A previous manager's AnimSpeed carries over, so calling InitializeModel again keeps
            // the playback speed; on the first call it is null.
            var prevAnimManager = _animationManager;
            _animationManager = new AnimationManager(_model.animation);
            if (prevAnimManager != null)
                _animationManager.AnimSpeed = prevAnimManager.AnimSpeed;
            _animationManager.PlayDefault();
        }

        public void Delete() {
            UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>
        /// Before Awake the hash is null, so this falls back to GetComponent on this GameObject
        /// only; afterwards a missing ability yields null.
        /// </summary>
        public T GetAbility<T>() where T : AbilityBase {
            if (_abilitiesHash == null) {
                return GetComponent<T>();
            }
            return (T)_abilitiesHash[typeof (T)];
        }

        private void OnDestroy() {
            if (Destroy != null) {
                Destroy(this);
            }
        }

        private void OnCollisionEnter2D(Collision2D collision) {
            if (CollisionEnter2D != null) {
                CollisionEnter2D(collision);
            }
        }

        private void OnCollisionExit2D(Collision2D collision) {
            if (CollisionExit2D != null) {
                CollisionExit2D(collision);
            }
        }

        private void OnCollisionStay2D(Collision2D collision) {
            if (CollisionStay2D != null) {
                CollisionStay2D(collision);
            }
        }

    }
}
