/*
 * Holds the state of one enemy and builds it from a fixed stats table keyed by type and level.
 * EnemyDefinitions.GetEnemyData creates an EnemyData and sets type, level, path indices and
 * position. It then fills health, speed, gold, armor and effect scale through SetupEnemy and
 * applies the game state's skull multipliers. SetSpriteAndAnimationNames derives asset names from
 * Type and Level, so both must be set before it runs. SetOffsetDestination reads the node at the
 * current path index and the node after it, and picks a heading, a target point shifted by
 * MovementOffset and, at corners, a quarter-circle arc. DecrementPathIndex steps back through the
 * boss path first and then the main path.
 */
using System;
using UnityEngine;

namespace Dig.Common
{
    /// <summary>
    /// Class to hold all data about some enemy. This can be used instead of creating a whole new EnemyScript.
    /// </summary>
    public class EnemyData
    {
        #region Constructor
        /// <summary>
        /// Empty, so a new instance starts from the field initializers: BossPathIndex -1, Strength
        /// 1, heading North, and zero health until GetEnemyData fills it in.
        /// </summary>
        public EnemyData()
        {
        }
        #endregion

        #region Public Properties      
        public float BurnTickCounter = 1.0f;
        /// <summary>
        /// EffectScaleX, EffectScaleY and EffectScaleOffset are written per type and level by
        /// SetupEnemy; the initializers remain only when no SetupEnemy branch matches.
        /// </summary>
        public float EffectScaleOffset;
        public float EffectScaleX = 1.0f;
        public float EffectScaleY = 1.0f;
        /// <summary>
        /// Set equal to MaxHealth at the end of GetEnemyData, after the skull health bonus has been
        /// applied.
        /// </summary>
        public double Health;
        public float DestroyTowerCooldown = 15f;
        public float DestroyTowerCounter;
        public float DestroyTowerRange = 350f;
        public float FireballCooldown = 15f;
        public float FireballImmuneCounter;
        public float FreezeCounter;
        public float GhostCounter;
        public float GhostCooldownCounter;
        public bool IsDestroyTower;
        public bool IsFlying;
        public bool IsFreeze;
        public bool IsGhost;
        public bool IsLightningResist;
        public bool IsSpawner;
        public bool IsSpeedUp;
        public bool IsTaunt;
        public bool IsTurtle;
        /// <summary>
        /// True when the arc angle decreases from StartAngle to FinishAngle.
        /// </summary>
        public bool MovingClockwise;
        public bool MovingInCircle;
        /// <summary>
        /// Sideways distance from the path centre, used by SetOffsetDestination for target points
        /// and arc radii; GetEnemyData takes it from Utils.GetEnemyPathOffset, and it stays 0 when
        /// that step is skipped.
        /// </summary>
        public float MovementOffset;
        public float ShieldCounter;
        /// <summary>
        /// SpawnCooldown, SpawnCooldownInterval and SpawnCounter are overwritten by SetupEnemy only
        /// for the three spawner kinds; every other enemy keeps these defaults.
        /// </summary>
        public float SpawnCooldown = 15f;
        public float SpawnCooldownInterval = 1.5f;
        public float SpawnCounter;
        public int SpawnCount;
        public float SpeedUpCounter;
        public float SpeedUpCooldown = 15f;
        public string ShadowName;
        /// <summary>
        /// StartAngle and FinishAngle bound the current arc, and MovementAngle starts at
        /// StartAngle; in this file only SetupCircleMovement writes all three.
        /// </summary>
        public float StartAngle;
        public float FinishAngle;
        public float MovementAngle;
        /// <summary>
        /// RagdollName stays empty unless SetSpriteAndAnimationNames handles Armored, Normal,
        /// Tough, Ogre or Weak; SpriteName stays empty until that method runs.
        /// </summary>
        public string RagdollName = string.Empty;
        public string SpriteName = string.Empty;
        public float TurtleCounter;
        /// <summary>
        /// Centre of the quarter-circle arc set by SetupCircleMovement.
        /// </summary>
        public Vector3 PivotPoint = Vector3.zero;
        /// <summary>
        /// SetDirection copies CurrentDirection here before overwriting it, so this holds the
        /// heading that was in force before the last change.
        /// </summary>
        public MovementDirection PreviousDirection = MovementDirection.North;
        public MovementDirection CurrentDirection = MovementDirection.North;

