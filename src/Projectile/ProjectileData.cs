/*
 * Holds the per-shot state of a projectile, and Reset lets one instance be reused. Every Setup
 * overload funnels into the full Setup, which calls Reset first, so no field from an earlier shot
 * survives. Slow-down values go in through SetSlowDown and SetSlowDownStrong, so they must be set
 * after Setup or Reset clears them. UpdateDestination re-aims at the target enemy for most types,
 * and the four type checks sort projectile types into element groups.
 */
using Dig.Common;
using UnityEngine;

namespace Dig.Common
{
    /// <summary>
    /// Holds all the data projectiles need to fire. A class is used so we can
    /// pass it around without allocations.
    /// </summary>
    public class ProjectileData
    {
        public Vector3 CurrentPosition = Vector3.zero;
        public Vector3 DestinationPosition = Vector3.zero;
        public Vector3 CurrentRotation = Vector3.zero;
        /// <summary>
        /// Default rotation speed, around the z axis only; Reset restores this value rather than
        /// zero.
        /// </summary>
        public Vector3 RotationSpeed = new Vector3(0f, 0f, 0.03f);
        
        public double Damage;
        public float Speed;

        public double SlowDown;
        public double SlowDownDuration;

        public double SlowDownStrong;
        public double SlowDownDurationStrong;

        public double FreezeDuration;
        public double AcidDuration;
        public double StickyDuration;
        public double IgniteDuration;
        public double SpeedUpDuration;

        public TowerScript SourceTower;
        public bool GoldSupport;
        public bool Critical;
        public bool ForceFreeze;

        public EnemyScript TargetEnemy;

        public Utils.ProjectileType Type;

        public float fadeOutCounter = 1f;

        public double HealPercentage;

        public ExplosionForce ExplosionForce = null;

        public ProjectileData()
        {
        }

        public ProjectileData(double damage)
        {
            // Goes through Setup, so even a fresh instance is fully reset and has type None, no
            // target and no source tower.
            Setup(damage, Utils.ProjectileType.None);
        }

        /// <summary>
        /// Reset all values back to their default state.
        /// </summary>
        public void Reset()
        {
            Damage = 0;
            Speed = 0;
            SlowDown = 0;
            SlowDownDuration = 0;
            SlowDownStrong = 0d;
            SlowDownDurationStrong = 0d;
            FreezeDuration = 0;
            AcidDuration = 0;
            StickyDuration = 0;
            IgniteDuration = 0;
            SpeedUpDuration = 0;
            SourceTower = null;
            GoldSupport = false;
            Critical = false;
            ForceFreeze = false;
            TargetEnemy = null;
            CurrentPosition = Vector3.zero;
            DestinationPosition = Vector3.zero;
            CurrentRotation = Vector3.zero;
            Type = Utils.ProjectileType.None;
            HealPercentage = 0;
            RotationSpeed = new Vector3(0f, 0f, 0.03f);
            fadeOutCounter = 1f;
            ExplosionForce = null;
        }

        /// <summary>
        /// Setup method for single target projectiles
        /// </summary>
        public void Setup(double damage, float speed, EnemyScript targetEnemy, Vector3 currentPosition, Utils.ProjectileType type, TowerScript sourceTower,
            bool goldSupport)
        {
            // Clearing first means fields this overload doesn't take, such as the slow-downs,
            // Critical, ForceFreeze or HealPercentage, fall back to defaults on every reuse.
            Reset();

            Type = type;
            
            Damage = damage;
            Speed = speed;

            TargetEnemy = targetEnemy;

            SourceTower = sourceTower;
            GoldSupport = goldSupport;

            // Positions are kept on the z = 0 plane; e.g. a start of (3, 4, -1) is stored as (3,
            // 4, 0).
            CurrentPosition = new Vector3(currentPosition.x, currentPosition.y, 0f);
            // With no target, the destination stays at the zero vector set by Reset.
            if (targetEnemy != null)
            {
                DestinationPosition = new Vector3(targetEnemy.Position.x, targetEnemy.Position.y, 0f);
            }
        }

        /// <summary>
        /// Setup method for projectiles without a target enemy
        /// </summary>
        public void Setup(double damage, Utils.ProjectileType type, TowerScript sourceTower, bool goldSupport)
        {
            Setup(damage, 0, null, Vector3.zero, type, sourceTower, goldSupport);
        }

        public void Setup(double damage, Utils.ProjectileType type)
        {
            Setup(damage, 0f, null, Vector3.zero, type, null, false);
        }

        /// <summary>
        /// Both slow-down setters only store values; call them after Setup, since Setup's Reset
        /// zeroes them.
        /// </summary>
        public void SetSlowDown(double slowDown, double slowDownDuration)
        {
            SlowDown = slowDown;
            SlowDownDuration = slowDownDuration;
        }

        public void SetSlowDownStrong(double slowDown, double slowDownDuration)
        {
            SlowDownStrong = slowDown;
            SlowDownDurationStrong = slowDownDuration;
        }

        /// <summary>
        /// Update the destination position from the target enemy. Returns false when the
        /// projectile needs a target enemy and that enemy is no longer active.
        /// </summary>
        public bool UpdateDestination()
        {
            // It's important here that we fire the projectile at where the enemy is AT THE TIME OF FIRING, rather
            // than firing the projectile at where the enemy currently is, or some future time.
            if ((Type != Utils.ProjectileType.FireBomb) && (Type != Utils.ProjectileType.Earth) &&
                (Type != Utils.ProjectileType.Spread) && (Type != Utils.ProjectileType.Concussion))
            {
                // For homing types, a missing or inactive target makes this return false and
                // leaves the last destination unchanged. Otherwise the destination is taken from
                // the enemy's current x and y, with z = 0.
                if ((TargetEnemy == null) || (TargetEnemy.IsActive() == false))
                {
                    return false;
                }

                DestinationPosition = new Vector3(TargetEnemy.Position.x, TargetEnemy.Position.y, 0f);
            }

            // FireBomb, Earth, Spread and Concussion skip the target check and keep the
            // destination they already had, so they return true even when the target is gone.
            return true;
        }

        /// <summary>
        /// Type groups: Lightning, Branching and Charging count as lightning; Fire, Rapid and
        /// FireBomb as fire; Earth, Spread and Concussion as earth; IceBolt, FrostBolt and LongBolt
        /// as ice. Any other type, such as None, matches none of the four checks.
        /// </summary>
        public bool IsLightningType()
        {
            return (Type == Utils.ProjectileType.Lightning
                    || Type == Utils.ProjectileType.Branching
                    || Type == Utils.ProjectileType.Charging) ? true : false;
        }

        public bool IsFireType()
        {
            return (Type == Utils.ProjectileType.Fire
                    || Type == Utils.ProjectileType.Rapid
                    || Type == Utils.ProjectileType.FireBomb) ? true : false;
        }

        public bool IsEarthType()
        {
            return (Type == Utils.ProjectileType.Earth
                    || Type == Utils.ProjectileType.Spread
                    || Type == Utils.ProjectileType.Concussion) ? true : false;
        }

        public bool IsIceType()
        {
            return (Type == Utils.ProjectileType.IceBolt
                || Type == Utils.ProjectileType.FrostBolt
                || Type == Utils.ProjectileType.LongBolt) ? true : false;
        }
    }
}
