using UnityEngine;
using System;

namespace Game.AI.AttackWaves
{
    /// <summary>
    /// Attack wave
    /// </summary>
    [Serializable]
    public class AttackWave
    {
        /// <summary>
        /// time delay before the wave starts
        /// </summary>
        public float DelayCondition;

        /// <summary>
        /// These limits and LevelCondition are not read by the wave manager, which schedules from
        /// spawnDelay and attackSubWaves only.
        /// </summary>
        public int LevelCondition;
        public int YellowLimit;
        public int RedLimit;

        /// <summary>
        /// name
        /// </summary>
        public string Name;
        /// <summary>
        /// model
        /// </summary>
        public GameObject EntityObj;
        /// <summary>
        /// wave entrance position
        /// </summary>
        public SpawnPosition Entrance;

        /// <summary>
        /// name
        /// </summary>
        public string name;

        /// <summary>
        /// time delay before the wave starts
        /// </summary>
        public float spawnDelay;

        /// <summary>
        /// sub waves
        /// </summary>
        public AttackSubWave[] attackSubWaves;
    }
}