        public string AnimationName;
        /// <summary>
        /// Index of the node the enemy is leaving in gameState.Path; SetOffsetDestination reads
        /// this node and the next one, and a negative value means Path[0] has not been reached yet.
        /// </summary>
        public int PathIndex;
        /// <summary>
        /// A value of zero or more makes SetOffsetDestination and DecrementPathIndex use
        /// gameState.BossPath instead of Path; -1 means the boss path is not in use.
        /// </summary>
        public int BossPathIndex = -1;
        /// <summary>
        /// CurrentAngle and CurrentAngleDestination are in degrees; FixCurrentAngle shifts
        /// CurrentAngle by a full turn when the gap between them exceeds 180.
        /// </summary>
        public float CurrentAngle;
        public float CurrentAngleDestination;
        /// <summary>
        /// A quarter of the full circle for Radius, which is the arc length of one 90-degree turn.
        /// </summary>
        public float Circumference;
        public float Radius;
        public double SlowDown;
        public double SlowDownDuration;
        public double SlowDownStrong;
        public double SlowDownDurationStrong;
        public double FreezeDuration;
        public double StickyDuration;
        public double AcidDuration;
        public double IgniteDuration;
        public double StunDuration;
        public double SpeedUpDuration;
        public double FirebombGlowDuration;
        public bool SpeedUpImmune;
        public bool FreezeImmune;
        public bool SlowDownImmune;
        public bool AcidImmune;
        public bool StickyImmune;
        public bool StunImmune;
        public bool IgniteImmune;
        public bool ShieldImmune;
        public float HealthTickCounter = 5;
        public int Strength = 1;
        /// <summary>
        /// Derived in SetupEnemy from the table speed before its x5 scaling, times 18 for Ogre or
        /// 12.5 for every other type.
        /// </summary>
        public float RotationSpeed;
        public double MaxHealth;
        /// <summary>
        /// Backing fields written only through the two position setters, so their z component
        /// always equals ZIndex as it was at the time of the write.
        /// </summary>
        private Vector3 _CurrentDestination;
        private Vector3 _CurrentLocation;
        /// <summary>
        /// Set by SetupEnemy, and reduced by the skull gold bonus when adjustGoldValue is true.
        /// </summary>
        public double GoldValue;
        public string LocalisationKey;
        public Utils.EnemyType Type { get; set; }
        public int Level { get; set; }
        public double Armor;
        /// <summary>
        /// Five times the table speed from SetupEnemy, then multiplied by the skull speed bonus in
        /// GetEnemyData.
        /// </summary>
        public double Speed;
        /// <summary>
        /// Read by both position setters; changing it later does not move positions already stored,
        /// so it must be set before assigning CurrentLocation or CurrentDestination.
        /// </summary>
        public float ZIndex;
        public Vector3 CurrentLocation
        {
            get
            {
                return _CurrentLocation;
            }
            set
            {
                // Drops the incoming z and uses ZIndex instead: with ZIndex 2, assigning (3, 4, 9)
                // stores (3, 4, 2).
                _CurrentLocation = new Vector3(value.x, value.y, ZIndex);
            }
        }

        public Vector3 CurrentDestination
        {
            get 
            { 
                return _CurrentDestination;
            }
            set
            {
                _CurrentDestination = new Vector3(value.x, value.y, ZIndex);
            }
        }
        #endregion


        #region Private Properties
        private Vector3 OriginalLocation = Vector3.zero;
        private Vector3 OriginalDestination = Vector3.zero;
        #endregion

        #region Public Methods
        /// <summary>
        /// Copies the current location and destination into the private original fields;
        /// GetEnemyData calls it right after setting both, so the copy holds the spawn position.
        /// </summary>
        public void SetOriginalLocations()
        {
            OriginalLocation = CurrentLocation;
            OriginalDestination = CurrentDestination;
        }
  
