/*
 * Builds pools of reusable GameObjects in Awake and hands out instances for projectiles, burn
 * tiles, floating text and particle effects. Each pool is a ManagedCollectionPool built from an
 * inspector-assigned prefab, a parent Transform and a per-pool count, and every request goes
 * through its GetAvailable. Particle requests map an enemy type or EffectType to one pool through
 * a switch, then the instance is positioned, activated and played. The projectile, burn-tile and
 * text getters return null until Awake has finished. Some prefab choices are read once from the
 * player save in Awake, so later upgrades do not change them.
 */
using UnityEngine;

namespace Dig.Common
{
	/// <summary>
	/// Both the prefab and the Transform parent fields must be set in the inspector before Awake
	/// runs, because Awake passes them straight into the pool constructors.
	/// </summary>
	public class ObjectPoolManager : MonoBehaviour
	{
		//must select prefabs and corresponding transform parents in inspector
		public GameObject Prefab_Projectile;
		public GameObject Prefab_BurnTile;
		public GameObject Prefab_TextEffect;
		public GameObject Prefab_DigEffect_Dirt;
		public GameObject Prefab_DigEffect_Tunnel;
		public GameObject Prefab_DigEffect_Dust;
		public GameObject Prefab_UpgradeEffect;
		public GameObject Prefab_PowerOrbEffect;
		public GameObject Prefab_ED_Fast1;
		public GameObject Prefab_ED_Fast2;
		public GameObject Prefab_ED_Fast3;
		public GameObject Prefab_ED_Fast4;
		public GameObject Prefab_ED_Green1;
		public GameObject Prefab_ED_Blue1;
		public GameObject Prefab_ED_Grey1;
		public GameObject Prefab_ED_Pink1;
		public GameObject Prefab_ED_Pink2;
		public GameObject Prefab_ED_IE;
		public GameObject Prefab_ED_FE;
		public GameObject Prefab_ED_LE;
		public GameObject Prefab_ED_EE;
		public GameObject Prefab_ED_Destroyer1;
		public GameObject Prefab_ED_Destroyer2;
		public GameObject Prefab_ED_FinalBoss;
		public GameObject Prefab_ArmourBreak;
		public GameObject Prefab_CastleGate_Explosion;
		public GameObject Prefab_CastleGate_Smoke;
		public GameObject Prefab_Tower_Unfreeze;
		public GameObject Prefab_Firebomb_Explosion;
		public GameObject Prefab_Earth_Explosion;
		public GameObject Prefab_Splash_Explosion_Small;
		public GameObject Prefab_Splash_Explosion_Large;
		public GameObject Prefab_Concussion_Explosion;
		public GameObject Prefab_Missile_FireballSpark;
		public GameObject Prefab_Trap_Damage_Explosion_Small;
		public GameObject Prefab_Trap_Damage_Explosion_Large;
		public GameObject Prefab_Trap_Freeze_Explosion_Small;
		public GameObject Prefab_Trap_Freeze_Explosion_Large;
		public GameObject Prefab_Trap_Acid_Explosion_Small;
		public GameObject Prefab_Trap_Acid_Explosion_Large;
		public GameObject Prefab_Trap_Sticky_Explosion_Small;
		public GameObject Prefab_Trap_Sticky_Explosion_Large;

		/// <summary>
		/// Several pools share a parent: the dig parent serves dig, castle gate, tower unfreeze,
		/// upgrade and power orb effects; the projectile parent also serves four explosion pools;
		/// the mine parent serves the fireball spark and all four trap pools.
		/// </summary>
		public Transform ProjectileTransformParent;
		public Transform BurnTransformParent;
		public Transform ElementalExplosionsTransformParent;
		public Transform EnemyDeathTransformParent;
		public Transform DigEffectTransformParent;
		public Transform MineParentActiveTransformParent;
		public Transform TextEffectTransformParent;

