/*
 * Creates entities from prefabs under one root object and tracks them in a flat list and in one
 * list per Player.Types value. CreateEntity instantiates a prefab, tags it with its type name,
 * owner and this manager, and hooks its Destroy and RoleAbility death callbacks. Those hooks
 * forward through onEntityDied and onEntityDestroyed. Destruction also removes the entity from
 * both lists.
 */
using System.Collections.Generic;
using Game.Abilities;
using Misc;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Entities {
    public sealed class EntityManager {

        private GameObject root;
        /// <summary>
        /// Indexed by the int value of Player.Types, sized by Helpers.PlayerTypesCount.
        /// </summary>
        private List<Entity>[] entitiesByPlayerType;
        private GameObject selectionMark;
        private readonly List<Entity> entities = new List<Entity>();
        public System.Action<Entity> onEntityDied;
        public System.Action<Entity> onEntityDestroyed;

        public EntityManager(GameObject root) {
            this.root = root;

            entitiesByPlayerType = new List<Entity>[Helpers.PlayerTypesCount];
            for (var i = 0; i < Helpers.PlayerTypesCount; i++) {
                entitiesByPlayerType[i] = new List<Entity>();
            }
        }

        /// <summary>
        /// Unity's Destroy takes effect after the current frame, so OnEntityDestroyed's removals
        /// come later and do not disturb this loop; the list is cleared here directly.
        /// </summary>
        public void Destroy() {
            foreach (var entity in entities) {
                entity.Delete();
            }
            entities.Clear();
        }


        /// <summary>
        /// Spawns at the position stored in the prefab's own transform.
        /// </summary>
        public Entity CreateEntity(string entity_type, Player.Types playerType) {
            var entity = FindEntityPrefab(entity_type);
            return CreateEntity(entity, playerType, entity.transform.localPosition);
        }


        public Entity CreateEntity(string entity_type, Player.Types playerType, Vector3 pos) {
            var entity = FindEntityPrefab(entity_type);
            return CreateEntity(entity, playerType, pos);
        }

        /// <summary>
        /// Returns null for a null prefab or when instantiation yields no GameObject.
        /// </summary>
        public Entity CreateEntity(Entity entityPrefab, Player.Types playerType, Vector3 pos) {
            if (entityPrefab == null) {
                return null;
            }
            
            var creationResult = Object.Instantiate(entityPrefab.gameObject, pos, entityPrefab.transform.localRotation) as GameObject;
            if (creationResult != null) {
                var entity = creationResult.GetComponent<Entity>();

                entity.EntityType = entityPrefab.name;
                entity.EntityManager = this;
                //has bug to set localSscale after set parent
                var scale = entity.transform.localScale;
                entity.transform.parent = root.transform;
                entity.transform.localScale = scale;

                entity.PlayerType = playerType;

                entity.Destroy += OnEntityDestroyed;

                entities.Add(entity);
                // OnEntityDestroyed removes by entity.PlayerType, so the owner set here must still
                // match when the entity is destroyed.
                entitiesByPlayerType[(int)playerType].Add(entity);

                RoleAbility roleAbility = entity.GetAbility<RoleAbility>();
                if (roleAbility != null) {
                    roleAbility.onDied += OnEntityDied;

                    // Only Assaulter entities start at full health; others keep the Health value
                    // they were instantiated with.
                    if (playerType == Player.Types.Assaulter) {
                        roleAbility.Health = roleAbility.MaxHealth;
                    }
                }
                return entity;
            }
            return null;
        }

        /// <summary>
        /// Linear search by exact name over AppGame.Instance.EntitiesPrefabs; null entries are
        /// skipped, the first match wins, and null is returned when none matches.
        /// </summary>
        public Entity FindEntityPrefab(string entityTypeName) {
            foreach (var entityPrefab in AppGame.Instance.EntitiesPrefabs) {
                if (entityPrefab != null && entityPrefab.name == entityTypeName) {
                    return entityPrefab;
                }
            }
            return null;
        }

        public void Update() {
        }

        /// <summary>
        /// Returns the internal list itself, which OnEntityDestroyed edits.
        /// </summary>
        public List<Entity> GetEntities() {
            return entities;
        }
        public List<Entity>[] GetEntitiesByPlayerType() {
            return entitiesByPlayerType;
        }

        private void OnEntityDied(Entity entity) {
            if (onEntityDied != null) {
                onEntityDied(entity);
            }
        }

        /// <summary>
        /// Listeners run before removal, so they still find the entity in both lists.
        /// </summary>
        private void OnEntityDestroyed(Entity entity) {
            if (onEntityDestroyed != null) {
                onEntityDestroyed(entity);
            }

            entities.Remove(entity);
            entitiesByPlayerType[(int) entity.PlayerType].Remove(entity);
        }
    }
}