        /// <summary>
        /// Builds asset names from Type and Level, so both must be set first. Most types put the
        /// level into every name: Armored level 2 gives sprite Enemies_Armoured-2, shadow
        /// Enemies_Armoured-2-Shadow and animation Armour2. The elemental sprites and shadows
        /// ignore Level, but their animations still use it. This method only ever sets IsFlying to
        /// true and never clears it.
        /// </summary>
        public void SetSpriteAndAnimationNames()
        {
            switch (this.Type)
            {
                case Utils.EnemyType.Armored:
                    this.RagdollName = "Enemies_Armoured-" + this.Level;
                    this.SpriteName = "Enemies_Armoured-" + this.Level;
                    this.ShadowName = "Enemies_Armoured-" + this.Level + "-Shadow";
                    this.AnimationName = "Armour" + this.Level;
                    break;
                case Utils.EnemyType.Destroyer:
                    // Levels 3 and 4 use the B asset set; every other level, including any
                    // unexpected one, uses A.
                    if (this.Level == 3 || this.Level == 4)
                    {
                        this.SpriteName = "Enemies_Boss-Destroyer-" + this.Level + "B";
                        this.ShadowName = "Enemies_Boss-Destroyer-" + this.Level + "B-Shadow";
                        this.AnimationName = "Destroyer" + this.Level + "B";
					}
                    else
                    {
                        this.SpriteName = "Enemies_Boss-Destroyer-" + this.Level + "A";
                        this.ShadowName = "Enemies_Boss-Destroyer-" + this.Level + "A-Shadow";
                        this.AnimationName = "Destroyer" + this.Level + "A";
					}
                    this.IsFlying = true;
                    break;
                case Utils.EnemyType.FinalBoss:
                    this.SpriteName = "Enemies_Boss-Final-" + this.Level + "A";
                    this.ShadowName = "Enemies_Boss-Final-" + this.Level + "A-Shadow";
                    this.AnimationName = "FinalBoss" + this.Level + "B";
                    this.IsFlying = true;
                    break;
                case Utils.EnemyType.Spawner:
                    // Level 1 maps to the Child assets and every other level maps to Parent, while
                    // the animation name keeps the raw level.
                    this.SpriteName = "Enemies_Boss-Spawner-" + (this.Level == 1 ? "Child" : "Parent");
                    this.ShadowName = "Enemies_Boss-Spawner-" + (this.Level == 1 ? "Child" : "Parent") + "-Shadow";
                    this.AnimationName = "Spawner" + this.Level;
                    this.IsFlying = true;
                    break;
                case Utils.EnemyType.Taunt:
                    this.SpriteName = "Enemies_Boss-Taunt-" + this.Level;
                    this.ShadowName = "Enemies_Boss-Taunt-" + this.Level + "-Shadow";
                    this.AnimationName = "Taunt" + this.Level;
                    this.IsFlying = true;
                    break;
                case Utils.EnemyType.EarthElemental:
                    this.SpriteName = "Enemies_Elemental-Earth";
                    this.ShadowName = "Enemies_Elemental-Earth-Shadow";
                    this.AnimationName = "ElementalEarth" + this.Level;
                    this.IsFlying = true;
                    break;
                case Utils.EnemyType.FireElemental:
                    this.SpriteName = "Enemies_Elemental-Fire";
                    this.ShadowName = "Enemies_Elemental-Fire-Shadow";
                    this.AnimationName = "ElementalFire" + this.Level;
                    this.IsFlying = true;
                    break;
                case Utils.EnemyType.IceElemental:
                    this.SpriteName = "Enemies_Elemental-Ice";
                    this.ShadowName = "Enemies_Elemental-Ice-Shadow";
                    this.AnimationName = "ElementalIce" + this.Level;
                    this.IsFlying = true;
                    break;
                case Utils.EnemyType.LightningElemental:
                    this.SpriteName = "Enemies_Elemental-Lightning";
                    this.ShadowName = "Enemies_Elemental-Lightning-Shadow";
                    this.AnimationName = "ElementalLightning" + this.Level;
                    this.IsFlying = true;
                    break;
                case Utils.EnemyType.Fast:
                    this.SpriteName = "Enemies_Fast-" + this.Level;
                    this.ShadowName = "Enemies_Fast-" + this.Level + "-Shadow";
                    this.AnimationName = "Fast" + this.Level;
                    this.IsFlying = true;
                    break;
                case Utils.EnemyType.Ghost:
                    this.SpriteName = "Enemies_Ghost-" + this.Level;
                    this.ShadowName = "Enemies_Ghost-" + this.Level + "-Shadow";
                    this.AnimationName = "Ghost" + this.Level;
                    this.IsFlying = true;
                    break;
                case Utils.EnemyType.Normal:
                    this.RagdollName = "Enemies_Normal-" + this.Level;
                    this.SpriteName = "Enemies_Normal-" + this.Level;
                    this.ShadowName = "Enemies_Normal-" + this.Level + "-Shadow";
                    this.AnimationName = "Normal" + this.Level;
                    break;
                case Utils.EnemyType.Tough:
                    this.RagdollName = "Enemies_Tough-" + this.Level;
                    this.SpriteName = "Enemies_Tough-" + this.Level;
                    this.ShadowName = "Enemies_Tough-" + this.Level + "-Shadow";
                    this.AnimationName = "Tough" + this.Level;
                    break;
                case Utils.EnemyType.Ogre:
                    this.RagdollName = "Enemies_Ogre-" + this.Level;
                    this.SpriteName = "Enemies_Ogre-" + this.Level;
                    this.ShadowName = "Enemies_Tough-" + this.Level + "-Shadow";
                    this.AnimationName = "Ogre" + this.Level;
                    break;
                case Utils.EnemyType.Splitter:
                    this.SpriteName = "Enemies_Splitter-" + this.Level;
                    this.ShadowName = "Enemies_Splitter-" + this.Level + "-Shadow";
                    this.AnimationName = "Splitter" + this.Level;
                    break;
                case Utils.EnemyType.Weak:
                    this.RagdollName = "Enemies_Weak-" + this.Level;
                    this.SpriteName = "Enemies_Weak-" + this.Level;
                    this.ShadowName = "Enemies_Weak-" + this.Level + "-Shadow";
                    this.AnimationName = "Weak" + this.Level;
                    break;
                case Utils.EnemyType.IceBolt:
                    this.SpriteName = "Enemies_Boss-Final_Icebolt-" + this.Level;
                    // IceBolt gets a sprite but no shadow or animation name.
                    this.ShadowName = null;
                    this.AnimationName = null;
                    this.IsFlying = true;
                    break;
                // Unhandled types get null names, and RagdollName keeps whatever it already held.
                default:
                    this.SpriteName = null;
                    this.ShadowName = null;
                    this.AnimationName = null;
                    break;
            }
        }