		/// <summary>
		/// There is one pool per effect, except that Tower_Unfreeze serves two EffectType values
		/// and the Splash and trap pools each hold one of two prefabs, chosen in Awake.
		/// </summary>
		ManagedCollectionPool Projectile;
		ManagedCollectionPool TextEffect;
		ManagedCollectionPool BurnTile;
		ManagedCollectionPool DigEffect_Dirt;
		ManagedCollectionPool DigEffect_Tunnel;
		ManagedCollectionPool DigEffect_Dust;
		ManagedCollectionPool ED_Fast1;
		ManagedCollectionPool ED_Fast2;
		ManagedCollectionPool ED_Fast3;
		ManagedCollectionPool ED_Fast4;
		ManagedCollectionPool ED_Green1;
		ManagedCollectionPool ED_Blue1;
		ManagedCollectionPool ED_Grey1;
		ManagedCollectionPool ED_Pink1;
		ManagedCollectionPool ED_Pink2;
		ManagedCollectionPool ED_IE;
		ManagedCollectionPool ED_FE;
		ManagedCollectionPool ED_LE;
		ManagedCollectionPool ED_EE;
		ManagedCollectionPool ED_Destroyer1;
		ManagedCollectionPool ED_Destroyer2;
		ManagedCollectionPool ED_FinalBoss;
		ManagedCollectionPool ArmourBreak;
		ManagedCollectionPool CastleGate_Explosion;
		ManagedCollectionPool CastleGate_Smoke;
		ManagedCollectionPool Tower_Unfreeze;
		ManagedCollectionPool Upgrade_Effect;
		ManagedCollectionPool PowerOrb_Effect;
		ManagedCollectionPool Firebomb_Explosion;
		ManagedCollectionPool Earth_Explosion;
		ManagedCollectionPool Splash_Explosion;
		ManagedCollectionPool Concussion_Explosion;
		ManagedCollectionPool Missile_FireballSpark;
		ManagedCollectionPool Trap_Damage_Explosion;
		ManagedCollectionPool Trap_Freeze_Explosion;
		ManagedCollectionPool Trap_Acid_Explosion;
		ManagedCollectionPool Trap_Sticky_Explosion;

		/// <summary>
		/// Set to true as the last step of Awake; the three public getters check it and return null
		/// while it is false.
		/// </summary>
		public bool Instantiated = false;
		/// <summary>
		/// Starts at -0.1 and drops by 0.00001 for each burn tile handed out, so the first tile
		/// gets z -0.10001, the second -0.10002, and no two tiles share a depth.
		/// </summary>
		float burnZIndex = -0.1f;
		
		/// <summary>
		/// Only these values are handled by ShowParticleEffect; None has no case there, so
		/// requesting it shows nothing.
		/// </summary>
		public enum EffectType
		{
			None = 0,
			Dig_Dirt = 1,
			Dig_Tunnel = 2,
			Dig_Dust = 3,
			Upgrade = 4,
			PowerCrystal = 5,
			CastleGate_Explosion = 6,
			CastleGate_Smoke = 7,
			Tower_Unfreeze_Small = 8,
			Tower_Unfreeze_Large = 9,
			Firebomb_Explosion = 10,
			Earth_Explosion = 11,
			Splash_Explosion = 12,
			Concussion_Explosion = 13,
			Trap_Damage = 14,
			Trap_Freeze = 15,
			Trap_Acid = 16,
			Trap_Sticky = 17,
			Missile_FireballSpark = 18,
			ArmourBreak = 19,
		}

