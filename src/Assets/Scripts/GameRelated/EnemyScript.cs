/*
 * Drives one enemy each frame: it moves the enemy along its path or around an arc, counts down its
 * status effects, and runs timed abilities chosen by enemy type, such as spawning, speeding up
 * other enemies, freezing towers or destroying towers. All per-enemy state lives in the EnemyData
 * passed to Activate, and Update does nothing until Activate has set it or while the game is
 * paused. Hit is the entry point for damage: it applies modifiers, immunities and armour, moves
 * bosses to their next phase, updates the health bar, and either deactivates the enemy on death or
 * passes the projectile on to SetEffects. Game-wide values come from Utils.gameState and
 * Utils.playerSave. Kills, escapes, spawns and tower effects are handed to the owner through
 * events.
 */
using Dig.Common;
using System;
using System.Collections;
using UnityEngine;
using Utils = Dig.Common.Utils;

namespace Dig
{
    /// <summary>
    /// Expects every serialized sprite, animator, transform and prefab reference to be assigned,
    /// because Awake, Activate and Update use them without null checks.
    /// </summary>
    public class EnemyScript : MonoBehaviour
    {
        /// <summary>
        /// Trail prefabs instantiated by Activate only for IceBolt enemies: level 1 uses the first
        /// and every other level uses the second.
        /// </summary>
        public GameObject Prefab_IceBoltTrail1;
        public GameObject Prefab_IceBoltTrail2;
        /// <summary>
        /// Instantiated under the enemy sprite in Hit when a level 1 or level 2 Destroyer first
        /// drops to two thirds of its health.
        /// </summary>
        public GameObject Prefab_ArmourDrop;

        public tk2dSpriteAnimator EnemyAnimation;
        public tk2dSprite EnemySprite;
        public tk2dSprite ShadowSprite;
        /// <summary>
        /// Null until Activate runs, and Update skips all its work while it is null. The other
        /// public methods read it without checking, so they are only valid after Activate.
        /// </summary>
        public EnemyData Data;
        public tk2dSprite HealthBarBackground;
        public tk2dClippedSprite HealthBar;
        public Transform EffectScale;
        public tk2dSprite FreezeSprite;
        public tk2dSprite ShieldSprite;
        public tk2dSprite IgniteSprite;
        public tk2dSprite SlowSprite;
        public tk2dSprite AcidSprite;
        public tk2dSprite StunSprite;

        /// <summary>
        /// EnemyKilled, SpawnEnemy, FreezeTower and DestroyTower are invoked without a null check,
        /// so the owner must subscribe to them before the enemy can die or use those abilities.
        /// EnemyEscaped and EnemyArmorDropped are checked for null before they are raised.
        /// </summary>
        public event EnemyKilledEventHandler EnemyKilled;
        public event EnemyEscapedEventHandler EnemyEscaped;
        public event EnemyArmorDroppedEventHandler EnemyArmorDropped;
        public event SpawnEnemyEventHandler SpawnEnemy;
        public event FreezeTowerEventHandler FreezeTower;
        public event DestroyTowerEventHandler DestroyTower;

        /// <summary>
        /// Created in Activate only for IceBolt enemies and stays null for every other type, which
        /// is why Update checks it before changing its time.
        /// </summary>
        private TrailRenderer EnemyTrail;
        /// <summary>
        /// Shown while SpeedUpDuration is positive; SpeedUp and SetEffects turn it on and
        /// UpdateEffects turns it off.
        /// </summary>
        public TrailRenderer EnemySpeedTrail;

        private GrowInScript enemyGrowScript;
        private GrowInScript shieldGrowScript;

        /// <summary>
        /// Rises by modifiedDeltaTime / 1.4 per frame and wraps at 2, so a full cycle takes 2.8
        /// seconds of game-speed time.
        /// </summary>
        private float trailCounter = 0;
        /// <summary>
        /// Movement multiplier for sticky enemies, read once in Start, so a later change to the
        /// save does not affect an enemy that already exists.
        /// </summary>
        private double StickyMovementSpeed;

        /// <summary>
        /// Frame time multiplied by the game speed modifier, refreshed at the top of each unpaused
        /// Update and used by every ability counter and rotation step.
        /// </summary>
        private float modifiedDeltaTime;
        /// <summary>
        /// Lock object held for the whole of Hit.
        /// </summary>
        private object thisLock = new object();

        /// <summary>
        /// The eight sprites whose alpha is lowered together while the enemy approaches its exit
        /// (see Move). Awake fills it.
        /// </summary>
        private tk2dSprite[] FadeSpriteList = new tk2dSprite[8];
        /// <summary>
        /// When true, UpdateEffects darkens the enemy sprite's RGB each frame until all three
        /// channels reach 0, and then clears the flag. SetEffectColor sets it when no effect tint
        /// applies.
        /// </summary>
        private bool fadeColor = false;

        /// <summary>
        /// Local position for distance checks between enemies; Position_World2D gives world X/Y for
        /// event arguments.
        /// </summary>
        public Vector3 Position { get { return transform.localPosition; } }
        public Vector2 Position_World2D { get { return new Vector2(transform.position.x, transform.position.y); } }

        void Awake()
        {
            // ShieldSprite must carry a GrowInScript, because ActivateShield and the shield-expiry
            // code call it directly.
            this.enemyGrowScript = this.GetComponent<GrowInScript>();
            this.shieldGrowScript = this.ShieldSprite.GetComponent<GrowInScript>();

            this.FadeSpriteList[0] = this.FreezeSprite;
            this.FadeSpriteList[1] = this.ShieldSprite;
            this.FadeSpriteList[2] = this.IgniteSprite;
            this.FadeSpriteList[3] = this.SlowSprite;
            this.FadeSpriteList[4] = this.AcidSprite;
            this.FadeSpriteList[5] = this.StunSprite;
            this.FadeSpriteList[6] = this.EnemySprite;
            this.FadeSpriteList[7] = this.ShadowSprite;
        }

        void Start()
        {
            // Start runs after Awake and before the first Update, so the sticky multiplier is
            // ready before any movement is computed.
            this.StickyMovementSpeed = Utils.playerSave.GetStickySlowdownAmount();
        }

