/*
 * Schedules enemy attack waves from the scene's AttackManagerSettings on its own time line, which
 * advances by the shared timer's Delta on each unpaused Update. Wave start times are computed once
 * in the constructor. Each Update starts at most one due wave and turns its sub waves into
 * spawners, and each spawner then creates its monsters through the EntityManager at even
 * intervals. Listeners hear of an upcoming wave a few seconds early, then of each wave start and
 * each sub wave start.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;
using System;
using Game.Entities;

namespace Game.AI.AttackWaves {
    /// <summary>
    /// Assaulter enemies attack manager
    /// </summary>
    public class AttackWaveManager {
        /// <summary>
        /// Seconds before a wave's start time at which onPrepareSpawnWave fires.
        /// </summary>
        public static readonly float prepareWaveSpawnTime = 3.0f;

        AttackManagerSettings settings;
        List<Entity> _entities = new List<Entity>();

        int monstersCount;
        /// <summary>
        /// -1 means no wave has started yet, so the first wave checked is index 0.
        /// </summary>
        int curWave = -1;

        public int CurrentWaveNumber {
            get { return curWave; }
        }

        public int MonstersCount {
            get { return monstersCount; }
        }

        /// <summary>
        /// Cars waves
        /// </summary>
        public AttackWave[] AttackWaves {
            get { return settings.attackWaves; }
        }

        /// <summary>
        /// Set when the prepare event has fired for the pending wave and cleared when that wave
        /// starts, so the event fires once per wave.
        /// </summary>
        bool prepareSpawnWaveCalled;

        /// <summary>
        /// Cars spawn time points
        /// </summary>
        public float[] WavesSpawnTime {
            get { return wavesSpawnTime; }
        }

        /// <summary>
        /// Time line
        /// </summary>
        public float TimeLine {
            get { return timeLine; }
        }

        readonly Core.Timer timer;
        Entities.EntityManager entityManager;
        float[] wavesSpawnTime;
        float timeLine;

        public Core.Timer Timer {
            get { return timer; }
        }

        public System.Action<int> onCurrentAttackWaveChanged;
        public System.Action<int, int> onCurrentAttackSubWaveChanged;
        public System.Action<int> onPrepareSpawnWave;

        public bool Paused { get; set; }

        public AttackWaveManager(Core.Timer timer, EntityManager entityManager) {
            this.timer = timer;
            this.entityManager = entityManager;

            // Needs an AttackManagerSettings component in the loaded scene. The total monster
            // count is summed over all sub waves of all waves.
            settings = UnityEngine.Object.FindObjectOfType( typeof(AttackManagerSettings) ) as AttackManagerSettings;
            foreach (AttackWave wave in settings.attackWaves) {
                foreach (AttackSubWave subWave in wave.attackSubWaves) {
                    monstersCount += subWave.monstersCount;
                }
            }

            wavesSpawnTime = CalcWavesSpawnTime();
        }

        /// <summary>
        /// Spawning is still checked while Paused, but with the time line frozen no new start or
        /// spawn times are reached.
        /// </summary>
        public void Update() {
            if (!Paused) {
                timeLine += timer.Delta;
            }
            CheckSpawnWaves();
        }

        public void Destroy() {
        }

        void RemoveEntity(Entity entity) {
        }

        List<SubWaveSpawner> currentSubWaves = new List<SubWaveSpawner>();

        class SubWaveSpawner {
            public int id;
            public int spawnedMonsters;
            public float startTime;
            public float monsterSpawnInterval;
            public bool spawned;
            public int monstersCount;
        }


        void CheckSpawnWaves() {

            int nextWave = curWave + 1;
            if (nextWave < settings.attackWaves.Length) {
                // The first three waves always run. Later ones also wait for the player's Level to
                // reach 1 when a battle scene exists, and because the time line keeps moving, a
                // held-back wave starts on the first frame the level allows.
                if (nextWave < 3 || AppGame.BattleSceneInstance==null || AppGame.BattleSceneInstance.Player.Level >= 1) {
                    float t = wavesSpawnTime[nextWave];
                    if (!prepareSpawnWaveCalled && timeLine >= t - prepareWaveSpawnTime) {
                        if (onPrepareSpawnWave != null) {
                            onPrepareSpawnWave(nextWave);
                        }
                        prepareSpawnWaveCalled = true;
                    }

                    if (timeLine >= t) {
                        curWave++;
                        // Starting a wave drops any sub wave spawners still pending from the
                        // previous wave.
                        currentSubWaves.Clear();

                        // create subwaves
                        var curSettings = settings.attackWaves[nextWave];
                        for (int i = 0; i < curSettings.attackSubWaves.Length; i++) {
                            var subWave = curSettings.attackSubWaves[i];

                            var spawner = new SubWaveSpawner();
                            spawner.id = i;
                            spawner.startTime = t + subWave.delay;
                            // Spacing is even over the sub wave's spawn time. For example, 6 s for
                            // 3 monsters gives 2 s, so monsters appear at start, start+2 and
                            // start+4.
                            spawner.monsterSpawnInterval = subWave.monstersSpawnTime / subWave.monstersCount;
                            spawner.monstersCount = subWave.monstersCount;
                            currentSubWaves.Add(spawner);
                        }

                        prepareSpawnWaveCalled = false;

                        if (onCurrentAttackWaveChanged != null) {
                            onCurrentAttackWaveChanged( nextWave );
                        }
                    }
                }
            }

            // Iterates backwards so RemoveAt does not skip the following spawner.
            for (int k = currentSubWaves.Count - 1; k >= 0; k--) {
                var spawner = currentSubWaves[ k ];

                // A sub wave begins only once the time line is strictly past its start. Its first
                // monster then spawns in the same frame, because spawnedMonsters is still 0.
                if (!spawner.spawned && timeLine > spawner.startTime) {
                    spawner.spawned = true;

                    if (onCurrentAttackSubWaveChanged != null) {
                        onCurrentAttackSubWaveChanged( curWave, spawner.id );
                    }
                }

                if (spawner.spawned) {
                    // spawn monsters
                    var nextSpawnTime = spawner.startTime + spawner.monsterSpawnInterval * spawner.spawnedMonsters;
                    if (spawner.spawnedMonsters < spawner.monstersCount) {
                        // can spawn next monster
                        if (timeLine >= nextSpawnTime) {
                            // Each spawner creates at most one monster per frame. The count is
                            // raised before SpawnEnemy, so monster numbers start at 1.
                            spawner.spawnedMonsters++;
                            SpawnEnemy( curWave, spawner.id, spawner.spawnedMonsters );
                        }
                    }
                    else {
                        // all monsters spawned
                        currentSubWaves.RemoveAt( k );
                    }
                }


            }
        }

        /// <summary>
        /// Returns each distinct entrance of the given wave's sub waves, in first-seen order.
        /// </summary>
        public SpawnPosition[] GetSpawnPositions(int waveNumber) {
            AttackWave curWave = settings.attackWaves[ waveNumber ];

            List<SpawnPosition> sp = new List<SpawnPosition>();

            foreach (AttackSubWave subWave in curWave.attackSubWaves) {
                if (!sp.Contains( subWave.entrance )) {
                    sp.Add( subWave.entrance );
                }
            }

            return sp.ToArray();
        }

        /// <summary>
        /// Each wave starts spawnDelay after the previous wave's end, and a wave ends at the latest
        /// delay plus monstersSpawnTime among its sub waves. For example, wave 0 with spawnDelay 5
        /// and sub waves (1, 6) and (0, 4) starts at 5 and ends at 12, so wave 1 with spawnDelay 3
        /// starts at 15.
        /// </summary>
        float[] CalcWavesSpawnTime() {
            float t = 0;
            List<float> ar = new List<float>();
            foreach (AttackWave wave in settings.attackWaves) {
                t += wave.spawnDelay;
                ar.Add( t );

                // find end of current wave
                float longestSubWaveTime = -1;
                for (int i = 0; i < wave.attackSubWaves.Length; i++) {
                    AttackSubWave subWave = wave.attackSubWaves[ i ];
                    float time = subWave.delay + subWave.monstersSpawnTime;

                    if (time > longestSubWaveTime) {
                        longestSubWaveTime = time;
                    }
                }
                t += longestSubWaveTime;
            }

            return ar.ToArray();
        }


        /// <summary>
        /// Creates an Assaulter entity of the prefab's EntityType at the entrance's next rotating
        /// position and orientation.
        /// </summary>
        void SpawnEnemy(int waveNumber, int subWaveNumber, int monsterNumber) {
            AttackWave curWave = settings.attackWaves[ waveNumber ];
            AttackSubWave subWave = curWave.attackSubWaves[ subWaveNumber ];


            if (subWave.entrance != null) {
                var type = subWave.entityObj.GetComponent<Entity>().EntityType;
                var pos = subWave.entrance.GetSpawnPosition();
                var entity = entityManager.CreateEntity( type, Player.Types.Assaulter, pos.position );
                entity.Rotation = pos.rotation;
            }
            else {
                Debug.Log( "Not correct monster entrance" );
            }
        }
    }
}
