/*
 * Holds a player's score, level and hero entity, and score writes notify ScoreChanged. The hero is
 * spawned through the shared EntityManager from the constructor's prefab and is owned by Defender.
 * Nested enums define owner types and the ally or enemy relation between them.
 */
using Game.Entities;
using UnityEngine;
using System;

namespace Game {
    public class Player {
        private int score;
        public System.Action<int> ScoreChanged;
        private EntityManager entityManager;
        private Entity _entityPrefab;
        private Entity _entity;
        public int Level;

        public Player(Entity entityPrefab, EntityManager entityManager) {
            _entityPrefab = entityPrefab;
            this.entityManager = entityManager;

            Level = 0;
        }

        public void Destroy() {

        }

        public Entity HeroEntity { get { return _entity; } }

        public int Score {
            get {
                return score;
            }
            // Notifies even when the new value equals the old one.
            set {
                score = value;
                if (ScoreChanged != null) {
                    ScoreChanged(score);
                }
            }
        }

        /// <summary>
        /// The int values double as indexes into EntityManager's per-type lists.
        /// </summary>
        public enum Types {
            Defender,
            Assaulter,
            Neutral
        }

        public enum Relationships {
            Ally,
            Enemy
        }

        public Entity CreateHeroEntity(Vector3 pos) {
            _entity = entityManager.CreateEntity(_entityPrefab, Types.Defender, pos);
            return _entity;
        }

        /// <summary>
        /// Only a Defender and Assaulter pair, in either order, is Enemy; equal types and any pair
        /// with Neutral are Ally.
        /// </summary>
        public static Relationships GetRelationship(Types playerType1, Types playerType2) {
            if (playerType1 == playerType2) {
                return Relationships.Ally;
            }

            if ((playerType1 == Types.Defender && playerType2 == Types.Assaulter) ||
                (playerType2 == Types.Defender && playerType1 == Types.Assaulter)) {
                return Relationships.Enemy;
            }

            return Relationships.Ally;
        }
    }
}
