/*
 * Runs one placed tower. It collects enemies that enter its trigger collider, picks targets, turns
 * a turret toward the first target and fires pooled projectiles whenever the cooldown runs out,
 * earning XP toward an upgrade with each shot. Activate has to run before Update does any real
 * work, because it sets the type, level, stats, tile, random source and idle direction; Upgrade
 * later repeats the stat and sprite setup for a new type or level. Each unpaused frame, Update
 * runs the freeze countdown, the cooldown, targeting through SetTargets, aiming through
 * UpdateTurret, firing, the Charging tower's separate charged shot and the effect fades. Support
 * towers register bonuses through per-kind counters, and a range change resizes the collider and
 * re-aims the idle sweep through SetIdlePosition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Dig.Common;

namespace Dig
{
    public class TowerScript : MonoBehaviour
    {
        /// <summary>
        /// Instantiated at most once per tower by AddPowerCrystal and parented under this tower at
        /// its origin.
        /// </summary>
        public GameObject Prefab_AttachedPowerOrb;

        /// <summary>
        /// UpdateSprites switches this between the small and large base depending on whether Type
        /// is a basic tower type.
        /// </summary>
        [SerializeField]
        private tk2dSprite BaseSprite;

        /// <summary>
        /// Element-coloured base; for lightning-family towers it also becomes the parent of
        /// MeterSprite.
        /// </summary>
        [SerializeField]
        private tk2dSprite ColorBaseSprite;

        /// <summary>
        /// Flash faded by UpdateEffects through flashColorLightning for lightning-family towers.
        /// </summary>
        [SerializeField]
        private tk2dSprite FlashSprite;

        /// <summary>
        /// Used only by the Charging tower; its scale grows from 0.3 to 1.0 as the charge fills.
        /// </summary>
        [SerializeField]
        private tk2dSprite ChargeSprite;

        /// <summary>
        /// Spun continuously by UpdateEffects for lightning-family towers; hidden or static for
        /// other types.
        /// </summary>
        [SerializeField]
        private tk2dSprite BottomSprite;

        [SerializeField]
        private tk2dSprite TopSprite;

        /// <summary>
        /// Active only for lightning-family towers; UpdateSprites sets this every time it runs.
        /// </summary>
        [SerializeField]
        private tk2dSprite TopCapSprite;

        /// <summary>
        /// Shown while freezeCounter is above zero, and hidden again when the freeze ends.
        /// </summary>
        [SerializeField]
        private tk2dSprite FreezeSprite;

        /// <summary>
        /// CheckForLevelUp shows this arrow once XP reaches the next requirement, and
        /// SetLevelUpRequirements hides it.
        /// </summary>
        [SerializeField]
        private BounceScript UpgradeArrow;

        /// <summary>
        /// Level meter whose sprite name carries the level; SetMeterParent moves it onto the turret
        /// or the base.
        /// </summary>
        [SerializeField]
        private tk2dSprite MeterSprite;

        /// <summary>
        /// This sprite and LightningSprite2 take turns carrying the fading pulse in UpdateEffects.
        /// </summary>
        [SerializeField]
        private tk2dSprite LightningSprite1;

        [SerializeField]
        private tk2dSprite LightningSprite2;

        /// <summary>
        /// Its z euler angle is the aim direction in degrees, where 0 faces +x; UpdateTurret
        /// rotates it.
        /// </summary>
        [SerializeField]
        private Transform TurretTransform;

        /// <summary>
        /// If this sprite is inactive (lightning-family towers), UpdateTurret reports the tower as
        /// aimed straight away and the turret is never rotated.
        /// </summary>
        [SerializeField]
        private tk2dSprite TurretSprite;

        /// <summary>
        /// Muzzle flash overlay; its alpha is driven by flashColorTurret1.
        /// </summary>
        [SerializeField]
        private tk2dSprite TurretSpriteEffect1;

        /// <summary>
        /// Second muzzle flash, used only by Rapid for the upper barrel.
        /// </summary>
        [SerializeField]
        private tk2dSprite TurretSpriteEffect2;

        /// <summary>
        /// UpdateSprites reparents this per type: under the turret for turret towers and at the
        /// tower centre for lightning towers. Rapid moves it between two barrels after each shot.
        /// </summary>
        public Transform ProjectileSpawnPoint;

        public Utils.TowerType Type;
        /// <summary>
        /// Set to 1 by Activate and replaced by Upgrade; stats, XP requirements and meter sprite
        /// names all depend on it.
        /// </summary>
        public int Level = 1;

        /// <summary>
        /// Grows with every shot and with bonus XP, and is compared against
        /// XPRequirement_NextLevel.
        /// </summary>
        public double XP;

        public delegate void TowerCanUpgradeEventHandler (TowerScript tower);
        /// <summary>
        /// Raised from CheckForLevelUp when the upgrade arrow goes from hidden to shown.
        /// </summary>
        public event TowerCanUpgradeEventHandler TowerCanUpgrade;

        //XP is stored as per level, not total
        public double XPRequirement_PreviousLevel = -1;
        /// <summary>
        /// A value of -1 means there is no next level, and CheckForLevelUp then does nothing.
        /// </summary>
        public double XPRequirement_NextLevel = -1;
        /// <summary>
        /// Each shot earns CoolDownTime times this value, so XP per second of firing stays roughly
        /// the same whatever the fire rate. Awake replaces it in a test mode.
        /// </summary>
        private double XPPerSecond = 4.8;
        /// <summary>
        /// Fraction from the player's skill modifier for this tower's element; Activate sets it and
        /// IncrementXP adds it on top of base XP.
        /// </summary>
        private double XPSkillBonus = 0;

        public GroundTileScript GroundTile;
        /// <summary>
        /// Its radius is kept equal to ModifiedRange; its trigger enter and exit events maintain
        /// PotentialEnemies.
        /// </summary>
        public CircleCollider2D RangeCollider;
        public GameObject PowerOrbSelection;

        /// <summary>
        /// Seconds between shots, read from Utils per type and level in SetBasicStats.
        /// </summary>
        private float CoolDownTime;
        /// <summary>
        /// Counts down to zero. A shot adds CoolDownTime instead of assigning it, so time overshot
        /// in a long frame carries over to the next cooldown.
        /// </summary>
        private float CoolDownCounter;

        /// <summary>
        /// Counts up toward ChargeCooldown for the Charging tower's extra shot. It can pass
        /// ChargeCooldown by one frame's increment, and the shot subtracts ChargeCooldown so the
        /// excess is kept.
        /// </summary>
        private float ChargeCooldownCounter;
        private float ChargeCooldown = 10f;
        /// <summary>
        /// Charged-shot factor (2.5, or 4 with the advanced upgrade); UpdateCharging adds (factor -
        /// 1) times the base roll as extra damage.
        /// </summary>
        private double ChargeDamageMultiplier = 0;

        /// <summary>
        /// Enemies currently in range according to trigger events. Entries may be null or inactive,
        /// and SetTargets and UpdateCharging remove those while scanning.
        /// </summary>
        private List<EnemyScript> PotentialEnemies = new List<EnemyScript>();
        /// <summary>
        /// Rebuilt by SetTargets; entry 0 is the one the turret aims at, and every entry receives
        /// its own projectile.
        /// </summary>
        private List<EnemyScript> TargetEnemies = new List<EnemyScript>();

        /// <summary>
        /// Enemies of this type are skipped by both target searches; SetBasicStats sets it from the
        /// tower's element family.
        /// </summary>
        private Utils.EnemyType ImmuneElemental = Utils.EnemyType.None;
        /// <summary>
        /// Number of distinct enemies a single volley can hit, set per type in SetBasicStats.
        /// </summary>
        private int MaxTargets = 1;

        /// <summary>
        /// Bonus fractions read once in Activate from the player save; they apply only while a
        /// matching support tower is connected.
        /// </summary>
        private double BaseDamageSupportBonus = 0;
        private double BaseXPSupportBonus = 0;
        private double BaseRangeSupportBonus = 0;
        /// <summary>
        /// Public fraction added on top of both the damage and the XP multipliers.
        /// </summary>
        public double StackingBonusPercentage = 0;

        /// <summary>
        /// Number of connected support towers of each kind. A bonus applies while its count is
        /// positive and does not scale with the count.
        /// </summary>
        private int DamageSupportBonusCount = 0;
        private int XPSupportBonusCount = 0;
        private int RangeSupportBonusCount = 0;
        private int GoldSupportBonusCount = 0;

        /// <summary>
        /// Assigned from the shared game-state random in Activate; UpdateEffects and the
        /// ultimate-upgrade rolls use it.
        /// </summary>
        private System.Random random;

        /// <summary>
        /// While cooling down, targets are refreshed every 0.1 s of real time, not game-speed time.
        /// </summary>
        private float retargetCounter = 0f;
        /// <summary>
        /// Remaining freeze time, counted down in game-speed-scaled seconds; the tower does not act
        /// while it is positive.
        /// </summary>
        private float freezeCounter = 0f;

        /// <summary>
        /// Progress from 0 to 1 through one sweep of the idle scan.
        /// </summary>
        private float idleOffsetCounter = 0f;
        /// <summary>
        /// False while the turret swings back toward the idle centre, true while it sweeps from
        /// side to side.
        /// </summary>
        private bool idleScanning = false;
        /// <summary>
        /// False means the idle routine restarts from the centre on its next idle frame; firing or
        /// a new idle centre clears it.
        /// </summary>
        private bool idleActive = false;
        /// <summary>
        /// Idle-scan centre in degrees, aimed by SetIdlePosition toward the nearest path tile in
        /// range.
        /// </summary>
        private float idleRotationCenterPosition = 180f;
        /// <summary>
        /// Where the return swing stops: the centre plus or minus idleOffsetAmount in the direction
        /// of travel, so the sweep starts at one edge.
        /// </summary>
        private float idleRotationCenterPositionAdjusted = 180f;
        /// <summary>
        /// Scaled seconds without firing before the idle scan begins; reset to 5 after every shot.
        /// </summary>
        private float idleRotationCounter = 5f;
        /// <summary>
        /// Half-width of the idle sweep in degrees, so the scan covers the centre plus or minus 12.
        /// </summary>
        private float idleOffsetAmount = 12f;

        /// <summary>
        /// Set by UpdateTurret to the aim angle in [0, 360), or to the idle return target.
        /// </summary>
        private float targetAngle = 0f;
        private float rotationAmount = 0f;
        private bool rotatePositive = true;
        private bool pointingAtTarget = false;

        /// <summary>
        /// True only in frames where a volley fired; Update passes it to UpdateFireEffect.
        /// </summary>
        private bool didFire = false;

        /// <summary>
        /// IceBolt firing effect: counter starts at 1, then fades at turretEffectSpeed per scaled
        /// second.
        /// </summary>
        private float turretEffectCounter = 0f;
        private float turretEffectSpeed = 0f;
        private Vector3 turretEffectOffset = Vector3.zero;
        private Color turretEffectColor = Color.white;
        /// <summary>
        /// These flash alphas stay at 0 when idle; firing sets them to 1, and UpdateEffects fades
        /// them and copies them to the sprites.
        /// </summary>
        private Color flashColorLightning = new Color(1f, 1f, 1f, 0f);
        private Color flashColorTurret1 = new Color(1f, 1f, 1f, 0f);
        private Color flashColorTurret2 = new Color(1f, 1f, 1f, 0f);
        /// <summary>
        /// Set to false after an Earth-family quick follow-up shot so that the next shot takes the
        /// full cooldown and quick shots cannot chain.
        /// </summary>
        private bool allowDoubleFire = true;

        /// <summary>
        /// Each projectile's base damage is a uniform roll between these two values.
        /// </summary>
        private double damageLow = 0d;
        private double damageHigh = 0d;
        private float speed = 0f;
        private float baseRange = 0f;
        private float slowDownAmount = 0f;
        private float slowDownDuration = 0f;

        /// <summary>
        /// While true, cooldown, charge, turret turning and bottom-sprite spin run faster, damage
        /// is scaled by the orb bonus, and XP per shot is divided by the orb speed bonus.
        /// </summary>
        public bool hasPowerCrystal = false;
        private Color pulseColor = new Color(1f, 1f, 1f, 0f);

        /// <summary>
        /// World position cached in Activate; CheckPathIntersection measures tile distances from
        /// it.
        /// </summary>
        private Vector2 position2d = Vector2.zero;

        /// <summary>
        /// Copied to each projectile in Setup; SetBasicStats takes it from the tower type.
        /// </summary>
        private Utils.ProjectileType projectileType = new Utils.ProjectileType();

        /// <summary>
        /// Base range scaled by the range bonus; for example, base 100 with a 0.2 bonus gives 120.
        /// </summary>
        public float ModifiedRange
        {
            get
            {
                // Computed in double precision and cast back to float for the collider and
                // distance checks.
                return (float)(baseRange * (1d + CurrentRangeBonus));
            }
        }

        /// <summary>
        /// Returns the full base damage fraction whenever at least one damage support tower is
        /// connected, so two supporters give the same bonus as one.
        /// </summary>
        public double CurrentDamageBonus
        {
            get
            {
                if (DamageSupportBonusCount > 0)
                {
                    return BaseDamageSupportBonus;
                }
                return 0f;
            }
        }

        /// <summary>
        /// Follows the same rule as CurrentDamageBonus, using the range counter and the base range
        /// fraction.
        /// </summary>
        public double CurrentRangeBonus
        {
            get
            {
                if (RangeSupportBonusCount > 0)
                {
                    return BaseRangeSupportBonus;
                }
                return 0f;
            }
        }
        /// <summary>
        /// Follows the same rule for XP; IncrementXP and IncrementChargingXP read it.
        /// </summary>
        public double CurrentXPBonus
        {
            get
            {
                if (XPSupportBonusCount > 0)
                {
                    return BaseXPSupportBonus;
                }
                return 0f;
            }
        }

        /// <summary>
        /// Remains null until AddPowerCrystal runs; UpdateSprites repositions the orb only when it
        /// exists.
        /// </summary>
        private TowerPowerOrbScript powerOrbScript;

        void Awake()
        {
            // Test mode raises XP per second to 20000, so a single shot is enough to reach an
            // upgrade.
            if (Utils.TestMode_TowerSuperUpgradeXP)
                XPPerSecond = 20000;
        }

        // Use this for initialization
        void Start ()
	    {
            // Hides the freeze overlay and the power-orb selection marker until a freeze or a
            // selection asks for them.
            FreezeSprite.gameObject.SetActive(false);
            PowerOrbSelection.SetActive(false);
        }
	
	    // Update is called once per frame
	    void Update ()
	    {
            // While paused, everything stops: freeze thaw, cooldowns, targeting, fades and the
            // idle scan.
            if (Utils.gameState.Paused)
            {
                return;
            }

            // Cleared every frame so that UpdateFireEffect sees a fresh value; only a volley fired
            // in this frame sets it.
            didFire = false;

            // Freeze time is counted in game-speed-scaled seconds. On thaw the overlay is hidden,
            // and an effect sized by tower class plays together with the shatter sound.
            if (freezeCounter > 0f)
            {
                freezeCounter -= Time.deltaTime * Utils.gameState.SpeedModifier;
                if (freezeCounter <= 0f)
                {
                    FreezeSprite.gameObject.SetActive(false);

                    freezeCounter = 0f;
                    Utils.gameState.ObjectPool.ShowLocalParticleEffect(
                        Utils.IsBasicTowerType(Type) ? ObjectPoolManager.EffectType.Tower_Unfreeze_Small : ObjectPoolManager.EffectType.Tower_Unfreeze_Large, transform.localPosition, 0f);

                    Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.IceShatter);
                }
            }

            // No cooldown, targeting, firing, charging or effect fading happens while frozen; only
            // UpdateFireEffect still runs below.
            if (freezeCounter <= 0f)
            {
                // The idle wait runs down only until the idle routine has started.
                if (!idleActive)
                {
                    idleRotationCounter -= Time.deltaTime * Utils.gameState.SpeedModifier;
                }

                // The orb bonus multiplies the countdown rate; for example, a bonus of 1.5 turns a
                // 1.0 s cooldown into about 0.67 s.
                if (CoolDownCounter > 0)
                {
                    if (hasPowerCrystal)
                    {
                        CoolDownCounter -= Time.deltaTime * Utils.gameState.SpeedModifier * Utils.playerSave.GetPowerOrbSpeedBonus();
                    }
                    else
                    {
                        CoolDownCounter -= Time.deltaTime * Utils.gameState.SpeedModifier;
                    }
                }

                // Targets are re-selected at the moment the tower is ready, so the shot goes at
                // the current best target.
                if (CoolDownCounter <= 0)
                {
                    SetTargets();

                    UpdateTurret();

                    // Fires only when the turret has reached its target angle; towers without a
                    // turret count as aimed at once.
                    if (pointingAtTarget && TargetEnemies.Count > 0)
                    {
                        // Firing restarts the 5 s idle wait and marks the idle scan to begin again
                        // from its centre.
                        idleRotationCounter = 5f;
                        idleActive = false;

                        didFire = true;

                        // With the ultimate Earth upgrade, Earth-family towers have a 15% chance
                        // that the next shot follows after 0.2 s. That shot then clears
                        // allowDoubleFire, so the one after it always waits the full cooldown.
                        if (allowDoubleFire)
                        {
                            if (Type == Utils.TowerType.Earth || Type == Utils.TowerType.Splash || Type == Utils.TowerType.Concussion)
                            {
                                if (Utils.playerSave.HasUltimateEarthUpgrade() &&
                                    Utils.gameState.random.NextDouble() < 0.15)
                                {
                                    CoolDownCounter += 0.2f;
                                    allowDoubleFire = false;
                                }
                                else
                                {
                                    CoolDownCounter += CoolDownTime;
                                    allowDoubleFire = true;
                                }
                            }
                            else
                            {
                                CoolDownCounter += CoolDownTime;
                                allowDoubleFire = true;
                            }
                        }
                        else
                        {
                            CoolDownCounter += CoolDownTime;
                            allowDoubleFire = true;
                        }

                        // XP is granted once per volley, however many targets it hits.
                        IncrementXP();

                        if (Utils.gameAudioManager != null)
                        {
                            Utils.gameAudioManager.PlayTowerAttackSound(Type);
                        }

                        // Each target gets its own projectile and its own damage roll.
                        for (int i = 0; i < TargetEnemies.Count; i++)
                        {
                            // The orb factor multiplies the roll, and the support and stacking
                            // fractions add further multiples of the unmodified roll. For example,
                            // roll 15 with orb 1.5, support 0.2 and stacking 0.1 gives 22.5 + 15 ×
                            // 0.3 = 27.
                            double baseDamage = damageLow + (Utils.gameState.random.NextDouble() * (damageHigh - damageLow));
                            //bonus for power crystal
                            double damage = baseDamage * (hasPowerCrystal ? Utils.playerSave.GetPowerOrbDamageBonus() : 1f);
                            //support tower bonus
                            damage = damage + baseDamage * (CurrentDamageBonus + StackingBonusPercentage);

                            // The projectile comes from the shared pool. Setup receives this tower
                            // as the source, and the gold flag is true while any gold support
                            // tower is connected.
                            ProjectileScript p = Utils.gameState.ObjectPool.GetAvailableProjectile();
                            p.Data.Setup(damage, speed, TargetEnemies[i], ProjectileSpawnPoint.position, projectileType, this, GoldSupportBonusCount > 0 ? true : false);

                            // Each element lights its own flash; ultimate upgrades then add a
                            // chance-based extra effect to this projectile.
                            if (Utils.IsIceTowerType(Type))
                            {
                                flashColorTurret1.a = 1f;

                                // Ice ultimate: 10% chance that the projectile also freezes for
                                // 2.5.
                                if (Utils.playerSave.HasUltimateIceUpgrade() &&
                                    (random.NextDouble() < 0.1))
                                {
                                    p.Data.FreezeDuration = 2.5;
                                }
                            }
                            else if (Utils.IsLightningTowerType(Type))
                            {
                                flashColorLightning.a = 1f;

                                // Lightning ultimate: 20% chance of a critical projectile.
                                if (Utils.playerSave.HasUltimateLightningUpgrade() &&
                                    random.NextDouble() < 0.2)
                                {
                                    p.Data.Critical = true;
                                }
                            }
                            else if (Utils.IsFireTowerType(Type))
                            {
                                // The spawn point's y shows which Rapid barrel fires: at or below
                                // the centreline lights effect 1, above it lights effect 2. Fire
                                // towers spawn at y 0 and use effect 1.
                                if (ProjectileSpawnPoint.localPosition.y <= 0f)
                                {
                                    flashColorTurret1.a = 1f;
                                }
                                else
                                {
                                    flashColorTurret2.a = 1f;
                                }

                                if (Utils.playerSave.HasUltimateFireUpgrade() &&
                                    (random.NextDouble() < 0.1))
                                {
                                    // Fire ultimate, 10% chance: ignite lasts 2 × Level plus 7 for
                                    // advanced types or plus 1 otherwise. For example, level 3
                                    // advanced gives 13, and level 2 basic gives 5.
                                    p.Data.IgniteDuration = 2 * Level + (Utils.IsAdvancedTowerType(Type) ? 7 : 1);
                                }
                            }
                            else if (Utils.IsEarthTowerType(Type))
                            {
                                flashColorTurret1.a = 1f;
                            }

                            // Slow amounts come from SetBasicStats; FrostBolt uses the stronger
                            // slow setter.
                            if (Type == Utils.TowerType.IceBolt ||
                                Type == Utils.TowerType.LongBolt)
                            {
                                p.Data.SetSlowDown(slowDownAmount, slowDownDuration);
                            }
                            else if (Type == Utils.TowerType.FrostBolt)
                            {
                                p.Data.SetSlowDownStrong(slowDownAmount, slowDownDuration);
                            }
                            else if (Type == Utils.TowerType.Charging)
                            {
                                // The Charging tower's regular shots are forced to the Lightning
                                // projectile type after Setup.
                                p.Data.Type = Utils.ProjectileType.Lightning;
                            }
                            else if (Type == Utils.TowerType.Rapid)
                            {
                                // After each Rapid shot the spawn point moves to the other barrel,
                                // alternating y between -10 and 10 at x 50.
                                ProjectileSpawnPoint.localPosition = new Vector3(50f, (ProjectileSpawnPoint.localPosition.y < 0f) ? 10f : -10f, 0f);
                            }

                            // Launched from the spawn point's current world position, which for
                            // turret towers follows the turret's rotation.
                            p.Activate(ProjectileSpawnPoint.transform.position);
                        }
                    }
                    else
                    {
                        // Ready but without an aimed target: the counter is held at zero so that
                        // firing is retried every frame.
                        CoolDownCounter = 0f;
                    }
                }
                else
                {
                    // While cooling down, turret towers keep tracking so they are already aimed
                    // when the cooldown ends.
                    if (TurretSprite.gameObject.activeSelf)
                    {
                        retargetCounter -= Time.deltaTime;
                        if (retargetCounter <= 0f)
                        {
                            SetTargets();
                            retargetCounter = 0.1f;
                        }

                        UpdateTurret();
                    }
                }

                // The Charging tower runs its charge cycle alongside its regular shots.
                if (Type == Utils.TowerType.Charging)
                {
                    UpdateCharging();
                }

                // Fades run only while the tower is not frozen.
                UpdateEffects();
            }

            // Runs even while frozen, so the IceBolt firing effect still fades out.
            UpdateFireEffect(didFire);
	    }

        /// <summary>
        /// Builds TargetEnemies with up to MaxTargets distinct enemies, adding one per pass.
        /// Enemies that are ghosting, shielded or of the immune type are skipped. Each pass scans
        /// from the end so RemoveAt on dead entries does not skip anything.
        /// </summary>
        private void SetTargets()
        {
            // Cleared on every call, so targets never persist from one selection to the next.
            TargetEnemies.Clear();

            if (PotentialEnemies.Count > 0)
            {
                // Stops when MaxTargets is reached or no potential enemies are left over. For
                // example, MaxTargets 4 with two eligible enemies adds both, and the third pass
                // finds none and breaks.
                while (PotentialEnemies.Count > TargetEnemies.Count && TargetEnemies.Count < MaxTargets)
                {
                    EnemyScript target = null;
                    for (int i = PotentialEnemies.Count - 1; i >= 0; i--)
                    {
                        //for some reason IsActive sometimes is true, but object is destroyed...
                        //bug fix to make sure IsActive is not true when enemy is destroyed
                        if (PotentialEnemies[i] != null && PotentialEnemies[i].IsActive())
                        {
                            //if not already targeted
                            if (!TargetEnemies.Contains(PotentialEnemies[i]) &&
                                PotentialEnemies[i].Data.Type != ImmuneElemental &&
                                !PotentialEnemies[i].IsGhosting() &&
                                !PotentialEnemies[i].IsShielded())
                            {
                                // The first eligible enemy becomes the candidate; each later one
                                // must beat it through the rules below.
                                if (target == null)
                                {
                                    target = PotentialEnemies[i];
                                }
                                else
                                {
                                    // A lower PathIndex wins outright.
                                    if (PotentialEnemies[i].Data.PathIndex < target.Data.PathIndex)
                                    {
                                        target = PotentialEnemies[i];
                                    }
                                    else if (PotentialEnemies[i].Data.PathIndex == target.Data.PathIndex)
                                    {
                                        // With equal PathIndex, a lower BossPathIndex wins.
                                        // Otherwise the enemy further north, east or west along
                                        // its current direction wins, even when its BossPathIndex
                                        // is higher; south-moving enemies get no tie-break.
                                        if (PotentialEnemies[i].Data.BossPathIndex < target.Data.BossPathIndex)
                                        {
                                            target = PotentialEnemies[i];
                                        }
                                        else if (PotentialEnemies[i].Data.CurrentDirection == EnemyData.MovementDirection.North)
                                        {
                                            if (PotentialEnemies[i].Position.y > target.Position.y)
                                            {
                                                target = PotentialEnemies[i];
                                            }
                                        }
                                        else if (PotentialEnemies[i].Data.CurrentDirection == EnemyData.MovementDirection.East)
                                        {
                                            if (PotentialEnemies[i].Position.x > target.Position.x)
                                            {
                                                target = PotentialEnemies[i];
                                            }
                                        }
                                        else if (PotentialEnemies[i].Data.CurrentDirection == EnemyData.MovementDirection.West)
                                        {
                                            if (PotentialEnemies[i].Position.x < target.Position.x)
                                            {
                                                target = PotentialEnemies[i];
                                            }
                                        }
                                        //ignore South for now (no tower path enters from south)
                                    }
                                }
                            }
                        }
                        else
                        {
                            //remove
                            PotentialEnemies.RemoveAt(i);
                        }
                    }

                    //if found, add to target list
                    if (target != null)
                    {
                        // Added targets are excluded in later passes by the Contains check, so one
                        // volley cannot pick the same enemy twice.
                        TargetEnemies.Add(target);
                    }
                    //otherwise exit loop
                    else
                    {
                        // Nothing eligible remains, so further passes would find nothing either.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Charging tower's charged shot. When the charge is full, it fires one extra
        /// projectile with multiplied damage at the eligible enemy with the highest health. If no
        /// enemy is eligible, the charge stays full until one appears.
        /// </summary>
        private void UpdateCharging()
        {
            // Charge grows in game-speed-scaled seconds, faster by the orb speed bonus.
            if (ChargeCooldownCounter < ChargeCooldown)
            {
                if (hasPowerCrystal)
                {
                    ChargeCooldownCounter += Time.deltaTime * Utils.gameState.SpeedModifier * Utils.playerSave.GetPowerOrbSpeedBonus();
                }
                else
                {
                    ChargeCooldownCounter += Time.deltaTime * Utils.gameState.SpeedModifier;
                }
            }

            //when charged
            if (ChargeCooldownCounter >= ChargeCooldown)
            {
                // Like SetTargets, it scans backward and removes null or inactive entries on the
                // way.
                if (PotentialEnemies.Count > 0)
                {
                    EnemyScript target = null;
                    for (int i = PotentialEnemies.Count - 1; i >= 0; i--)
                    {
                        //for some reason IsActive sometimes is true, but object is destroyed...
                        //bug fix to make sure IsActive is not true when enemy is destroyed
                        if (PotentialEnemies[i] == null || !PotentialEnemies[i].IsActive())
                        {
                            //remove
                            PotentialEnemies.RemoveAt(i);
                        }
                        else if (PotentialEnemies[i].Data.Type != ImmuneElemental &&
                            !PotentialEnemies[i].IsGhosting() &&
                            !PotentialEnemies[i].IsShielded())
                        {
                            if (target == null)
                            {
                                target = PotentialEnemies[i];
                            }
                            else
                            {
                                // Using >= lets an equal-health enemy replace the candidate; since
                                // the scan runs backward, the tie goes to the entry with the
                                // lowest index.
                                if (PotentialEnemies[i].Data.Health >= target.Data.Health)
                                {
                                    target = PotentialEnemies[i];
                                }
                            }
                        }
                    }

                    // if found, fire at enemy with highest health
                    if (target != null)
                    {
                        // Subtracting rather than resetting keeps the frame's overshoot as the
                        // start of the next charge.
                        ChargeCooldownCounter -= ChargeCooldown;

                        // Awards a fixed charge XP, separate from IncrementXP.
                        IncrementChargingXP();

                        if (Utils.gameAudioManager != null)
                        {
                            Utils.gameAudioManager.PlayTowerShockAttackSound();
                        }

                        flashColorLightning.a = 1f;

                        // Same formula as a normal shot plus (multiplier - 1) times the roll. For
                        // example, roll 10 with no orb or support and a multiplier of 2.5 gives 10
                        // + 15 = 25, or 40 with a multiplier of 4.
                        double baseDamage = damageLow + (Utils.gameState.random.NextDouble() * (damageHigh - damageLow));
                        //bonus for power crystal
                        double damage = baseDamage * (hasPowerCrystal ? Utils.playerSave.GetPowerOrbDamageBonus() : 1f);
                        //support tower bonus
                        damage = damage + baseDamage * (CurrentDamageBonus + StackingBonusPercentage);
                        //multiplier
                        damage = damage + baseDamage * (ChargeDamageMultiplier - 1);

                        ProjectileScript p = Utils.gameState.ObjectPool.GetAvailableProjectile();
                        p.Data.Setup(damage, speed, target, ProjectileSpawnPoint.position, projectileType, this, GoldSupportBonusCount > 0 ? true : false);

                        // Lightning ultimate applies here too: 20% chance of a critical.
                        if (Utils.playerSave.HasUltimateLightningUpgrade() &&
                            random.NextDouble() < 0.2)
                        {
                            p.Data.Critical = true;
                        }

                        p.Activate(ProjectileSpawnPoint.transform.position);
                    }
                    else
                    {
                        // No eligible enemy: the charge is held at full so it fires as soon as one
                        // is.
                        ChargeCooldownCounter = ChargeCooldown;
                    }
                }
                else
                {
                    // Empty range: the charge is likewise held at full.
                    ChargeCooldownCounter = ChargeCooldown;
                }
            }
        }

        public void Freeze(float freezeTime)
        {
            //only extend if it's larger than existing freeze
            if (freezeTime > freezeCounter)
            {
                // A freeze only ever lengthens the current one; a shorter freeze during a longer
                // one is ignored.
                freezeCounter = freezeTime;

                FreezeSprite.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Recomputes all stats derived from Type and Level; called from both Activate and Upgrade.
        /// </summary>
        private void SetBasicStats()
        {
            damageLow = Utils.GetTowerLowDamage(Type, Level);
            damageHigh = Utils.GetTowerHighDamage(Type, Level);
            speed = Utils.GetTowerSpeed(Type, Level);
            baseRange = Utils.GetConvertedTowerRange(Type, Level);
            projectileType = Utils.GetProjectileType(Type);

            // The radius includes the current range bonus, so a support range bonus already
            // connected still applies after an upgrade.
            RangeCollider.radius = ModifiedRange;

            // A new cooldown does not reset CoolDownCounter; any shot already pending finishes on
            // the old timing.
            CoolDownTime = Utils.GetTowerCooldown(Type, Level);

            if (Type == Utils.TowerType.IceBolt ||
                Type == Utils.TowerType.LongBolt)
            {
                // IceBolt and LongBolt slow by 0.4 for 3; FrostBolt slows by 0.5, or 0.65 with its
                // advanced upgrade, through the stronger slow.
                slowDownAmount = .4f;
                slowDownDuration = 3f;
            }
            else if (Type == Utils.TowerType.FrostBolt)
            {
                slowDownAmount = Utils.playerSave.HasAdvancedUpgrade(Utils.TowerType.FrostBolt) ? .65f : .5f;
                slowDownDuration = 3f;
            }
            else
            {
                slowDownAmount = 0f;
                slowDownDuration = 0f;
            }

            if (Type == Utils.TowerType.Charging)
            {
                // The advanced Charging upgrade raises the charged-shot factor from 2.5 to 4.
                if (Utils.playerSave.HasAdvancedUpgrade(Utils.TowerType.Charging))
                {
                    ChargeDamageMultiplier = 4;
                }
                else
                {
                    ChargeDamageMultiplier = 2.5f;
                }
            }

            // Lightning and Charging hit two enemies per volley, Branching four, and every other
            // type one.
            if (Type == Utils.TowerType.Lightning ||
                Type == Utils.TowerType.Charging)
            {
                MaxTargets = 2;
            }
            else if (Type == Utils.TowerType.Branching)
            {
                MaxTargets = 4;
            }
            else
            {
                MaxTargets = 1;
            }

            if (Type == Utils.TowerType.Charging)
            {
                // The charge sprite starts at zero scale; UpdateEffects rescales it every frame
                // from the charge ratio.
                ChargeSprite.transform.localScale = new Vector3(0f, 0f, 1f);
            }

            //set immune element types
            if (Utils.IsIceTowerType(Type))
            {
                // Each element family skips the elemental enemy of its own element.
                ImmuneElemental = Utils.EnemyType.IceElemental;
            }
            else if (Utils.IsFireTowerType(Type))
            {
                ImmuneElemental = Utils.EnemyType.FireElemental;
            }
            else if (Utils.IsLightningTowerType(Type))
            {
                ImmuneElemental = Utils.EnemyType.LightningElemental;
            }
            else if (Utils.IsEarthTowerType(Type))
            {
                ImmuneElemental = Utils.EnemyType.EarthElemental;
            }
        }

        /// <summary>
        /// Local position should be Zero when calling this method
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="gts">Gts.</param>
        public void Activate(Utils.TowerType type, GroundTileScript gts, Transform parent)
        {
            // Places a fresh level-1 tower on tile gts. Requirements and stats come first, and the
            // transform must be placed before position2d is cached, because SetIdlePosition reads
            // both position2d and ModifiedRange.
            Type = type;
            Level = 1;

            SetLevelUpRequirements();
            SetBasicStats();

            GroundTile = gts;

            // Must be set before the first Update, because UpdateEffects and the ultimate rolls
            // call it.
            random = Utils.gameState.random;

            //parent is never null, it is now an object assigned to certain world state
            transform.parent = parent;
            // Uses the tile's Position as the local position under parent; position2d then caches
            // the resulting world position.
            transform.localPosition = new Vector3(gts.Position.x, gts.Position.y, 0f);

            position2d = new Vector2(transform.position.x, transform.position.y);

            // Links the tile back to this tower.
            gts.SetCurrentTower(this);

            // Support fractions are read here. They stay dormant until SetSupportBonus raises the
            // matching counter.
            BaseDamageSupportBonus = Utils.playerSave.GetSupportDamageBonus();
            BaseXPSupportBonus = Utils.playerSave.GetSupportXPBonus();
            BaseRangeSupportBonus = Utils.playerSave.GetSupportRangeBonus();

            // The XP skill fraction is picked by element family; a type outside these lists keeps
            // the previous value.
            if (Type == Utils.TowerType.IceBolt ||
                Type == Utils.TowerType.LongBolt ||
                Type == Utils.TowerType.FrostBolt)
            {
                XPSkillBonus = Utils.playerSave.GetIceXPModifier();
            }
            else if (Type == Utils.TowerType.Fire ||
                Type == Utils.TowerType.FireBomb ||
                Type == Utils.TowerType.Rapid)
            {
                XPSkillBonus = Utils.playerSave.GetFireXPModifier();
            }
            else if (Type == Utils.TowerType.Lightning ||
                Type == Utils.TowerType.Charging ||
                Type == Utils.TowerType.Branching)
            {
                XPSkillBonus = Utils.playerSave.GetLightningXPModifier();
            }
            else if (Type == Utils.TowerType.Earth ||
                Type == Utils.TowerType.Splash ||
                Type == Utils.TowerType.Concussion)
            {
                XPSkillBonus = Utils.playerSave.GetEarthXPModifier();
            }

            // Clears enemy lists, possibly left over from earlier placement, before new trigger
            // events arrive.
            PotentialEnemies.Clear();
            TargetEnemies.Clear();

            // A zero cooldown lets the tower fire on the first frame it has an aimed target.
            CoolDownCounter = 0f;

            // SetIdlePosition may move the centre and clear idleActive; the lines below set idle
            // mode again straight away.
            SetIdlePosition();

            //start pointing at the idle center
            TurretTransform.localEulerAngles = new Vector3(0f, 0f, idleRotationCenterPosition);

            // Idle mode starts already scanning with sweep progress 0.5, i.e. midway through the
            // sweep, so there is no initial return swing.
            idleRotationCounter = 0f;
            idleOffsetCounter = .5f;
            idleActive = true;
            idleScanning = true;
            rotatePositive = true;

            // Passing true sets the turret to 270 degrees; the idle sweep rewrites the angle from
            // the centre on its next frame.
            UpdateSprites(true);
        }

        public void Deactivate()
        {
            // Destroys the whole GameObject; the tower is not returned to a pool.
            Destroy(gameObject);
        }

        public bool IsActive()
        {
            // Reports the object's own active flag; the trigger handlers ignore enemies while it
            // is false.
            return gameObject.activeSelf;
        }

        public bool IsFrozen()
        {
            // True while a freeze is still counting down.
            return freezeCounter > 0f;
        }

        public void Upgrade(Utils.TowerType newType, int newLevel)
        {
            // Changes type and level in place. XP is not reset, so it is measured against the new
            // requirement.
            Type = newType;
            Level = newLevel;

            // This also hides the upgrade arrow, so the CheckForLevelUp below can show it again
            // and raise the event.
            SetLevelUpRequirements();
            SetBasicStats();

            // Passing false keeps the current turret angle across the upgrade.
            UpdateSprites(false);

            //this will ensure that tower arrow can upgrade if tower gains enough XP (and not show up again if can't upgrade)
            CheckForLevelUp();

            // The new level may change range, so the idle centre is recomputed.
            SetIdlePosition();
        }

        private void UpdateFireEffect(bool startNewEffect)
        {
            // Only IceBolt uses this effect: firing sets the counter to 1; later frames fade it at
            // 3 per scaled second, about a third of a second at normal speed.
            if (startNewEffect)
            {
                if (Type == Utils.TowerType.IceBolt)
                {
                    turretEffectCounter = 1f;
                    turretEffectSpeed = 3f;
                    turretEffectOffset = new Vector3(-2f, 0f, TurretSprite.transform.localPosition.z);
                    turretEffectColor = Color.white;
                }
            }
            else
            {
                if (Type == Utils.TowerType.IceBolt)
                {
                    if (turretEffectCounter > 0f)
                    {
                        turretEffectCounter -= Time.deltaTime * Utils.gameState.SpeedModifier * turretEffectSpeed;
                        if (turretEffectCounter < 0f)
                        {
                            turretEffectCounter = 0f;
                        }
                        turretEffectColor.a = turretEffectCounter;
                    }
                }
            }
        }

        public bool AddPowerCrystal()
        {
            // Returns false, and creates no second orb, when the tower already has a crystal.
            if (!hasPowerCrystal)
            {
                hasPowerCrystal = true;

                GameObject go = Instantiate(Prefab_AttachedPowerOrb);

                go.transform.parent = transform;
                go.transform.localPosition = Vector3.zero;

                powerOrbScript = go.GetComponent<TowerPowerOrbScript>();
                // Placement depends on whether the tower is basic or advanced; UpdateSprites
                // repeats this after upgrades.
                powerOrbScript.PositionPowerOrb(!Utils.IsBasicTowerType(Type));

                return true;
            }

            return false; //already has crystal
        }

        public void IncrementXP()
        {
            // No XP is earned until tower upgrades are unlocked in the player save.
            if (Utils.playerSave.Unlocked_TowerUpgrades)
            {
                // Base XP per shot: for example, a 1.5 s cooldown × 4.8 gives 7.2.
                double XPToAdd = CoolDownTime * XPPerSecond;

                //power crystal bonus
                if (hasPowerCrystal)
                {
                    // Dividing by the orb speed bonus cancels out the faster firing; for example,
                    // 7.2 with a bonus of 1.5 becomes 4.8 per shot.
                    XPToAdd = XPToAdd / Convert.ToDouble(Utils.playerSave.GetPowerOrbSpeedBonus());
                }

                //gain more XP for shooting a lot
                if (Type == Utils.TowerType.Fire ||
                    Type == Utils.TowerType.Rapid)
                {
                    XPToAdd *= 1.04;
                }
                else if (Type == Utils.TowerType.Lightning ||
                    Type == Utils.TowerType.Branching)
                {
                    XPToAdd *= 1.02;
                }
                //gain less xp for charging towers
                else if (Type == Utils.TowerType.Charging)
                {
                    // Charging towers earn half XP from regular shots, because they also earn XP
                    // from charged shots.
                    XPToAdd *= 0.5f;
                }

                //XP bonus
                XP += XPToAdd + XPToAdd * (XPSkillBonus + CurrentXPBonus + StackingBonusPercentage);

                // The total just added is the base plus the base times the sum of the skill,
                // support and stacking fractions. For example, 7.2 with 0.1 + 0.2 + 0 gives 9.36.
                CheckForLevelUp();
            }
        }

        public void IncrementChargingXP()
        {
            // Not gated by the upgrade unlock and not reduced by the orb: a fixed 10 × 4.8 × 0.5 =
            // 24 before fractions.
            double XPToAdd = ChargeCooldown * XPPerSecond * 0.5f;

            //XP bonus
            XP += XPToAdd + XPToAdd * (XPSkillBonus + CurrentXPBonus + StackingBonusPercentage);

            CheckForLevelUp();
        }

        public void GiveBonusXP(double xp)
        {
            // Bonus XP is added as given, with no multipliers.
            XP += xp;
            CheckForLevelUp();
        }

        public void CheckForLevelUp()
        {
            //if there is a next level to hit
            if (XPRequirement_NextLevel != -1 && XP >= XPRequirement_NextLevel)
            {
                //if the upgrade arrow is already showing, don't do anything
                if (!UpgradeArrow.IsActive())
                {
                    // The arrow's active state acts as a latch, so the event fires only on the
                    // hidden-to-shown change. With the test flag set, the arrow stays hidden and
                    // the event is raised on every check that meets the requirement.
                    if (!Utils.TestMode_TurnOffTowerUpgradeArrow)
                        UpgradeArrow.Activate();

                    if (TowerCanUpgrade != null)
                    {
                        TowerCanUpgrade(this);
                    }
                }
            }
        }

        public void SetLevelUpRequirements()
        {
            // Fills both requirement fields for the current type and level; -1 marks a requirement
            // that does not exist.
            Utils.GetXPLevelRequirement(Type, Level, out XPRequirement_PreviousLevel, out XPRequirement_NextLevel);

            // Hides the arrow so that the next qualifying CheckForLevelUp shows it again.
            UpgradeArrow.Deactivate();
        }

        public void SetSupportBonus(Utils.SupportType type)
        {
            // Counters let several support towers of one kind connect independently; the bonus
            // stays on until the last one is removed.
            switch (type)
            {
                case Utils.SupportType.Damage:
                    {
                        DamageSupportBonusCount++;
                        break;
                    }
                case Utils.SupportType.XP:
                    {
                        XPSupportBonusCount++;
                        break;
                    }
                case Utils.SupportType.Range:
                    {
                        RangeSupportBonusCount++;

                        // A range change takes effect at once: the collider is resized and the
                        // idle centre is re-aimed for the new reach.
                        RangeCollider.radius = ModifiedRange;
                        SetIdlePosition();
                        break;
                    }
                case Utils.SupportType.Gold:
                    {
                        GoldSupportBonusCount++;
                        break;
                    }
            }
        }

        public void RemoveSupportBonus(Utils.SupportType type)
        {
            // Must be paired with an earlier SetSupportBonus of the same type, so that each
            // counter returns to zero once all supporters are gone.
            switch (type)
            {
                case Utils.SupportType.Damage:
                    {
                        DamageSupportBonusCount--;
                        break;
                    }
                case Utils.SupportType.XP:
                    {
                        XPSupportBonusCount--;
                        break;
                    }
                case Utils.SupportType.Range:
                    {
                        RangeSupportBonusCount--;

                        // Shrinks the collider back and re-aims the idle centre for the shorter
                        // reach.
                        RangeCollider.radius = ModifiedRange;
                        SetIdlePosition();
                        break;
                    }
                case Utils.SupportType.Gold:
                    {
                        GoldSupportBonusCount--;
                        break;
                    }
            }
        }

        private void SetMeterParent(bool isOnTurret)
        {
            // On the turret, the meter turns with the aim; otherwise it sits on the coloured base.
            // Local rotation is zeroed so it lines up with its new parent.
            if (isOnTurret)
            {
                MeterSprite.transform.parent = TurretSprite.transform;
                MeterSprite.transform.localEulerAngles = new Vector3(0, 0, 0);
            }
            else
            {
                MeterSprite.transform.parent = ColorBaseSprite.gameObject.transform;
                MeterSprite.transform.localEulerAngles = new Vector3(0, 0, 0);
            }
        }

        private void UpdateSprites(bool resetTurretPosition)
        {
            // Shows only the sprites the type needs: every optional sprite is hidden and every
            // flash made transparent before the switch enables the ones this type uses.
            if (powerOrbScript != null)
            {
                powerOrbScript.PositionPowerOrb(!Utils.IsBasicTowerType(Type));
            }

            if (Utils.IsBasicTowerType(Type))
            {
                FreezeSprite.SetSprite("Effects_Tower_Freeze_Small");
                BaseSprite.SetSprite("Towers_Base-Small");
            }
            else
            {
                FreezeSprite.SetSprite("Effects_Tower_Freeze_Large");
                BaseSprite.SetSprite("Towers_Base-Large");
            }

            //null all sprite

            SetSprite(ChargeSprite, null);
            SetSprite(LightningSprite1, null);
            SetSprite(LightningSprite2, null);
            SetSprite(FlashSprite, null);
            SetSprite(BottomSprite, null);
            SetSprite(TopSprite, null);
            SetSprite(TurretSprite, null);
            SetSprite(TurretSpriteEffect1, null);
            SetSprite(TurretSpriteEffect2, null);

            // The cap is shown only for lightning-family towers.
            TopCapSprite.gameObject.SetActive(Utils.IsLightningTowerType(Type));

            // Flash colours are reset so that no flash carries over from the previous type.
            pulseColor = new Color(1f, 1f, 1f, 0f);

            flashColorLightning = new Color(1f, 1f, 1f, 0f);
            FlashSprite.color = flashColorLightning;

            flashColorTurret1 = new Color(1f, 1f, 1f, 0f);
            TurretSpriteEffect1.color = flashColorTurret1;
            flashColorTurret2 = new Color(1f, 1f, 1f, 0f);
            TurretSpriteEffect2.color = flashColorTurret2;

            // Turret types put the spawn point under the turret at a +x offset, so projectiles
            // leave the muzzle at any rotation; lightning types spawn at the tower centre.
            switch (Type)
            {
                case Utils.TowerType.IceBolt:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Ice-Small");
                    SetSprite(TurretSprite, "Towers_IceBolt-Turret");
                    SetSprite(TurretSpriteEffect1, "Towers_IceBolt-Turret-Effect");
                    SetSprite(MeterSprite, "Towers_IceBolt-Meter-" + Level.ToString());
                    SetMeterParent(true);

                    ProjectileSpawnPoint.transform.parent = TurretTransform.transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(25f, 0f, 0f);
                    break;
                }

                case Utils.TowerType.FrostBolt:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Ice-Large");
                    SetSprite(TurretSprite, "Towers_FrostBolt-Turret");
                    SetSprite(TurretSpriteEffect1, "Towers_FrostBolt-Turret-Effect");
                    SetSprite(MeterSprite, "Towers_FrostBolt-Meter-" + Level.ToString());
                    SetMeterParent(true);

                    ProjectileSpawnPoint.transform.parent = TurretTransform.transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(25f, 0f, 0f);
                    break;
                }

                case Utils.TowerType.LongBolt:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Ice-Large");
                    SetSprite(TurretSprite, "Towers_LongBolt-Turret");
                    SetSprite(TurretSpriteEffect1, "Towers_LongBolt-Turret-Effect");
                    SetSprite(MeterSprite, "Towers_LongBolt-Meter-" + Level.ToString());
                    SetMeterParent(true);

                    ProjectileSpawnPoint.transform.parent = TurretTransform.transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(25f, 0f, 0f);
                    break;
                }

                case Utils.TowerType.Fire:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Fire-Small");
                    SetSprite(TurretSprite, "Towers_Fire-Turret");
                    SetSprite(TurretSpriteEffect1, "Towers_Fire-Turret-Effect");
                    SetSprite(MeterSprite, "Towers_Fire-Meter-" + Level.ToString());
                    SetMeterParent(true);

                    ProjectileSpawnPoint.transform.parent = TurretTransform.transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(45f, 0f, 0f);
                    break;
                }

                case Utils.TowerType.Rapid:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Fire-Large");
                    SetSprite(TurretSprite, "Towers_Rapid-Turret");
                    SetSprite(TurretSpriteEffect1, "Towers_Rapid-Turret-Effect1");
                    SetSprite(TurretSpriteEffect2, "Towers_Rapid-Turret-Effect2");
                    SetSprite(MeterSprite, "Towers_Rapid-Meter-" + Level.ToString());
                    SetMeterParent(true);

                    ProjectileSpawnPoint.transform.parent = TurretTransform.transform;
                    // Rapid starts at the lower barrel; each shot then switches to the other side.
                    ProjectileSpawnPoint.localPosition = new Vector3(50f, -10f, 0f);
                    break;
                }

                case Utils.TowerType.FireBomb:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Fire-Large");
                    SetSprite(TurretSprite, "Towers_FireBomb-Turret");
                    SetSprite(TurretSpriteEffect1, "Towers_FireBomb-Turret-Effect");
                    SetSprite(MeterSprite, "Towers_FireBomb-Meter-" + Level.ToString());
                    SetMeterParent(true);

                    ProjectileSpawnPoint.transform.parent = TurretTransform.transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(45f, 0f, 0f);
                    break;
                }

                case Utils.TowerType.Lightning:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Lightning-Small");
                    SetSprite(FlashSprite, "Towers_Lightning-Middle-Effect");
                    SetSprite(BottomSprite, "Towers_Lightning-Bottom");
                    SetSprite(LightningSprite1, "Towers_Lightning-Bottom-Effect");
                    SetSprite(LightningSprite2, "Towers_Lightning-Bottom-Effect");
                    SetSprite(TopSprite, "Towers_Lightning-Top");
                    SetSprite(MeterSprite, "Towers_Lightning-Meter-" + Level.ToString());
                    SetMeterParent(false);

                    // The lightning pulse starts with sprite 1 fully visible and sprite 2
                    // transparent; UpdateEffects alternates between them from there.
                    pulseColor = new Color(1f, 1f, 1f, 1f);
                    LightningSprite1.color = pulseColor;
                    LightningSprite2.color = new Color(1f, 1f, 1f, 0f);

                    ProjectileSpawnPoint.transform.parent = transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(0f, 0f, 0f);
                    break;
                }

                case Utils.TowerType.Branching:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Lightning-Large");
                    SetSprite(FlashSprite, "Towers_Branching-Middle-Effect");
                    SetSprite(BottomSprite, "Towers_Branching-Bottom");
                    SetSprite(LightningSprite1, "Towers_Branching-Bottom-Effect");
                    SetSprite(LightningSprite2, "Towers_Branching-Bottom-Effect");
                    SetSprite(TopSprite, "Towers_Branching-Top");
                    SetSprite(MeterSprite, "Towers_Branching-Meter-" + Level.ToString());
                    SetMeterParent(false);

                    pulseColor = new Color(1f, 1f, 1f, 1f);
                    LightningSprite1.color = pulseColor;
                    LightningSprite2.color = new Color(1f, 1f, 1f, 0f);

                    ProjectileSpawnPoint.transform.parent = transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(0f, 0f, 0f);
                    break;
                }

                case Utils.TowerType.Charging:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Lightning-Large");
                    SetSprite(ChargeSprite, "Towers_Charging-Middle");
                    SetSprite(FlashSprite, "Towers_Charging-Middle-Effect");
                    SetSprite(BottomSprite, "Towers_Charging-Bottom");
                    SetSprite(LightningSprite1, "Towers_Charging-Bottom-Effect");
                    SetSprite(LightningSprite2, "Towers_Charging-Bottom-Effect");
                    SetSprite(TopSprite, "Towers_Charging-Top");
                    SetSprite(MeterSprite, "Towers_Charging-Meter-" + Level.ToString());
                    SetMeterParent(false);

                    pulseColor = new Color(1f, 1f, 1f, 1f);
                    LightningSprite1.color = pulseColor;
                    LightningSprite2.color = new Color(1f, 1f, 1f, 0f);

                    ProjectileSpawnPoint.transform.parent = transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(0f, 0f, 0f);
                    break;
                }

                case Utils.TowerType.Earth:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Earth-Small");
                    SetSprite(BottomSprite, "Towers_Earth-Bottom");
                    SetSprite(TurretSprite, "Towers_Earth-Turret");
                    SetSprite(TurretSpriteEffect1, "Towers_Earth-Turret-Effect");
                    SetSprite(MeterSprite, "Towers_Earth-Meter-" + Level.ToString());
                    SetMeterParent(true);

                    ProjectileSpawnPoint.transform.parent = TurretTransform.transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(45f, 0f, 0f);
                    break;
                }

                case Utils.TowerType.Splash:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Earth-Large");
                    SetSprite(BottomSprite, "Towers_Splash-Bottom");
                    SetSprite(TurretSprite, "Towers_Splash-Turret");
                    SetSprite(TurretSpriteEffect1, "Towers_Splash-Turret-Effect");
                    SetSprite(MeterSprite, "Towers_Splash-Meter-" + Level.ToString());
                    SetMeterParent(true);

                    ProjectileSpawnPoint.transform.parent = TurretTransform.transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(45f, 0f, 0f);
                    break;
                }

                case Utils.TowerType.Concussion:
                {
                    SetSprite(ColorBaseSprite, "Towers_Base-Earth-Large");
                    SetSprite(BottomSprite, "Towers_Concussion-Bottom");
                    SetSprite(TurretSprite, "Towers_Concussion-Turret");
                    SetSprite(TurretSpriteEffect1, "Towers_Concussion-Turret-Effect");
                    SetSprite(MeterSprite, "Towers_Concussion-Meter-" + Level.ToString());
                    SetMeterParent(true);

                    ProjectileSpawnPoint.transform.parent = TurretTransform.transform;
                    ProjectileSpawnPoint.localPosition = new Vector3(45f, 0f, 0f);
                    break;
                }
            }

            // Only a fresh placement resets the turret to 270 degrees; an upgrade keeps the
            // current aim.
            if (resetTurretPosition)
            {
                //start "pointing up"
                TurretTransform.localEulerAngles = new Vector3(0f, 0f, 270f);
            }
        }

        private void SetSprite(tk2dSprite sprite, string spriteName)
        {
            // A null or empty name hides the sprite's object instead of changing its sprite.
            if (spriteName != null && spriteName != string.Empty)
            {
                sprite.SetSprite(spriteName);
                sprite.gameObject.SetActive(true);
            }
            else
            {
                sprite.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Fades each type's flash and animates lightning parts; fade rates differ by type and by
        /// the game's speed settings.
        /// </summary>
        private void UpdateEffects()
        {
            //lightning towers
            if (Utils.IsLightningTowerType(Type))
            {
                //flash
                if (flashColorLightning.a > 0f)
                {
                    // The lightning flash fades in real time, not scaled by game speed.
                    flashColorLightning.a -= Time.deltaTime * (Type == Utils.TowerType.Rapid ? 6f : 3f);
                    FlashSprite.color = flashColorLightning;
                }

                //pulse
                pulseColor.a -= Time.deltaTime;
                // Whichever sprite is visible carries the pulse alpha. When the alpha drops to
                // 0.2, the other sprite takes over at full alpha with a random rotation of 1 to
                // 358 degrees, roughly every 0.8 s.
                if (LightningSprite1.color.a > .2f)
                {
                    if (pulseColor.a <= .2f)
                    {
                        pulseColor.a = 1f;

                        LightningSprite1.color = new Color(1f, 1f, 1f, 0);
                        LightningSprite2.color = pulseColor;
                        LightningSprite2.transform.localEulerAngles = new Vector3(0, 0, random.Next(1, 359));
                    }
                    else
                    {
                        LightningSprite1.color = pulseColor;
                    }
                }
                else
                {
                    if (pulseColor.a <= .2f)
                    {
                        pulseColor.a = 1f;

                        LightningSprite2.color = new Color(1f, 1f, 1f, 0);
                        LightningSprite1.color = pulseColor;
                        LightningSprite1.transform.localEulerAngles = new Vector3(0, 0, random.Next(1, 359));
                    }
                    else
                    {
                        LightningSprite2.color = pulseColor;
                    }
                }

                if (Type == Utils.TowerType.Lightning)
                {
                    // Bottom spin in degrees per scaled second: Lightning 40, Branching 30,
                    // Charging 60, each 1.5 times faster with an orb.
                    BottomSprite.transform.Rotate(0f, 0f, Time.deltaTime * (hasPowerCrystal ? -60f : -40f) * Utils.gameState.SpeedModifier);
                }
                else if (Type == Utils.TowerType.Branching)
                {
                    BottomSprite.transform.Rotate(0f, 0f, Time.deltaTime * (hasPowerCrystal ? -45f : -30f) * Utils.gameState.SpeedModifier);
                }
                else if (Type == Utils.TowerType.Charging)
                {
                    BottomSprite.transform.Rotate(0f, 0f, Time.deltaTime * (hasPowerCrystal ? -90f : -60f) * Utils.gameState.SpeedModifier);

                    // Scale is 0.3 + 0.7 × charge ratio; for example, a counter of 5 out of 10
                    // gives 0.65.
                    ChargeSprite.transform.localScale = new Vector3(ChargeCooldownCounter / ChargeCooldown * .7f + .3f, ChargeCooldownCounter / ChargeCooldown * .7f + .3f, 1f);
                }
            }
            else if (Utils.IsIceTowerType(Type))
            {
                if (flashColorTurret1.a > 0f)
                {
                    // Ice flash fade doubles in speed mode, and this uses the speedMode flag
                    // instead of SpeedModifier.
                    flashColorTurret1.a -= Time.deltaTime * (Utils.gameState.speedMode ? 4f : 2f);
                    TurretSpriteEffect1.color = flashColorTurret1;
                }
            }
            else if (Type == Utils.TowerType.Fire)
            {
                if (flashColorTurret1.a > 0f)
                {
                    flashColorTurret1.a -= Time.deltaTime * Utils.gameState.SpeedModifier;
                    TurretSpriteEffect1.color = flashColorTurret1;
                }
            }
            else if (Type == Utils.TowerType.Rapid)
            {
                if (flashColorTurret1.a > 0f)
                {
                    flashColorTurret1.a -= Time.deltaTime * Utils.gameState.SpeedModifier;
                    TurretSpriteEffect1.color = flashColorTurret1;
                }
                if (flashColorTurret2.a > 0f)
                {
                    flashColorTurret2.a -= Time.deltaTime * Utils.gameState.SpeedModifier;
                    TurretSpriteEffect2.color = flashColorTurret2;
                }
            }
            else if (Type == Utils.TowerType.FireBomb)
            {
                if (flashColorTurret1.a > 0f)
                {
                    // FireBomb's flash fades slowly, at 0.4 per scaled second.
                    flashColorTurret1.a -= Time.deltaTime * .4f * Utils.gameState.SpeedModifier;
                    TurretSpriteEffect1.color = flashColorTurret1;
                }
            }
            else if (Utils.IsEarthTowerType(Type))
            {
                if (flashColorTurret1.a > 0f)
                {
                    // Earth flash fades at 1 per second, or 2 in speed mode.
                    flashColorTurret1.a -= Time.deltaTime * (Utils.gameState.speedMode ? 2f : 1f);
                    TurretSpriteEffect1.color = flashColorTurret1;
                }
            }
        }

        private void UpdateTurret()
        {
            // Towers without an active turret are treated as already aimed, so Update can fire at
            // once.
            if (!TurretSprite.gameObject.activeSelf)
            {
                pointingAtTarget = true;
                return;
            }

            pointingAtTarget = false;

            if (TargetEnemies.Count > 0)
            {
                // If the first target has been destroyed, the list is cleared and the turret falls
                // back to idle movement.
                if (TargetEnemies[0] == null)
                {
                    TargetEnemies.Clear();
                }
            }

            if (TargetEnemies.Count > 0)
            {
                // Angle from the tower to the first target in degrees, mapped into [0, 360) by
                // FixAngle.
                targetAngle = FixAngle(Mathf.Atan2(TargetEnemies[0].transform.localPosition.y - transform.localPosition.y, TargetEnemies[0].transform.localPosition.x - transform.localPosition.x) * 180f / Mathf.PI);
                // Picks the shorter way round: turret 350 and target 10 give 10 + 360 - 350 = 20,
                // so it turns positive; turret 10 and target 350 give 340, so it turns negative.
                rotatePositive =
                    targetAngle + ((targetAngle < TurretTransform.localEulerAngles.z) ? 360f : 0f) - TurretTransform.localEulerAngles.z <= 180f ? true : false;

                // The aim turns at 120 degrees per scaled second, or 180 with an orb.
                rotationAmount = Time.deltaTime * Utils.gameState.SpeedModifier * (hasPowerCrystal ? 180f : 120f);
                // If the gap is at least one step, the turret rotates one step; otherwise it snaps
                // to the target, which is the only place pointingAtTarget becomes true.
                if (Mathf.Abs(TurretTransform.localEulerAngles.z - targetAngle) >= rotationAmount)
                {
                    TurretTransform.localEulerAngles = new Vector3(0f, 0f, TurretTransform.localEulerAngles.z + rotationAmount * (rotatePositive ? 1f : -1f));
                }
                else
                {
                    TurretTransform.localEulerAngles = new Vector3(0f, 0f, targetAngle);
                    pointingAtTarget = true;
                }
            }
            else
            {
                //idle turret movement
                if (idleRotationCounter <= 0f)
                {
                    // Starting idle: the turret swings back toward the centre the short way, and
                    // its stop point is set 12 degrees past the centre in that direction. For
                    // example, turret 200 and centre 270 give a positive turn stopping at 282.
                    if (!idleActive)
                    {
                        idleActive = true;
                        idleScanning = false;
                        idleOffsetCounter = 0f;

                        //start rotating back to center
                        targetAngle = idleRotationCenterPosition + ((idleRotationCenterPosition < TurretTransform.localEulerAngles.z) ? 360f : 0f);
                        rotatePositive =
                            targetAngle - TurretTransform.localEulerAngles.z <= 180f ? true : false;

                        idleRotationCenterPositionAdjusted = FixAngle(idleRotationCenterPosition + (rotatePositive ? idleOffsetAmount : -idleOffsetAmount));
                    }

                    if (!idleScanning)
                    {
                        // The return swing is slower than aiming: 30 degrees per second, or 45
                        // with an orb.
                        rotationAmount = Time.deltaTime * Utils.gameState.SpeedModifier * (hasPowerCrystal ? 45f : 30f);
                        if (Mathf.Abs(TurretTransform.localEulerAngles.z - idleRotationCenterPositionAdjusted) >= rotationAmount)
                        {
                            TurretTransform.localEulerAngles = new Vector3(0f, 0f, TurretTransform.localEulerAngles.z + rotationAmount * (rotatePositive ? 1f : -1f));
                        }
                        else
                        {
                            // At the stop point the direction flips, so the sweep starts from this
                            // edge back across the centre.
                            TurretTransform.localEulerAngles = new Vector3(0f, 0f, idleRotationCenterPositionAdjusted);

                            rotatePositive = !rotatePositive;
                            idleScanning = true;
                        }
                    }
                    else
                    {
                        // One sweep takes 4 scaled seconds, or about 1.8 with an orb; then the
                        // direction flips.
                        idleOffsetCounter += Time.deltaTime * Utils.gameState.SpeedModifier * (hasPowerCrystal ? .55f : .25f);
                        if (idleOffsetCounter >= 1f)
                        {
                            idleOffsetCounter = 0f;
                            rotatePositive = !rotatePositive;
                        }

                        if (rotatePositive)
                        {
                            // Hermite easing moves the angle from centre - 12 to centre + 12 as
                            // the counter goes from 0 to 1; the else branch sweeps the other way.
                            TurretTransform.localEulerAngles = new Vector3(0f, 0f, idleRotationCenterPosition + Mathfx.Hermite(-idleOffsetAmount, idleOffsetAmount, idleOffsetCounter));
                        }
                        else
                        {
                            TurretTransform.localEulerAngles = new Vector3(0f, 0f, idleRotationCenterPosition + Mathfx.Hermite(idleOffsetAmount, -idleOffsetAmount, idleOffsetCounter));
                        }
                    }
                }
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // Adds enemy-tagged colliders once each; a missing EnemyScript gives a null entry that
            // the target scans later remove.
            if (IsActive())
            {
                if (other.gameObject.tag == "Enemy")
                {
                    EnemyScript es = other.gameObject.GetComponent<EnemyScript>();

                    if (!PotentialEnemies.Contains(es))
                    {
                        PotentialEnemies.Add(es);
                    }
                }
            }
        }

        void OnTriggerExit2D(Collider2D other)
        {
            if (IsActive())
            {
                if (other.gameObject.tag == "Enemy")
                {
                    // Removing the enemy from both lists stops the turret aiming at an enemy that
                    // has left range.
                    EnemyScript es = other.gameObject.GetComponent<EnemyScript>();

                    TargetEnemies.Remove(es);
                    PotentialEnemies.Remove(es);
                }
            }
        }

        public void SetIdlePosition()
        {
            // Scans the path from its last tile backward and aims the idle centre at the first
            // tile found within range. Before the first wave, with no path, or with no tile in
            // range, it points down (270). Nothing happens without a game state.
            if (Utils.gameState != null)
            {
                if (Utils.gameState.WaveNumber > 0 && Utils.gameState.Path != null && Utils.gameState.Path.Count > 0)
                {
                    for (int i = Utils.gameState.Path.Count - 1; i >= 0; i--)
                    {
                        if (CheckPathIntersection(new Vector2(Utils.gameState.Path[i].transform.position.x, Utils.gameState.Path[i].transform.position.y),
                            Utils.gameState.Path[i].DugNorth, Utils.gameState.Path[i].DugEast, Utils.gameState.Path[i].DugSouth, Utils.gameState.Path[i].DugWest))
                        {
                            // Offset from this tower to the tile in local coordinates, turned into
                            // an angle by Atan2.
                            float x = Utils.gameState.Path[i].Position.x - transform.localPosition.x;
                            float y = Utils.gameState.Path[i].Position.y - transform.localPosition.y;

                            SetNewIdleCenterPosition(Mathf.Atan2(y, x) * 180f / Mathf.PI);
                            return;
                        }
                    }
                }

                //default to down
                SetNewIdleCenterPosition(270f);
            }
        }

        private bool CheckPathIntersection(Vector2 center, bool dugNorth, bool dugEast, bool dugSouth, bool dugWest)
        {
            // A tile counts as in range if its centre, or a sample point on an open side, is
            // within ModifiedRange. For example, tower (0,0), range 60, tile (70,0) dug west: the
            // centre at 70 fails, but (20,15) lies about 25 away and passes.
            if (Vector2.Distance(position2d, center) <= ModifiedRange)
            {
                return true;
            }

            // Each open side adds two points 50 units out and 15 to either side of the axis.
            if (dugNorth)
            {
                if (Vector2.Distance(position2d, center + new Vector2(15f, 50f)) <= ModifiedRange ||
                    Vector2.Distance(position2d, center + new Vector2(-15f, 50f)) <= ModifiedRange)
                {
                    return true;
                }
            }


            if (dugEast)
            {
                if (Vector2.Distance(position2d, center + new Vector2(50f, 15f)) <= ModifiedRange ||
                    Vector2.Distance(position2d, center + new Vector2(50f, -15f)) <= ModifiedRange)
                {
                    return true;
                }
            }


            if (dugSouth)
            {
                if (Vector2.Distance(position2d, center + new Vector2(15f, -50f)) <= ModifiedRange ||
                    Vector2.Distance(position2d, center + new Vector2(-15f, -50f)) <= ModifiedRange)
                {
                    return true;
                }
            }

            if (dugWest)
            {
                if (Vector2.Distance(position2d, center + new Vector2(-50f, 15f)) <= ModifiedRange ||
                    Vector2.Distance(position2d, center + new Vector2(-50f, -15f)) <= ModifiedRange)
                {
                    return true;
                }
            }

            // Straight-through tiles also test two points 15 units either side of the centre,
            // across the passage.
            if (dugNorth && dugSouth)
            {
                if (Vector2.Distance(position2d, center + new Vector2(15f, 0f)) <= ModifiedRange ||
                    Vector2.Distance(position2d, center + new Vector2(-15f, 0f)) <= ModifiedRange)
                {
                    return true;
                }
            }
            else if (dugEast && dugWest)
            {
                if (Vector2.Distance(position2d, center + new Vector2(0f, 15f)) <= ModifiedRange ||
                    Vector2.Distance(position2d, center + new Vector2(0f, -15f)) <= ModifiedRange)
                {
                    return true;
                }
            }

            return false;
        }

        private float FixAngle(float angle)
        {
            // Wraps by one turn only, which covers Atan2 results and the centre plus or minus 12;
            // for example, -90 gives 270 and 372 gives 12.
            if (angle >= 360f)
            {
                return angle - 360f;
            }
            else if (angle < 0f)
            {
                return angle + 360f;
            }
            return angle;
        }

        private void SetNewIdleCenterPosition(float angle)
        {
            // Only a real change clears idleActive, so the turret swings to the new centre; the
            // same angle leaves a running scan untouched.
            angle = FixAngle(angle);

            if (angle != idleRotationCenterPosition)
            {
                idleRotationCenterPosition = angle;
                idleActive = false;

            }
        }

        public void ShowPowerOrbSelection(bool show)
        {
            // Shows or hides the marker this tower uses during power-orb selection.
            PowerOrbSelection.SetActive(show);
        }

        public bool HasAllSupportTypesConnected()
        {
            // True only when every one of the four support kinds has at least one connected
            // supporter.
            return DamageSupportBonusCount > 0 && RangeSupportBonusCount > 0 && XPSupportBonusCount > 0 && GoldSupportBonusCount > 0;
        }
    }
}
