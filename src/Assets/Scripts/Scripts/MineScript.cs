/*
 * Handles one placed trap. Activate arms it on a ground tile, and the child MineCollisionScript
 * calls TriggerTrap when an enemy enters. Update then runs a half-second fuse scaled by game speed
 * and pauses it while the game is paused. Detonate applies the effect for the mine's type, turns
 * the mine into an Exploded hole, destroys the collision child and raises MineDetonated. While the
 * mine is armed and idle, its pulse sprite fades in and out.
 */
using System;
using UnityEngine;
using Dig.Common;

namespace Dig
{
	public class MineScript : MonoBehaviour 
	{
		public Utils.MineType CurrentType;
		public MineCollisionScript CollisionScript;

		[SerializeField] private tk2dSprite MineSprite;
		[SerializeField] private tk2dSprite EffectSprite;
		[SerializeField] private tk2dSlicedSprite Mask;
		
		private Transform effectsParentTransform;
		private Color transparencyColor = new Color(1, 1, 1, 1);
		private bool detonating = false;
		private float detonatingCountDown = 0;
		public bool Active = false;
		/// <summary>
		/// A suffix taken from the ground tile and used to pick the mask and hole sprite names.
		/// </summary>
		private string LorD = "L";
		/// <summary>
		/// True when the tile is stone or tunnel. An exploded mine on such a tile uses the stone
		/// hole sprite and no mask.
		/// </summary>
		private bool StoneBackground = false;

		public delegate void MineDetonatedEventHandler(object sender, EventArgs e);
		public event MineDetonatedEventHandler MineDetonated;
		
		void Awake()
		{

		}
		
		// Use this for initialization
		void Start ()
		{

		}
		
		// Update is called once per frame
		void Update ()
		{
            if (Utils.gameState.Paused)
            {
                return;
            }

			if (Utils.IsActiveMineType(CurrentType))
			{
				if (detonating) 
				{
					// Scaling by SpeedModifier shortens the fuse at higher game speeds. For
					// example, at a modifier of 2 the 0.5 s fuse lasts 0.25 s.
					detonatingCountDown -= Time.deltaTime * Utils.gameState.SpeedModifier;
					if (detonatingCountDown <= 0) 
					{
						detonating = false;
						Detonate();
					}
				}
				else 
				{
					// The alpha is sin(2t)/2 + 0.5, which stays between 0 and 1 and repeats every
					// π seconds. At t = 0 it is 0.5, and at t = π/4 it is 1.
					transparencyColor.a = (Mathf.Sin(Time.time * 2) / 2) + 0.5f;
					EffectSprite.color = transparencyColor;
				}
			}
		}
		
		public void TriggerTrap()
		{
			// The guard keeps repeated enemy contacts from restarting the fuse or growing the
			// pulse sprite again.
			if (!detonating)
			{
				detonating = true;
                Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Trap_Click);
				detonatingCountDown = 0.5f;

				// The pulse is frozen at full opacity and enlarged, because Update stops animating
				// it once detonating is set.
				transparencyColor.a = 1;
				EffectSprite.color = transparencyColor;
				EffectSprite.transform.localScale += new Vector3(0.15f, 0.15f, 0);
			}
		}
		
