/*
 * Holds one enemy spawn group built from text codes: an enemy type with a trailing level digit, a
 * count, a start delay, an interval and a move pattern. CountDown reports when the next enemy is
 * due, and GetNextEnemyMoveType yields each enemy's side from the pattern. SetRelicEnemyBonuses
 * and AddStartDelay adjust the count and timers.
 */
using System;
using UnityEngine;

namespace Dig.Common
{
    public class EnemySpawnData
    {
        /// <summary>
        /// Guards SetRelicEnemyBonuses so the bonuses apply at most once per instance.
        /// </summary>
        private bool EnemyRelicBonusesSet = false;
        
        /// <summary>
        /// Pattern cursor kept between calls; starting at Left makes LeftRight begin with Right and
        /// LeftRightCenter begin with Center.
        /// </summary>
        private Utils.EnemyMoveType nextMoveType = Utils.EnemyMoveType.Left;
		
        public Utils.EnemyType EnemyType { get; set; }
		public Utils.EnemyMoveType EnemyMoveType { get; set; }
		public int GroundLevel { get; set; }
		public int EnemyLevel { get; set; }
		/// <summary>
		/// Keeps the constructor count while SetRelicEnemyBonuses raises EnemyCount.
		/// </summary>
		public int OriginalEnemyCount {get;set;}
		public int EnemyCount { get; set;}
		public int EnemiesRemaining { get; set; }
        /// <summary>
        /// Time left until the next spawn; CountDown lowers it and refills it with EnemySpawnSpeed.
        /// </summary>
        public float EnemySpawnWaitTime {get; set;}
        public float EnemySpawnSpeed { get; set; }
		public bool Used { get; set; }

        public EnemySpawnData(int groundLevel, string enemyType, int enemyCount, float enemySpawnStartTime, float enemySpawnSpeed, string enemyMoveType)
        {
            SetEnemyTypeAndLevel(enemyType);
            // Upper-casing makes move codes case-insensitive; a null code throws here.
            EnemyMoveType = GetEnemyMoveType(enemyMoveType.ToUpper());
            GroundLevel = groundLevel;
            OriginalEnemyCount = enemyCount;
            EnemyCount = enemyCount;
            EnemiesRemaining = enemyCount;
            EnemySpawnWaitTime = enemySpawnStartTime;
            EnemySpawnSpeed = enemySpawnSpeed;
            Used = false;
        }

        public void SetRelicEnemyBonuses()
        {
            if (!EnemyRelicBonusesSet)
            {
                EnemyRelicBonusesSet = true;
                // Each bonus point adds 25%, rounded by Convert.ToInt32 to even on .5, e.g. count
                // 10 with bonus 1 gives 2.5, rounded to 2, for 12.
                EnemyCount += Convert.ToInt32(EnemyCount * (.25 * Utils.gameState.skullEnemyCountBonus));
                // Each speed bonus point cuts both timers by 25%, so a bonus of 4 brings them to
                // zero.
                EnemySpawnWaitTime -= (EnemySpawnWaitTime * (.25f * Utils.gameState.skullEnemySpeedBonus));
                EnemySpawnSpeed -= (EnemySpawnSpeed * (.25f * Utils.gameState.skullEnemySpeedBonus));
            }
        }

        public void AddStartDelay(float initialWaitTime)
        {
            EnemySpawnWaitTime += initialWaitTime;
        }

