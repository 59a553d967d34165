/*
 * Builds and animates the level backdrop. Awake creates one smoke particle effect per smoke
 * anchor, using a windy prefab for levels 16 to 30. It then shows or hides the jeweller and sheep
 * decorations, hooks static Utils events so those decorations refresh later, and sizes the sky to
 * the screen ratio. Start calls UpdateSprites, which chooses a chapter theme from the level
 * number, starts that chapter's particle effect, swaps theme-suffixed sprites and tints towers and
 * smoke. SetupCastle, called from outside, picks one of four castle sprite sets and places towers,
 * smoke and flags on tower layers, then passes wall offsets to the camera script. Update drifts
 * two cloud groups and wraps them.
 */
using System;
using Dig.Common;
using UnityEngine;

namespace Dig{
	public class GameBackgroundScript : UnityEngine.MonoBehaviour{

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject Prefab_SmokeNormal;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject Prefab_SmokeWindy;

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject Prefab_Stars;

		/// <summary>
		/// These sprites are only read for their Collection, which lets SetSprite load sprites from
		/// each castle's collection.
		/// </summary>
		[UnityEngine.SerializeField]
		private tk2dSprite ReferenceSprite_Castle1;
		[UnityEngine.SerializeField]
		private tk2dSprite ReferenceSprite_Castle2;
		[UnityEngine.SerializeField]
		private tk2dSprite ReferenceSprite_Castle3;
		[UnityEngine.SerializeField]
		private tk2dSprite ReferenceSprite_Castle4;

		public UnityEngine.ParticleSystem Chapter00Effect;
		public UnityEngine.ParticleSystem Chapter01Effect;
		public UnityEngine.ParticleSystem Chapter02Effect;
		public UnityEngine.ParticleSystem Chapter03Effect;
		public UnityEngine.ParticleSystem Chapter04Effect;
		public UnityEngine.ParticleSystem Chapter05Effect;

		public tk2dSlicedSprite Sky;
		/// <summary>
		/// Each sprite name ends in a one-character theme digit, which UpdateSprites replaces.
		/// </summary>
		public tk2dSprite[] SwitchSprites;

		/// <summary>
		/// These are the tower sprites, indexed 0 to 9 by SetupCastle and recoloured by
		/// UpdateSprites. Castles with fewer towers deactivate the spare entries.
		/// </summary>
		public tk2dSprite[] TintSprites;
		/// <summary>
		/// One smoke effect is created per entry in Awake. SetupCastle then moves each anchor under
		/// a tower layer next to its tower.
		/// </summary>
		public UnityEngine.GameObject[] SmokeParents;
		/// <summary>
		/// Replaced in Awake with a new array sized to SmokeParents, so any value set in the
		/// inspector is discarded.
		/// </summary>
		public UnityEngine.ParticleSystem[] TowerSmokeEffects;

		public tk2dSpriteAnimator[] Flags;

		//Tower layers
		public UnityEngine.GameObject[] TowerLayers = new UnityEngine.GameObject[5];

		public UnityEngine.GameObject Jeweller;
		public UnityEngine.GameObject Sheep;

		public tk2dSprite CastleWall;
		public tk2dSprite CastleArch;
		public tk2dSprite CastleGate;

		public UnityEngine.Transform CloudGroup1;
		public UnityEngine.Transform CloudGroup2;
		/// <summary>
		/// Reused every frame; only x is written, so the clouds move horizontally only.
		/// </summary>
		private UnityEngine.Vector3 CloudVector = UnityEngine.Vector3.zero;