        /// <summary>
        /// Chooses the heading, target point and turn for the segment from the current path node to
        /// the next one. The target is offset sideways by MovementOffset. When the heading turns, a
        /// quarter-circle arc is prepared from the direction still held from the previous segment,
        /// which is why SetDirection runs only after SetupCircleMovement. The index plus one must
        /// lie inside the chosen path.
        /// </summary>
        public void SetOffsetDestination()
        {
            // Captured before any branch rewrites CurrentAngleDestination, so the case of already
            // heading North can stay on the same side of the 0/360 seam.
            bool destinationWasOver180 = this.CurrentAngleDestination > 180;
            // Before the first node: head North toward Path[0], shifted on x by half the movement
            // offset, and aim using the diagonal rule.
            if (this.PathIndex < 0) 
            {
                SetDirection(MovementDirection.North);
                this.CurrentDestination = Utils.gameState.Path[0].Position + new Vector3((this.MovementOffset / 2), 0, 0);
                AdjustDestinationAngle(90);
                FixCurrentAngle();
                return;
            }

            Vector3 nextLocation;
            Vector3 previousLocation;
            float groundTileHalf = (Utils.GroundTileSize / 2);

            // Boss path entries are plain positions, while main path entries expose Position.
            if (this.BossPathIndex >= 0)
            {
                nextLocation = Utils.gameState.BossPath[this.BossPathIndex + 1];
                previousLocation = Utils.gameState.BossPath[this.BossPathIndex];

                // True on the final boss segment, where BossPathIndex + 1 is the last entry.
                // Direction and CurrentAngle are set directly here, and because CurrentDirection
                // is then no longer North, the horizontal branches below skip the arc.
                if (this.BossPathIndex + 2 == Utils.gameState.BossPath.Count)
                {
                    if (nextLocation.x < previousLocation.x)
                    {
                        SetDirection(MovementDirection.East);
                        this.CurrentAngle = 270;
                    }
                    else if (nextLocation.x > previousLocation.x)
                    {
                        SetDirection(MovementDirection.West);
                        this.CurrentAngle = 90;
                    }
                }
            }
            else
            {
                nextLocation = Utils.gameState.Path[this.PathIndex + 1].Position;
                previousLocation = Utils.gameState.Path[this.PathIndex].Position;
            }

            // A smaller x on the next node counts as East. With a half tile of 50 and an offset of
            // 10, arriving from North gives an arc from 180 to 90 with radius 40 around a pivot 50
            // higher in x and 50 lower in y than the next node. The target is 50 lower in x and 10
            // lower in y than the previous node.
            if (nextLocation.x < previousLocation.x)
            {
                if (this.CurrentDirection == MovementDirection.North)
                {
                    SetupCircleMovement(180, 90, groundTileHalf - this.MovementOffset, nextLocation + new Vector3(groundTileHalf, -groundTileHalf, 0));
                }

                this.CurrentAngleDestination = 270;

                SetDirection(MovementDirection.East);
                this.CurrentDestination = previousLocation + new Vector3(-groundTileHalf, (this.MovementOffset * -1), 0);
            }
            else if (nextLocation.x > previousLocation.x)
            {
                // Mirror case for a larger x, counted as West: the arc runs 0 to 90 with radius
                // half tile plus offset, 60 in the same example, and the target is 50 higher in x
                // and 10 higher in y than the previous node.
                if (this.CurrentDirection == MovementDirection.North)
                {
                    SetupCircleMovement(0, 90, groundTileHalf + this.MovementOffset, nextLocation + new Vector3(-groundTileHalf, -groundTileHalf, 0));
                }

                this.CurrentAngleDestination = 90;

                SetDirection(MovementDirection.West);
                this.CurrentDestination = previousLocation + new Vector3(groundTileHalf, this.MovementOffset, 0);
            }
            else
            {
                // Equal x means a vertical step counted as North. Coming from East the arc turns
                // 270 to 360, and from West it turns 270 to 180; the destination angle is set to
                // 360 or 0 to match.
                if (this.CurrentDirection == MovementDirection.East)
                {
                    SetupCircleMovement(270, 360, groundTileHalf + this.MovementOffset, nextLocation + new Vector3(-groundTileHalf, groundTileHalf, 0));
                    this.CurrentAngleDestination = 360;
                }
                else if (this.CurrentDirection == MovementDirection.West)
                {
                    SetupCircleMovement(270, 180, groundTileHalf - this.MovementOffset, nextLocation + new Vector3(groundTileHalf, groundTileHalf, 0));
                    this.CurrentAngleDestination = 0;
                }
                else
                {
                    // Already heading North: the destination stays on the previous side of the
                    // seam, so a previous destination of 270 gives 360 and one of 90 gives 0.
                    this.CurrentAngleDestination = (destinationWasOver180 ? 360 : 0);
                }

                SetDirection(MovementDirection.North);
                this.CurrentDestination = previousLocation + new Vector3(this.MovementOffset, -groundTileHalf, 0);
            }

            // MovingInCircle is set by SetupCircleMovement and nothing in this file clears it, so
            // while it stays true the fixed angle chosen above is kept.
            if (!this.MovingInCircle)
            {
                AdjustDestinationAngle(90);
            }

            // Runs last so that CurrentAngle is compared with the final destination angle.
            FixCurrentAngle();
        }