		public void Detonate()
		{
			// A mine that is already Exploded fails this check, so it can never detonate twice.
			if (Utils.IsActiveMineType(CurrentType))
			{
				var projectileData = new ProjectileData();
				float radius = 100;
				ObjectPoolManager.EffectType effectType = ObjectPoolManager.EffectType.None;

				if (CurrentType == Utils.MineType.Damage)
				{
                    Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Trap_Damage);
					effectType = ObjectPoolManager.EffectType.Trap_Damage;
					projectileData.Setup(Utils.playerSave.GetDamageMineDamage(), Utils.ProjectileType.None);
					
					if (Utils.playerSave.DamageTrapUpgrade)
					{
						// The upgrade adds 33 to the base radius of 100, giving 133.
						radius = 100 + 33;
					}
					else
					{
						radius = 100;
					}
				}
				else if (CurrentType == Utils.MineType.Freeze)
				{
                    Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Trap_Freeze);
					effectType = ObjectPoolManager.EffectType.Trap_Freeze;
					projectileData.Setup(0, Utils.ProjectileType.None);
					projectileData.FreezeDuration = Utils.playerSave.GetFreezeMineDuration();
					
					if (Utils.playerSave.FreezeTrapUpgrade)
					{
						radius = 100 + 33;
					}
					else
					{
						radius = 100;
					}
				}
				else if (CurrentType == Utils.MineType.Acid) 
				{
					Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Trap_Acid);
					effectType = ObjectPoolManager.EffectType.Trap_Acid;
					projectileData.Setup(0, Utils.ProjectileType.None);
					if (Utils.playerSave.AcidTrapUpgrade)
					{
						radius = 100 + 33;
						// The upgraded acid mine lasts 25 instead of 20 and also gets the wider
						// radius.
						projectileData.AcidDuration = 25;
					}
					else
					{
						radius = 100;
						projectileData.AcidDuration = 20;
					}

				}
				else if(CurrentType == Utils.MineType.Sticky)
				{
					Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Trap_Sticky);
					effectType = ObjectPoolManager.EffectType.Trap_Sticky;
					// Sticky mines deal no splash damage. Clearing projectileData skips the
					// DealSplashDamage call below, and a pooled tile effect is placed at the mine
					// instead.
					projectileData = null;

					var tileEffect = Utils.gameState.ObjectPool.GetAvailableBurnTile();
					tileEffect.ActivateAsSticky(transform.position);
				}
				
				if (effectType != ObjectPoolManager.EffectType.None)
				{
					Utils.gameState.ObjectPool.ShowLocalParticleEffect(effectType, transform.localPosition, 0);
				}
				
				if (projectileData != null)
				{
					Utils.gameState.DealSplashDamage(transform.position, 
					                                 radius, 
					                                 projectileData, 
					                                 0, false, null);
				}

				// Setting the Exploded type first disarms the mine for IsActive and Update before
				// the graphic turns into a hole.
				CurrentType = Utils.MineType.Exploded;
				UpdateGraphic(CurrentType);

                // Destroying the collider child stops any further triggers. Listeners are told
                // only once the mine is inert.
                Destroy(CollisionScript.gameObject);
                MineDetonated(this, new EventArgs());
            }
		}
		
		public bool IsActive() 
		{
			if (Utils.IsActiveMineType(CurrentType)) 
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Sets the type and parent, then moves the mine by the ground-dependent offset. Next it
		/// picks the mask sprite and graphic and enables the object. Last, it rotates the trigger
		/// collider to match which sides of the tile are dug.
		/// </summary>
		public void Activate(Utils.MineType type, Transform mineParent, Transform effectsParent, Vector3 position, GroundTileScript ground)
		{
			CurrentType = type;
			transform.parent = mineParent;
			transform.localPosition = new Vector3(position.x, position.y, 0);
			transform.localPosition += Utils.GetMineOffset(ground);
			// The mask is shifted back by the same offset the mine was moved.
			Mask.transform.localPosition -= Utils.GetMineOffset(ground);
			
			LorD = ground.LorD();
			StoneBackground = ground.IsStoneOrTunnel();
			Mask.SetSprite("Effects_Tunnel_BG_" + LorD);

            effectsParentTransform = effectsParent;
			UpdateGraphic(CurrentType);
			Active = true;
			
			this.gameObject.SetActive(true);

			// A north-south run uses 0°. The north-east and south-west bends use 45°. The
			// south-east and north-west bends use 315°. Any other dug pattern leaves the collider
			// angle unchanged.
			if (ground.DugSouth && ground.DugNorth)
			{
				CollisionScript.SetColliderAngle(0);
			}
			else if (ground.DugNorth && ground.DugEast)
			{
				CollisionScript.SetColliderAngle(45);
			}
			else if (ground.DugSouth && ground.DugWest)
			{
				CollisionScript.SetColliderAngle(45);
			}
			else if (ground.DugEast && ground.DugWest)
			{
				GroundTileScript previousTile = Utils.gameState.GetPreviousTileInPath(ground);
				// For an east-west run the path direction decides the angle. It is 90° when the
				// previous tile lies to the left, and 270° otherwise, including when there is no
				// previous tile.
				if (previousTile != null && ground.X > previousTile.X)
				{
					CollisionScript.SetColliderAngle(90);
				}
				else
				{
					CollisionScript.SetColliderAngle(270);
				}
			}
			else if (ground.DugSouth && ground.DugEast)
			{
				CollisionScript.SetColliderAngle(315);
			}
			else if (ground.DugNorth && ground.DugWest)
			{
				CollisionScript.SetColliderAngle(315);
			}
		}

		/// <summary>
		/// Returns |(T/2 + normalOffset)/√2 − T/2|, where T is the ground tile size. For example,
		/// with normalOffset 0 the distance is below T/2, so the result is T/2 × (1 − 1/√2), about
		/// 0.29 × T/2.
		/// </summary>
		public float GetCircularOffsetDistance(float normalOffset)
		{
			var centerNormalOffsetDistance = (Utils.GroundTileSize/2) + normalOffset;
			var distance = centerNormalOffsetDistance / Mathf.Sqrt(2);

			if (distance > Utils.GroundTileSize / 2) 
			{
				return distance - (Utils.GroundTileSize / 2);
			}
			else
			{
				return (Utils.GroundTileSize /2) - distance;
			}
		}

        public void Deactivate()
        {
            gameObject.SetActive(false);
            Active = false;
        }
		
		private void UpdateGraphic(Utils.MineType type)
		{
			// The mask is hidden for every armed type. Only an exploded mine on non-stone ground
			// shows it again.
			Mask.gameObject.SetActive(false);
			
			switch (type)
			{
				case Utils.MineType.Damage:
				MineSprite.SetSprite("Effects_Trap_Explosive");
				EffectSprite.SetSprite("Effects_Trap_Explosive_Pulse");
				break;
				
				case Utils.MineType.Freeze:
				MineSprite.SetSprite("Effects_Trap_Freeze");
				EffectSprite.SetSprite("Effects_Trap_Freeze_Pulse");
				break;
				
				case Utils.MineType.Acid:
				MineSprite.SetSprite("Effects_Trap_Acid");
				EffectSprite.SetSprite("Effects_Trap_Acid_Pulse");
				break;

				case Utils.MineType.Sticky:
				MineSprite.SetSprite("Effects_Trap_Sticky");
				EffectSprite.SetSprite("Effects_Trap_Sticky_Pulse");
				break;
				
				case Utils.MineType.Exploded:
				MineSprite.SetSprite(StoneBackground ? "Effects_Trap_Hole_Stone" : "Effects_Trap_Hole_" + LorD);
				// The hole has no pulse, so the effect sprite is turned off for good.
				EffectSprite.gameObject.SetActive(false);
			    Mask.gameObject.SetActive(!StoneBackground);
				break;
			}
		}
	}
}