		void Awake() {
			//setup smoke
			UnityEngine.GameObject smokePrefab = (Dig.Common.Utils.gameState.LevelDefinition.LevelNumber >= 16 && Dig.Common.Utils.gameState.LevelDefinition.LevelNumber <= 30 ? 
			                                      this.Prefab_SmokeWindy : this.Prefab_SmokeNormal);

			this.TowerSmokeEffects = new UnityEngine.ParticleSystem[this.SmokeParents.Length];
			for (int i = 0; i < this.SmokeParents.Length; i++) {
				// Setting transform.parent keeps the world position, so localPosition is reset to
				// place each effect at its anchor's origin.
				this.TowerSmokeEffects[i] = UnityEngine.Object.Instantiate(smokePrefab).GetComponent<UnityEngine.ParticleSystem>();
				this.TowerSmokeEffects[i].transform.parent = this.SmokeParents[i].transform;
				this.TowerSmokeEffects[i].transform.localPosition = UnityEngine.Vector3.zero;
			}

			//decorations
			this.ShowJeweller();
			this.ShowSheep();

			// Static events outlive this object. OnDestroy removes both handlers so a destroyed
			// background is not called.
			Dig.Common.Utils.ShowAdsChanged += Utils_ShowAdsChanged;
			Dig.Common.Utils.HasJewellerChanged += Utils_HasJewellerChanged;

			//resize sky
			if (Dig.Common.Utils.ScreenRatio <= 1.8) {
				this.Sky.dimensions = new UnityEngine.Vector2(this.Sky.dimensions.x, 850);
			} else if (Dig.Common.Utils.ScreenRatio <= 2.1) {
				this.Sky.dimensions = new UnityEngine.Vector2(this.Sky.dimensions.x, 910);
			} else {
				this.Sky.dimensions = new UnityEngine.Vector2(this.Sky.dimensions.x, 1000);
			}
		}

		void Utils_HasJewellerChanged(object sender, EventArgs e) {
			this.ShowJeweller();
		}
		
		/// <summary>
		/// The flag passed in is ignored; ShowSheep reads Utils.ShowAds itself.
		/// </summary>
		void Utils_ShowAdsChanged(bool showAds) {
			this.ShowSheep();
        }

		void OnDestroy() {
			// Must mirror the subscriptions made in Awake.
			Dig.Common.Utils.ShowAdsChanged -= Utils_ShowAdsChanged;
			Dig.Common.Utils.HasJewellerChanged -= Utils_HasJewellerChanged;
		}

		void Start () {
			// Sprites are only themed when a game state exists.
			if (Dig.Common.Utils.gameState != null) {
				this.UpdateSprites(Dig.Common.Utils.gameState.LevelDefinition.LevelNumber);
			}
		}
		
		// Update is called once per frame
		void Update () {
			if (Dig.Common.Utils.gameState.Paused) {
				return;
			}
			
			//cloud movement
			this.CloudVector.x = UnityEngine.Time.deltaTime * 3 * Dig.Common.Utils.gameState.SpeedModifier;
			this.CloudGroup1.localPosition += this.CloudVector;
			this.CloudGroup2.localPosition += this.CloudVector;

			// At x 800 a group jumps back 1600 units, so 800.03 becomes -799.97. The two groups
			// cycle over a 1600-unit span.
			if (this.CloudGroup1.localPosition.x >= 800f) {
				this.CloudGroup1.localPosition += new UnityEngine.Vector3(-1600f, 0f, 0f);
			}
			if (this.CloudGroup2.localPosition.x >= 800f) {
				this.CloudGroup2.localPosition += new UnityEngine.Vector3(-1600f, 0f, 0f);
			}
		}