        /// <summary>
        /// Callers in this class run it after any arc setup, which still needs the old
        /// CurrentDirection.
        /// </summary>
        private void SetDirection(MovementDirection newDirection)
        {
            this.PreviousDirection = this.CurrentDirection;
            this.CurrentDirection = newDirection;
        }

        /// <summary>
        /// Aims only along diagonals. When both x and y differ, it turns the vector into degrees
        /// with Atan2 and subtracts primaryAngle; from (0,0) to (10,10) that gives 45 - 90 = -45. A
        /// purely horizontal or vertical move leaves CurrentAngleDestination unchanged.
        /// </summary>
        public void AdjustDestinationAngle(float primaryAngle)
        {
            if (this.CurrentLocation.x != this.CurrentDestination.x && (this.CurrentLocation.y != this.CurrentDestination.y))
            {
                float cx = this.CurrentDestination.x - this.CurrentLocation.x;
                float cy = this.CurrentDestination.y - this.CurrentLocation.y;
                float res = (Mathf.Atan2(cy, cx) * Mathf.Rad2Deg);
                this.CurrentAngleDestination = res - primaryAngle;
            }
        }

        /// <summary>
        /// In SetOffsetDestination, East goes with decreasing x, West with increasing x, and North
        /// with equal x.
        /// </summary>
        public enum MovementDirection
        {
            East,
            West,
            North,
        }

        /// <summary>
        /// Starts a 90-degree arc. MovementAngle begins at startAngle, and Circumference stores a
        /// quarter of 2πr, so radius 40 gives about 62.8. The arc counts as clockwise when the
        /// angle decreases, as in 180 to 90.
        /// </summary>
        public void SetupCircleMovement(float startAngle, float finishAngle, float radius, Vector3 pivotPoint)
        {
            this.StartAngle = startAngle;
            this.FinishAngle = finishAngle;
            this.MovementAngle = startAngle;
            this.Radius = radius;
            this.PivotPoint = pivotPoint;
            this.Circumference = (Mathf.PI * radius * 2) / 4;
            this.MovingClockwise = finishAngle < startAngle;
            this.MovingInCircle = true;
        }

        /// <summary>
        /// Shifts CurrentAngle by one full turn when it is more than 180 degrees from the
        /// destination. Destination 350 with current 10 gives current 370; destination 0 with
        /// current 270 gives current -90. Only one shift of 360 is applied per call.
        /// </summary>
        public void FixCurrentAngle()
        {
            if ((CurrentAngleDestination - CurrentAngle) > 180)
            {
                CurrentAngle = CurrentAngle + 360;
            }
            else if ((CurrentAngleDestination - CurrentAngle) < -180)
            {
                CurrentAngle = CurrentAngle - 360;
            }
        }

        /// <summary>
        /// Steps back along the boss path while BossPathIndex is zero or more; at 0 it becomes -1,
        /// and later calls then step PathIndex instead.
        /// </summary>
        public void DecrementPathIndex()
        {
            if (BossPathIndex >= 0)
            {
                this.BossPathIndex--;
            }
            else
            {
                this.PathIndex--;
            }
        }
        #endregion
    }

    public static class EnemyDefinitions
    {
        /// <summary>
        /// Stats-only shortcut: zero positions, path index 0, no boss path, Center move type and
        /// heading North.
        /// </summary>
        public static EnemyData GetEnemyData(Utils.EnemyType type, int level, bool adjustGoldValue, bool forceBaseStats) 
        {
            return GetEnemyData(type, level, Vector3.zero, Vector3.zero, 0, -1, Utils.EnemyMoveType.Center, 
                EnemyData.MovementDirection.North, adjustGoldValue, forceBaseStats);
        }