		/// <summary>
		/// Unity calls Awake once when the component loads. Utils.playerSave is read here, so it
		/// must be set before this object wakes or the upgrade checks throw.
		/// </summary>
		void Awake ()
		{
			Projectile = new ManagedCollectionPool (Prefab_Projectile, ProjectileTransformParent, 100);
			TextEffect = new ManagedCollectionPool (Prefab_TextEffect, TextEffectTransformParent, 3);
			BurnTile = new ManagedCollectionPool (Prefab_BurnTile, BurnTransformParent, 10);
			DigEffect_Dirt = new ManagedCollectionPool (Prefab_DigEffect_Dirt, DigEffectTransformParent, 5);
			DigEffect_Tunnel = new ManagedCollectionPool (Prefab_DigEffect_Tunnel, DigEffectTransformParent, 5);
			DigEffect_Dust = new ManagedCollectionPool (Prefab_DigEffect_Dust, DigEffectTransformParent, 5);
			ED_Fast1 = new ManagedCollectionPool (Prefab_ED_Fast1, EnemyDeathTransformParent, 5);
			ED_Fast2 = new ManagedCollectionPool (Prefab_ED_Fast2, EnemyDeathTransformParent, 5);
			ED_Fast3 = new ManagedCollectionPool (Prefab_ED_Fast3, EnemyDeathTransformParent, 5);
			ED_Fast4 = new ManagedCollectionPool (Prefab_ED_Fast4, EnemyDeathTransformParent, 5);
			ED_Green1 = new ManagedCollectionPool (Prefab_ED_Green1, EnemyDeathTransformParent, 5);
			ED_Blue1 = new ManagedCollectionPool (Prefab_ED_Blue1, EnemyDeathTransformParent, 5);
			ED_Grey1 = new ManagedCollectionPool (Prefab_ED_Grey1, EnemyDeathTransformParent, 3);
			ED_Pink1 = new ManagedCollectionPool (Prefab_ED_Pink1, EnemyDeathTransformParent, 3);
			ED_Pink2 = new ManagedCollectionPool (Prefab_ED_Pink2, EnemyDeathTransformParent, 1);
			ED_IE = new ManagedCollectionPool (Prefab_ED_IE, EnemyDeathTransformParent, 3);
			ED_FE = new ManagedCollectionPool (Prefab_ED_FE, EnemyDeathTransformParent, 3);
			ED_LE = new ManagedCollectionPool (Prefab_ED_LE, EnemyDeathTransformParent, 3);
			ED_EE = new ManagedCollectionPool (Prefab_ED_EE, EnemyDeathTransformParent, 3);
			ED_Destroyer1 = new ManagedCollectionPool (Prefab_ED_Destroyer1, EnemyDeathTransformParent, 1);
			ED_Destroyer2 = new ManagedCollectionPool (Prefab_ED_Destroyer2, EnemyDeathTransformParent, 1);
			ED_FinalBoss = new ManagedCollectionPool (Prefab_ED_FinalBoss, EnemyDeathTransformParent, 1);
			ArmourBreak = new ManagedCollectionPool (Prefab_ArmourBreak, EnemyDeathTransformParent, 1);
			CastleGate_Explosion = new ManagedCollectionPool (Prefab_CastleGate_Explosion, DigEffectTransformParent, 2);
			CastleGate_Smoke = new ManagedCollectionPool (Prefab_CastleGate_Smoke, DigEffectTransformParent, 3);
			Tower_Unfreeze = new ManagedCollectionPool (Prefab_Tower_Unfreeze, DigEffectTransformParent, 5);
			Missile_FireballSpark = new ManagedCollectionPool (Prefab_Missile_FireballSpark, MineParentActiveTransformParent, 4);
			Upgrade_Effect = new ManagedCollectionPool (Prefab_UpgradeEffect, DigEffectTransformParent, 2);
			PowerOrb_Effect = new ManagedCollectionPool (Prefab_PowerOrbEffect, DigEffectTransformParent, 1);
			Firebomb_Explosion = new ManagedCollectionPool (Prefab_Firebomb_Explosion, ProjectileTransformParent, 5);
			Earth_Explosion = new ManagedCollectionPool (Prefab_Earth_Explosion, ProjectileTransformParent, 5);
			// The splash prefab is fixed here from the advanced upgrade flag; buying the upgrade
			// later does not swap the prefab until a new instance of this component runs Awake.
			Splash_Explosion = new ManagedCollectionPool (Utils.playerSave.HasAdvancedUpgrade(Utils.TowerType.Splash) ? Prefab_Splash_Explosion_Large : Prefab_Splash_Explosion_Small, ProjectileTransformParent, 5);
			Concussion_Explosion = new ManagedCollectionPool (Prefab_Concussion_Explosion, ProjectileTransformParent, 5);
			// Each trap pool likewise takes the large or small prefab from its save flag at this
			// moment, with a count of 1.
			Trap_Damage_Explosion = new ManagedCollectionPool (Utils.playerSave.DamageTrapUpgrade ? Prefab_Trap_Damage_Explosion_Large : Prefab_Trap_Damage_Explosion_Small, MineParentActiveTransformParent, 1);
			Trap_Freeze_Explosion = new ManagedCollectionPool (Utils.playerSave.FreezeTrapUpgrade ? Prefab_Trap_Freeze_Explosion_Large : Prefab_Trap_Freeze_Explosion_Small, MineParentActiveTransformParent, 1);
			Trap_Acid_Explosion = new ManagedCollectionPool (Utils.playerSave.AcidTrapUpgrade ? Prefab_Trap_Acid_Explosion_Large : Prefab_Trap_Acid_Explosion_Small, MineParentActiveTransformParent, 1);
			Trap_Sticky_Explosion = new ManagedCollectionPool (Utils.playerSave.StickyTrapUpgrade ? Prefab_Trap_Sticky_Explosion_Large : Prefab_Trap_Sticky_Explosion_Small, MineParentActiveTransformParent, 1);
			// Set only after every pool exists, so a getter never reaches a pool field that is
			// still null.
			Instantiated = true;
		}
		