		/// <summary>
		/// castleID 3, 2 and 1 select the fourth, third and second castle collections. Any other
		/// value, including 0 or a negative, uses the stone castle, which fills all ten tower
		/// slots. That case needs TintSprites, SmokeParents and Flags to hold at least ten entries
		/// and TowerLayers five. Cases 3 and 2 use seven towers and case 1 uses eight.
		/// </summary>
		public void SetupCastle(int castleID, MouseRts cameraScript) {
			switch (castleID) {
			case 3:
				//starry castle
				cameraScript.SetCastleWallOffsets(230, 228, 0, 0);
				cameraScript.SetCastleWallParallaxRates(100, 20, 16, 12);
				this.CastleWall.SetSprite(this.ReferenceSprite_Castle4.Collection, "Castle_04_Wall-01");
				this.CastleArch.SetSprite(this.ReferenceSprite_Castle4.Collection, "Castle_04_Arch-01");
				this.CastleGate.SetSprite(this.ReferenceSprite_Castle4.Collection, "Castle_04_Gate-01-Portcullis");

				//tower 1
				this.SetupTower(this.ReferenceSprite_Castle4.Collection, this.TintSprites[0], this.SmokeParents[0].transform, this.TowerLayers[1].transform, "Castle_04_Tower-01", -153f, this.Flags[0], "Castle_04_Flag_A", 32, 245);

				//tower 2
				this.SetupTower(this.ReferenceSprite_Castle4.Collection, this.TintSprites[1], this.SmokeParents[1].transform, this.TowerLayers[1].transform, "Castle_04_Tower-01", -48f, this.Flags[1], "Castle_04_Flag_A", 32, 245);

				//tower 3
				this.SetupTower(this.ReferenceSprite_Castle4.Collection, this.TintSprites[2], this.SmokeParents[2].transform, this.TowerLayers[1].transform, "Castle_04_Tower-01", 50f, this.Flags[2], "Castle_04_Flag_A", 32, 245);

				//tower 4
				this.SetupTower(this.ReferenceSprite_Castle4.Collection, this.TintSprites[3], this.SmokeParents[3].transform, this.TowerLayers[1].transform, "Castle_04_Tower-01", 154, this.Flags[3], "Castle_04_Flag_A", 32, 245);

				//tower 5
				this.SetupTower(this.ReferenceSprite_Castle4.Collection, this.TintSprites[4], this.SmokeParents[4].transform, this.TowerLayers[2].transform, "Castle_04_Tower-07", -100f, this.Flags[4], "Castle_04_Flag_B", 32, 354);
				
				//tower 6
				this.SetupTower(this.ReferenceSprite_Castle4.Collection, this.TintSprites[5], this.SmokeParents[5].transform, this.TowerLayers[2].transform, "Castle_04_Tower-07", 0f, this.Flags[5], "Castle_04_Flag_B", 32, 354);

				//tower 7
				this.SetupTower(this.ReferenceSprite_Castle4.Collection, this.TintSprites[6], this.SmokeParents[6].transform, this.TowerLayers[2].transform, "Castle_04_Tower-07", 100, this.Flags[6], "Castle_04_Flag_B", 32, 354);

				// Tower slots 7 to 9 are unused here, so their tint sprites are hidden. Their
				// smoke anchors and flags are not touched.
				this.TintSprites[7].gameObject.SetActive(false);
				this.TintSprites[8].gameObject.SetActive(false);
				this.TintSprites[9].gameObject.SetActive(false);

				// These additions must come after SetupTower, which resets each smoke anchor's
				// local y to 0. Seven anchors are raised: 100 for the first-layer towers and 120
				// for the second.
				this.SmokeParents[0].transform.localPosition += new UnityEngine.Vector3(0f, 100f, 0f);
				this.SmokeParents[1].transform.localPosition += new UnityEngine.Vector3(0f, 100f, 0f);
				this.SmokeParents[2].transform.localPosition += new UnityEngine.Vector3(0f, 100f, 0f);
				this.SmokeParents[3].transform.localPosition += new UnityEngine.Vector3(0f, 100f, 0f);
				this.SmokeParents[4].transform.localPosition += new UnityEngine.Vector3(0f, 120f, 0f);
				this.SmokeParents[5].transform.localPosition += new UnityEngine.Vector3(0f, 120f, 0f);
				this.SmokeParents[6].transform.localPosition += new UnityEngine.Vector3(0f, 120f, 0f);
				break;
			case 2:
				//sea castle
				cameraScript.SetCastleWallOffsets(367, 278, 259, 0);
				cameraScript.SetCastleWallParallaxRates(50, 15, 10, 10);

				this.CastleWall.SetSprite(this.ReferenceSprite_Castle3.Collection, "Castle_03_Wall-01");
				this.CastleArch.SetSprite(this.ReferenceSprite_Castle3.Collection, "Castle_03_Arch-01");
				this.CastleGate.SetSprite(this.ReferenceSprite_Castle3.Collection, "Castle_03_Gate-01-Portcullis");

				//tower 1
				this.SetupTower(this.ReferenceSprite_Castle3.Collection, this.TintSprites[0], this.SmokeParents[0].transform, this.TowerLayers[1].transform, "Castle_03_Tower-01", -169, this.Flags[0], "Castle_03_Flag_A", 33, 92);
				
				//tower 2
				this.SetupTower(this.ReferenceSprite_Castle3.Collection, this.TintSprites[1], this.SmokeParents[1].transform, this.TowerLayers[1].transform, "Castle_03_Tower-02", -56, this.Flags[1], "Castle_03_Flag_A", 33, 92);

				//tower 3
				this.SetupTower(this.ReferenceSprite_Castle3.Collection, this.TintSprites[2], this.SmokeParents[2].transform, this.TowerLayers[1].transform, "Castle_03_Tower-03", 56, this.Flags[2], "Castle_03_Flag_A", 33, 92);
				
				//tower 4
				this.SetupTower(this.ReferenceSprite_Castle3.Collection, this.TintSprites[3], this.SmokeParents[3].transform, this.TowerLayers[1].transform, "Castle_03_Tower-04", 169, this.Flags[3], "Castle_03_Flag_A", 33, 92);

				//tower 5
				this.SetupTower(this.ReferenceSprite_Castle3.Collection, this.TintSprites[4], this.SmokeParents[4].transform, this.TowerLayers[2].transform, "Castle_03_Tower-05", -99, this.Flags[4], "Castle_03_Flag_B", 33, 275);

				//tower 6
				this.SetupTower(this.ReferenceSprite_Castle3.Collection, this.TintSprites[5], this.SmokeParents[5].transform, this.TowerLayers[2].transform, "Castle_03_Tower-06", 99, this.Flags[5], "Castle_03_Flag_B", 33, 275);

				//tower 7
				this.SetupTower(this.ReferenceSprite_Castle3.Collection, this.TintSprites[6], this.SmokeParents[6].transform, this.TowerLayers[3].transform, "Castle_03_Tower-07", 0, this.Flags[6], "Castle_03_Flag_C", 33, 355);

				this.TintSprites[7].gameObject.SetActive(false);
				this.TintSprites[8].gameObject.SetActive(false);
				this.TintSprites[9].gameObject.SetActive(false);

				// Same ordering reason. Only the second- and third-layer anchors are raised, by 50
				// and 150.
				this.SmokeParents[4].transform.localPosition += new UnityEngine.Vector3(0f, 50f, 0f);
				this.SmokeParents[5].transform.localPosition += new UnityEngine.Vector3(0f, 50f, 0f);
				this.SmokeParents[6].transform.localPosition += new UnityEngine.Vector3(0f, 150f, 0f);
				break;
			case 1:
				//ice castle
				cameraScript.SetCastleWallOffsets(230, 263, 0, 0);
				cameraScript.SetCastleWallParallaxRates(50, 28, 16, 12);

				this.CastleWall.SetSprite(this.ReferenceSprite_Castle2.Collection, "Castle_02_Wall-01");
				this.CastleArch.SetSprite(this.ReferenceSprite_Castle2.Collection, "Castle_02_Arch-01");
				this.CastleGate.SetSprite(this.ReferenceSprite_Castle2.Collection, "Castle_02_Gate-01-Closed");

				//tower 1
				this.SetupTower(this.ReferenceSprite_Castle2.Collection, this.TintSprites[0], this.SmokeParents[0].transform, this.TowerLayers[1].transform, "Castle_02_Tower-01", -136, this.Flags[0], "Castle_02_Flag_A", 33, 180);
				
				//tower 2
				this.SetupTower(this.ReferenceSprite_Castle2.Collection, this.TintSprites[1], this.SmokeParents[1].transform, this.TowerLayers[1].transform, "Castle_02_Tower-02", -45, this.Flags[1], "Castle_02_Flag_A", 33, 160);

				//tower 3
				this.SetupTower(this.ReferenceSprite_Castle2.Collection, this.TintSprites[2], this.SmokeParents[2].transform, this.TowerLayers[1].transform, "Castle_02_Tower-03", 44, this.Flags[2], "Castle_02_Flag_A", 33, 160);
				
				//tower 4
				this.SetupTower(this.ReferenceSprite_Castle2.Collection, this.TintSprites[3], this.SmokeParents[3].transform, this.TowerLayers[1].transform, "Castle_02_Tower-04", 135, this.Flags[3], "Castle_02_Flag_A", 33, 180);

				//tower 5
				this.SetupTower(this.ReferenceSprite_Castle2.Collection, this.TintSprites[4], this.SmokeParents[4].transform, this.TowerLayers[2].transform, "Castle_02_Tower-05", -118, this.Flags[4], "Castle_02_Flag_B", 33, 200);

				//tower 6
				this.SetupTower(this.ReferenceSprite_Castle2.Collection, this.TintSprites[5], this.SmokeParents[5].transform, this.TowerLayers[2].transform, "Castle_02_Tower-06", -38, this.Flags[5], "Castle_02_Flag_B", 33, 180);

				//tower 7
				this.SetupTower(this.ReferenceSprite_Castle2.Collection, this.TintSprites[6], this.SmokeParents[6].transform, this.TowerLayers[2].transform, "Castle_02_Tower-07", 37, this.Flags[6], "Castle_02_Flag_B", 33, 180);
				
				//tower 8
				this.SetupTower(this.ReferenceSprite_Castle2.Collection, this.TintSprites[7], this.SmokeParents[7].transform, this.TowerLayers[2].transform, "Castle_02_Tower-08", 117, this.Flags[7], "Castle_02_Flag_B", 33, 200);

				// The ice castle uses eight towers, so only slots 8 and 9 are hidden.
				this.TintSprites[8].gameObject.SetActive(false);
				this.TintSprites[9].gameObject.SetActive(false);
				break;
			default:
				//stone castle
				cameraScript.SetCastleWallOffsets(245, 301, 357, 468);
				cameraScript.SetCastleWallParallaxRates(50, 28, 16, 12);

				this.CastleWall.SetSprite(this.ReferenceSprite_Castle1.Collection, "Castle_01_Wall-01");
				this.CastleArch.SetSprite(this.ReferenceSprite_Castle1.Collection, "Castle_01_Arch-01");
				this.CastleGate.SetSprite(this.ReferenceSprite_Castle1.Collection, "Castle_01_Gate-01-Closed");

				//tower 1
				this.SetupTower(this.ReferenceSprite_Castle1.Collection, this.TintSprites[0], this.SmokeParents[0].transform, this.TowerLayers[1].transform, "Castle_01_Tower-01", -157, this.Flags[0], "Castle_01_Flag", 30, 143);
				
				//tower 2
				this.SetupTower(this.ReferenceSprite_Castle1.Collection, this.TintSprites[1], this.SmokeParents[1].transform, this.TowerLayers[1].transform, "Castle_01_Tower-02", -51, this.Flags[1], "Castle_01_Flag", 30, 143);

				//tower 3
				this.SetupTower(this.ReferenceSprite_Castle1.Collection, this.TintSprites[2], this.SmokeParents[2].transform, this.TowerLayers[1].transform, "Castle_01_Tower-03", 56, this.Flags[2], "Castle_01_Flag", 30, 143);
				
				//tower 4
				this.SetupTower(this.ReferenceSprite_Castle1.Collection, this.TintSprites[3], this.SmokeParents[3].transform, this.TowerLayers[1].transform, "Castle_01_Tower-04", 163, this.Flags[3], "Castle_01_Flag", 30, 143);

				//tower 5
				this.SetupTower(this.ReferenceSprite_Castle1.Collection, this.TintSprites[4], this.SmokeParents[4].transform, this.TowerLayers[2].transform, "Castle_01_Tower-05", -102, this.Flags[4], "Castle_01_Flag", 30, 143);

				//tower 6
				this.SetupTower(this.ReferenceSprite_Castle1.Collection, this.TintSprites[5], this.SmokeParents[5].transform, this.TowerLayers[2].transform, "Castle_01_Tower-06", 3, this.Flags[5], "Castle_01_Flag", 30, 143);

				//tower 7
				this.SetupTower(this.ReferenceSprite_Castle1.Collection, this.TintSprites[6], this.SmokeParents[6].transform, this.TowerLayers[2].transform, "Castle_01_Tower-07", 110, this.Flags[6], "Castle_01_Flag", 30, 143);
				
				//tower 8
				this.SetupTower(this.ReferenceSprite_Castle1.Collection, this.TintSprites[7], this.SmokeParents[7].transform, this.TowerLayers[3].transform, "Castle_01_Tower-08", -48, this.Flags[7], "Castle_01_Flag", 30, 143);

				//tower 9
				this.SetupTower(this.ReferenceSprite_Castle1.Collection, this.TintSprites[8], this.SmokeParents[8].transform, this.TowerLayers[3].transform, "Castle_01_Tower-09", 57, this.Flags[8], "Castle_01_Flag", 30, 143);
				
				//tower 10
				this.SetupTower(this.ReferenceSprite_Castle1.Collection, this.TintSprites[9], this.SmokeParents[9].transform, this.TowerLayers[4].transform, "Castle_01_Tower-10", 3, this.Flags[9], "Castle_01_Flag", 30, 143);
				break;
			}
		}

