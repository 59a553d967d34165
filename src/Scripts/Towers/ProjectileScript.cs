/*
 * Moves and resolves one pooled tower projectile whose per-shot state lives in a ProjectileData
 * object. Activate positions the projectile, picks the sprite for its type and shows it; Update
 * then runs each unpaused frame, scaled by the game speed modifier, until Deactivate hides it and
 * resets Data for reuse. Lightning, branching and charging shots do not travel: they stretch a
 * sprite from start to destination, swap to a second frame after a delay and apply the hit, then
 * end after the second frame's delay. Splash types explode on arrival with a radius, effect and
 * sound per type, while other types hit their target enemy on trigger contact.
 */
using Dig.Common;
using UnityEngine;

namespace Dig
{
    public class ProjectileScript : MonoBehaviour
    {
        /// <summary>
        /// Holds all per-shot state; Deactivate resets it so the pooled object can be reused.
        /// </summary>
        public Common.ProjectileData Data = new Common.ProjectileData();

        public GameObject Prefab_SplashExplosion;

        public tk2dSprite ProjectileSprite;

        /// <summary>
        /// Seconds each lightning frame is shown: Activate sets 0.1 for lightning and branching and
        /// 0.15 for charging.
        /// </summary>
        private float lightningFlashTime = 0.1f;
        /// <summary>
        /// Counts down to the frame swap and then to the end of the bolt; zero means no lightning
        /// timer is running.
        /// </summary>
        private float lightningCooldown;

        private string lightningSpriteName1 = "";
        private string lightningSpriteName2 = "";
        /// <summary>
        /// Unit length of the lightning sprite: its x scale is distance divided by this, so a
        /// 300-unit bolt gets scale 2.
        /// </summary>
        private float lightningWidth = 150f;

        /// <summary>
        /// Local z of the sprite, 0.695 for lightning types and 0 otherwise, set again on each
        /// Activate.
        /// </summary>
        private float spriteZindex;

        void Awake()
        {
            // Pooled instances start hidden and become visible only through Activate.
            gameObject.SetActive(false);
        }

        void Start()
        {
	
	    }
	