        void Update()
        {
            // Returning here freezes every timer, movement and effect while the game is paused.
            if (Utils.gameState.Paused)
            {
                return;
            }

            if (this.Data != null)
            {
                // Recomputed every frame so that changes to the game speed take effect at once.
                this.modifiedDeltaTime = Time.deltaTime * Utils.gameState.SpeedModifier;

                // Effects are counted down before speed is worked out, so a slow or freeze that
                // runs out this frame no longer holds the enemy back this frame.
                this.UpdateEffects();

                // Taunt enemies re-apply a 0.25 second shield to nearby enemies every frame, so
                // the shield lasts for as long as an enemy stays in range plus a quarter second
                // after it leaves.
                if (this.Data.Type == Utils.EnemyType.Taunt)
                {
                    this.ShieldEnemies();
                }

                // Begins as the game speed and is multiplied by each movement effect; the result
                // scales both distance and animation rate.
                double speedModifier = Utils.gameState.SpeedModifier;

                // Freeze or stun takes priority over all other effects and stops movement
                // completely.
                if (this.Data.FreezeDuration > 0 || this.Data.StunDuration > 0)
                {
                    speedModifier = 0;
                }
                else
                {
                    // While sticky, slows count at half strength on top of the sticky multiplier:
                    // with StickyMovementSpeed 0.5 and SlowDown 0.4 the factor is 0.5 × (1 − 0.2)
                    // = 0.4. Without sticky the same slow gives 0.6. Only the strong slow is used
                    // when both slows are active.
                    if (this.Data.StickyDuration > 0)
                    {
                        speedModifier *= this.StickyMovementSpeed;
                        if (this.Data.SlowDownStrong > 0)
                        {
                            speedModifier *= 1 - this.Data.SlowDownStrong / 2;
                        }
                        else if (this.Data.SlowDown > 0)
                        {
                            speedModifier *= 1 - this.Data.SlowDown / 2;
                        }
                    }
                    else if (this.Data.SlowDownStrong > 0)
                    {
                        speedModifier *= 1 - this.Data.SlowDownStrong;
                    }
                    else if (this.Data.SlowDown > 0)
                    {
                        speedModifier *= 1 - this.Data.SlowDown;
                    }

                    // Speed-up is applied after the slows: a 0.6 slow factor becomes 0.6 × 1.4 =
                    // 0.84.
                    if (this.Data.SpeedUpDuration > 0)
                    {
                        speedModifier *= 1.40;
                    }
                }

                // GhostCounter measures the translucent phase that Hit starts. When it ends, alpha
                // returns to 1 and a 0.5 second cooldown begins, and Hit cannot start a new phase
                // until both counters are 0.
                if (this.Data.GhostCounter > 0)
                {
                    this.Data.GhostCounter -= this.modifiedDeltaTime;
                    if (this.Data.GhostCounter <= 0)
                    {
                        this.Data.GhostCounter = 0;
                        this.Data.GhostCooldownCounter = 0.5f;
                        this.EnemySprite.color = new Color(this.EnemySprite.color.r, this.EnemySprite.color.g, this.EnemySprite.color.b, 1f);
                    }
                }
                else if (this.Data.GhostCooldownCounter > 0)
                {
                    this.Data.GhostCooldownCounter -= this.modifiedDeltaTime;
                    if (this.Data.GhostCooldownCounter <= 0)
                    {
                        this.Data.GhostCooldownCounter = 0;
                    }
                }

                // Uses the raw Time.deltaTime because speedModifier already includes the game
                // speed; using modifiedDeltaTime here would apply the game speed twice.
                double distanceToMove = speedModifier * Time.deltaTime * this.Data.Speed;

                // Animation rate follows movement speed: 15 fps at normal speed, and 0 while
                // frozen or stunned.
                this.EnemyAnimation.ClipFps = 15f * (float)speedModifier;

                // Destroyers never animate below 15 fps, even when slowed.
                if (this.Data.Type == Utils.EnemyType.Destroyer && this.EnemyAnimation.ClipFps < 15f)
                {
                    this.EnemyAnimation.ClipFps = 15f;
                }
                else if (this.Data.Type == Utils.EnemyType.Ogre)
                {
                    // Ogres speed up as they lose health. At 100 of 400 health the factor is 1 +
                    // 300/400 = 1.75, so they move and animate 75% faster. At full health the
                    // factor is 1.
                    double changeAmount = 1d + (this.Data.MaxHealth - this.Data.Health) / this.Data.MaxHealth;

                    this.EnemyAnimation.ClipFps = (float)(this.EnemyAnimation.ClipFps * changeAmount);
                    distanceToMove *= changeAmount;
                }

                // Both movement methods only update Data.CurrentLocation; the transform is synced
                // from it on the next line.
                if (this.Data.MovingInCircle)
                {
                    this.MoveCircular((float)distanceToMove);
                }
                else
                {
                    this.Move((float)distanceToMove);
                }

                // This runs even when Move has just deactivated an escaping enemy this frame.
                transform.localPosition = this.Data.CurrentLocation;

                // Turning only happens while the enemy moves. It turns at RotationSpeed degrees
                // per second of game time and is clamped so it stops exactly on the target. Raw
                // degree values are compared, so it turns through their numeric difference.
                if (distanceToMove > 0)
                {
                    if (this.Data.CurrentAngle != this.Data.CurrentAngleDestination)
                    {
                        if (this.Data.CurrentAngle < this.Data.CurrentAngleDestination)
                        {
                            this.Data.CurrentAngle += this.Data.RotationSpeed * this.modifiedDeltaTime;
                            if (this.Data.CurrentAngle > this.Data.CurrentAngleDestination)
                            {
                                this.Data.CurrentAngle = this.Data.CurrentAngleDestination;
                            }
                        }
                        else
                        {
                            this.Data.CurrentAngle -= this.Data.RotationSpeed * this.modifiedDeltaTime;
                            if (this.Data.CurrentAngle < this.Data.CurrentAngleDestination)
                            {
                                this.Data.CurrentAngle = this.Data.CurrentAngleDestination;
                            }
                        }
                    }

                    this.EnemySprite.transform.localEulerAngles = new Vector3(0, 0, this.Data.CurrentAngle);
                    this.ShadowSprite.transform.localEulerAngles = new Vector3(0, 0, this.Data.CurrentAngle);
                }

                // Wraps by subtracting 2 rather than resetting, so extra time carries over: 1.9 +
                // 0.2 = 2.1 becomes 0.1.
                this.trailCounter += this.modifiedDeltaTime / 1.4f;
                if (this.trailCounter >= 2f)
                {
                    this.trailCounter -= 2f;
                }

                // Trails are shortened whenever the game runs at any speed other than normal.
                if (this.EnemyTrail != null)
                {
                    this.EnemyTrail.time = Utils.gameState.SpeedModifier == 1 ? 1f : 0.45f;
                }

                this.EnemySpeedTrail.time = Utils.gameState.SpeedModifier == 1 ? 2 : 0.8f;

                // Turns trailCounter into a triangle wave that goes 0 to 1 and back to 0 over one
                // cycle, then passes it through Hermite between −4 and 4.
                float speedMode = Mathfx.Hermite(-4f, 4f, (this.trailCounter <= 1) ? this.trailCounter : (2 - this.trailCounter));

                // The spawn timer pauses while frozen or stunned, so disabling a spawner delays
                // its next wave without resetting it.
                if (this.Data.IsSpawner && this.Data.FreezeDuration <= 0 && this.Data.StunDuration <= 0)
                {
                    this.Data.SpawnCounter -= this.modifiedDeltaTime;

                    // Level 2 spawners are capped at 30 fps while their spawn timer runs, for
                    // example at high game speed.
                    if (this.Data.Type == Utils.EnemyType.Spawner && this.Data.Level == 2 && this.EnemyAnimation.ClipFps > 30)
                    {
                        this.EnemyAnimation.ClipFps = 30;
                    }

                    // Spawns come in bursts of three. After the first and second spawn the timer
                    // waits SpawnCooldownInterval, and after the third it waits SpawnCooldown and
                    // resets the count. With 1.25 and 17.5 the spawns come at 0, 1.25 and 2.5
                    // seconds, and the next burst 17.5 seconds later. Adding to the timer instead
                    // of setting it carries any overshoot forward.
                    if (this.Data.SpawnCounter <= 0f)
                    {
                        this.Data.SpawnCount++;
                        if (this.Data.Type == Utils.EnemyType.Spawner && this.Data.Level == 2)
                        {
                            // A level 2 spawner produces a level 1 Spawner with a random movement
                            // type.
                            this.SpawnEnemy(null, new SpawnEnemyEventArgs(this.Data, Utils.EnemyType.Spawner, 1, Utils.GetRandomMoveType()));

                            if (this.Data.SpawnCount < 3)
                            {
                                this.Data.SpawnCounter += this.Data.SpawnCooldownInterval;
                            }
                            else
                            {
                                this.Data.SpawnCounter += this.Data.SpawnCooldown;
                                this.Data.SpawnCount = 0;
                            }
                        }
                        else if (this.Data.Type == Utils.EnemyType.FinalBoss)
                        {
                            // blue
                            this.StartCoroutine(this.StartDelayedAnimation(this.Data.AnimationName + "_BlueAttack", Utils.gameState.speedMode ? 0.05f : 0.1f));

                            // Above half health the boss fires level 1 ice bolts, and at or below
                            // half it fires level 2. The direction alternates through the burst:
                            // count 1 goes Right, 2 goes Left, and 3 goes Right.
                            if (this.Data.Health > this.Data.MaxHealth / 2)
                            {
                                this.SpawnEnemy(null, new SpawnEnemyEventArgs(this.Data, Utils.EnemyType.IceBolt, 1, this.Data.SpawnCount == 1 ? Utils.EnemyMoveType.Right : (this.Data.SpawnCount == 2 ? Utils.EnemyMoveType.Left : Utils.EnemyMoveType.Right)));
                            }
                            else
                            {
                                this.SpawnEnemy(null, new SpawnEnemyEventArgs(this.Data, Utils.EnemyType.IceBolt, 2, this.Data.SpawnCount == 1 ? Utils.EnemyMoveType.Right : (this.Data.SpawnCount == 2 ? Utils.EnemyMoveType.Left : Utils.EnemyMoveType.Right)));
                            }

                            Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Enemy_SpawnIceBolt);

                            // Same three-shot burst timing as the level 2 spawner.
                            if (this.Data.SpawnCount < 3)
                            {
                                this.Data.SpawnCounter += this.Data.SpawnCooldownInterval;
                            }
                            else
                            {
                                this.Data.SpawnCounter += this.Data.SpawnCooldown;
                                this.Data.SpawnCount = 0;
                            }
                        }
                        else if (this.Data.Type == Utils.EnemyType.Destroyer)
                        {
                            // The attack animation starts after 0.05 s in speed mode and 0.1 s
                            // otherwise, while the level 1 ice bolt is spawned at once.
                            this.StartCoroutine(this.StartDelayedAnimation(this.Data.AnimationName + "_Attack", Utils.gameState.speedMode ? 0.05f : 0.1f));
                            this.SpawnEnemy(null, new SpawnEnemyEventArgs(this.Data, Utils.EnemyType.IceBolt, 1, this.Data.SpawnCount == 1 ? Utils.EnemyMoveType.Right : (this.Data.SpawnCount == 2 ? Utils.EnemyMoveType.Left : Utils.EnemyMoveType.Right)));
                            Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Enemy_SpawnIceBolt);

                            if (this.Data.SpawnCount < 3)
                            {
                                this.Data.SpawnCounter += this.Data.SpawnCooldownInterval;
                            }
                            else
                            {
                                this.Data.SpawnCounter += this.Data.SpawnCooldown;
                                this.Data.SpawnCount = 0;
                            }
                        }
                    }
                }