		/// <summary>
		/// The tower and its smoke anchor are both reparented to the layer. The tower sits at
		/// (towerX, 0, 0), and the smoke sits 15 units left of it with z -0.02. The flag is not
		/// reparented, so flagX and flagY are relative to whatever parent it already has; only its
		/// x and y are replaced and its z is kept. The flag clip starts playing at once.
		/// </summary>
		private void SetupTower(tk2dSpriteCollectionData collection, tk2dSprite tower, UnityEngine.Transform towerSmoke, UnityEngine.Transform parent, string spriteName, float towerX, tk2dSpriteAnimator flag, string flagClip, float flagX, float flagY) {
			tower.SetSprite(collection, spriteName);

			tower.transform.parent = parent;
			tower.transform.localPosition = new UnityEngine.Vector3(towerX, 0, 0);

			towerSmoke.parent = parent;
			towerSmoke.localPosition = new UnityEngine.Vector3(towerX - 15, 0, -0.02f);

			flag.transform.localPosition = new UnityEngine.Vector3(flagX, flagY, flag.transform.localPosition.z);
			flag.Play(flagClip);
		}

		private void ShowJeweller() {
			// The jeweller appears only when Utils reports one and the player's in-game setting
			// allows it; otherwise it is deactivated.
			if ((bool)Dig.Common.Utils.HasJeweller && Dig.Common.Utils.playerData.ShowJewellerInGame) {
				if (!this.Jeweller.gameObject.activeSelf) {
					this.Jeweller.gameObject.SetActive(true);
				}
			} else {
				this.Jeweller.gameObject.SetActive(false);
			}
		}
		