	    void Update()
        {
            // While paused there is no movement, timing or fading.
            if (Utils.gameState.Paused) { return; }

            if (Data.UpdateDestination() == false)
            {
                // When Data.UpdateDestination returns false the shot fades at four units per
                // scaled second; at speed modifier 1 a counter at 1 empties in 0.25 seconds.
                Data.fadeOutCounter -= Time.deltaTime * Utils.gameState.SpeedModifier * 4f;

                if (Data.fadeOutCounter <= 0f)
                {
                    Deactivate();
                    return;
                }
            }

            if (Data.Type == Utils.ProjectileType.Lightning || Data.Type == Utils.ProjectileType.Branching || Data.Type == Utils.ProjectileType.Charging)
            {
                if (lightningCooldown > 0f)
                {
                    lightningCooldown -= Time.deltaTime * Utils.gameState.SpeedModifier;
                    
                    if(lightningCooldown <= 0f)
                    {
                        // First frame expiring: re-stretch to the current destination, show the
                        // second frame, restart the timer and apply the hit. Second frame
                        // expiring: deactivate, so each bolt hits once.
                        if(ProjectileSprite.spriteId == ProjectileSprite.GetSpriteIdByName(lightningSpriteName1))
                        {
                            UpdateTransform();

                            ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName(lightningSpriteName2);
                            lightningCooldown = lightningFlashTime;

                            Data.TargetEnemy.Hit(Data);
                        }
                        else
                        {
                            Deactivate();
                        }
                    }
                }
            }
            else
            {
                // Other shots step toward the destination at Speed units per second, scaled by the
                // game speed, and MoveTowards lands exactly on it.
                Data.CurrentPosition = Vector3.MoveTowards(Data.CurrentPosition, Data.DestinationPosition, Time.deltaTime * Data.Speed * Utils.gameState.SpeedModifier);
                if (Data.CurrentPosition == Data.DestinationPosition)
                {
                    // Splash types resolve on arrival here rather than on contact.
                    if (Data.Type == Utils.ProjectileType.FireBomb || Data.Type == Utils.ProjectileType.Earth || Data.Type == Utils.ProjectileType.Spread || Data.Type == Utils.ProjectileType.Concussion)
                    {
                        float radius = 0f; 
                        switch (Data.Type)
                        {
                            case Utils.ProjectileType.FireBomb:
                                radius = 38f;
                                Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Firebomb_Explosion, Data.DestinationPosition);
                           
                                // The fire bomb also leaves a pooled burn tile at the impact point
                                // carrying the shot's damage, source tower and gold support.
                                GroundTileEffectScript tileEffect = Utils.gameState.ObjectPool.GetAvailableBurnTile();
                                tileEffect.ActivateAsSplashTowerBurn(Data.Damage, Data.DestinationPosition, Data.SourceTower, Data.GoldSupport);
                                Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Burn);
                                break;
                            case Utils.ProjectileType.Earth:
                                radius = 40f;
                                Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Earth_Explosion, Data.DestinationPosition);
                                Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Splash);
                                break;
                            case Utils.ProjectileType.Spread:
                                // The splash tower's advanced upgrade widens the spread radius by
                                // 30%, from 45 to 58.5.
                                radius = 45f * (Utils.playerSave.HasAdvancedUpgrade(Utils.TowerType.Splash) ? 1.3f : 1f);
                                Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Splash_Explosion, Data.DestinationPosition);
                                Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Splash);
                                break;
                            case Utils.ProjectileType.Concussion:
                                radius = 30f;
                                Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Concussion_Explosion, Data.DestinationPosition);
                                Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Splash);
                                break;
                        }
                        //create a data object with the damage and type to pass to enemies when we do the splash damage
                        Common.ProjectileData dataToPass = new Common.ProjectileData();
                        // The fire bomb's splash carries 0 damage because its damage value went to
                        // the burn tile; other splash types pass their full damage, and the ignite
                        // duration is copied for all.
                        dataToPass.Setup(Data.Type == Utils.ProjectileType.FireBomb ? 0 : Data.Damage, Data.Type, Data.SourceTower, Data.GoldSupport);
                        dataToPass.IgniteDuration = Data.IgniteDuration;
                        // DestinationPosition is local to the parent, so it is converted to world
                        // space for the splash; the target enemy is passed along too.
                        Utils.gameState.DealSplashDamage(transform.parent.TransformPoint(Data.DestinationPosition), radius, dataToPass, 0f, true, Data.TargetEnemy);
                        Deactivate();
                        return;
                    }
                    else if(Data.TargetEnemy == null || Data.TargetEnemy.IsActive() == false)
                    {
                        // A direct shot that arrives with its target gone or inactive is
                        // discarded; with an active target it stays live and the hit comes from
                        // the trigger handler.
                        Deactivate();
                        return;
                    }
                }
            }

            // Every path that did not deactivate syncs the transform, including lightning and
            // fading shots.
            UpdateLocation();
	    }

        public void UpdateLocation()
        {
            this.transform.localPosition = Data.CurrentPosition;
            if (Data.Type == Common.Utils.ProjectileType.FireBomb)
            {
                // Fire bombs spin at 500 degrees per scaled second instead of facing their
                // heading.
                Data.RotationSpeed.z = Time.deltaTime * Utils.gameState.SpeedModifier * 500;
                this.transform.Rotate(Data.RotationSpeed);
            }
            else
            {
                //Rotate to the direction of the destination
                Data.CurrentRotation.x = Data.DestinationPosition.x - Data.CurrentPosition.x;
                Data.CurrentRotation.y = Data.DestinationPosition.y - Data.CurrentPosition.y;

                // Skipped at zero offset so the last heading is kept rather than snapping to angle
                // 0 on arrival.
                if(Data.CurrentRotation.x != 0 || Data.CurrentRotation.y != 0)
                {
                    Data.CurrentRotation.z = Mathf.Atan2(Data.CurrentRotation.y, Data.CurrentRotation.x) * Mathf.Rad2Deg;
                    this.transform.localEulerAngles = new Vector3(0f, 0f, Data.CurrentRotation.z);
                }
            }

            // Alpha follows fadeOutCounter only once it drops below 1; Activate restores full
            // alpha.
            if (Data.fadeOutCounter < 1f)
            {
                ProjectileSprite.color = new Color(1f, 1f, 1f, Data.fadeOutCounter);
            }
        }

        public void UpdateTransform()
        {
            if (Data.Type == Utils.ProjectileType.Lightning || Data.Type == Utils.ProjectileType.Branching || Data.Type == Utils.ProjectileType.Charging)
            {
                float dist = Vector3.Distance(Data.CurrentPosition, Data.DestinationPosition);
                ProjectileSprite.transform.localScale = new Vector3(dist / lightningWidth, 1f, 1f);
                // Shifting the sprite by half the distance along local x, with the object already
                // facing the destination, makes the bolt span from start to target.
                ProjectileSprite.transform.localPosition = new Vector3(dist / 2f, 0f, spriteZindex);
            }
            else
            {
                // Non-lightning sprites sit at the object origin at unit scale.
                ProjectileSprite.transform.localScale = new Vector3(1f, 1f, 1f);
                ProjectileSprite.transform.localPosition = new Vector3(0f, 0f, spriteZindex);
            }
        }

        public bool IsActive()
        {
            return this.gameObject.activeSelf;
        }

        public void Activate(Vector3 startWorldPosition)
        {
            spriteZindex = Data.IsLightningType() ? 0.695f : 0f;

            this.transform.position = startWorldPosition;

            // The world start is converted to local and local z is zeroed, so every projectile
            // moves on the same depth plane; CurrentPosition starts from there.
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
            Data.CurrentPosition = transform.localPosition;

            // Cleared so that only the lightning types set below run the frame timer.
            lightningCooldown = 0f;

            // Sprite chosen by type; Rapid reuses the fire projectile sprite, and types with no
            // branch keep the sprite already set.
            if (Data.Type == Utils.ProjectileType.IceBolt) { ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName("Effects_Ice_Icebolt_Projectile"); }
            else if (Data.Type == Utils.ProjectileType.LongBolt) { ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName("Effects_Ice_Longbolt_Projectile"); }
            else if (Data.Type == Utils.ProjectileType.FrostBolt) { ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName("Effects_Ice_Frostbolt_Projectile"); }
            else if (Data.Type == Utils.ProjectileType.Fire) { ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName("Effects_Fire_Fire_Projectile"); }
            else if (Data.Type == Utils.ProjectileType.FireBomb) { ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName("Effects_Fire_Firebomb_Projectile"); }
            else if (Data.Type == Utils.ProjectileType.Rapid) { ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName("Effects_Fire_Fire_Projectile"); }
            else if (Data.Type == Utils.ProjectileType.Earth) { ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName("Effects_Earth_Earth_Projectile"); }
            else if (Data.Type == Utils.ProjectileType.Spread) { ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName("Effects_Earth_Splash_Projectile"); }
            else if (Data.Type == Utils.ProjectileType.Concussion) { ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName("Effects_Earth_Concussion_Projectile"); }
            else if (Data.Type == Utils.ProjectileType.Lightning || Data.Type == Utils.ProjectileType.Branching)
            {
                // Critical shots use the C1 and C2 frame pair instead of the normal 1 and 2
                // frames.
                if (Data.Critical)
                {
                    lightningSpriteName1 = "Effects_Lightning_Lightning_Projectile-C1";
                    lightningSpriteName2 = "Effects_Lightning_Lightning_Projectile-C2";
                }
                else
                {
                    lightningSpriteName1 = "Effects_Lightning_Lightning_Projectile-1";
                    lightningSpriteName2 = "Effects_Lightning_Lightning_Projectile-2";
                }

                lightningFlashTime = 0.1f;
                lightningCooldown = lightningFlashTime;
                ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName(lightningSpriteName1);
            }
            else if (Data.Type == Utils.ProjectileType.Charging)
            {
                if (Data.Critical)
                {
                    lightningSpriteName1 = "Effects_Lightning_Charging_Projectile-C1";
                    lightningSpriteName2 = "Effects_Lightning_Charging_Projectile-C2";
                }
                else
                {
                    lightningSpriteName1 = "Effects_Lightning_Charging_Projectile-1";
                    lightningSpriteName2 = "Effects_Lightning_Charging_Projectile-2";
                }

                // Charging frames stay up longer than lightning and branching frames.
                lightningFlashTime = 0.15f;
                lightningCooldown = lightningFlashTime;
                ProjectileSprite.spriteId = ProjectileSprite.GetSpriteIdByName(lightningSpriteName1);
            }

            // Full alpha undoes any fade left over from the object's previous use.
            ProjectileSprite.color = new Color(1f, 1f, 1f, 1f);

            // Position, heading and lightning stretch are applied before the object becomes
            // visible.
            UpdateLocation();
            UpdateTransform();

            this.gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            this.gameObject.SetActive(false);
            Data.Reset();
        }

        public void OnTriggerEnter2D(Collider2D other)
        {
		    // Contacts are ignored while inactive and with anything not tagged Enemy.
		    if (IsActive() && other.gameObject.tag == "Enemy")
		    {
                EnemyScript es = other.gameObject.GetComponent<EnemyScript>();
                // Splash types ignore contact; all others hit only the exact enemy they were aimed
                // at and pass through any other.
                if (Data.Type != Utils.ProjectileType.FireBomb && Data.Type != Utils.ProjectileType.Earth && Data.Type != Utils.ProjectileType.Spread && Data.Type != Utils.ProjectileType.Concussion
                    && Data.TargetEnemy != null && es == Data.TargetEnemy)
                {
                    es.Hit(Data);
                    Deactivate();
                }                
            }
	    }
    }
}