                // Every SpeedUpCooldown seconds of unfrozen time, this speeds up other enemies for
                // 15 s if the enemy can also destroy towers and for 10 s otherwise. It reuses the
                // LightningElemental death effect as the visual.
                if (this.Data.IsSpeedUp && this.Data.FreezeDuration <= 0 && this.Data.StunDuration <= 0)
                {
                    this.Data.SpeedUpCounter -= this.modifiedDeltaTime;
                    if (this.Data.SpeedUpCounter <= 0f)
                    {
                        this.EnemyAnimation.Play(this.Data.AnimationName + (this.Data.Type == Utils.EnemyType.FinalBoss ? "_YellowAttack" : "_Attack"));
                        this.Data.SpeedUpCounter += this.Data.SpeedUpCooldown;
                        this.SpeedUpAllEnemies(this.Data.IsDestroyTower ? 15f : 10f);
                        Utils.gameState.ObjectPool.ShowEnemyDeathEffect(Utils.EnemyType.LightningElemental, 1, transform.localPosition);
                        Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Enemy_SpeedUp);
                    }
                }

                // While free, the timer fires DestroyTower and reloads itself.
                if (this.Data.IsDestroyTower)
                {
                    if (this.Data.FreezeDuration <= 0 && this.Data.StunDuration <= 0)
                    {
                        this.Data.DestroyTowerCounter -= this.modifiedDeltaTime;

                        if (this.Data.DestroyTowerCounter <= 0f)
                        {
                            this.Data.DestroyTowerCounter += this.Data.DestroyTowerCooldown;

                            this.DestroyTower(this, this.Data.DestroyTowerRange, this.Data.Type == Utils.EnemyType.FinalBoss);
                        }
                    }
                    else
                    {
                        // While frozen or stunned the timer keeps running but is held at 0.0001,
                        // so it cannot fire until the enemy is free. It then fires on the first
                        // free frame, which means a freeze delays the attack but does not reset
                        // it.
                        this.Data.DestroyTowerCounter -= this.modifiedDeltaTime;

                        if (this.Data.DestroyTowerCounter < 0)
                        {
                            this.Data.DestroyTowerCounter = 0.0001f;
                        }
                    }
                }

