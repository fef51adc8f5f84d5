/*
 * Application root component. Its Awake publishes the static Instance and sets the shared timer's
 * scale to 1.5. Every frame it polls that timer and then updates the current battle scene. Static
 * load, unload and restart calls replace or tear down the single BattleScene it owns.
 */
using Core;
using Game.Entities;
using System.Collections.Generic;
using UnityEngine;

namespace Game {
    public class AppGame : MonoBehaviour {
        Core.Timer timer = new Core.Timer();


        [SerializeField]
        Entity[] _entitiesPrefabs;

        public List<Entity> EntitiesPrefabs
        {
            get {
                // Returns a new list copied from the prefab array on each call, so callers
                // changing it do not alter the array.
                return new List< Entity >( _entitiesPrefabs );
            }
        }

        /// <summary>
        /// Экземпляр приложения
        /// </summary>
        public static AppGame Instance {
            get;
            private set;
        }

        BattleScene battleScene;
        public static int LayerGUI;

        /// <summary>
        /// Сцена боя
        /// </summary>
        public static BattleScene BattleSceneInstance {
            // Reads through Instance, so it is usable only after Awake has run.
            get { return Instance.battleScene; }
        }

        public static Core.Timer Timer {
            get { return Instance.timer; }
        }

        void Awake() {
            Instance = this;
            timer.Scale = 1.5f;
        }

        void Start() {
        }

        void OnDestroy() {
            OnBattleSceneUnloaded();
        }

        void Update() {
            // The timer is polled first, so the battle scene reads this frame's time.
            timer.Poll();
            if (battleScene != null) {
                battleScene.Update();
            }
        }

        public static void LoadBattleScene() {
            Instance.OnBattleSceneLoaded();
        }

        public static void UnloadBattleScene() {
            Instance.OnBattleSceneUnloaded();
        }

        public static void RestartBattleScene() {
            if (Instance.battleScene == null) { return; }

            // A running battle is stopped before the reload, and the reload itself destroys the
            // old scene.
            if (Instance.battleScene.BattleStatus == BattleScene.Status.InProcess) {
                BattleSceneInstance.StopBattle();
            }

            LoadBattleScene();
        }

        private void OnBattleSceneLoaded() {

            if (battleScene != null) {
                battleScene.Destroy();
                battleScene = null;
            }
            
            // The timer restarts from 0 for each new battle scene.
            timer.Reset();
            battleScene = new BattleScene( gameObject, timer );
            ( (UI.GameScreenViewsController)Core.App.Instance.ViewsController ).BattleScreenView.Init( battleScene );
            battleScene.BattleScreenView.SetVisible(true, false);
        }

        void OnBattleSceneUnloaded() {
            if (Instance.battleScene != null) {
                Instance.battleScene.Destroy();
                Instance.battleScene = null;
            }
        }
    }
}
