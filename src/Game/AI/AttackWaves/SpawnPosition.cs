/*
 * Hands out spawn transforms in rotation. Successive GetSpawnPosition calls return this object's
 * own transform, then sPos1, then sPos2, and repeat, starting from the own transform.
 */
using UnityEngine;

namespace Game.AI.AttackWaves {
    public class SpawnPosition : MonoBehaviour {
        public Transform formPos;
        public Transform sPos1;
        public Transform sPos2;

        public byte number;
        byte curPos;

        public Transform GetSpawnPosition() {
            curPos++;
            if (curPos > 3) { curPos = 1; }
            if (curPos == 1) { return transform; }
            if (curPos == 2) { return sPos1; }
            if (curPos == 3) { return sPos2; }
            return transform;
        }
    }
}