                // Tower freezing repeats every 5 s of game time and, unlike the other abilities,
                // continues while the enemy is frozen or stunned.
                if (this.Data.IsFreeze)
                {
                    this.Data.FreezeCounter -= this.modifiedDeltaTime;

                    if (this.Data.FreezeCounter <= 0f)
                    {
                        this.Data.FreezeCounter += 5f;

                        this.FreezeTower(this);
                    }
                }
            }
        }

        #region Animation
        /// <summary>
        /// Only FinalBoss and Destroyer have a tower-destroy animation; for every other type this
        /// does nothing.
        /// </summary>
        public void PlayDestroyTowerAttackAnimation()
        {
            if (this.Data.Type == Utils.EnemyType.FinalBoss)
            {
                this.EnemyAnimation.Play(this.Data.AnimationName + "_RedAttack");
            }
            else if (this.Data.Type == Utils.EnemyType.Destroyer)
            {
                this.EnemyAnimation.Play(this.Data.AnimationName + "_Attack");
            }
        }

        /// <summary>
        /// Must be started with StartCoroutine. WaitForSeconds counts scaled time, so the delay
        /// also scales with Time.timeScale.
        /// </summary>
        public IEnumerator StartDelayedAnimation(string animationName, float delay)
        {
            yield return new WaitForSeconds(delay);

            this.EnemyAnimation.Play(animationName);
        }
        #endregion

        #region Actions
        /// <summary>
        /// Binds the data and resets visuals for a fresh enemy. The health bar background and
        /// EffectScale positions are shifted by adding to them, so a second call on the same object
        /// would shift them again. Deactivate destroys the object, so each object is activated
        /// once.
        /// </summary>
        public void Activate(EnemyData data)
        {
            this.Data = data;
            // Must run before AnimationName, SpriteName and ShadowName are read below.
            this.Data.SetSpriteAndAnimationNames();
            if (Utils.gameState != null)
            {
                // Because && binds tighter than ||, the second argument is true for a level 2
                // Spawner or for the FinalBoss.
                this.Data.ZIndex = Utils.gameState.GetEnemyZIndex(this.Data.IsFlying, this.Data.Type == Utils.EnemyType.Spawner && this.Data.Level == 2 || this.Data.Type == Utils.EnemyType.FinalBoss);
            }

            // The sprite starts black. Effect tints from SetEffectColor later replace the RGB and
            // keep the alpha.
            this.EnemySprite.color = Color.black;

            // An animation takes precedence over a static sprite name; if neither is set, the
            // sprite keeps whatever it had.
            if (this.Data.AnimationName != null)
            {
                this.EnemyAnimation.Stop();
                this.EnemyAnimation.Play(this.Data.AnimationName);
            }
            else if (this.Data.SpriteName != null)
            {
                this.EnemySprite.SetSprite(this.Data.SpriteName);
            }

            if (this.Data.ShadowName != null)
            {
                this.ShadowSprite.SetSprite(this.Data.ShadowName);

                // Ground enemies, Destroyers and the FinalBoss keep their shadow directly beneath
                // them. Other flying enemies have it offset by (−6, −8) so they look airborne.
                if (!this.Data.IsFlying || this.Data.Type == Utils.EnemyType.Destroyer || this.Data.Type == Utils.EnemyType.FinalBoss)
                {
                    this.ShadowSprite.transform.localPosition = new Vector3(0, 0, this.ShadowSprite.transform.localPosition.z);
                }
                else
                {
                    this.ShadowSprite.transform.localPosition = new Vector3(-6f, -8f, this.ShadowSprite.transform.localPosition.z);
                }
            }
            else
            {
                this.ShadowSprite.gameObject.SetActive(false);
            }

            // Sets the position before choosing the first destination, and faces the destination
            // angle at once so the enemy does not visibly turn when it spawns.
            this.transform.localPosition = Data.CurrentLocation;
            this.Data.SetOffsetDestination();
            this.EnemySprite.transform.localEulerAngles = new Vector3(0, 0, this.Data.CurrentAngleDestination);
            this.ShadowSprite.transform.localEulerAngles = new Vector3(0, 0, this.Data.CurrentAngleDestination);

            // Hidden until Hit shows it after the first damage, and hidden again when Heal
            // restores full health.
            this.HealthBarBackground.gameObject.SetActive(false);

            this.gameObject.SetActive(true);

            this.UpdateHealthBar();

            this.IgniteSprite.gameObject.SetActive(false);
            this.SlowSprite.gameObject.SetActive(false);
            this.FreezeSprite.gameObject.SetActive(false);
            this.AcidSprite.gameObject.SetActive(false);
            this.StunSprite.gameObject.SetActive(false);
            this.ShieldSprite.gameObject.SetActive(false);

            if (this.Data.Type == Utils.EnemyType.IceBolt)
            {
                // The trail is parented to the sprite so it follows the sprite's rotation. It sits
                // at z 0.0001 in the sprite's local space.
                this.EnemyTrail = Instantiate(this.Data.Level == 1 ? this.Prefab_IceBoltTrail1 : Prefab_IceBoltTrail2).GetComponent<TrailRenderer>();

                this.EnemyTrail.transform.parent = this.EnemySprite.transform;
                this.EnemyTrail.transform.localPosition = new Vector3(0, 5f, 0.0001f);
                this.EnemyTrail.transform.localScale = new Vector3(1, 1, 1);
                this.EnemyTrail.transform.localEulerAngles = new Vector3(0, 0, 0);
            }
            this.EnemySpeedTrail.gameObject.SetActive(false);

            this.enemyGrowScript.GrowIn();

            // The FinalBoss starts with its shield sprite visible at full scale, which is separate
            // from the ShieldCounter used by Hit. Phase B in Hit shrinks it.
            if (this.Data.Type == Utils.EnemyType.FinalBoss)
            {
                this.HealthBarBackground.SetSprite("Effects_Enemies_Health_Full_Armour_Large");
                this.HealthBar.SetSprite("Effects_Enemies_Health_Full_Boss_Large");

                this.ShieldSprite.SetSprite("Enemies_Boss-Final-Shield");
                this.ShieldSprite.gameObject.SetActive(true);
                this.ShieldSprite.transform.localScale = new Vector3(1f, 1f, 1f);

                this.HealthBarBackground.transform.localPosition += new Vector3(0, -5f, 0f);

                // Attack clips return to the base animation when they finish.
                this.EnemyAnimation.AnimationCompleted = HandleAnimationCompleted;
            }
            else if (this.Data.Type == Utils.EnemyType.Destroyer)
            {
                // Levels 1 and 2 have an armour phase; any other level gets the plain medium bar.
                if (this.Data.Level == 1 || this.Data.Level == 2)
                {
                    this.HealthBarBackground.SetSprite("Effects_Enemies_Health_Full_Medium");
                    this.HealthBar.SetSprite("Effects_Enemies_Health_Full_Destroyer_Medium");
                }
                else
                {
                    this.HealthBarBackground.SetSprite("Effects_Enemies_Health_Empty_Medium");
                    this.HealthBar.SetSprite("Effects_Enemies_Health_Full_Medium");
                }

                // A level 3 Destroyer speeds up other enemies every 20 s, with the first time
                // after 20 s.
                if (this.Data.Level == 3)
                {
                    this.Data.SpeedUpCounter = 20f;
                    this.Data.SpeedUpCooldown = 20f;
                    this.Data.IsSpeedUp = true;
                }

                this.HealthBarBackground.transform.localPosition += new Vector3(0, -5f, 0f);

                this.EnemyAnimation.AnimationCompleted = HandleAnimationCompleted;
            }
            else if (this.Data.Type == Utils.EnemyType.Spawner && this.Data.Level == 2)
            {
                this.HealthBarBackground.SetSprite("Effects_Enemies_Health_Empty_Medium");
                this.HealthBar.SetSprite("Effects_Enemies_Health_Full_Medium");
            }
            else
            {
                this.HealthBarBackground.SetSprite("Effects_Enemies_Health_Empty");
                this.HealthBar.SetSprite("Effects_Enemies_Health_Full");
            }

            // The offset is added to the current position rather than set, which is why Activate
            // should only run once per object.
            this.EffectScale.localPosition += new Vector3(0, this.Data.EffectScaleOffset, 0);
            this.EffectScale.localScale = new Vector3(this.Data.EffectScaleX, this.Data.EffectScaleY, 1);
        }

        /// <summary>
        /// Replays AnimationName rather than the finished clip, so after a phase change in Hit the
        /// next loop uses the new phase's animation.
        /// </summary>
        public void HandleAnimationCompleted(tk2dSpriteAnimator caller, tk2dSpriteAnimationClip currentClip)
        {
            this.EnemyAnimation.Play(this.Data.AnimationName);
        }

        /// <summary>
        /// Copies only the arc and heading fields, not the location, speed or path index.
        /// </summary>
        public void CopyEnemyMovementData(EnemyData ed)
        {
            this.Data.MovingInCircle = ed.MovingInCircle;
            this.Data.MovingClockwise = ed.MovingClockwise;
            this.Data.StartAngle = ed.StartAngle;
            this.Data.FinishAngle = ed.FinishAngle;
            this.Data.MovementAngle = ed.MovementAngle;
            this.Data.CurrentAngle = ed.CurrentAngle;
            this.Data.CurrentAngleDestination = ed.CurrentAngleDestination;
            this.Data.PivotPoint = ed.PivotPoint;
            this.Data.CurrentDirection = ed.CurrentDirection;
        }

        /// <summary>
        /// Disabling at once makes IsActive false, so loops over ActiveEnemies skip this enemy. The
        /// object itself is destroyed 1.5 s later.
        /// </summary>
        public void Deactivate()
        {
            Destroy(this.gameObject, 1.5f);
            this.gameObject.SetActive(false);
        }

        public bool IsActive()
        {
            return this.gameObject.activeSelf;
        }
        #endregion

        /// <summary>
        /// Shields every active enemy within 100 units that is not ShieldImmune. At distance 0 this
        /// includes the taunting enemy itself unless it is immune.
        /// </summary>
        private void ShieldEnemies()
        {
            for (int i = 0; i < Utils.gameState.ActiveEnemies.Count; i++)
            {
                if (Utils.gameState.ActiveEnemies[i] != null && Utils.gameState.ActiveEnemies[i].IsActive() && !Utils.gameState.ActiveEnemies[i].Data.ShieldImmune && Vector3.Distance(this.Position, Utils.gameState.ActiveEnemies[i].Position) <= 100)
                {
                    Utils.gameState.ActiveEnemies[i].ActivateShield(0.25f);
                }
            }
        }

        /// <summary>
        /// The grow animation plays only when a shield starts from none. An active shield is
        /// extended if the new time is longer and is never shortened.
        /// </summary>
        public void ActivateShield(float shieldTime)
        {
            if (this.Data.ShieldCounter <= 0)
            {
                this.shieldGrowScript.GrowIn();
                this.Data.ShieldCounter = shieldTime;
            }
            else if (this.Data.ShieldCounter < shieldTime)
            {
                this.Data.ShieldCounter = shieldTime;
            }
        }

        /// <summary>
        /// FinalBoss and Destroyer enemies are excluded, so a caller of either type never speeds
        /// itself up.
        /// </summary>
        private void SpeedUpAllEnemies(float duration)
        {
            for (int i = 0; i < Utils.gameState.ActiveEnemies.Count; i++)
            {
                if (Utils.gameState.ActiveEnemies[i] != null && Utils.gameState.ActiveEnemies[i].IsActive() && Utils.gameState.ActiveEnemies[i].Data.Type != Utils.EnemyType.FinalBoss && Utils.gameState.ActiveEnemies[i].Data.Type != Utils.EnemyType.Destroyer)
                {
                    Utils.gameState.ActiveEnemies[i].SpeedUp(duration);
                }
            }
        }

        /// <summary>
        /// Only lengthens an existing speed-up. SetEffects, by contrast, overwrites the duration.
        /// </summary>
        public void SpeedUp(float duration)
        {
            if (!this.Data.SpeedUpImmune)
            {
                if (duration > this.Data.SpeedUpDuration)
                {
                    this.Data.SpeedUpDuration = duration;
                    this.EnemySpeedTrail.gameObject.SetActive(true);
                }
            }
        }

        #region Movement
        /// <summary>
        /// Each 90 degrees of arc costs Circumference units of distance. With Circumference 100,
        /// moving 10 turns 9 degrees. If a step would pass FinishAngle, the angle is clamped, the
        /// arc ends, and the unused distance is spent on the next path segment. From 85 degrees
        /// counter-clockwise with FinishAngle 90, a 9 degree step overshoots by 4, leaving 100 ×
        /// 4/90 ≈ 4.44 units.
        /// </summary>
        private void MoveCircular(float distance)
        {
            float angleChange = 90 * distance / this.Data.Circumference;
            if (this.Data.MovingClockwise)
            {
                if (this.Data.MovementAngle - angleChange > this.Data.FinishAngle)
                {
                    this.Data.MovementAngle -= angleChange;
                    // The whole step was spent on the arc, so nothing is carried forward.
                    distance = 0f;
                }
                else
                {
                    angleChange = this.Data.FinishAngle - (this.Data.MovementAngle - angleChange);
                    distance = this.Data.Circumference * (angleChange / 90);

                    this.Data.MovementAngle = this.Data.FinishAngle;
                    this.Data.MovingInCircle = false;
                }
            }
            else
            {
                if (this.Data.MovementAngle + angleChange < this.Data.FinishAngle)
                {
                    this.Data.MovementAngle += angleChange;
                    distance = 0f;
                }
                else
                {
                    angleChange = (this.Data.MovementAngle + angleChange) - this.Data.FinishAngle;
                    distance = this.Data.Circumference * (angleChange / 90);

                    this.Data.MovementAngle = this.Data.FinishAngle;
                    this.Data.MovingInCircle = false;
                }
            }

            // Places the enemy on a circle of radius Radius around PivotPoint at MovementAngle.
            float x = Mathf.Cos(this.Data.MovementAngle * Mathf.Deg2Rad) * this.Data.Radius;
            float y = Mathf.Sin(this.Data.MovementAngle * Mathf.Deg2Rad) * this.Data.Radius;

            this.Data.CurrentLocation = new Vector3(x, y, 0) + this.Data.PivotPoint;

            // Clockwise motion faces the movement angle turned by 180 degrees. The sign depends on
            // FinishAngle, so the result stays on the same side of the angle range.
            if (this.Data.MovingClockwise)
            {
                this.Data.CurrentAngleDestination = this.Data.MovementAngle + (this.Data.FinishAngle < 180 ? 180 : -180);
            }
            else
            {
                this.Data.CurrentAngleDestination = this.Data.MovementAngle;
            }

            // Leftover distance from finishing an arc moves on to the next path point and
            // continues straight or along another arc in the same frame.
            if (distance > 0)
            {
                this.Data.DecrementPathIndex();
                this.Data.SetOffsetDestination();

                if (this.Data.MovingInCircle)
                {
                    this.MoveCircular(distance);
                }
                else
                {
                    this.Move(distance);
                }
            }
        }

        /// <summary>
        /// Moves straight toward CurrentDestination. When the step reaches it, the enemy either
        /// escapes (on the final point) or advances the path and spends the remainder.
        /// </summary>
        private void Move(float distance)
        {
            float distanceToDestination = Vector3.Distance(this.Data.CurrentLocation, this.Data.CurrentDestination);
            if (distanceToDestination < 0)
            {
                distanceToDestination *= -1;
            }

            if (distance < distanceToDestination)
            {
                this.Data.CurrentLocation = Vector3.MoveTowards(this.Data.CurrentLocation, this.Data.CurrentDestination, distance);

                // On the last leg, with neither gate active, the enemy fades out over its final 20
                // units: alpha = distance/20 + 0.15, capped at 1. At 10 units this gives 0.65, and
                // just before arriving about 0.15.
                if (this.Data.PathIndex == -1 && !Utils.gameState.GateActive && !Utils.gameState.Gate2Active && distanceToDestination < 20f)
                {
                    float alpha = (distanceToDestination / 20f) + 0.15f;
                    if (alpha > 1f)
                    {
                        alpha = 1f;
                    }

                    for (int i = 0; i < this.FadeSpriteList.Length; i++)
                    {
                        this.FadeSpriteList[i].color = new Color(this.FadeSpriteList[i].color.r, this.FadeSpriteList[i].color.g, this.FadeSpriteList[i].color.b, alpha);
                    }
                }
            }
            else
            {
                // Distance left after reaching the current destination.
                distance -= distanceToDestination;

                // A PathIndex of −1 or lower means the destination just reached was the end of the
                // path. The enemy raises EnemyEscaped with its Strength and deactivates.
                if (this.Data.PathIndex <= -1)
                {
                    if (this.EnemyEscaped != null)
                    {
                        this.EnemyEscaped(this, new EnemyEscapedEventArgs(this.Data.Strength));
                    }
                    this.Deactivate();
                }
                else
                {
                    // Snaps to the reached point and targets the next one before spending the
                    // remainder.
                    this.Data.DecrementPathIndex();
                    this.Data.CurrentLocation = this.Data.CurrentDestination;
                    this.Data.SetOffsetDestination();

                    if (this.Data.MovingInCircle)
                    {
                        this.MoveCircular(distance);
                    }
                    else
                    {
                        // MoveTowards stops at the new destination, so any distance beyond it in
                        // this frame is not carried into a further segment.
                        this.Data.CurrentLocation = Vector3.MoveTowards(this.Data.CurrentLocation, this.Data.CurrentDestination, distance);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Counts down every timed effect by the game-scaled frame time. When one runs out, its
        /// value is zeroed and its sprite, animation or tint is reset. Hit can run from here
        /// through burn ticks, and can kill and deactivate the enemy partway through this method.
        /// </summary>
        private void UpdateEffects()
        {
            float deltaTime = Time.deltaTime * Utils.gameState.SpeedModifier;

            if (this.Data.SlowDownDuration > 0)
            {
                this.Data.SlowDownDuration -= deltaTime;
                if (this.Data.SlowDownDuration <= 0)
                {
                    this.Data.SlowDownDuration = 0;
                    this.Data.SlowDown = 0;

                    // The slow sprite and tint are cleared only when both slows have ended.
                    if (this.Data.SlowDownDuration == 0 && this.Data.SlowDownDurationStrong == 0)
                    {
                        this.SlowSprite.gameObject.SetActive(false);
                        this.SetEffectColor();
                    }
                }
            }

            if (this.Data.SlowDownDurationStrong > 0)
            {
                this.Data.SlowDownDurationStrong -= deltaTime;
                if (this.Data.SlowDownDurationStrong <= 0)
                {
                    this.Data.SlowDownDurationStrong = 0;
                    this.Data.SlowDownStrong = 0;

                    if (this.Data.SlowDownDuration == 0 && this.Data.SlowDownDurationStrong == 0)
                    {
                        this.SlowSprite.gameObject.SetActive(false);
                        this.SetEffectColor();
                    }
                }
            }

            if (this.Data.FreezeDuration > 0)
            {
                this.Data.FreezeDuration -= deltaTime;
                if (this.Data.FreezeDuration <= 0)
                {
                    this.Data.FreezeDuration = 0;
                    this.FreezeSprite.gameObject.SetActive(false);

                    // Animation resumes only when neither freeze nor stun is still running.
                    if (this.Data.StunDuration <= 0)
                    {
                        this.EnemyAnimation.Resume();
                    }
                }
            }

            if (this.Data.StunDuration > 0)
            {
                this.Data.StunDuration -= deltaTime;
                if (this.Data.StunDuration <= 0)
                {
                    this.Data.StunDuration = 0;
                    this.StunSprite.gameObject.SetActive(false);

                    if (this.Data.FreezeDuration <= 0)
                    {
                        this.EnemyAnimation.Resume();
                    }
                }
            }

            if (this.Data.AcidDuration > 0)
            {
                this.Data.AcidDuration -= deltaTime;
                if (this.Data.AcidDuration <= 0)
                {
                    this.Data.AcidDuration = 0;
                    this.AcidSprite.gameObject.SetActive(false);
                    this.SetEffectColor();
                }
            }

            // Each time BurnTickCounter reaches 0, one burn hit lands and 1 is added, giving one
            // hit per second of game time while ignited. Adding to the counter rather than
            // resetting it keeps a long frame's extra time. On expiry the counter resets to 1, so
            // the next ignite waits a full second before its first hit.
            if (this.Data.IgniteDuration > 0)
            {
                this.Data.IgniteDuration -= deltaTime;
                this.Data.BurnTickCounter -= deltaTime;

                if (this.Data.BurnTickCounter <= 0f)
                {
                    this.Data.BurnTickCounter++;
                    this.Hit(Utils.BurnProjectileData);
                }

                if (this.Data.IgniteDuration <= 0)
                {
                    this.Data.IgniteDuration = 0;
                    this.Data.BurnTickCounter = 1f;
                    this.IgniteSprite.gameObject.SetActive(false);
                    this.SetEffectColor();
                }
            }

            if (this.Data.FirebombGlowDuration > 0)
            {
                this.Data.FirebombGlowDuration -= deltaTime;
                if (this.Data.FirebombGlowDuration <= 0)
                {
                    this.Data.FirebombGlowDuration = 0;
                    this.SetEffectColor();
                }
            }

            // Earth elementals heal 5% of their maximum health every 10 s of game time. Heal
            // itself skips bosses and dead enemies.
            if (this.Data.Type == Utils.EnemyType.EarthElemental)
            {
                this.Data.HealthTickCounter -= Time.deltaTime * Utils.gameState.SpeedModifier;
                if (this.Data.HealthTickCounter <= 0)
                {
                    this.Data.HealthTickCounter += 10f;
                    this.Heal(0.05);
                }
            }

            if (this.Data.StickyDuration > 0)
            {
                this.Data.StickyDuration -= deltaTime;
                if (this.Data.StickyDuration <= 0)
                {
                    this.Data.StickyDuration = 0;
                    this.SetEffectColor();
                }
            }

            if (this.Data.SpeedUpDuration > 0)
            {
                this.Data.SpeedUpDuration -= deltaTime;
                if (this.Data.SpeedUpDuration <= 0)
                {
                    this.Data.SpeedUpDuration = 0;
                    this.EnemySpeedTrail.gameObject.SetActive(false);
                }
            }

            if (this.Data.ShieldCounter > 0)
            {
                this.Data.ShieldCounter -= deltaTime;
                if (this.Data.ShieldCounter <= 0)
                {
                    this.Data.ShieldCounter = 0;
                    this.shieldGrowScript.ShrinkOut();
                }
            }

            if (this.Data.FireballImmuneCounter > 0)
            {
                this.Data.FireballImmuneCounter -= deltaTime;
                if (this.Data.FireballImmuneCounter <= 0)
                {
                    this.Data.FireballImmuneCounter = 0;
                }
            }

            // Darkens each channel by the frame time, so a full channel reaches black in about 1 s
            // at normal speed. The flag clears once all three channels are 0.
            if (this.fadeColor)
            {
                this.EnemySprite.color = new Color(Mathf.Max(0f, this.EnemySprite.color.r - deltaTime), Mathf.Max(0f, this.EnemySprite.color.g - deltaTime), Mathf.Max(0f, this.EnemySprite.color.b - deltaTime), this.EnemySprite.color.a);

                if (this.EnemySprite.color.r == 0)
                {
                    if (this.EnemySprite.color.g == 0)
                    {
                        if (this.EnemySprite.color.b == 0)
                        {
                            this.fadeColor = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks one tint in priority order: ignite or firebomb glow, then sticky, then acid, then
        /// slow. An enemy with both acid and slow shows the acid tint. With no effect it starts
        /// fading to black. Alpha is always kept, so ghosting and exit fading are preserved.
        /// </summary>
        private void SetEffectColor()
        {
            this.fadeColor = false;

            if (this.Data.IgniteDuration > 0 || this.Data.FirebombGlowDuration > 0)
            {
                this.EnemySprite.color = new Color(0.25f, 0, 0, this.EnemySprite.color.a);
            }
            else if (this.Data.StickyDuration > 0)
            {
                this.EnemySprite.color = new Color(0, 0.15f, 0, this.EnemySprite.color.a);
            }
            else if (this.Data.AcidDuration > 0)
            {
                this.EnemySprite.color = new Color(0.1f, 0.1f, 0, this.EnemySprite.color.a);
            }
            else if (this.Data.SlowDownDuration > 0 || this.Data.SlowDownDurationStrong > 0)
            {
                this.EnemySprite.color = new Color(0.18f, 0.18f, 0.28f, this.EnemySprite.color.a);
            }
            else
            {
                this.fadeColor = true;
            }
        }

        /// <summary>
        /// Dead enemies are not healed, and neither FinalBoss nor Destroyer ever heals. At full
        /// health the bar background is hidden again.
        /// </summary>
        private void Heal(double percentage)
        {
            if (this.Data.Health > 0)
            {
                if (this.Data.Type != Utils.EnemyType.FinalBoss && this.Data.Type != Utils.EnemyType.Destroyer)
                {
                    this.Data.Health += this.Data.MaxHealth * percentage;
                    if (this.Data.Health >= this.Data.MaxHealth)
                    {
                        this.Data.Health = this.Data.MaxHealth;
                        this.HealthBarBackground.gameObject.SetActive(false);
                    }

                    this.UpdateHealthBar();
                }
            }
        }

        /// <summary>
        /// Returns true only when this hit kills the enemy. A hit on an enemy already at 0 health
        /// or below does nothing and returns false. Healing projectiles heal instead and never
        /// damage.
        /// </summary>
        public bool Hit(ProjectileData pd)
        {
            lock (this.thisLock)
            {
                if (this.Data.Health > 0)
                {
                    if (pd.HealPercentage > 0)
                    {
                        this.Heal(pd.HealPercentage);
                        return false;
                    }

                    double damage = pd.Damage;

                    // Shielded enemies, and elementals hit by their own element, take no damage.
                    // The hit still goes through SetEffects below, so status effects still apply
                    // unless the enemy is immune to them.
                    if (this.Data.ShieldCounter > 0 || pd.IsIceType() && this.Data.Type == Utils.EnemyType.IceElemental || pd.IsFireType() && this.Data.Type == Utils.EnemyType.FireElemental || pd.IsLightningType() && this.Data.Type == Utils.EnemyType.LightningElemental || pd.IsEarthType() && this.Data.Type == Utils.EnemyType.EarthElemental)
                    {
                        damage = 0;
                    }
                    else if (pd.Type == Utils.ProjectileType.ItemFireBall && this.Data.FireballImmuneCounter > 0)
                    {
                        damage = 0;
                    }
                    else
                    {
                        // Bonuses add up rather than multiply. A critical fire hit on an
                        // acid-covered enemy with a fire damage bonus of 10 gives 1 + 0.5 + 0.25 +
                        // 0.10 = 1.85, so 40 base damage becomes 74.
                        double modifier = 1;
                        modifier += pd.Critical ? 0.5 : 0;
                        modifier += this.Data.AcidDuration > 0 ? 0.25 : 0;
                        modifier += (Utils.playerSave.TowerUpgrades[0].Special1 && (this.Data.SlowDownDuration > 0 || this.Data.SlowDownDurationStrong > 0)) ? 0.05 : 0;
                        modifier += Utils.playerSave.TowerUpgrades[1].Special1 && pd.IsFireType() && this.Data.Health / this.Data.MaxHealth < 0.25 ? 0.2 : 0;
                        modifier += Utils.playerSave.TowerUpgrades[2].Special1 && pd.IsLightningType() && this.Data.Armor > 0 ? 0.15 : 0;

                        if (pd.IsIceType())
                        {
                            modifier += Utils.playerSave.TowerUpgrades[0].UnlockDamageBonus1 * 0.01;
                        }
                        if (pd.IsFireType())
                        {
                            modifier += Utils.playerSave.TowerUpgrades[1].UnlockDamageBonus1 * 0.01;
                        }
                        if (pd.IsLightningType())
                        {
                            modifier += Utils.playerSave.TowerUpgrades[2].UnlockDamageBonus1 * 0.01;
                        }
                        if (pd.IsEarthType())
                        {
                            modifier += Utils.playerSave.TowerUpgrades[3].UnlockDamageBonus1 * 0.01;
                        }

                        damage *= modifier;

                        // Lightning resistance halves damage after the other modifiers.
                        if (pd.IsLightningType() && this.Data.IsLightningResist)
                        {
                            damage *= 0.5;
                        }

                        // Armour is subtracted as a flat amount after modifiers, leaving at least
                        // 1 damage. Lightning ignores armour. 74 damage against 80 armour deals 1.
                        if (this.Data.Armor > 0 && damage > 0 && !pd.IsLightningType())
                        {
                            damage -= this.Data.Armor;
                            if (damage < 1)
                            {
                                damage = 1;
                            }
                        }

                        // Set to 2 on every damaging hit.
                        if (this.Data.IsTurtle && damage > 0)
                        {
                            this.Data.TurtleCounter = 2f;
                        }
                    }

                    if (damage > 0)
                    {
                        // The achievement needs the final damage, after all modifiers and armour,
                        // to be at least 600, from a typed projectile other than the item
                        // fireball.
                        if (damage >= 600 && pd.Type != Utils.ProjectileType.None && pd.Type != Utils.ProjectileType.ItemFireBall)
                        {
                            Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.MaxHitDamage);
                        }

                        // Phase changes are checked against health before this hit's damage is
                        // taken off. At most one transition runs per hit: B when crossing two
                        // thirds, C when crossing one third.
                        if (this.Data.Type == Utils.EnemyType.FinalBoss)
                        {
                            if (this.Data.Health > this.Data.MaxHealth * 2 / 3)
                            {
                                if (this.Data.Health - damage <= this.Data.MaxHealth * 2 / 3)
                                {
                                    // Phase B switches the animation from 1A to 1B, starts
                                    // speed-ups (first after 10 s, then every 20 s) and ice bolt
                                    // bursts (first after 20 s, then every 17.5 s), swaps the bar
                                    // sprites, shrinks the shield, and reports a break with no
                                    // ragdoll sprite.
                                    this.Data.AnimationName = this.Data.AnimationName.Replace("1A", "1B");
                                    this.EnemyAnimation.Play(this.Data.AnimationName);

                                    this.Data.SpeedUpCounter = 10f;
                                    this.Data.SpeedUpCooldown = 20f;
                                    this.Data.IsSpeedUp = true;

                                    this.Data.SpawnCounter = 20f;
                                    this.Data.SpawnCount = 0;
                                    this.Data.SpawnCooldown = 17.5f;
                                    this.Data.SpawnCooldownInterval = 1.25f;

                                    this.HealthBarBackground.SetSprite("Effects_Enemies_Health_Full_Large");
                                    this.HealthBar.SetSprite("Effects_Enemies_Health_Full_Armour_Large");

                                    this.shieldGrowScript.ShrinkOut();

                                    if (this.EnemyArmorDropped != null)
                                    {
                                        this.EnemyArmorDropped(null, this.Position_World2D, this.Data.ZIndex, this.Data.CurrentAngle, ObjectPoolManager.EffectType.Trap_Freeze);
                                    }
                                }
                            }
                            else if (this.Data.Health > this.Data.MaxHealth / 3)
                            {
                                if (this.Data.Health - damage <= this.Data.MaxHealth / 3)
                                {
                                    // Phase C switches 1B to 1C, enables tower destruction in a
                                    // 350 range (first after 10 s, then every 30 s), slows
                                    // speed-ups to every 30 s, spaces bursts to every 27.5 s, and
                                    // drops the helmet ragdoll.
                                    this.Data.AnimationName = this.Data.AnimationName.Replace("1B", "1C");
                                    this.EnemyAnimation.Play(this.Data.AnimationName);

                                    this.Data.DestroyTowerCounter = 10f;
                                    this.Data.DestroyTowerCooldown = 30f;
                                    this.Data.IsDestroyTower = true;
                                    this.Data.DestroyTowerRange = 350f;

                                    this.Data.SpeedUpCounter = 20f;
                                    this.Data.SpeedUpCooldown = 30f;
                                    this.Data.IsSpeedUp = true;

                                    this.Data.SpawnCounter = 30f;
                                    this.Data.SpawnCount = 0;
                                    this.Data.SpawnCooldown = 27.5f;
                                    this.Data.SpawnCooldownInterval = 1.25f;

                                    this.HealthBarBackground.SetSprite("Effects_Enemies_Health_Empty_Large");
                                    this.HealthBar.SetSprite("Effects_Enemies_Health_Full_Large");

                                    if (this.EnemyArmorDropped != null)
                                    {
                                        this.EnemyArmorDropped("Enemies_Boss-Final-Helmet", this.Position_World2D, this.Data.ZIndex, this.Data.CurrentAngle, ObjectPoolManager.EffectType.Trap_Freeze);
                                    }
                                }
                            }
                        }
                        else if (this.Data.Type == Utils.EnemyType.Destroyer)
                        {
                            // Level 1 and 2 Destroyers have a single armour break at two thirds
                            // health. It swaps the level's A animation for B, for example 2A to
                            // 2B, and starts tower destruction after 4 s. Level 1 uses a 27 s
                            // cooldown and 250 range; level 2 uses 20 s and 350.
                            if (this.Data.Level == 1 || this.Data.Level == 2)
                            {
                                if (this.Data.Health > this.Data.MaxHealth * 2 / 3)
                                {
                                    if (this.Data.Health - damage <= this.Data.MaxHealth * 2 / 3)
                                    {
                                        this.Data.AnimationName = this.Data.AnimationName.Replace(this.Data.Level.ToString() + "A", this.Data.Level.ToString() + "B");
                                        this.EnemyAnimation.Play(this.Data.AnimationName);

                                        this.Data.DestroyTowerCounter = 4f;
                                        this.Data.DestroyTowerCooldown = this.Data.Level == 1 ? 27f : 20;
                                        this.Data.IsDestroyTower = true;
                                        this.Data.DestroyTowerRange = this.Data.Level == 1 ? 250f : 350;

                                        this.HealthBarBackground.SetSprite("Effects_Enemies_Health_Empty_Medium");
                                        this.HealthBar.SetSprite("Effects_Enemies_Health_Full_Medium");

                                        // The armour drop is parented to the sprite, so it takes
                                        // the enemy's position and rotation, and sits just in
                                        // front at z −0.0001.
                                        GameObject od = Instantiate(this.Prefab_ArmourDrop);
                                        od.transform.parent = this.EnemySprite.transform;
                                        od.transform.localPosition = new Vector3(0f, 0f, -0.0001f);
                                        od.transform.localEulerAngles = Vector3.zero;

                                        od.GetComponent<EnemyArmourDropScript>().SetArmourSprites(this.Data.Level);

                                        if (this.EnemyArmorDropped != null)
                                        {
                                            this.EnemyArmorDropped(null, this.Position_World2D, this.Data.ZIndex, this.Data.CurrentAngle, ObjectPoolManager.EffectType.ArmourBreak);
                                        }
                                    }
                                }
                            }
                        }

                        // A damaging firebomb hit glows for 0.5 s; SetEffectColor applies the red
                        // tint at once.
                        if (pd.Type == Utils.ProjectileType.FireBomb && damage > 0)
                        {
                            this.Data.FirebombGlowDuration = 0.5;
                            this.SetEffectColor();
                        }

                        // Health is reduced only after the phase checks above, which rely on the
                        // health before this hit.
                        this.Data.Health -= damage;

                        this.UpdateHealthBar();
                        this.HealthBarBackground.gameObject.SetActive(true);
                    }

                    // EnemyKilled fires before the death effect and deactivation, while Data and
                    // the position are still valid for the handler.
                    if (this.Data.Health <= 0)
                    {
                        this.EnemyKilled(this, new EnemyKilledEventArgs(this.Data.GoldValue, pd.SourceTower, pd.Type, pd.GoldSupport, this.Data, this.Position_World2D, this.Data.CurrentAngle, pd.ExplosionForce));
                        this.ShowDeathEffect();
                        this.Deactivate();
                        return true;
                    }

                    // Only hits the enemy survives apply status effects; a killing hit skips them.
                    this.SetEffects(pd);

                    // A surviving hit on a ghost enemy with both ghost counters at 0 makes it
                    // translucent (alpha 0.4) for 5 s of game time.
                    if (this.Data.IsGhost && this.Data.GhostCounter == 0 && this.Data.GhostCooldownCounter == 0)
                    {
                        this.Data.GhostCounter = 5;
                        this.EnemySprite.color = new Color(this.EnemySprite.color.r, this.EnemySprite.color.g, this.EnemySprite.color.b, 0.4f);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the bar's clip width to the fraction of the current segment that is left. For the
        /// boss, each third of MaxHealth is one segment: with max 9000 and health 7500, (7500 −
        /// 6000)/3000 = 0.5. For a level 1 or 2 Destroyer, the top third is one segment and the
        /// rest another: with max 900 and health 450, 450/600 = 0.75.
        /// </summary>
        private void UpdateHealthBar()
        {
            if (this.Data.Type == Utils.EnemyType.FinalBoss)
            {
                double changePoint = this.Data.MaxHealth / 3;
                if (this.Data.Health > 2 * changePoint)
                {
                    this.HealthBar.ClipRect = new Rect(0f, 0f, (float)((this.Data.Health - 2 * changePoint) / changePoint), 1f);
                }
                else if (this.Data.Health > changePoint)
                {
                    this.HealthBar.ClipRect = new Rect(0f, 0f, (float)((this.Data.Health - changePoint) / changePoint), 1f);
                }
                else
                {
                    this.HealthBar.ClipRect = new Rect(0f, 0f, (float)(this.Data.Health / changePoint), 1f);
                }
            }
            else if (this.Data.Type == Utils.EnemyType.Destroyer && (this.Data.Level == 1 || this.Data.Level == 2))
            {
                double changePoint = this.Data.MaxHealth * 2 / 3;
                if (this.Data.Health > changePoint)
                {
                    this.HealthBar.ClipRect = new Rect(0, 0, (float)((this.Data.Health - changePoint) / (this.Data.MaxHealth / 3)), 1);
                }
                else
                {
                    this.HealthBar.ClipRect = new Rect(0, 0, (float)(this.Data.Health / changePoint), 1);
                }
            }
            else
            {
                this.HealthBar.ClipRect = new Rect(0, 0, (float)(this.Data.Health / this.Data.MaxHealth), 1);
            }
        }


        /// <summary>
        /// True only during the translucent phase, not during its cooldown.
        /// </summary>
        public bool IsGhosting()
        {
            return this.Data.GhostCounter > 0;
        }

        public bool IsShielded()
        {
            return this.Data.ShieldCounter > 0;
        }

        /// <summary>
        /// Applies a projectile's status effects, skipping any the enemy is immune to. Slow
        /// strengths always take the latest value, but their durations only grow, and the sprite
        /// and tint refresh only when a duration grows. Speed-up, acid and sticky durations are
        /// overwritten even when the new value is shorter.
        /// </summary>
        public void SetEffects(ProjectileData pd)
        {
            if (!this.Data.SpeedUpImmune)
            {
                if (pd.SpeedUpDuration > 0)
                {
                    this.Data.SpeedUpDuration = pd.SpeedUpDuration;
                    this.EnemySpeedTrail.gameObject.SetActive(true);
                }
            }

            if (!this.Data.SlowDownImmune)
            {
                if (pd.SlowDown > 0)
                {
                    this.Data.SlowDown = pd.SlowDown;
                    if (this.Data.SlowDownDuration < pd.SlowDownDuration)
                    {
                        this.Data.SlowDownDuration = pd.SlowDownDuration;
                        this.SlowSprite.gameObject.SetActive(true);
                        this.SetEffectColor();
                    }
                }

                if (pd.SlowDownStrong > 0)
                {
                    this.Data.SlowDownStrong = pd.SlowDownStrong;
                    if (this.Data.SlowDownDurationStrong < pd.SlowDownDurationStrong)
                    {
                        this.Data.SlowDownDurationStrong = pd.SlowDownDurationStrong;
                        this.SlowSprite.gameObject.SetActive(true);
                        this.SetEffectColor();
                    }
                }
            }

            if (!this.Data.FreezeImmune)
            {
                // An ongoing freeze is not refreshed unless ForceFreeze is set, in which case it
                // is replaced even by a shorter one.
                if (pd.ForceFreeze || (this.Data.FreezeDuration <= 0 && pd.FreezeDuration > 0))
                {
                    this.Data.FreezeDuration = pd.FreezeDuration;
                    this.FreezeSprite.gameObject.SetActive(true);
                    this.EnemyAnimation.Pause();
                }
            }

            if (!this.Data.AcidImmune)
            {
                if (pd.AcidDuration > 0)
                {
                    this.Data.AcidDuration = pd.AcidDuration;
                    this.AcidSprite.gameObject.SetActive(true);
                    this.SetEffectColor();
                }
            }

            if (!this.Data.StickyImmune)
            {
                if (pd.StickyDuration > 0)
                {
                    this.Data.StickyDuration = pd.StickyDuration;
                    this.SetEffectColor();
                }
            }

            // Concussion hits on an enemy that is not already stunned may stun it: 8% chance for
            // 5.9 s with the advanced upgrade, otherwise 5% for 2.95 s.
            if (!this.Data.StunImmune && pd.Type == Utils.ProjectileType.Concussion && this.Data.StunDuration <= 0)
            {
                if (Utils.playerSave.HasAdvancedUpgrade(Utils.TowerType.Concussion))
                {
                    if (Utils.gameState.random.NextDouble() < 0.08)
                    {
                        this.Stun(2.95f * 2);
                    }
                }
                else
                {
                    if (Utils.gameState.random.NextDouble() < 0.05)
                    {
                        this.Stun(2.95f);
                    }
                }
            }

            if (!this.Data.IgniteImmune)
            {
                if (pd.IgniteDuration > 0)
                {
                    // The ignite sprite is shown on every igniting hit, but the duration and tint
                    // change only when the new duration is longer.
                    this.IgniteSprite.gameObject.SetActive(true);

                    if (pd.IgniteDuration > this.Data.IgniteDuration)
                    {
                        this.Data.IgniteDuration = pd.IgniteDuration;
                        this.SetEffectColor();
                    }
                }
            }

            // Checked after this projectile's effects have been applied.
            if (this.Data.StickyDuration > 0 && this.Data.StunDuration > 0 && this.Data.FreezeDuration > 0)
            {
                Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.FrozenStickyStun);
            }
        }

        /// <summary>
        /// Replaces any current stun duration, even with a shorter one. Update also stops movement
        /// and ability timers while stunned.
        /// </summary>
        public void Stun(float duration)
        {
            if (!this.Data.StunImmune)
            {
                this.StunSprite.gameObject.SetActive(true);
                this.Data.StunDuration = duration;
                this.EnemyAnimation.Pause();
            }
        }

        /// <summary>
        /// Plays the kill sound and pooled death effect for this type and level at the enemy's
        /// local position.
        /// </summary>
        private void ShowDeathEffect()
        {
            Utils.gameAudioManager.PlayEnemyKilledSound(this.Data.Type, this.Data.Level);
            Utils.gameState.ObjectPool.ShowEnemyDeathEffect(this.Data.Type, this.Data.Level, transform.localPosition);
        }

        public delegate void EnemyKilledEventHandler(object sender, EnemyKilledEventArgs e);

        public delegate void EnemyEscapedEventHandler(object sender, EnemyEscapedEventArgs e);

        /// <summary>
        /// Hit passes null as ragdollName for an armour break with no ragdoll sprite, and a sprite
        /// name for the boss helmet.
        /// </summary>
        public delegate void EnemyArmorDroppedEventHandler(string ragdollName, Vector2 world2DPosition, float zIndex, float angle, ObjectPoolManager.EffectType effect);

        public delegate void SpawnEnemyEventHandler(object sender, SpawnEnemyEventArgs e);

        public delegate void FreezeTowerEventHandler(object sender);

        /// <summary>
        /// leavePowerOrb is true only when the sender is the FinalBoss.
        /// </summary>
        public delegate void DestroyTowerEventHandler(EnemyScript sender, float range, bool leavePowerOrb);
    }
}
