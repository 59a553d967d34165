/*
 * Keeps the castle's gate and tower sprites in step with the shared state in Utils.gameState.
 * UpdateTowersRemaining walks the tower slots up to TowersRemainingMax. It shows towers below the
 * TowersRemaining count and hides the rest, optionally with rebuild or explosion effects. Rebuilt
 * towers start transparent and are queued in RebuildingTowers, which Update fades in every frame.
 * DestroyGate and DestroyGate2 swap the gate sprite and play particle effects chosen by the
 * current castle. Start switches all tower smoke off and syncs the towers without animation, so
 * the opening layout appears at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Dig.Common;

namespace Dig{
	public class CastleScript : MonoBehaviour{
		public ParticleSystem CastleGateDestroy;
		public ParticleSystem CastleGateDestroy2;
		public GameObject Castle3_SlowFog_Prefab;
		public GameObject TowerExplosion_Prefab;
		public GameObject CastleRebuildEffect_Prefab;
		public GameBackgroundScript backgroundScript;
		public tk2dSprite Gate;
		/// <summary>
		/// Indexed by tower slot, like backgroundScript.TowerSmokeEffects and SmokeParents;
		/// UpdateTowersRemaining reads indices 0 to TowersRemainingMax - 1.
		/// </summary>
		public tk2dSprite[] Towers = new tk2dSprite[10];
		/// <summary>
		/// Towers still fading in: UpdateTowersRemaining adds them with alpha 0 when animating, and
		/// Update removes each one once it reaches full alpha.
		/// </summary>
		private List<tk2dSprite> RebuildingTowers = new List<tk2dSprite>();

		void Awake(){}

		void Start (){
			for (int i = 0; i < backgroundScript.TowerSmokeEffects.Length; i++){				
				backgroundScript.TowerSmokeEffects[i].gameObject.SetActive(false);				
			}
			UpdateTowersRemaining(false);
		}
		
		void Update (){
			if (RebuildingTowers.Count > 0){
				float tempDeltaTime = Time.deltaTime;	
				
				// Walks backwards so RemoveAt does not shift entries not yet visited. Alpha rises
				// by deltaTime per frame, so a tower starting at 0 is opaque after about one
				// second.
				for (int i = RebuildingTowers.Count-1; i >=0; i--){
					// Clamps to exactly 1 rather than overshooting on the last frame.
					if ((RebuildingTowers[i].color.a + tempDeltaTime) >= 1.0f){
						RebuildingTowers[i].color = new Color(RebuildingTowers[i].color.r, RebuildingTowers[i].color.g, RebuildingTowers[i].color.b, 1.0f);
						RebuildingTowers.RemoveAt(i);
					}else{
						RebuildingTowers[i].color = new Color(RebuildingTowers[i].color.r, RebuildingTowers[i].color.g, RebuildingTowers[i].color.b, RebuildingTowers[i].color.a + tempDeltaTime);					
					}
				}				
			}			
		}	
		
		public void DestroyGate(){
			// A castle value not listed here leaves the gate unchanged and plays nothing.
			switch(Utils.gameState.GameCastle){
				case (int)Utils.Castle.Ports:{
					Gate.SetSprite("Castle_04_Gate-01-Open");
					
					// Ports also spawns a fog instance parented to the gate, 12 units up, tinted
					// to the gate's colour.
					ParticleSystem slowFog = GameObject.Instantiate(Castle3_SlowFog_Prefab).GetComponent<ParticleSystem>();
					slowFog.transform.parent = Gate.transform;
					slowFog.transform.localPosition = new Vector3(0, 12, -1);
					slowFog.gameObject.SetActive(true);
					slowFog.startColor = Gate.color;
					slowFog.Play();
					CastleGateDestroy2.Play();
					break;	
				}
				case (int)Utils.Castle.Hills:{
					Gate.SetSprite("Castle_03_Gate-01-Open");
					CastleGateDestroy.Play();
					break;	
				}
				case (int)Utils.Castle.Forest:{
					Gate.SetSprite("Castle_02_Gate-01-Open");
					CastleGateDestroy.Play();
					break;	
				}
				case (int)Utils.Castle.Outcrop:{
					Gate.SetSprite("Castle_01_Gate-01-Open");
					CastleGateDestroy.Play();
					break;	
				}
			}
		}
		public void DestroyGate2(){
			// Castles other than Hills and Ports keep their current gate sprite, but the effect
			// still plays.
			if (Utils.gameState.GameCastle == (int)Utils.Castle.Hills){
				Gate.SetSprite("Castle_03_Gate-01-Closed");				
			}else if (Utils.gameState.GameCastle == (int)Utils.Castle.Ports){
				Gate.SetSprite("Castle_04_Gate-01-Closed");								
			}				
			CastleGateDestroy2.Play();
		}
		
		/// <summary>
		/// Returns the reward gained: 150 for each tower exploded while animate is true and
		/// RecycleTowers is set. For example, dropping from 5 to 3 towers with both set returns
		/// 300.
		/// </summary>
		public int UpdateTowersRemaining(bool animate){
			int TotalDiamondReward =  0;
			
			// A negative count is clamped, so every slot is treated as destroyed.
			if (Utils.gameState.TowersRemaining < 0){
				Utils.gameState.TowersRemaining = 0;	
			}
			
			for (int i = 0; i < Utils.gameState.TowersRemainingMax; i++){
				if (i < Utils.gameState.TowersRemaining){
					// Effects run only for towers whose visibility actually changes; towers
					// already shown only have their smoke stopped.
					if (Towers[i].gameObject.activeSelf == false){
						Towers[i].gameObject.SetActive(true);
						
						if (animate){	
							Towers[i].color = new Color(Towers[i].color.r, Towers[i].color.g, Towers[i].color.b, 0.0f);
							RebuildingTowers.Add(Towers[i]);	
							
							GameObject tempRebuildEffect = GameObject.Instantiate(CastleRebuildEffect_Prefab);
							tempRebuildEffect.transform.parent = Towers[i].transform.parent;
							tempRebuildEffect.transform.localPosition = Towers[i].transform.localPosition + new Vector3(0, 60 + GetTowerExplosionAdjustment(i), -0.5f);
							// The rebuild effect removes itself after 2 seconds.
							GameObject.Destroy(tempRebuildEffect, 2f);
						}else{							
							Towers[i].color = new Color(Towers[i].color.r, Towers[i].color.g, Towers[i].color.b, 1.0f);	
						}
					}
					
					backgroundScript.TowerSmokeEffects[i].Stop();
					
				}else{
					if (Towers[i].gameObject.activeSelf == true){
						if (animate){
							GameObject towerExplosion = GameObject.Instantiate(TowerExplosion_Prefab);		
							towerExplosion.transform.parent = Towers[i].transform.parent;
							towerExplosion.transform.localPosition = Towers[i].transform.localPosition + new Vector3(0, 140 + GetTowerExplosionAdjustment(i), -1);
							towerExplosion.GetComponent<ParticleSystem>().Play();
							
							if (Utils.playerSave.RecycleTowers){
								// The last slot, index 9, shows its text lower, at 120 instead of
								// 160.
								Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Gold, 150, backgroundScript.SmokeParents[i].transform, new Vector3(0, ((i == 9) ? 120 : 160) + GetTowerExplosionAdjustment(i), -410), true);
								TotalDiamondReward += 150;
							}
						}
						
						Towers[i].gameObject.SetActive(false);
					}
					
					// Smoke for destroyed towers is only started or stopped when high-quality
					// effects are on.
					if (Utils.playerData.HighQualityEffects){
						// AllowSmoke takes a 1-based tower number, hence i+1.
						if (AllowSmoke(i+1)){
							backgroundScript.TowerSmokeEffects[i].gameObject.SetActive(true);
							backgroundScript.TowerSmokeEffects[i].Play();	
						}else{
							backgroundScript.TowerSmokeEffects[i].Stop();							
						}
					}
				}
			}	
			return TotalDiamondReward;
		}
		
		/// <summary>
		/// Vertical effect offset by castle and 0-based slot. For example, Hills slot 6 gives 220,
		/// and Ports slot 2 gives 40.
		/// </summary>
		private float GetTowerExplosionAdjustment(int towerNumber){
			if (Utils.gameState.GameCastle == (int)Utils.Castle.Ports){
				if (towerNumber <= 3){
					return 40;
				}else{
					return 145;	
				}
			}else if (Utils.gameState.GameCastle == (int)Utils.Castle.Hills){
				if (towerNumber <= 3){
					return -35;
				}else if (towerNumber == 6){
					return 220;
				}else{
					return 125;	
				}
			}else if (Utils.gameState.GameCastle == (int)Utils.Castle.Forest){
				return 15;
			}else{
				return 0;
			}			
		}
		
		/// <summary>
		/// Whether a destroyed tower may smoke depends on how many towers remain. For example,
		/// tower 8 (slot 7) smokes only if at least 5 towers still stand; towers 1 to 4 always do.
		/// </summary>
		private bool AllowSmoke(int towerNumber){
			if (towerNumber <= 4){
				return true;	
			}else if (towerNumber == 5){
				return Utils.gameState.TowersRemaining >= 1;
			}else if (towerNumber == 6){
				return Utils.gameState.TowersRemaining >= 2;
			}else if (towerNumber == 7){
				return Utils.gameState.TowersRemaining >= 3;
			}else if (towerNumber == 8){
				return Utils.gameState.TowersRemaining >= 5;
			}else if (towerNumber == 9){
				return Utils.gameState.TowersRemaining >= 6;
			}else if (towerNumber == 10){
				return Utils.gameState.TowersRemaining >= 8;
			}else{
				return false;	
			}
		}
	}
}
