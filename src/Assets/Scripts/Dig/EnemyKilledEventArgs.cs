/*
 * Event data for a killed enemy: gold value, killing tower and projectile type, support-bonus
 * flag, the enemy's EnemyData, its 2D world position, an angle and an explosion force.
 */
using System;
using UnityEngine;

namespace Dig.Common
{
    public class EnemyKilledEventArgs : System.EventArgs
    {
        public double GoldValue;

        public TowerScript KillingTower;

        public Utils.ProjectileType KillingPojectileType;

        public bool ApplySupportBonus;

        public EnemyData Data;

        public Vector2 World2DPosition = new Vector2();

        public float Angle;

        public ExplosionForce ExplosionForce;

        /// <summary>
        /// Copies each argument into its field. Data holds the same EnemyData reference that was
        /// passed in, so later changes to that object show through.
        /// </summary>
        public EnemyKilledEventArgs(double goldValue, TowerScript killingTower, Utils.ProjectileType killingPojectileType,
                                   bool applySupportBonus, EnemyData data, Vector2 world2DPosition, float angle, ExplosionForce explosionForce)
        {
            this.GoldValue = goldValue;
            this.KillingTower = killingTower;
            this.KillingPojectileType = killingPojectileType;
            this.ApplySupportBonus = applySupportBonus;
            this.Data = data;
            this.World2DPosition = world2DPosition;
            this.Angle = angle;
            this.ExplosionForce = explosionForce;
        }
    }
}