		/// <summary>
		/// Picks the death-effect pool from the enemy type and, for some types, the level. Several
		/// types share a pool: Weak, Splitter and Ogre use Green1; IceElemental and IceBolt use IE;
		/// Ghost and Taunt use Grey1. Any type not listed falls to Blue1.
		/// </summary>
		public void ShowEnemyDeathEffect(Utils.EnemyType type, int level, Vector3 localPosition)
		{
			ParticleSystem p = null;

			switch(type)
			{
				case Utils.EnemyType.Fast:
					// Only levels 1 to 4 match; a Fast enemy at level 5 leaves p null and no
					// effect is shown.
					if(level == 1)
					{
						p = ED_Fast1.GetAvailable().GetComponent<ParticleSystem>();
					}else if(level == 2)
					{
						p = ED_Fast2.GetAvailable().GetComponent<ParticleSystem>();
					}else if(level == 3)
					{
						p = ED_Fast3.GetAvailable().GetComponent<ParticleSystem>();
					}else if(level == 4)
					{
						p = ED_Fast4.GetAvailable().GetComponent<ParticleSystem>();
					}
					break;
				case Utils.EnemyType.Weak:
					p = ED_Green1.GetAvailable().GetComponent<ParticleSystem>();
					break;
				case Utils.EnemyType.Splitter:
					p = ED_Green1.GetAvailable().GetComponent<ParticleSystem>();
					break;
				case Utils.EnemyType.FinalBoss:
					p = ED_FinalBoss.GetAvailable().GetComponent<ParticleSystem>();
					break;
				case Utils.EnemyType.IceElemental:
					p = ED_IE.GetAvailable().GetComponent<ParticleSystem>();
					break;
				case Utils.EnemyType.IceBolt:
					p = ED_IE.GetAvailable().GetComponent<ParticleSystem>();
					break;
				case Utils.EnemyType.FireElemental:
					p = ED_FE.GetAvailable().GetComponent<ParticleSystem>();
					break;
				case Utils.EnemyType.LightningElemental:
					p = ED_LE.GetAvailable().GetComponent<ParticleSystem>();
					break;
				case Utils.EnemyType.EarthElemental:
					p = ED_EE.GetAvailable().GetComponent<ParticleSystem>();
					break;
				case Utils.EnemyType.Ghost:
					p = ED_Grey1.GetAvailable().GetComponent<ParticleSystem>();
					break;
				case Utils.EnemyType.Taunt:
					p = ED_Grey1.GetAvailable().GetComponent<ParticleSystem>();
					break;
				case Utils.EnemyType.Destroyer:
					// Levels 3 and 4 reuse the lightning and ice pools; any level outside 1 to 4
					// leaves p null.
					if(level == 1)
					{
						p = ED_Destroyer1.GetAvailable().GetComponent<ParticleSystem>();
					}else if(level == 2)
					{
						p = ED_Destroyer2.GetAvailable().GetComponent<ParticleSystem>();
					}else if(level == 3)
					{
						p = ED_LE.GetAvailable().GetComponent<ParticleSystem>();
					}else if(level == 4)
					{
						p = ED_IE.GetAvailable().GetComponent<ParticleSystem>();
					}
					break;
				case Utils.EnemyType.Spawner:
					// Level 1 uses Pink1; every other level, including 0 or 5, uses Pink2.
					if(level == 1)
					{
						p = ED_Pink1.GetAvailable().GetComponent<ParticleSystem>();
					}else{
						p = ED_Pink2.GetAvailable().GetComponent<ParticleSystem>();
					}
					break;
				case Utils.EnemyType.Ogre:
					p = ED_Green1.GetAvailable().GetComponent<ParticleSystem>();
					break;
				default:
					p = ED_Blue1.GetAvailable().GetComponent<ParticleSystem>();
					break;
			}

			// p stays null for unmatched levels, and GetComponent returns null if the pooled
			// object has no ParticleSystem; either way nothing is shown.
			if(p != null)
			{
				// The incoming z is discarded and replaced by 0. The position is local, so it is
				// measured from whatever parent the pooled instance has.
				p.transform.localPosition = new Vector3(localPosition.x, localPosition.y, 0);
				// The object is activated before Play, since an inactive ParticleSystem does not
				// emit.
				p.gameObject.SetActive(true);
				p.Play();
			}
		}

		/// <summary>
		/// Drops position.z and uses zlocalIndex instead, so callers set depth separately from the
		/// 2D position.
		/// </summary>
		public void ShowLocalParticleEffect (EffectType type, Vector3 position, float zlocalIndex = 0)
		{
			ShowParticleEffect (type, position.x, position.y, zlocalIndex, false);
		}

