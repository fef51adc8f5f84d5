/*
 * Holds the battle scene's references and tuning values as inspector-set fields. These cover the
 * prefabs to spawn, start points, spawn and tap zones, the bonus UI and sound names. It has no
 * logic of its own.
 */
using Game.Entities;
using UnityEngine;
using System;

namespace Game {
    public class BattleSceneSettings : MonoBehaviour {
        public GameObject PauseFade;
        public Entity PlayerPrefab;
        public Transform EntitiesRoot;
        public Transform coinStartPosition;
        public Transform heroStartPosition;
        public Entity coinPrefab;
        public Entity speedSlowEntityPrefab;
        public Entity freezeBonusPrefab;
        public Entity scoreMultplierPrefab;

        public BoxCollider2D[] spawnZones;
        public BoxCollider playerTapZone;

        [SerializeField]
        private GameBonusUI _gameBonusUI;

        /// <summary>
        /// Read-only access to the serialized bonus UI, so it is set in the inspector and cannot be
        /// replaced from code.
        /// </summary>
        public GameBonusUI GameBonusUI {
            get {
                return _gameBonusUI;
            }
        }

        [AudioToolkitSoundName]
        [SerializeField]
        public String battleThemeSound;

        [SerializeField]
        [AudioToolkitSoundName]
        public String catchCoinSound;

        [SerializeField]
        [AudioToolkitSoundName]
        public String speedSlowBoostSound;

        [AudioToolkitSoundName]
        [SerializeField]
        public String playerTapSound;

        /// <summary>
        /// Length of the speed-slow boost; its unit depends on how the reading code applies it.
        /// </summary>
        public float speedSlowBoostTime = 5.0f;
    }
}