		private void ShowSheep() {
			// The sheep appears only while ads are off and the player's setting for it is on;
			// otherwise it is hidden.
			if (!(bool)Dig.Common.Utils.ShowAds && Dig.Common.Utils.playerData.ShowRemoveAdsInGame) {
				if (!this.Sheep.gameObject.activeSelf) {
					this.Sheep.gameObject.SetActive(true);
				}
			} else {
				this.Sheep.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Ranges: below 0 is theme 0, 0 to 15 theme 1, 16 to 30 theme 2, 31 to 45 theme 3, 46 to
		/// 60 theme 4, and 61 to 72 theme 5. Above 72 no branch matches, so theme stays 0, no
		/// effect starts and flag speed is left as it was.
		/// </summary>
		public void UpdateSprites(int levelNumber) {
			int theme = 0;

			// All six chapter effects are stopped first so only the chosen one plays.
			this.Chapter00Effect.Stop();
			this.Chapter01Effect.Stop();
			this.Chapter02Effect.Stop();
			this.Chapter03Effect.Stop();
			this.Chapter04Effect.Stop();
			this.Chapter05Effect.Stop();

			//showroom
			if (levelNumber < 0) {
				theme = 0;
				this.Chapter00Effect.gameObject.SetActive(true);
				this.Chapter00Effect.Play();

				this.SetFlagFPS(15f);
			} else if (levelNumber <= 15) {
				theme = 1;
				this.Chapter01Effect.gameObject.SetActive(true);
				this.Chapter01Effect.Play();

				this.SetFlagFPS(15f);
			} else if (levelNumber <= 30) { //15 + 15
				theme = 2;
				this.Chapter02Effect.gameObject.SetActive(true);
				this.Chapter02Effect.Play();

				this.SetFlagFPS(30f);
			} else if (levelNumber <= 45) { //30 + 15
				theme = 3;
				this.Chapter03Effect.gameObject.SetActive(true);
				this.Chapter03Effect.Play();

				this.SetFlagFPS(15f);
			} else if (levelNumber <= 60) {
				theme = 4;
				this.Chapter04Effect.gameObject.SetActive(true);
				this.Chapter04Effect.Play();

				this.SetFlagFPS(30f);
			}  else if (levelNumber <= 72) {
				theme = 5;
				this.Chapter05Effect.gameObject.SetActive(true);
				this.Chapter05Effect.Play();

				this.SetFlagFPS(15f);

				//add stars
				UnityEngine.GameObject stars = UnityEngine.GameObject.Instantiate(this.Prefab_Stars);
				stars.transform.parent = this.CloudGroup1.transform.parent;
				stars.transform.localPosition = new UnityEngine.Vector3(0f, 300, 997.9f);
				stars.transform.localScale = new UnityEngine.Vector3(0.8f, 0.8f, 1f);
			}
			
			// Only the final character is swapped, so a sprite named X_1 becomes X_3 for theme 3.
			// This works because theme is always a single digit from 0 to 5.
			for (int x = 0; x < this.SwitchSprites.Length; x++) {
				this.SwitchSprites[x].SetSprite(this.SwitchSprites[x].GetCurrentSpriteDef().name.Substring(0, 
				                                                                                           this.SwitchSprites[x].GetCurrentSpriteDef().name.Length - 1) + theme.ToString());
			}
			
			this.Sky.SetSprite(this.Sky.GetCurrentSpriteDef().name.Substring(0, this.Sky.GetCurrentSpriteDef().name.Length - 1) + theme.ToString());
			
			//recolour
			UnityEngine.Color c = Utils.GetChapterTint(theme, false);
			
			for (int x = 0; x < this.TintSprites.Length; x++) {
				this.TintSprites[x].color = c;
			}
			
			for (int x = 0; x < this.TowerSmokeEffects.Length; x++) {
				// startColor only affects particles emitted from now on; existing particles keep
				// their colour.
				this.TowerSmokeEffects[x].startColor = c;
			}
		}

		/// <summary>
		/// Every flag gets the same clip speed: 30 fps for themes 2 and 4, 15 for the others.
		/// </summary>
		private void SetFlagFPS(float fps) {
			for (int i = 0; i < this.Flags.Length; i++) {
				this.Flags[i].ClipFps = fps;
			}
		}
	}
}
