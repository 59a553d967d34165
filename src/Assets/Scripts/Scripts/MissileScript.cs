/*
 * Runs one launched item projectile, either a damage missile or a fireball. Activate sets up the
 * projectile data and travel sound, places the projectile at the start position aimed at the first
 * path point, and creates the visual prefab as a child. It then hands movement to MovementScript
 * and listens to its Explode event. Enemy contacts arrive through MissileTriggerScript. A damage
 * missile explodes on its first enemy contact and chains three shrinking blasts. A fireball passes
 * through enemies, stunning and hitting each one once, and explodes when movement raises Explode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Dig.Common;

namespace Dig
{
	public class MissileScript : MonoBehaviour 
	{
		public GameObject Prefab_Fireball;
		public GameObject Prefab_FireballExplosion;
		public GameObject Prefab_Missile;
		public GameObject Prefab_MissileExplosion;
		public MissileTriggerScript MissileTrigger;

		private Utils.MissileType Type;
		private int pathIndex;
		private Transform EffectsParentTransform;
		private Vector3 CurrentPosition = Vector3.zero;
		private Vector3 CurrentDestination = Vector3.zero;
		private ProjectileData projectileData = new ProjectileData();
		/// <summary>
		/// Enemies the fireball hit without killing. They are skipped on later contacts, so each
		/// survivor is hit only once.
		/// </summary>
		private List<EnemyScript> hitEnemies = new List<EnemyScript>();
		private int killCount = 0;
		private MovementScript movementScript;
		private bool hasTriggered = false;
		private GameObject sprite;
		/// <summary>
		/// Time left before another fireball spark may play. It counts down in Update, scaled by
		/// game speed.
		/// </summary>
		private float fireballSparkCooldown = 0;
		private bool playingTravelSound = false;
		private GameObject explosionPrefab;
		
		// Use this for initialization
		void Start ()
		{
		
		}
		
		void Update()
		{
			if (Utils.gameState.Paused)
            {
                return;
            }

			if (fireballSparkCooldown > 0)
			{
				fireballSparkCooldown -= Time.deltaTime * Utils.gameState.SpeedModifier;
			}
		}
		
		public void Activate(Utils.MissileType type, Transform parent, Vector3 startPosition, Transform effectsParent)
		{
			float posZ = 0;
			float speed = 0;
			Type = type;
			EffectsParentTransform = effectsParent;
			killCount = 0;

			GameObject missile = Prefab_Missile;
			GameObject explosion = Prefab_MissileExplosion;


			switch (Type)
			{
				case Utils.MissileType.Damage:
                    posZ = 0.01f;
					speed = 150;
			
					// The damage missile starts with 0 damage. ShowMissileExplosion sets the
					// damage to 500 before every blast.
					projectileData.Setup(0, Utils.ProjectileType.None);
					missile = Prefab_Missile;
					explosion = Prefab_MissileExplosion;

                    Utils.gameAudioManager.PlayMissileTravellingSound();
                    playingTravelSound = true;
					break;
					
				case Utils.MissileType.Fireball:
                    posZ = 0;
					speed = 250;
			
					// Each fireball contact deals 1000 damage. The final explosion then overwrites
					// this with 500.
					projectileData.Setup(1000, Utils.ProjectileType.ItemFireBall);
					missile = Prefab_Fireball;
					explosion = Prefab_FireballExplosion;

                    Utils.gameAudioManager.PlayFireballTravellingSound();
                    playingTravelSound = true;
					break;
			}
			explosionPrefab = explosion;
	
			pathIndex = 0;
			CurrentPosition = new Vector3(startPosition.x, startPosition.y, posZ);
			
			// The first destination is the first path point, not the start position.
			CurrentDestination = Utils.gameState.Path[pathIndex].Position;
			CurrentDestination.z = posZ; 
			
			transform.parent = parent;
			transform.localPosition = CurrentPosition;

			var missileTransform = Instantiate(missile).transform;
			missileTransform.parent = transform;
			missileTransform.position = transform.position;

			movementScript = GetComponent<MovementScript>();
			movementScript.Activate(CurrentPosition, speed, MissileTrigger, missileTransform);
			// Explode events from movement share the same handler as the explosion started by
			// enemy contact.
			movementScript.Explode += HandleExplode;

			if (Type == Utils.MissileType.Damage) 
			{
				// The rocket top is kept so it can be hidden after the first blast.
				sprite = missileTransform.FindChild("RocketTop").gameObject;
			}
		}
		
		public void HandleOnTriggerEnter2D(Collider2D other) 
		{
			if (other.gameObject.tag == "Enemy") 
			{
				if (Type == Utils.MissileType.Fireball) 
				{
					var enemy = other.gameObject.GetComponent<EnemyScript>();

					// Enemies with an active fireball immunity counter are ignored entirely, with
					// no stun, hit or spark.
					if (!hitEnemies.Contains(enemy) && enemy.Data.FireballImmuneCounter <= 0) 
					{
						enemy.Stun(7.5f);
	
						if (enemy.Hit(projectileData)) 
						{
							killCount++;
							// The equality test fires the achievement once per fireball, on its
							// 30th kill.
							if (killCount == 30)
							{
								Utils.playerData.UnlockAchievement(PlayerData.AchievementKey.FireballKills_30);
							}
						} 
						else
						{
							hitEnemies.Add(enemy);
						}

						ShowFireballSpark();
					}
				} 
				else if (Type == Utils.MissileType.Damage && !hasTriggered)
				{
					// The flag lets only the first enemy contact start the blast chain. Later
					// contacts are ignored.
					hasTriggered = true;
                    HandleExplode(1);
				}
			}
		}

        private void HandleExplode(int explosionNumber)
        {
            if (Type == Utils.MissileType.Damage)
            {
                // The travel sound is stopped once, whichever blast comes first.
                if (playingTravelSound)
                {
                    playingTravelSound = false;
                    Utils.gameAudioManager.StopMissileTravellingSound(false);
                }
                // Blasts 1, 2 and 3 each deal 500 damage, with radius 80, 70 and 60 and stun 5, 4
                // and 3. Blasts 1 and 2 schedule the next one through MovementScript, and blast 3
                // destroys the missile.
                if(explosionNumber == 1)
                {
                    ShowMissileExplosion(500, 80, 5);

                    //Second Explosion
                    movementScript.SetNextExplosion(2, 70);
                    if (sprite != null) 
                    {
						sprite.SetActive(false);
					}
                }
                else if(explosionNumber == 2)
                {
                    ShowMissileExplosion(500, 70, 4);

                    movementScript.SetNextExplosion(3, 70);
                }
                else if (explosionNumber == 3)
                {
                    ShowMissileExplosion(500, 60, 3);
                    Destroy(gameObject);
                }
                else
                {
                    // Any other number plays a first-size blast and then destroys the missile.
                    ShowMissileExplosion(500, 80, 5);

                    movementScript.SetNextExplosion(2, 60);
                    Destroy(gameObject);
                }
            }
            else if (Type == Utils.MissileType.Fireball)
            {
                if (playingTravelSound)
                {
                    playingTravelSound = false;
                    Utils.gameAudioManager.StopFireballTravellingSound(false);
                }
                // A fireball ends with one blast of 500 damage, radius 80 and stun 3, and is then
                // destroyed.
                ShowMissileExplosion(500, 80, 3);
                Destroy(gameObject);
            }
        }
		
		
		/// <summary>
		/// Writes the damage into the shared projectile data, plays a sound and a freshly
		/// instantiated particle system at the current position, applies splash damage in 2D, and
		/// shakes the camera.
		/// </summary>
		public void ShowMissileExplosion(double damage, float radius, float stunDuration)
		{
			projectileData.Damage = damage;

            if (Utils.gameAudioManager != null)
            {
                Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Trap_Damage);
            }

			var explosion = Instantiate(explosionPrefab);
			var particles = explosion.GetComponent<ParticleSystem>();

			particles.transform.position = transform.position;
			particles.Play();
			Utils.gameState.DealSplashDamage(new Vector2(transform.position.x, transform.position.y), 
			                                 radius, 
			                                 projectileData, 
			                                 stunDuration, false, null);
			Utils.RaiseCameraShakeEvent(2);
		}
	
		private void ShowFireballSpark()
		{
			// This rate-limits sparks to one every 0.3 s of scaled game time, so dense crowds do
			// not spam effects and sound.
			if (fireballSparkCooldown <= 0)
			{
				Utils.gameState.ObjectPool.ShowLocalParticleEffect(ObjectPoolManager.EffectType.Missile_FireballSpark, transform.localPosition, 0);
                Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Splash);
                fireballSparkCooldown = 0.3f;
			}
		}
	}
}
