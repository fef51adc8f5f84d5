using System;
using UnityEngine;

namespace Game.AI.AttackWaves {
/// <summary>
/// One group of enemies inside a wave, timed relative to the start of its wave.
/// </summary>
[Serializable]
public class AttackSubWave {
    /// <summary>
    /// sub wave name
    /// </summary>
    public string name;

    /// <summary>
    /// enemies
    /// </summary>
    public GameObject entityObj;

    /// <summary>
    /// point, where cars would appear
    /// </summary>
    public SpawnPosition entrance;

    /// <summary>
    /// delay in second after this car wave starts
    /// </summary>
    public float delay;

    /// <summary>
    /// cars count in sub wave
    /// </summary>
    public byte monstersCount;

    /// <summary>
    /// cars spawn period
    /// </summary>
    public float monstersSpawnTime;
}
}