		/// <summary>
		/// Passes all three coordinates through as a world-space position.
		/// </summary>
		public void ShowWorldParticleEffect(EffectType type, float x, float y, float z)
		{
			ShowParticleEffect (type, x, y, z, true);
		}

		/// <summary>
		/// Maps the effect type to its pool, then places the instance in world or local space
		/// depending on useWorldPosition. None and any value without a case leave p null, so
		/// nothing plays.
		/// </summary>
		private void ShowParticleEffect (EffectType type, float x, float y, float z, bool useWorldPosition)
		{
			ParticleSystem p = null;
			
			switch(type)
			{
			case EffectType.Earth_Explosion:
				p = Earth_Explosion.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Splash_Explosion:
				p = Splash_Explosion.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Concussion_Explosion:
				p = Concussion_Explosion.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Firebomb_Explosion:
				p = Firebomb_Explosion.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Dig_Dirt:
				p = DigEffect_Dirt.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Dig_Tunnel:
				p = DigEffect_Tunnel.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Dig_Dust:
				p = DigEffect_Dust.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Upgrade:
				p = Upgrade_Effect.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.PowerCrystal:
				p = PowerOrb_Effect.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.CastleGate_Explosion:
				p = CastleGate_Explosion.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.CastleGate_Smoke:
				p = CastleGate_Smoke.GetAvailable().GetComponent<ParticleSystem>();
				break;
			// Both unfreeze sizes come from the same pool, so scale is written on every request;
			// without resetting to 1 here, a small request could reuse an instance left at 1.1 by
			// a large one.
			case EffectType.Tower_Unfreeze_Small:
				p = Tower_Unfreeze.GetAvailable().GetComponent<ParticleSystem>();
				p.transform.localScale = new Vector3(1,1,1);
				break;
			case EffectType.Tower_Unfreeze_Large:
				p = Tower_Unfreeze.GetAvailable().GetComponent<ParticleSystem>();
				p.transform.localScale = new Vector3(1.1f,1.1f,1);
				break;
			case EffectType.Trap_Damage:
				p = Trap_Damage_Explosion.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Trap_Freeze:
				p = Trap_Freeze_Explosion.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Trap_Acid:
				p = Trap_Acid_Explosion.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Trap_Sticky:
				p = Trap_Sticky_Explosion.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.Missile_FireballSpark:
				p = Missile_FireballSpark.GetAvailable().GetComponent<ParticleSystem>();
				break;
			case EffectType.ArmourBreak:
				p = ArmourBreak.GetAvailable().GetComponent<ParticleSystem>();
				break;
			}
			
			if(p != null)
			{
				// World space ignores the parent's transform; local space is offset from the
				// instance's parent.
				if (useWorldPosition) {
					p.transform.position = new Vector3(x, y, z);
				} else {
					p.transform.localPosition = new Vector3 (x, y, z);
				}
				p.gameObject.SetActive(true);
				p.Play();
			}
		}

		/// <summary>
		/// Returns null before Awake, so callers must check the result. The instance is returned as
		/// fetched, with no position set and no activation.
		/// </summary>
		public ProjectileScript GetAvailableProjectile()
		{
			if(Instantiated)
				return Projectile.GetAvailable().GetComponent<ProjectileScript>();
			else
				return null;
		}
		
		/// <summary>
		/// Each burn tile gets a fresh depth from SetZIndex before it is returned, so tiles laid
		/// over each other do not share a z value.
		/// </summary>
		public GroundTileEffectScript GetAvailableBurnTile()
		{
			if(Instantiated)
				return SetZIndex(BurnTile.GetAvailable().GetComponent<GroundTileEffectScript>());
			else
				return null;
		}
		
		/// <summary>
		/// Returns null before Awake; as with projectiles, the caller positions and shows the text
		/// effect.
		/// </summary>
		public TextEffectScript GetAvailableTextEffect()
		{
			if(Instantiated)
				return TextEffect.GetAvailable().GetComponent<TextEffectScript>();
			else
				return null;
		}

		/// <summary>
		/// Overwrites the tile's local x and y with 0 along with the new z. Any horizontal
		/// placement must happen after this call, and keeping the z it assigned is what keeps
		/// depths distinct.
		/// </summary>
		private GroundTileEffectScript SetZIndex(GroundTileEffectScript burnTile)
		{
			burnZIndex -= 0.00001f;
			burnTile.transform.localPosition = new Vector3(0,0,burnZIndex);
			return burnTile;
		}
	}
}
