/*
 * Carries the enemy data, type, movement type and level of an enemy to spawn as an event payload;
 * the constructor sets all four, replacing the field's default level of 1.
 */
using Dig.Common;
using UnityEngine;
using System;

namespace Dig.Common
{
    public class SpawnEnemyEventArgs : EventArgs
    {
        public EnemyData Data;
        public Utils.EnemyType SpawnType;
        public Utils.EnemyMoveType SpawnMoveType;

        public int SpawnLevel = 1;

        public SpawnEnemyEventArgs(EnemyData data, Utils.EnemyType spawnType, int spawnLevel, Utils.EnemyMoveType spawnMoveType)
        {
            Data = data;

            SpawnType = spawnType;
            SpawnLevel = spawnLevel;
            SpawnMoveType = spawnMoveType;
        }
    }
}