        public Utils.EnemyMoveType GetNextEnemyMoveType()
        {
            switch (EnemyMoveType)
            {
                case Utils.EnemyMoveType.Center:
                    nextMoveType = Utils.EnemyMoveType.Center;
                    break;
                case Utils.EnemyMoveType.Left:
                    nextMoveType = Utils.EnemyMoveType.Left;
                    break;
                case Utils.EnemyMoveType.Right:
                    nextMoveType = Utils.EnemyMoveType.Right;
                    break;
                case Utils.EnemyMoveType.LeftRight:
                    // Alternates Right, Left, Right…
                    nextMoveType = nextMoveType != Utils.EnemyMoveType.Right ? Utils.EnemyMoveType.Right : Utils.EnemyMoveType.Left;
                    break;
                // Cycles Center, Right, Left, then repeats.
                case Utils.EnemyMoveType.LeftRightCenter:
                    if (nextMoveType == Utils.EnemyMoveType.Right)
                    {
                        nextMoveType = Utils.EnemyMoveType.Left;
                    }
                    else if(nextMoveType == Utils.EnemyMoveType.Center)
                    {
                        nextMoveType = Utils.EnemyMoveType.Right;
                    }
                    else
                    {
                        nextMoveType = Utils.EnemyMoveType.Center;
                    }
                    break;
            }

            // Only the returned side is mirrored; the stored cursor is left alone, so the pattern
            // keeps its order. Center is never mirrored.
            if (Utils.gameState.SpawnOppositeSide)
            {
                if (nextMoveType == Utils.EnemyMoveType.Left)
                {
                    return Utils.EnemyMoveType.Right;
                }

                if (nextMoveType == Utils.EnemyMoveType.Right)
                {
                    return Utils.EnemyMoveType.Left;
                }
            }

            return nextMoveType;
        }

        public bool CountDown(float time)
        {
            // Overshoot carries into the next interval: wait 0.5 and time 0.7 leave -0.2, refilled
            // with speed 2 to 1.8. At most one spawn is reported per call.
            EnemySpawnWaitTime -= time;
            if (EnemySpawnWaitTime <= 0)
            {
                EnemySpawnWaitTime += EnemySpawnSpeed;
                return true;
            }
            return false;
        }
		
		private void SetEnemyTypeAndLevel(string type)
		{
			// The last character is the level and the rest the type, e.g. "Ogre3" gives level 3
			// and type Ogre; a non-digit ending makes Convert.ToInt32 throw.
			EnemyLevel = Convert.ToInt32(type.Substring(type.Length - 1, 1));
			type = type.Substring(0, type.Length - 1);
			
			switch (type)
            {
				case "Weak":
                    EnemyType = Utils.EnemyType.Weak;
                    break;
                case "Fast":
                    EnemyType = Utils.EnemyType.Fast;
                    break;
                case "Norm":
                    EnemyType = Utils.EnemyType.Normal;
                    break;
                case "Tough":
                    EnemyType = Utils.EnemyType.Tough;
                    break;
                case "Ogre":
                    EnemyType = Utils.EnemyType.Ogre;
                    break;
                case "Split":
                    EnemyType = Utils.EnemyType.Splitter;
                    break;
                case "Armor":
                    EnemyType = Utils.EnemyType.Armored;
                    break;
                case "Ghost":
                    EnemyType = Utils.EnemyType.Ghost;
                    break;
                case "Taunt":
                    EnemyType = Utils.EnemyType.Taunt;
                    break;
                case "Spawn":
                    EnemyType = Utils.EnemyType.Spawner;
                    break;
                case "Final":
                    EnemyType = Utils.EnemyType.FinalBoss;
                    break;
                case "IE":
                    EnemyType = Utils.EnemyType.IceElemental;
                    break;
                case "FE":
                    EnemyType = Utils.EnemyType.FireElemental;
                    break;
                case "LE":
                    EnemyType = Utils.EnemyType.LightningElemental;
                    break;
                case "EE":
                    EnemyType = Utils.EnemyType.EarthElemental;
                    break;
                case "Destroy":
                    EnemyType = Utils.EnemyType.Destroyer;
                    break;
                // Unknown type codes give None rather than failing.
                default:
                    EnemyType = Utils.EnemyType.None;
                    break;
			}	
		}

		private Utils.EnemyMoveType GetEnemyMoveType(string type)
		{
			// Hyphens are dropped so "L-C-R" matches "LCR".
			type = type.Replace("-", string.Empty);
			
			switch (type)
            {
				case "C":
                    return Utils.EnemyMoveType.Center;
                case "L":
                    return Utils.EnemyMoveType.Left;
                case "R":
                    return Utils.EnemyMoveType.Right;
                case "LR":
                    return Utils.EnemyMoveType.LeftRight;
                case "LCR":
                    return Utils.EnemyMoveType.LeftRightCenter;
            }
			
			// Unknown move codes fall back to Center.
			return Utils.EnemyMoveType.Center;
		}

    }
}