        /// <summary>
        /// Sets identity and position first, because the position setters read ZIndex (still 0
        /// here) and SetupEnemy reads Type and Level.
        /// </summary>
        public static EnemyData GetEnemyData(Utils.EnemyType type, int level, Vector3 currentLocation, 
            Vector3 currentDestination, int pathIndex, int bossPathIndex, Utils.EnemyMoveType moveType,
            EnemyData.MovementDirection startingDirection, bool adjustGoldValue, bool forceBaseStats)
        {
            EnemyData returnValue = new EnemyData();

            returnValue.Type = type;
            returnValue.Level = level;

            returnValue.PathIndex = pathIndex;
            returnValue.BossPathIndex = bossPathIndex;
            returnValue.CurrentLocation = currentLocation;
            returnValue.CurrentDestination = currentDestination;
            returnValue.CurrentDirection = startingDirection;

            returnValue.SetOriginalLocations();

            // Forcing base stats means unscaled numbers: gold is not reduced, and the skull
            // multipliers below are skipped.
            if (forceBaseStats)
            {
                adjustGoldValue = false;
            }

            // Each branch sets immunities and calls SetupEnemy for a known level. A level with no
            // branch skips SetupEnemy, so MaxHealth, Health, Speed and GoldValue stay 0 and
            // Strength stays 1. Any flags set before the level check still apply.
            switch (type)
            {
                case Utils.EnemyType.Weak:
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 25, 1, 6, 5, 0, "Enemy/Weak1", adjustGoldValue, 0.45f, 0.5f, 2f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 50, 1, 6, 8, 00, "Enemy/Weak2", adjustGoldValue, 0.5f, 0.55f, 2f);
                    }
                    break;
                case Utils.EnemyType.Fast:
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 35, 1, 10, 8, 0, "Enemy/Fast1", adjustGoldValue, 0.48f, 0.62f, -4f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 120, 1, 10, 13, 0, "Enemy/Fast2", adjustGoldValue, 0.5f, 0.68f, -3.0f);
                    }
                    else if (level == 3)
                    {
                        SetupEnemy(returnValue, 260, 1, 10, 18, 0, "Enemy/Fast3", adjustGoldValue, 0.55f, 0.7f, -3.0f);
                    }
                    else if (level == 4)
                    {
                        SetupEnemy(returnValue, 750, 1, 10, 35, 0, "Enemy/Fast4", adjustGoldValue, 0.55f, 0.7f, -3.0f);
                    }
                    break;
                case Utils.EnemyType.Normal:
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 140, 1, 6, 12, 0, "Enemy/Normal1", adjustGoldValue, 0.5f, 0.55f, 1f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 250, 1, 6, 20, 00, "Enemy/Normal2", adjustGoldValue, 0.55f, 0.6f, 1f);
                    }
                    else if (level == 3)
                    {
                        SetupEnemy(returnValue, 500, 1, 6, 30, 0, "Enemy/Normal3", adjustGoldValue, 0.6f, 0.65f, 1f);
                    }
                    break;
                case Utils.EnemyType.Tough:
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 1600, 2, 4, 55, 0, "Enemy/Tough1", adjustGoldValue, 0.7f, 0.8f, 1f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 2400, 3, 4, 75, 00, "Enemy/Tough2", adjustGoldValue, 0.75f, 0.85f, 1f);
                    }
                    else if (level == 3)
                    {
                        SetupEnemy(returnValue, 4800, 4, 4, 95, 0, "Enemy/Tough3", adjustGoldValue, 0.8f, 0.9f, 1f);
                    }
                    break;
                case Utils.EnemyType.Ogre:
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 1200, 2, 6, 40, 0, "Enemy/Ogre1", adjustGoldValue, 0.7f, 0.8f, 1f);
                    }
                    break;
                case Utils.EnemyType.Splitter:
                    returnValue.IsLightningResist = true;
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 75, 1, 9, 8, 0, "Enemy/Splitter1", adjustGoldValue, 0.4f, 0.4f, -2f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 150, 2, 8.0f, 12, 00, "Enemy/Splitter2", adjustGoldValue, 0.5f, 0.5f, -2f);
                    }
                    else if (level == 3)
                    {
                        SetupEnemy(returnValue, 300, 3, 7.0f, 20, 0, "Enemy/Splitter3", adjustGoldValue, 0.6f, 0.6f, -2f);
                    }
                    else if (level == 4)
                    {
                        SetupEnemy(returnValue, 600, 4, 6.0f, 35, 0, "Enemy/Splitter4", adjustGoldValue, 0.7f, 0.7f, -2f);
                    }
                    break;
                case Utils.EnemyType.Armored:
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 180, 1, 5.0f, 18, 10, "Enemy/Armor1", adjustGoldValue, 0.6f, 0.65f, 3f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 440, 1, 5.0f, 30, 20, "Enemy/Armor2", adjustGoldValue, 0.65f, 0.7f, 3f);
                    }
                    else if (level == 3)
                    {
                        SetupEnemy(returnValue, 960, 1, 5.0f, 45, 40, "Enemy/Armor3", adjustGoldValue, 0.7f, 0.75f, 3f);
                    }
                    break;
                case Utils.EnemyType.Ghost:
                    returnValue.FreezeImmune = true;
                    returnValue.SlowDownImmune = true;
                    returnValue.IgniteImmune = true;
                    returnValue.StickyImmune = true;
                    returnValue.StunImmune = true;
                    returnValue.AcidImmune = true;
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 300, 1, 5.0f, 26, 0, "Enemy/Ghost1", adjustGoldValue, 0.45f, 0.5f, -1f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 600, 1, 5.0f, 36, 00, "Enemy/Ghost2", adjustGoldValue, 0.6f, 0.65f, 0f);
                    }
                    break;
                case Utils.EnemyType.Taunt:
                    returnValue.ShieldImmune = true;
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 2500, 4, 4.0f, 80, 0, "Enemy/Taunt1", adjustGoldValue, 0.6f, 0.7f, 1f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 1500, 2, 6.0f, 60, 0, "Enemy/Taunt2", adjustGoldValue, 0.6f, 0.7f, 1f);
                    }
                    break;
                case Utils.EnemyType.Spawner:
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 550, 1, 8.0f, 20, 0, "Enemy/Spawner1", adjustGoldValue, 0.4f, 0.4f, 0f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 10000, 5, 2.0f, 150, 0, "Enemy/Spawner2", adjustGoldValue, 0.9f, 0.9f, 1f);
                        returnValue.SlowDownImmune = true;
                    }
                    break;
                case Utils.EnemyType.IceElemental:
                    returnValue.FreezeImmune = true;
                    returnValue.SlowDownImmune = true;

                    SetupEnemy(returnValue, 750, 1, 6.0f, 45, 0, "Enemy/IceElemental1", adjustGoldValue, 0.6f, 0.8f, -3f);
                    break;
                case Utils.EnemyType.FireElemental:
                    returnValue.IgniteImmune = true;

                    SetupEnemy(returnValue, 1250, 2, 5.0f, 55, 0, "Enemy/FireElemental1", adjustGoldValue, 0.65f, 0.85f, -3f);
                    break;
                case Utils.EnemyType.LightningElemental:
                    returnValue.FreezeImmune = true;
                    returnValue.SlowDownImmune = true;
                    returnValue.IgniteImmune = true;
                    returnValue.StickyImmune = true;
                    returnValue.StunImmune = true;
                    returnValue.AcidImmune = true;

                    SetupEnemy(returnValue, 350, 1, 8.0f, 30, 0, "Enemy/LightningElemental1", adjustGoldValue, 0.5f, 0.7f, -3f);
                    break;
                case Utils.EnemyType.EarthElemental:
                    SetupEnemy(returnValue, 1750, 2, 5.0f, 70, 0, "Enemy/EarthElemental1", adjustGoldValue, 0.7f, 0.95f, -3f);
                    break;
                case Utils.EnemyType.FinalBoss:
                    returnValue.FreezeImmune = true;
                    returnValue.SlowDownImmune = true;
                    returnValue.StunImmune = true;
                    returnValue.AcidImmune = true;
                    returnValue.ShieldImmune = true;

                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 50000, 10, 1.0f, 500, 0, "Enemy/FinalBoss1", adjustGoldValue, 1f, 1f, 0f);
                    }
                    break;
                case Utils.EnemyType.IceBolt:
                    returnValue.SpeedUpImmune = true;
                    returnValue.FreezeImmune = true;
                    returnValue.SlowDownImmune = true;
                    returnValue.IgniteImmune = true;
                    returnValue.StickyImmune = true;
                    returnValue.StunImmune = true;
                    returnValue.AcidImmune = true;

                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 135, 1, 15, 0, 0, "Enemy/IceBolt1", adjustGoldValue, 0.4f, 0.5f, -4f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 360, 1, 12, 0, 0, "Enemy/IceBolt2", adjustGoldValue, 0.45f, 0.6f, -4f);
                    }
                    break;
                case Utils.EnemyType.Destroyer:
                    if (level == 1)
                    {
                        SetupEnemy(returnValue, 12500, 4, 3.0f, 150, 0, "Enemy/Destroyer1", adjustGoldValue, 0.95f, 0.95f, 0f);
                    }
                    else if (level == 2)
                    {
                        SetupEnemy(returnValue, 25000, 5, 3.0f, 300, 00, "Enemy/Destroyer2", adjustGoldValue, 1f, 1f, 0f);
                    }
                    else if (level == 3)
                    {
                        // Destroyer immunities depend on level: level 3 gets six, level 4 only
                        // freeze and slow-down, and levels 1 and 2 none.
                        returnValue.FreezeImmune = true;
                        returnValue.SlowDownImmune = true;
                        returnValue.IgniteImmune = true;
                        returnValue.StickyImmune = true;
                        returnValue.StunImmune = true;
                        returnValue.AcidImmune = true;
                        SetupEnemy(returnValue, 7500, 4, 3.0f, 125, 0, "Enemy/Destroyer3", adjustGoldValue, 0.95f, 0.95f, 0f);
                    }
                    else if (level == 4)
                    {
                        returnValue.FreezeImmune = true;
                        returnValue.SlowDownImmune = true;
                        SetupEnemy(returnValue, 9000, 4, 3.0f, 140, 0, "Enemy/Destroyer4", adjustGoldValue, 0.95f, 0.95f, 0f);
                    }
                    break;
            }

            // Skull bonuses add 25% per point: speed 30 with skullEnemySpeedBonus 2 becomes 45,
            // and MaxHealth 140 with skullEnemyHPBonus 1 becomes 175. This block, including
            // MovementOffset, is skipped when there is no game state or base stats are forced.
            if ((Utils.gameState != null) && (!forceBaseStats))
            {           
                returnValue.MovementOffset = Utils.GetEnemyPathOffset(moveType, returnValue.Type, returnValue.Level);
                returnValue.Speed = returnValue.Speed * (1 + (0.25D * Utils.gameState.skullEnemySpeedBonus));
                returnValue.MaxHealth = returnValue.MaxHealth * (1 + (0.25D * Utils.gameState.skullEnemyHPBonus));
            }
            // Copied after the health bonus, so a new enemy starts at full, scaled health.
            returnValue.Health = returnValue.MaxHealth;

            return returnValue;
        }

        /// <summary>
        /// Writes one table row into ed. Speed uses the argument times 5, while RotationSpeed uses
        /// the raw value: speed 6 gives Speed 30 and RotationSpeed 75, or 108 for an Ogre. Type and
        /// Level must already be set, because the flags and spawn timers read them.
        /// </summary>
        private static void SetupEnemy(EnemyData ed, double maxHealth, int strength, double speed, double goldValue, double armor,
            string localisationKey, bool adjustGoldValue, float effectScaleX, float effectScaleY, float effectScaleOffset)
        {
            ed.MaxHealth = maxHealth;
            ed.Strength = strength;
            ed.Speed = speed * 5;
            ed.RotationSpeed = ((float)speed * ((ed.Type == Utils.EnemyType.Ogre) ? 18f : 12.5f));
            // With adjustGoldValue, gold drops 25% per skull gold point: 40 with a bonus of 2
            // becomes 20.
            ed.GoldValue = goldValue * (adjustGoldValue ? 1.0D - (Utils.gameState.skullEnemyGoldBonus * 0.25D) : 1.0D);
            ed.Armor = armor;
            ed.LocalisationKey = localisationKey;
            ed.EffectScaleX = effectScaleX;
            ed.EffectScaleY = effectScaleY;
            ed.EffectScaleOffset = effectScaleOffset;
            ed.IsGhost = (ed.Type == Utils.EnemyType.Ghost);
            ed.IsTaunt = (ed.Type == Utils.EnemyType.Taunt);
            // Covers Spawner, FinalBoss and Destroyer level 4, the same three cases as the timer
            // branches below.
            ed.IsSpawner = (ed.Type == Utils.EnemyType.Spawner || ed.Type == Utils.EnemyType.FinalBoss || (ed.Type == Utils.EnemyType.Destroyer && ed.Level == 4));

            // All three start SpawnCounter at 10 and SpawnCount at 0; they differ only in cooldown
            // (15 or 20) and interval (1.5 or 1.25).
            if (ed.Type == Utils.EnemyType.Spawner)
            {
                ed.SpawnCounter = 10.0f;
                ed.SpawnCount = 0;
                ed.SpawnCooldown = 15f;
                ed.SpawnCooldownInterval = 1.5f;
            }
            else if (ed.Type == Utils.EnemyType.FinalBoss)
            {
                ed.SpawnCounter = 10.0f;
                ed.SpawnCount = 0;
                ed.SpawnCooldown = 15f;
                ed.SpawnCooldownInterval = 1.25f;
            }
            else if (ed.Type == Utils.EnemyType.Destroyer && ed.Level == 4)
            {
                ed.SpawnCounter = 10.0f;
                ed.SpawnCount = 0;
                ed.SpawnCooldown = 20f;
                ed.SpawnCooldownInterval = 1.25f;
            }
        }

        /// <summary>
        /// Sorts a speed into five localisation keys with inclusive upper bounds of 17, 22, 32 and
        /// 45: 17 gives Speed1, 30 gives Speed3, and anything above 45 gives Speed5.
        /// </summary>
        public static string GetSpeedLocalizeKey(double speed)
        {
            if (speed <= 17)
            {
                return "Tower/FireRate_Speed1";
            }
            else if (speed <= 22)
            {
                return "Tower/FireRate_Speed2";
            }
            else if (speed <= 32)
            {
                return "Tower/FireRate_Speed3";
            }
            else if (speed <= 45)
            {
                return "Tower/FireRate_Speed4";
            }
            else
            {
                return "Tower/FireRate_Speed5";
            }
        }
    }
}
