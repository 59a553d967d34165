/*
 * Builds the game's scenes in code. GamePreScene makes one clearing object. GameScene builds the
 * Game object, the scrolling camera with the interface under it, the tagged world parents, the
 * world pieces, the popups, the HUD and the object pool, and it hands each reference to Game, the
 * pool or MouseRts. Small helpers (SpriteAt, LabelAt, TermAt, ButtonAt, Clickable, Cover) give
 * each piece its parent, position, sprite, layer and box. The prefab builders pass a setup lambda
 * to Make.Prefab. The call order in GameScene matters twice: creation order decides which
 * interface box the ray takes, and Castle reads objects that GameBackground makes.
 */
using System.Reflection;
using Dig;
using Dig.Common;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Example
{
	// GamePreScene (it loads GameScene additively), GameScene and the prefabs the game makes while it plays.
	// The world (tiles, spawn point, boss cavern, build menu, enemies, towers, effects) shares one frame at the origin;
	// the interface rides on the camera. Game picks with a ray on the GUIButton, GameButton and GroundTiles layers and
	// takes the nearest box: the interface sits nearest the camera, then the build menu, the dig buttons and the tiles.
	// The interface's boxes all reach the camera, and of those the ray takes the first made: so the popups and cards over
	// play are made before the HUD, each with a box across the screen (Cover) made after its own buttons.
	// A tap on a tile or a dig button aims at a tile centre (x 0, ±100, ±200), so the interface buttons that show
	// during play stand at x ±50, ±150 and ±250, and the build menu's buttons 25 or 70 off the tile's centre.
	public static partial class Scenes
	{
		/// <summary>
		/// Layer names, turned into numbers by LayerMask.NameToLayer in Clickable and Cover and
		/// passed as strings to Make.ClickableAt; both must exist in the project's layer list.
		/// </summary>
		const string GUIButton = "GUIButton";
		const string GameButton = "GameButton";

		/// <summary>
		/// Makes a single object, PreGameClear, carrying PreGameClearScript.
		/// </summary>
		static void GamePreScene()
		{
			Make.Add<PreGameClearScript>(Make.Obj("PreGameClear"));
		}

		/// <summary>
		/// Builds the whole play scene and wires Game to what it builds; the steps run top to
		/// bottom, and the comments below say where moving one would change behaviour.
		/// </summary>
		static void GameScene()
		{
			// Game first: its Awake makes the game state that GameBackgroundScript.Awake reads, and its Update must see
			// a drag's end before MouseRts.Update clears UserIsScrolling (else the drag ends in a tap)
			Game game = Make.Add<Game>(Make.Obj("Game"));

			// The camera scrolls with CameraController; the shake sits on the camera under it
			MouseRts scroll = Make.Add<MouseRts>(Make.Obj("CameraController"));
			// The camera sits 10 units toward negative z under the controller, so the world near z
			// 0 and the background at z 5 and beyond lie in front of it.
			GameObject cameraObject = Make.Obj("tk2dCamera", scroll.transform, 0f, 0f, -10f);
			// The MainCamera tag is what Camera.main looks for.
			cameraObject.tag = "MainCamera";
			Make.Add<Camera>(cameraObject);
			// tk2dCamera must be added before PersistentSetup, which is handed its ScreenCamera.
			tk2dCamera mainCamera = Make.Add<tk2dCamera>(cameraObject);
			CameraShake cameraShake = Make.Add<CameraShake>(cameraObject);
			// Because Interface is a child of the camera, it moves with every scroll and shake, so
			// the popups and HUD stay put on screen while the world slides beneath them.
			Transform ui = Make.Obj("Interface", cameraObject.transform, 0f, 0f, 2f).transform;
			PersistentSetup(mainCamera.ScreenCamera, null);

			// The world's parents, all in the tiles' frame
			GameObject world = Make.Obj("World");
			// A null tag becomes Untagged in WorldParent; only the parents that get a real tag can
			// be found by tag, and the rest are reached through the transforms kept here.
			WorldParent("GroundParent", world, "GroundParent");
			WorldParent("GroundBackgroundParent", world, null);
			WorldParent("EnemyParent", world, "EnemyParent");
			WorldParent("TowerParent", world, "TowerParent");
			WorldParent("SupportParent", world, "SupportParent");
			// Effects is kept because the pool sends both elemental explosions and enemy deaths
			// into it further down.
			Transform effects = WorldParent("EffectsParent", world, "EffectsParent");
			Transform projectiles = WorldParent("ProjectileParent", world, "ProjectileParent");
			Transform textEffects = WorldParent("TextEffectParent", world, "TextEffectParent");
			Transform digEffects = WorldParent("DigEffectParent", world, null);
			WorldParent("MissileParent", world, null);
			Transform minesActive = WorldParent("MineParent_Active", world, null);
			WorldParent("MineParent_Inactive", world, null);
			Transform burns = WorldParent("BurnParent", world, null);

			FogOfWar(world.transform);
			SpawnPoint(world.transform);
			BossTile(world.transform);
			BuildMenu(world.transform);
			// These screens are made before ItemBar, GameUI and the power orb button, so the ray
			// prefers their buttons and covers over the HUD; moving GameUI above this line would
			// let HUD buttons answer taps through an open popup.
			TutorialScreens(ui);
			game.PauseScreen = PauseScreen(ui);
			game.VictoryScreen = VictoryScreen(ui);
			game.DefeatScreen = DefeatScreen(ui);
			game.SurvivalScreen = SurvivalScreen(ui);
			ItemBarScript itemBar = ItemBar(ui);

			// The pool's three non-particle prefabs are assigned first so that the reflection loop
			// below finds them set and passes them by.
			ObjectPoolManager pool = Make.Add<ObjectPoolManager>(Make.Obj("GameObjectPool"));
			pool.Prefab_Projectile = ProjectilePrefab();
			pool.Prefab_BurnTile = BurnTilePrefab();
			pool.Prefab_TextEffect = TextEffectPrefab();
			// GetFields with no flags returns the public fields; each one of type GameObject that
			// is still null gets a ParticleSystem prefab of the same name as the field. The
			// Transform parent fields are of another type and are skipped.
			foreach (FieldInfo f in typeof(ObjectPoolManager).GetFields())
			{
				// The null test keeps the loop from replacing the projectile, burn tile and text
				// effect prefabs set just above.
				if (f.FieldType == typeof(GameObject) && f.GetValue(pool) == null)
				{
					f.SetValue(pool, ParticlePrefab(f.Name));
				}
			}
			pool.ProjectileTransformParent = projectiles;
			pool.BurnTransformParent = burns;
			pool.ElementalExplosionsTransformParent = effects;
			pool.EnemyDeathTransformParent = effects;
			pool.DigEffectTransformParent = digEffects;
			pool.MineParentActiveTransformParent = minesActive;
			pool.TextEffectTransformParent = textEffects;

			// Game's prefabs: each builder below makes its own prefab and returns it.
			game.Prefab_GroundTile = GroundTilePrefab();
			game.Prefab_GroundTileSide = GroundTileSidePrefab();
			game.Prefab_GroundTileBackground = GroundTileBackgroundPrefab();
			game.Prefab_Enemy = EnemyPrefab();
			game.Prefab_EnemyRagdoll = EnemyRagdollPrefab();
			game.Prefab_Mine = MinePrefab();
			game.Prefab_Tower = TowerPrefab();
			game.Prefab_SupportTower = SupportPrefab();
			game.Prefab_Missile = MissilePrefab();
			// The stone mask is simple enough to build inline: a prefab with one sprite set to
			// Dirt_Mask-Stone-Four.
			game.Prefab_FourStoneMask = Make.Prefab("Prefab_FourStoneMask", go => Make.Add<tk2dSprite>(go).SetSprite("Dirt_Mask-Stone-Four"));
			game.Prefab_BossProjectile = BossProjectilePrefab();
			game.Prefab_GameCompleteScreen = GameCompletePrefab();
			game.cameraShake = cameraShake;
			game.ItemBar = itemBar;
			// An empty holder 3 units nearer the camera than Interface's origin.
			game.OverlayScreens = Make.Obj("OverlayScreens", ui, 0f, 0f, -3f);
			// The flash sits half a unit in front of the interface origin, and FlashScript is
			// added to the sprite's own object.
			game.FlashSprite = Make.Add<FlashScript>(SpriteAt("FlashSprite", ui, "Interface_Flash", 0f, 0f, -0.5f).gameObject);
			// FreezeBackground lies half a unit behind the interface origin, and the overlay is
			// its child, so whatever FadeAllChildrenScript does to its children reaches the
			// overlay.
			game.FreezeBackground = Make.Child<FadeAllChildrenScript>("FreezeBackground", ui, 0f, 0f, 0.5f);
			SpriteAt("FreezeOverlay", game.FreezeBackground.transform, "Interface_Freeze_Overlay");
			game.FPSCounter = Make.Child<FPS>("FPSCounter", ui);
			game.GameUI = GameUI(ui);

			// At x -250 the power orb button keeps to the odd-hundred columns, away from the tile
			// centres. SpriteAt gives it no box, so Clickable must follow to make it pickable.
			game.PowerOrbButton = SpriteAt("PowerOrbButton", ui, "Interface_PowerOrb_BG", -250f, 330f, -1f);
			Clickable(game.PowerOrbButton.gameObject, GUIButton);
			// Label and outline share one spot, 30 below the orb, so the outline is drawn in the
			// same place as the text it surrounds.
			game.PowerOrbLabel = LabelAt("PowerOrbLabel", game.PowerOrbButton.transform, 0f, -30f);
			game.PowerOrbLabelOutline = LabelAt("PowerOrbLabelOutline", game.PowerOrbButton.transform, 0f, -30f);

			// The two banners stand at y 100 and y -20 on the interface.
			game.ActionShield_Wave = ActionShield("ActionShield_Wave", ui, 100f);
			game.ActionShield_Relic = ActionShield("ActionShield_Relic", ui, -20f);
			// Each banner links to the other in both directions; setting only one side would leave
			// the other's LinkedActionShield empty.
			game.ActionShield_Wave.LinkedActionShield = game.ActionShield_Relic;
			game.ActionShield_Relic.LinkedActionShield = game.ActionShield_Wave;

			// The tutorial arrow points at tiles, so it lives in the world
			game.TutorialArrow = Make.Obj("TutorialArrow", world.transform, 0f, 0f, -4f);
			Make.Add<BounceScript>(SpriteAt("ArrowSprite", game.TutorialArrow.transform, "Interface_Tutorial_Arrow").gameObject);
			// The text stands 40 above the arrow; its outline is made at the text's own origin, so
			// it follows the text wherever the text moves.
			game.TutorialArrowText = TermAt("TutorialArrowText", game.TutorialArrow.transform, 0f, 40f);
			game.TutorialArrowTextOutline = TermAt("TutorialArrowTextOutline", game.TutorialArrowText.transform);

			// GameBackground must run before Castle, because Castle reads the background's
			// TowerLayers, CastleGate and TintSprites.
			game.backgroundScript = GameBackground(scroll);
			game.castleScript = Castle(game.backgroundScript);
			// Make.Fill(game) runs last, after every field of game assigned in this method holds
			// its reference.
			Make.Fill(game);
		}

		/// <summary>
		/// Unity throws when a tag the project does not define is set, so every tag passed here
		/// must be in the tag list; null maps to the built-in Untagged.
		/// </summary>
		static Transform WorldParent(string name, GameObject world, string tag)
		{
			GameObject go = Make.Obj(name, world.transform);
			go.tag = tag ?? "Untagged";
			return go.transform;
		}

		/// <summary>
		/// A sprite child placed in its parent's frame; with the defaults it sits at the parent's
		/// origin.
		/// </summary>
		static tk2dSprite SpriteAt(string name, Transform parent, string spriteName, float x = 0f, float y = 0f, float z = 0f)
		{
			tk2dSprite sprite = Make.Child<tk2dSprite>(name, parent, x, y, z);
			sprite.SetSprite(spriteName);
			return sprite;
		}

		/// <summary>
		/// This helper takes no z, so a label always sits in its parent's depth plane.
		/// </summary>
		static TextMeshPro LabelAt(string name, Transform parent, float x = 0f, float y = 0f)
		{
			return Make.Child<TextMeshPro>(name, parent, x, y);
		}

		/// <summary>
		/// A label with a Localize component on the same object.
		/// </summary>
		static Localize TermAt(string name, Transform parent, float x = 0f, float y = 0f)
		{
			return Make.Add<Localize>(LabelAt(name, parent, x, y).gameObject);
		}

		// A box for Game's ray on an object placed by the builder
		static GameObject Clickable(GameObject go, string layer)
		{
			// The box is 36 by 36 on screen and 10 deep, so it spans 5 units either side of the
			// object's plane.
			go.layer = LayerMask.NameToLayer(layer);
			Make.Add<BoxCollider>(go).size = new Vector3(36f, 36f, 10f);
			return go;
		}

		// A box across the screen on the GUIButton layer, where Game's ray stops (no button has its name)
		static void Cover(GameObject go)
		{
			go.layer = LayerMask.NameToLayer(GUIButton);
			// The size is read from Screen once, while the scene is built. With the 10-unit depth,
			// a cover on the pause screen (interface z 2, screen z -3, background z 0.1, about
			// -0.9 from the camera) spans -5.9 to 4.1 and so contains the camera's position.
			Make.Add<BoxCollider>(go).size = new Vector3(Screen.width, Screen.height, 10f);
		}

		// A button Game picks by its name and layer, showing a sprite
		static GameObject ButtonAt(string name, Transform parent, string layer, float x, float y, string spriteName = null)
		{
			// The sprite name defaults to Interface_Button_ plus the button's name; for example
			// PS_Resume gets the sprite Interface_Button_PS_Resume.
			GameObject go = Make.ClickableAt(name, parent, x, y, null, layer);
			Make.Add<tk2dSprite>(go).SetSprite(spriteName ?? "Interface_Button_" + name);
			return go;
		}

		static ParticleSystem ParticlesAt(string name, Transform parent, float x = 0f, float y = 0f)
		{
			return Make.Child<ParticleSystem>(name, parent, x, y);
		}

		/// <summary>
		/// A prefab holding only a ParticleSystem, named by the caller; the pool loop and several
		/// prefab builders use it.
		/// </summary>
		static GameObject ParticlePrefab(string name)
		{
			return Make.Prefab(name, go => Make.Add<ParticleSystem>(go));
		}

		/// <summary>
		/// A prefab holding one tk2dSprite with no sprite set.
		/// </summary>
		static GameObject SpritePrefab(string name)
		{
			return Make.Prefab(name, go => Make.Add<tk2dSprite>(go));
		}

		// The ice over the rows not yet reached
		static void FogOfWar(Transform world)
		{
			// Half a unit toward the camera from the tiles, so the fog is drawn over them.
			GameObject go = Make.Obj("FOW", world, 0f, 0f, -0.5f);
			go.tag = "FOW";
			FOWScript fow = Make.Add<FOWScript>(go);
			// Both overlays hang 300 below the fog's origin, one over the other, as sliced
			// sprites.
			fow.Overlay_Ice = Make.Child<tk2dSlicedSprite>("Overlay_Ice", go.transform, 0f, -300f);
			fow.Overlay_Ice.SetSprite("Game_FOW_Ice");
			fow.Overlay_Mid = Make.Child<tk2dSlicedSprite>("Overlay_Mid", go.transform, 0f, -300f);
			fow.Overlay_Mid.SetSprite("Game_FOW_Mid");
			Make.Fill(fow);
		}

		// The head of the tunnel: the dig buttons over the tiles beside it, and the portal
		static void SpawnPoint(Transform world)
		{
			// The dig buttons are one tile apart: east at x 100, west at x -100 and south at y
			// -100, which matches the 100-wide tile boxes.
			GameObject go = Make.Obj("SpawnPoint", world, 0f, 0f, -2f);
			go.tag = "SpawnPoint";
			SpawnPointScript spawn = Make.Add<SpawnPointScript>(go);
			spawn.DigModeButton = ButtonAt("DigModeButton", go.transform, GameButton, 0f, 0f, "Game_HUD_Dig");
			spawn.DigEastButton = ButtonAt("DigEastButton", go.transform, GameButton, 100f, 0f, "Game_HUD_Dig_Arrow_E");
			spawn.DigWestButton = ButtonAt("DigWestButton", go.transform, GameButton, -100f, 0f, "Game_HUD_Dig_Arrow_W");
			spawn.DigSouthButton = ButtonAt("DigSouthButton", go.transform, GameButton, 0f, -100f, "Game_HUD_Dig_Arrow_S");
			// The portal sits 0.1 nearer the camera than the dig buttons on the same spot.
			tk2dSprite portal = SpriteAt("Portal", go.transform, "Game_Portal", 0f, 0f, -0.1f);
			spawn.Portal = Make.Add<GrowInScript>(portal.gameObject);
		}

		// The cavern below the last row: its roof tiles by name, the fogs and the opening
		static void BossTile(Transform world)
		{
			// The cavern sits 0.1 behind the tiles' plane.
			GameObject go = Make.Obj("BossTile", world, 0f, 0f, 0.1f);
			go.tag = "BossTile";
			BossTileScript boss = Make.Add<BossTileScript>(go);
			// Five roof pieces one tile apart, named Roof00 to Roof04; for example i = 3 gives
			// Roof03 at x -200 + 300 = 100, y 100.
			boss.Roof = new GameObject[5];
			for (int i = 0; i < 5; i++)
			{
				boss.Roof[i] = Make.Child<tk2dSprite>("Roof0" + i, go.transform, -200f + i * 100f, 100f).gameObject;
			}
			// The two end pieces at x ±300 are not in Roof, so BossTileScript reaches only the
			// five middle ones through that array.
			Make.Child<tk2dSprite>("RoofLeft", go.transform, -300f, 100f);
			Make.Child<tk2dSprite>("RoofRight", go.transform, 300f, 100f);
			ParticlesAt("BossFogLeft", go.transform, -150f);
			ParticlesAt("BossFogRight", go.transform, 150f);
			boss.DugSprite = Make.Child<tk2dSprite>("DugSprite", go.transform, 0f, 100f, -0.01f);
			// The cavern background alternates dark and light rows 100 apart, at y 50, -50, -150
			// and -250, 0.1 behind the cavern's root.
			boss.BackgroundRow0_Dark = SpriteAt("BackgroundRow0_Dark", go.transform, "Dirt_Cavern-BG-D", 0f, 50f, 0.1f).gameObject;
			boss.BackgroundRow1_Light = SpriteAt("BackgroundRow1_Light", go.transform, "Dirt_Cavern-BG-L", 0f, -50f, 0.1f).gameObject;
			boss.BackgroundRow2_Dark = SpriteAt("BackgroundRow2_Dark", go.transform, "Dirt_Cavern-BG-D", 0f, -150f, 0.1f).gameObject;
			boss.BackgroundRow3_Light = SpriteAt("BackgroundRow3_Light", go.transform, "Dirt_Cavern-BG-L", 0f, -250f, 0.1f).gameObject;
		}

		// The menu beside a selected tile: four button groups, the card, the ghosts and the XP ring
		static void BuildMenu(Transform world)
		{
			GameObject go = Make.Obj("BuildMenu", world, 0f, 0f, -3f);
			// BuildMenu and ScaleScript share the menu's root object.
			BuildMenu menu = Make.Add<BuildMenu>(go);
			Make.Add<ScaleScript>(go);
			menu.TowerButtons = Make.Obj("TowerButtons", go.transform);
			// Each group uses the same arc of spots: two outer spots at x ±70 and two inner ones
			// at x ±25, with y 50 and 75 above the tile centre (or below, for the support group).
			// The outer spots lie about 86 from the centre and the inner ones about 79.
			menu.IceButton = BuildButton("IceButton", menu.TowerButtons, -70f, 50f);
			menu.FireButton = BuildButton("FireButton", menu.TowerButtons, -25f, 75f);
			menu.LightningButton = BuildButton("LightningButton", menu.TowerButtons, 25f, 75f);
			menu.EarthButton = BuildButton("EarthButton", menu.TowerButtons, 70f, 50f);
			// The support buttons mirror the tower buttons below the tile centre: y -50 outer and
			// -75 inner.
			menu.SupportButtons = Make.Obj("SupportButtons", go.transform);
			menu.DamageButton = BuildButton("DamageButton", menu.SupportButtons, -70f, -50f);
			menu.RangeButton = BuildButton("RangeButton", menu.SupportButtons, -25f, -75f);
			menu.XPButton = BuildButton("XPButton", menu.SupportButtons, 25f, -75f);
			menu.GoldButton = BuildButton("GoldButton", menu.SupportButtons, 70f, -50f);
			menu.UpgradeButtons = Make.Obj("UpgradeButtons", go.transform);
			// The upgrade group puts its basic upgrade at the top centre (0, 75), the two tower
			// upgrades on the upper outer spots, and info and sell on the lower inner ones.
			menu.BasicUpgradeButton = BuildButton("BasicUpgradeButton", menu.UpgradeButtons, 0f, 75f);
			menu.UpgradeTowerButton1 = BuildButton("UpgradeTowerButton1", menu.UpgradeButtons, -70f, 50f);
			menu.UpgradeTowerButton2 = BuildButton("UpgradeTowerButton2", menu.UpgradeButtons, 70f, 50f);
			menu.BuildMenuInfoButton = BuildButton("BuildMenuInfoButton", menu.UpgradeButtons, -25f, -75f);
			menu.BuildMenuSellButton = BuildButton("BuildMenuSellButton", menu.UpgradeButtons, 25f, -75f);
			// The mine group reuses the tower group's four spots. Each group has its own parent
			// object, so a group can be shown or hidden as a whole.
			menu.MineButtons = Make.Obj("MineButtons", go.transform);
			menu.LandMineButton = BuildButton("LandMineButton", menu.MineButtons, -70f, 50f);
			menu.FreezeMineButton = BuildButton("FreezeMineButton", menu.MineButtons, -25f, 75f);
			menu.AcidMineButton = BuildButton("AcidMineButton", menu.MineButtons, 25f, 75f);
			menu.StickyMineButton = BuildButton("StickyMineButton", menu.MineButtons, 70f, 50f);

			// Both circles sit behind the buttons, the range circle the farther back at 0.2.
			menu.MenuCircle = SpriteAt("MenuCircle", go.transform, "Game_HUD_Circle_Large_Grey", 0f, 0f, 0.1f);
			menu.RangeCircle = SpriteAt("RangeCircle", go.transform, "Game_HUD_Range", 0f, 0f, 0.2f);
			// The card opens 200 to the right of the tile, 0.1 nearer the camera than the menu.
			menu.CurrentTowerCard = Make.Child<TowerCardScript>("CurrentTowerCard", go.transform, 200f, 0f, -0.1f);
			menu.CurrentTowerCard.TowerStats = Make.Obj("TowerStats", menu.CurrentTowerCard.transform);
			menu.CurrentTowerCard.DamageLabel = LabelAt("DamageLabel", menu.CurrentTowerCard.TowerStats.transform);
			menu.CurrentTowerCard.FireRateLabel = TermAt("FireRateLabel", menu.CurrentTowerCard.TowerStats.transform);
			// The next two lines read TitleLabel and DescriptionLabel, which nothing above
			// assigns, so they must stay after this Fill call.
			Make.Fill(menu.CurrentTowerCard);
			Make.Add<TextContainer>(menu.CurrentTowerCard.TitleLabel.gameObject);
			Make.Add<TextContainer>(menu.CurrentTowerCard.DescriptionLabel.gameObject);
			// The XP ring is a child of UpgradeButtons, so it appears and disappears with the
			// upgrade group.
			menu.XPBarParent = Make.Obj("XPBarParent", menu.UpgradeButtons.transform);
			menu.XPBar = Make.Child<tk2dRadialSprite>("XPBar", menu.XPBarParent.transform);
			menu.XPBar.SetSprite("Game_HUD_XP_Ring");
			menu.XPBarEndParent = Make.Obj("XPBarEndParent", menu.XPBarParent.transform);
			// The card line sits just behind the menu plane, and its outline just behind the line.
			menu.CardLine = Make.Child<tk2dSlicedSprite>("CardLine", go.transform, 0f, 0f, 0.05f);
			menu.CardLineOutline = Make.Child<tk2dSlicedSprite>("CardLineOutline", menu.CardLine.transform, 0f, 0f, 0.01f);

			// The ghosts stand where the menu stands, in the world's frame
			menu.TowerGhost = Make.Child<tk2dSprite>("TowerGhost", world, 0f, 0f, -1f);
			// Each beam stands 50 from the ghost's centre, on the edge of its 100-wide tile.
			menu.TowerGhost_NorthBeam = Make.Child<tk2dSprite>("TowerGhost_NorthBeam", menu.TowerGhost.transform, 0f, 50f);
			menu.TowerGhost_EastBeam = Make.Child<tk2dSprite>("TowerGhost_EastBeam", menu.TowerGhost.transform, 50f, 0f);
			menu.TowerGhost_SouthBeam = Make.Child<tk2dSprite>("TowerGhost_SouthBeam", menu.TowerGhost.transform, 0f, -50f);
			menu.TowerGhost_WestBeam = Make.Child<tk2dSprite>("TowerGhost_WestBeam", menu.TowerGhost.transform, -50f, 0f);
			menu.TrapGhost = Make.Child<tk2dSprite>("TrapGhost", world, 0f, 0f, -1f);
		}

		static TowerButtonScript BuildButton(string name, GameObject group, float x, float y)
		{
			// Build buttons go on the GameButton layer, so a tap reaches them only where no
			// interface box lies over them.
			GameObject go = Make.ClickableAt(name, group.transform, x, y, null, GameButton);
			TowerButtonScript button = Make.Add<TowerButtonScript>(go);
			// The border field is named by a string here, which the compiler does not check
			// against TowerButtonScript.
			Make.Set(button, "border", Make.Add<tk2dSprite>(go));
			Make.Fill(button);
			return button;
		}

		// The item bar slides up from the bottom of the screen; the diamond button opens the shop
		static ItemBarScript ItemBar(Transform ui)
		{
			GameObject go = Make.Obj("ItemBar", ui, 0f, 0f, -1f);
			ItemBarScript bar = Make.Add<ItemBarScript>(go);
			// The anchor pins the bar's origin to the bottom centre of the screen, whatever the
			// screen's size.
			tk2dCameraAnchor anchor = Make.Add<tk2dCameraAnchor>(go);
			anchor.AnchorPoint = tk2dBaseSprite.Anchor.LowerCenter;
			bar.Background = Make.Obj("Background", go.transform);
			// The item buttons sit at x -250, -150, -50, 50 and 150, all off the tile centres, and
			// the diamond button takes x 250.
			bar.Item_Missile = ItemButton("Item_Missile", bar.Background, -150f);
			bar.Item_Freeze = ItemButton("Item_Freeze", bar.Background, -50f);
			bar.Item_Fireball = ItemButton("Item_Fireball", bar.Background, 50f);
			bar.Item_Treasure = ItemButton("Item_Treasure", bar.Background, 150f);
			bar.Item_Repair = ItemButton("Item_Repair", bar.Background, -250f);
			// The diamond button has no ItemBarButton of its own, only a sprite on a GUIButton
			// object.
			bar.DiamondButton = Make.Add<tk2dSprite>(Make.ClickableAt("MoreDiamondsButton", bar.Background.transform, 250f, 170f, null, GUIButton));
			bar.DiamondLabel = LabelAt("DiamondLabel", bar.DiamondButton.transform, 0f, -25f);
			bar.DiamondLabelOutline = LabelAt("DiamondLabelOutline", bar.DiamondButton.transform, 0f, -25f);
			bar.ItemDescriptionBackground = Make.Child<tk2dSlicedSprite>("ItemDescriptionBackground", go.transform);
			bar.ItemDescription = TermAt("ItemDescription", bar.ItemDescriptionBackground.transform);
			Make.Fill(bar);
			return bar;
		}

		static ItemBarButton ItemButton(string name, GameObject background, float x)
		{
			// Each item button sits 170 above the anchored bar and carries its cost 30 below
			// itself.
			GameObject go = Make.ClickableAt(name, background.transform, x, 170f, null, GUIButton);
			ItemBarButton button = Make.Add<ItemBarButton>(go);
			button.BorderSprite = Make.Add<tk2dSprite>(go);
			button.CostParent = Make.Obj("CostParent", go.transform, 0f, -30f);
			button.CostLabel = LabelAt("CostLabel", button.CostParent.transform);
			button.CostLabelOutline = LabelAt("CostLabelOutline", button.CostParent.transform);
			Make.Fill(button);
			return button;
		}

		// The tutorial screens: held cards over the play, and full screens (XL1, XL2) closed by TutorialCloseButton
		static void TutorialScreens(Transform ui)
		{
			GameObject go = Make.Obj("TutorialScreens", ui, 0f, 0f, -2f);
			TutorialPopup tutorial = Make.Add<TutorialPopup>(go);
			// Only fields of type GameObject whose names start with XL, RES_ or ITM_ are filled.
			// Each gets a prefab, and a sprite, named Tutorial_ plus the field's name.
			// Background_XL1 and Background_XL2 start otherwise and are set below.
			foreach (FieldInfo f in typeof(TutorialPopup).GetFields())
			{
				if (f.FieldType == typeof(GameObject) && (f.Name.StartsWith("XL") || f.Name.StartsWith("RES_") || f.Name.StartsWith("ITM_")))
				{
					// The lambda captures this per-iteration local, so each prefab takes its own
					// field's name.
					string screen = f.Name;
					f.SetValue(tutorial, Make.Prefab("Tutorial_" + screen, card => Make.Add<tk2dSprite>(card).SetSprite("Tutorial_" + screen)));
				}
			}
			tutorial.Background_XL1 = Make.Obj("Background_XL1", go.transform);
			// Both full screens share the close button's name, so one name check in Game handles
			// either one; x -50 keeps it off the tile centres.
			tutorial.CloseButton_XL1 = ButtonAt("TutorialCloseButton", tutorial.Background_XL1.transform, GUIButton, -50f, -200f);
			tutorial.Background_XL2 = Make.Obj("Background_XL2", go.transform);
			tutorial.CloseButton_XL2 = ButtonAt("TutorialCloseButton", tutorial.Background_XL2.transform, GUIButton, -50f, -200f);
			// These parents stand where the bars they explain stand: -380 puts one toward the
			// screen's foot, and (-170, 430) is the resource bar's place inside GameUI.
			tutorial.ItemBarTutorialParent = Make.Obj("ItemBarTutorialParent", go.transform, 0f, -380f);
			tutorial.ResourceBarTutorialParent = Make.Obj("ResourceBarTutorialParent", go.transform, -170f, 430f);
			// The new-enemy card grows in with its own background, which holds its close button
			GameObject newEnemy = Make.Obj("NewEnemyBackground", go.transform);
			tutorial.NewEnemy = Make.Obj("NewEnemy", newEnemy.transform, 0f, 300f);
			// The card sits at y 300, so a button 500 below it lands at y -200, the same spot as
			// the other close buttons.
			ButtonAt("TutorialCloseButton", tutorial.NewEnemy.transform, GUIButton, -50f, -500f);
			// The card is a copy of HelpCardPrefab. With SetParent(…, false) it keeps its local
			// position and so lands at NewEnemy's origin. GetComponent returns null if the prefab
			// has no HelpCardScript.
			GameObject card = (GameObject)Object.Instantiate(HelpCardPrefab());
			card.name = "NewEnemyHeldCard";
			card.transform.SetParent(tutorial.NewEnemy.transform, false);
			tutorial.NewEnemyHeldCard = card.GetComponent<HelpCardScript>();
			// Shown behind the full-screen cards only
			tk2dSlicedSprite background = Make.Child<tk2dSlicedSprite>("TutorialScreenBackground", go.transform, 0f, 0f, 0.1f);
			background.SetSprite("Interface_Tutorial_Background");
			Cover(background.gameObject);
		}

		// The resource bar slides down from the top; the speed and pause buttons sit beside it
		static GameUIScript GameUI(Transform ui)
		{
			// The HUD's origin is 430 above the interface centre, toward the top of the screen.
			GameObject go = Make.Obj("GameUI", ui, 0f, 430f, -1f);
			GameUIScript hud = Make.Add<GameUIScript>(go);
			// The resource bar is its own object at x -170. Gold and crystal labels sit at 40 and
			// 140 within it, that is at x -130 and -30 on the HUD, and they move when the bar
			// moves.
			hud.ResourcesBackground = Make.Obj("ResourcesBackground", go.transform, -170f, 0f);
			hud.Background = Make.Child<tk2dSlicedSprite>("Background", hud.ResourcesBackground.transform, 0f, 0f, 0.1f);
			hud.Background.SetSprite("Interface_Resources_BG");
			hud.GoldLabel = LabelAt("GoldLabel", hud.ResourcesBackground.transform, 40f);
			hud.GoldLabelOutline = LabelAt("GoldLabelOutline", hud.ResourcesBackground.transform, 40f);
			hud.CrystalLabel = LabelAt("CrystalLabel", hud.ResourcesBackground.transform, 140f);
			hud.CrystalLabelOutline = LabelAt("CrystalLabelOutline", hud.ResourcesBackground.transform, 140f);
			// The speed and pause buttons sit under a different parent from the resource bar, at x
			// 150 and 250, so moving the bar leaves them in place; only pause gets a sprite here.
			hud.MenuButtonsParent = Make.Obj("MenuButtonsParent", go.transform);
			hud.GameMenu_SpeedButton = Make.Add<tk2dSprite>(Make.ClickableAt("GameMenu_SpeedButton", hud.MenuButtonsParent.transform, 150f, 0f, null, GUIButton));
			hud.GameMenu_PauseButton = Make.Add<tk2dSprite>(Make.ClickableAt("GameMenu_PauseButton", hud.MenuButtonsParent.transform, 250f, 0f, null, GUIButton));
			hud.GameMenu_PauseButton.SetSprite("Interface_Button_Pause");
			// the map and relic slots and their effects are on the resource bar, which slides and hides
			Make.Fill(hud, 3, hud.ResourcesBackground.transform);
			// Placeholder art for the sprites the code shows and hides but never names
			hud.Map.SetSprite("Interface_Status_Map");
			// These fields, like Map above, are not assigned in this method, so these lines depend
			// on the Fill call before them.
			hud.Background_Map.SetSprite("Interface_Status_BG_Map");
			hud.Background_Relic.SetSprite("Interface_Status_BG_Relic");
			return hud;
		}

		static PauseScreen PauseScreen(Transform ui)
		{
			// Each end or pause screen sits 3 units in front of the interface origin and carries a
			// PopupDialog on its own root.
			GameObject go = Make.Obj("PauseScreen", ui, 0f, 0f, -3f);
			PauseScreen pause = Make.Add<PauseScreen>(go);
			pause.PopupScript = Make.Add<PopupDialog>(go);
			// The bottom row runs x -250 to 150 at y -100, one spot per hundred on the odd
			// fifties.
			ButtonAt("PS_Resume", go.transform, GUIButton, -50f, -100f);
			ButtonAt("PS_Restart", go.transform, GUIButton, 50f, -100f);
			ButtonAt("PS_MainMenu", go.transform, GUIButton, 150f, -100f);
			ButtonAt("PS_Help", go.transform, GUIButton, -150f, -100f);
			ButtonAt("PS_Achievements", go.transform, GUIButton, -250f, -100f);
			// ButtonAt has already added the tk2dSprite, so GetComponent hands back that same
			// sprite for the pause screen to change.
			pause.MusicSprite = ButtonAt("PS_Music", go.transform, GUIButton, -150f, 100f).GetComponent<tk2dSprite>();
			pause.SoundSprite = ButtonAt("PS_Sound", go.transform, GUIButton, -50f, 100f).GetComponent<tk2dSprite>();
			pause.VibrateSprite = ButtonAt("PS_Vibrate", go.transform, GUIButton, 50f, 100f).GetComponent<tk2dSprite>();
			// The tip arrows take the outer spots, x ±250, on the tip's row at y 0.
			ButtonAt("PS_PreviousTip", go.transform, GUIButton, -250f, 0f);
			ButtonAt("PS_NextTip", go.transform, GUIButton, 250f, 0f);
			pause.TipTitle = LabelAt("TipTitle", go.transform, 0f, 40f);
			pause.TipText = TermAt("TipText", go.transform, 0f, 0f);
			Cover(SpriteAt("PauseBackground", go.transform, "Interface_Popup_Paused", 0f, 0f, 0.1f).gameObject);
			return pause;
		}

		static VictoryScreen VictoryScreen(Transform ui)
		{
			GameObject go = Make.Obj("VictoryScreen", ui, 0f, 0f, -3f);
			VictoryScreen victory = Make.Add<VictoryScreen>(go);
			victory.PopupScript = Make.Add<PopupDialog>(go);
			victory.ShieldParent = Make.Obj("ShieldParent", go.transform, 0f, 200f);
			// The middle star is raised 20 above the two at x ±100.
			victory.Star1 = SpriteAt("Star1", victory.ShieldParent.transform, "Interface_Victory_Star", -100f, 0f);
			victory.Star2 = SpriteAt("Star2", victory.ShieldParent.transform, "Interface_Victory_Star", 0f, 20f);
			victory.Star3 = SpriteAt("Star3", victory.ShieldParent.transform, "Interface_Victory_Star", 100f, 0f);
			victory.Map = SpriteAt("Map", victory.ShieldParent.transform, "Interface_Victory_Map", -60f, -100f);
			victory.Relic = SpriteAt("Relic", victory.ShieldParent.transform, "Interface_Victory_Relic", 60f, -100f);
			ButtonAt("VS_MainMenu", go.transform, GUIButton, -50f, -200f);
			// Only the restart button is kept, as ReplayButton; the main menu button is found by
			// name alone.
			victory.ReplayButton = ButtonAt("VS_Restart", go.transform, GUIButton, 50f, -200f);
			// The tip sits 100 below the screen centre and its button 100 below that, so the tip
			// button lands at (150, -200), beside the restart button at (50, -200).
			victory.GameOverTip = GameOverTip(go.transform);
			victory.GameOverDiamonds = GameOverDiamonds(go.transform);
			Cover(SpriteAt("VictoryBackground", go.transform, "Interface_Popup_Victory", 0f, 0f, 0.1f).gameObject);
			Make.Fill(victory);
			return victory;
		}

		static DefeatScreen DefeatScreen(Transform ui)
		{
			GameObject go = Make.Obj("DefeatScreen", ui, 0f, 0f, -3f);
			DefeatScreen defeat = Make.Add<DefeatScreen>(go);
			defeat.PopupScript = Make.Add<PopupDialog>(go);
			ButtonAt("DS_MainMenu", go.transform, GUIButton, -50f, -200f);
			ButtonAt("DS_Restart", go.transform, GUIButton, 50f, -200f);
			// The defeat screen mirrors victory's two end buttons, tip and diamonds, without the
			// stars.
			defeat.GameOverTip = GameOverTip(go.transform);
			defeat.GameOverDiamonds = GameOverDiamonds(go.transform);
			Cover(SpriteAt("DefeatBackground", go.transform, "Interface_Popup_Defeat", 0f, 0f, 0.1f).gameObject);
			return defeat;
		}

		static SurvivalScreen SurvivalScreen(Transform ui)
		{
			GameObject go = Make.Obj("SurvivalScreen", ui, 0f, 0f, -3f);
			SurvivalScreen survival = Make.Add<SurvivalScreen>(go);
			survival.PopupScript = Make.Add<PopupDialog>(go);
			// The survival screen has a tip but no diamond counter, and adds a leaderboard button
			// at x -150.
			ButtonAt("SS_MainMenu", go.transform, GUIButton, -50f, -200f);
			ButtonAt("SS_Restart", go.transform, GUIButton, 50f, -200f);
			ButtonAt("SS_LeaderboardButton", go.transform, GUIButton, -150f, -200f);
			survival.GameOverTip = GameOverTip(go.transform);
			Cover(SpriteAt("SurvivalBackground", go.transform, "Interface_Popup_Survival", 0f, 0f, 0.1f).gameObject);
			// Score and best score are made after Cover, but they are labels with no box, so the
			// order does not change what the ray takes.
			survival.ScoreLabel = LabelAt("ScoreLabel", go.transform, 0f, 150f);
			survival.ScoreLabelOutline = LabelAt("ScoreLabelOutline", go.transform, 0f, 150f);
			survival.BestScoreLabel = LabelAt("BestScoreLabel", go.transform, 0f, 100f);
			survival.BestScoreLabelOutline = LabelAt("BestScoreLabelOutline", go.transform, 0f, 100f);
			return survival;
		}

		// The tip under an end screen; its button is renamed to what it offers (Tip_Jeweller, Tip_Survival, Tip_VideoAd)
		static GameOverTip GameOverTip(Transform screen)
		{
			// The tip stands 100 below its screen's centre; TipBody and TipAdBody share its
			// origin.
			GameOverTip tip = Make.Child<GameOverTip>("GameOverTip", screen, 0f, -100f);
			tip.TipBody = TermAt("TipBody", tip.transform);
			tip.TipAdBody = TermAt("TipAdBody", tip.transform);
			tip.TipButton = ButtonAt("TipButton", tip.transform, GUIButton, 150f, -100f);
			// The button's label is its child, so it moves with the button.
			tip.TipButtonLabel = TermAt("TipButtonLabel", tip.TipButton.transform);
			Make.Fill(tip);
			return tip;
		}

		static GameOverDiamonds GameOverDiamonds(Transform screen)
		{
			// The diamond counter stands 50 below its screen's centre, between the stars and the
			// tip.
			GameOverDiamonds diamonds = Make.Child<GameOverDiamonds>("GameOverDiamonds", screen, 0f, -50f);
			Make.Fill(diamonds);
			return diamonds;
		}

		// The wave banner: its text slides in over the bars
		static ActionShield ActionShield(string name, Transform ui, float y)
		{
			// Each banner sits 1.5 in front of the interface origin. WaveTranform is the field's
			// name as declared.
			ActionShield shield = Make.Child<ActionShield>(name, ui, 0f, y, -1.5f);
			shield.BarsTransform = SpriteAt("Bars", shield.transform, "Interface_Wave_Bars").transform;
			shield.WaveTranform = Make.Obj("Wave", shield.transform).transform;
			shield.WaveText = LabelAt("WaveText", shield.WaveTranform);
			// Text and outline each get a Localize component of their own.
			Make.Add<Localize>(shield.WaveText.gameObject);
			shield.WaveTextOutline = LabelAt("WaveTextOutline", shield.WaveTranform);
			Make.Add<Localize>(shield.WaveTextOutline.gameObject);
			return shield;
		}

		// Sky, hills and clouds move at the parallax rates; the castle's layers are the wall parallaxes
		static GameBackgroundScript GameBackground(MouseRts scroll)
		{
			// The background has no parent, so it does not follow the camera or the world; its
			// four parallax objects are handed to MouseRts instead.
			GameObject go = Make.Obj("GameBackground", null, 0f, 0f, 5f);
			GameBackgroundScript background = Make.Add<GameBackgroundScript>(go);
			GameObject[] parallax = new GameObject[4];
			float[] rates = { 1.25f, 2f, 4f, 8f };
			for (int i = 0; i < 4; i++)
			{
				// The parallax layers step from z 4 to z 1, so Parallax1 is the farthest away; for
				// example i = 2 makes Parallax3 at z 2, paired below with rate 4 and offset 340.
				parallax[i] = Make.Obj("Parallax" + (i + 1), go.transform, 0f, 0f, 4f - i);
			}
			scroll.Parallax1_GameObject = parallax[0];
			scroll.Parallax2_GameObject = parallax[1];
			scroll.Parallax3_GameObject = parallax[2];
			scroll.Parallax4_GameObject = parallax[3];
			scroll.Parallax1_Rate = rates[0];
			scroll.Parallax2_Rate = rates[1];
			scroll.Parallax3_Rate = rates[2];
			scroll.Parallax4_Rate = rates[3];
			scroll.Parallax1_Offset = 400f;
			scroll.Parallax2_Offset = 380f;
			scroll.Parallax3_Offset = 340f;
			scroll.Parallax4_Offset = 300f;

			// Sprites whose names end in the chapter number (UpdateSprites swaps the last character)
			background.Sky = Make.Child<tk2dSlicedSprite>("Sky", parallax[0].transform);
			background.Sky.SetSprite("Background_Sky_0");
			background.SwitchSprites = new[]
			{
				SpriteAt("Mountains", parallax[1].transform, "Background_Mountains_0"),
				SpriteAt("Hills", parallax[2].transform, "Background_Hills_0"),
				SpriteAt("Grass", parallax[3].transform, "Background_Grass_0", 0f, -60f)
			};
			background.CloudGroup1 = Make.Obj("CloudGroup1", parallax[0].transform, -400f, 100f).transform;
			background.CloudGroup2 = Make.Obj("CloudGroup2", parallax[0].transform, 400f, 150f).transform;
			SpriteAt("Cloud", background.CloudGroup1, "Background_Cloud_01");
			SpriteAt("Cloud", background.CloudGroup2, "Background_Cloud_02");

			// The castle: a base layer with the wall, then four layers of towers, each tower with its flag and smoke
			GameObject castle = Make.Obj("CastleLayers", go.transform, 0f, 0f, -6f);
			for (int i = 0; i < 5; i++)
			{
				// Layer 0 is raised to y 290 and each layer is 0.1 nearer than the one before; for
				// example i = 3 gives TowerLayer3 at y 0 and z -0.3.
				background.TowerLayers[i] = Make.Obj("TowerLayer" + i, castle.transform, 0f, i == 0 ? 290f : 0f, -i * 0.1f);
			}
			// Layers 1 to 4 become MouseRts's wall parallaxes; layer 0, which holds the wall,
			// gate, jeweller and sheep, is not handed to it.
			scroll.WallParallax1_GameObject = background.TowerLayers[1];
			scroll.WallParallax2_GameObject = background.TowerLayers[2];
			scroll.WallParallax3_GameObject = background.TowerLayers[3];
			scroll.WallParallax4_GameObject = background.TowerLayers[4];
			background.CastleWall = Make.Child<tk2dSprite>("CastleWall", background.TowerLayers[0].transform);
			background.CastleArch = Make.Child<tk2dSprite>("CastleArch", background.TowerLayers[0].transform, 0f, -20f, -0.01f);
			background.CastleGate = Make.Child<tk2dSprite>("CastleGate", background.TowerLayers[0].transform, 0f, -40f, -0.02f);
			// TintSprites, SmokeParents and Flags have ten slots each, and the loop fills each
			// index of all three together.
			background.TintSprites = new tk2dSprite[10];
			background.SmokeParents = new GameObject[10];
			background.Flags = new tk2dSpriteAnimator[10];
			for (int i = 0; i < 10; i++)
			{
				// All ten towers and their smoke holders are children of TowerLayers[1]; tower i +
				// 1 is made with its flag as a child, so the flag moves with its tower.
				background.TintSprites[i] = Make.Child<tk2dSprite>("CastleTower" + (i + 1), background.TowerLayers[1].transform);
				background.SmokeParents[i] = Make.Obj("TowerSmoke" + (i + 1), background.TowerLayers[1].transform);
				background.Flags[i] = Make.Add<tk2dSpriteAnimator>(Make.Child<tk2dSprite>("Flag", background.TintSprites[i].transform).gameObject);
			}
			// These three prefab fields are set by name as strings.
			Make.Set(background, "Prefab_SmokeNormal", ParticlePrefab("Prefab_SmokeNormal"));
			Make.Set(background, "Prefab_SmokeWindy", ParticlePrefab("Prefab_SmokeWindy"));
			Make.Set(background, "Prefab_Stars", Make.Prefab("Prefab_Stars", stars => Make.Add<tk2dSprite>(stars).SetSprite("Background_Stars")));
			background.Jeweller = SpriteAt("Jeweller", background.TowerLayers[0].transform, "Castle_Jeweller", -220f, -30f, -0.05f).gameObject;
			background.Sheep = Sheep(background.TowerLayers[0].transform);
			Make.Fill(background);
			return background;
		}

		// The sheep by the castle: a button with an animated sprite
		static GameObject Sheep(Transform parent)
		{
			// No layer is passed to ClickableAt for the sheep.
			GameObject go = Make.ClickableAt("Sheep", parent, 200f, -30f);
			SheepScript sheep = Make.Add<SheepScript>(go);
			Make.Set(sheep, "SheepSprite", Make.Add<tk2dSprite>(go));
			Make.Set(sheep, "Sheep", Make.Add<tk2dSpriteAnimator>(go));
			Make.Set(sheep, "buttonScript", Make.Add<tk2dButton>(go));
			// A kinematic body moves only when its position is set from code, so physics forces
			// such as gravity do not act on the sheep.
			Rigidbody2D body = Make.Add<Rigidbody2D>(go);
			body.isKinematic = true;
			Make.Set(sheep, "physicsBody", body);
			Make.Set(sheep, "allowMovement", true);
			return go;
		}

		// The castle's state: its towers are the background's tinted tower sprites, its gate the background's gate
		static CastleScript Castle(GameBackgroundScript background)
		{
			CastleScript castle = Make.Child<CastleScript>("Castle", background.TowerLayers[0].transform);
			castle.backgroundScript = background;
			// Gate and Towers refer to the background's own objects; Towers is the same array as
			// TintSprites, not a copy.
			castle.Gate = background.CastleGate;
			castle.Towers = background.TintSprites;
			// Both gate effects are children of the gate, so they play where the gate stands.
			castle.CastleGateDestroy = ParticlesAt("CastleGateDestroy", background.CastleGate.transform);
			castle.CastleGateDestroy2 = ParticlesAt("CastleGateDestroy2", background.CastleGate.transform);
			castle.Castle3_SlowFog_Prefab = Make.Prefab("Castle3_SlowFog_Prefab", go =>
			{
				Make.Add<ParticleSystem>(go);
				CircleCollider2D trigger = Make.Add<CircleCollider2D>(go);
				trigger.isTrigger = true;
				// The fog's trigger reaches 60 from its centre, a little past the half-tile.
				trigger.radius = 60f;
				Make.Set(Make.Add<GroundTileEffectScript_IceFog>(go), "triggerCollider", trigger);
			});
			castle.TowerExplosion_Prefab = ParticlePrefab("TowerExplosion_Prefab");
			castle.CastleRebuildEffect_Prefab = ParticlePrefab("CastleRebuildEffect_Prefab");
			return castle;
		}

		// A tile of ground: its collider is what a tap on the tile hits
		static GameObject GroundTilePrefab()
		{
			return Make.Prefab("Prefab_GroundTile", go =>
			{
				// Tiles go on the GroundTiles layer with a 100 by 100 box, one tile's width, so a
				// tap anywhere on a tile hits that tile.
				go.layer = LayerMask.NameToLayer("GroundTiles");
				Make.Add<BoxCollider>(go).size = new Vector3(100f, 100f, 10f);
				GroundTileScript tile = Make.Add<GroundTileScript>(go);
				tile.GroundSprite = SpriteAt("GroundSprite", go.transform, "Dirt_Dirt-L");
				tile.Prefab_DirtSprite = SpritePrefab("Prefab_DirtSprite");
				tile.Prefab_Sparkle = Make.Prefab("Prefab_Sparkle", sparkle => Make.Fill(Make.Add<SparkleScript>(sparkle)));
				// This calls the background builder again rather than using the prefab Game gets
				// at its own line.
				tile.BackgroundPrefab = GroundTileBackgroundPrefab();
				tile.TunnelEndSpritePrefab = SpritePrefab("Prefab_TunnelEndSprite");
				tile.DirtAnimationPrefab = Make.Prefab("Prefab_DirtAnimation", animation =>
				{
					Make.Add<tk2dSprite>(animation);
					Make.Add<tk2dSpriteAnimator>(animation);
				});
				tile.Effect_PowerOrb = ParticlePrefab("Effect_PowerOrb");
				tile.Effect_Relic = ParticlePrefab("Effect_Relic");
				tile.Effect_RelicSmall = ParticlePrefab("Effect_RelicSmall");
			});
		}

		// Behind a dug tile: the tunnel and its four walls, which ragdolls hit
		static GameObject GroundTileBackgroundPrefab()
		{
			return Make.Prefab("Prefab_GroundTileBackground", go =>
			{
				GroundTileBackgroundScript background = Make.Add<GroundTileBackgroundScript>(go);
				background.Prefab_DirtUnderlaySprite = SpritePrefab("Prefab_DirtUnderlaySprite");
				// The walls frame the tile's 100 by 100 square: north and south are 100 wide and 6
				// thick at y ±50, east and west 6 wide and 100 tall at x ±50.
				background.WallNorth = Wall("WallNorth", go.transform, 0f, 50f, 100f, 6f);
				background.WallEast = Wall("WallEast", go.transform, 50f, 0f, 6f, 100f);
				background.WallSouth = Wall("WallSouth", go.transform, 0f, -50f, 100f, 6f);
				background.WallWest = Wall("WallWest", go.transform, -50f, 0f, 6f, 100f);
				Make.Fill(background);
			});
		}

		static BoxCollider2D Wall(string name, Transform parent, float x, float y, float width, float height)
		{
			BoxCollider2D wall = Make.Child<BoxCollider2D>(name, parent, x, y);
			wall.size = new Vector2(width, height);
			return wall;
		}

		static GameObject GroundTileSidePrefab()
		{
			return Make.Prefab("Prefab_GroundTileSide", go =>
			{
				GroundTileSideScript side = Make.Add<GroundTileSideScript>(go);
				side.Prefab_DirtSprite = SpritePrefab("Prefab_DirtSprite");
				Make.Fill(side);
			});
		}

		// An enemy: tag, 2D collider and EnemyScript on the root, so that triggers find it; it grows in, as does its shield
		static GameObject EnemyPrefab()
		{
			return Make.Prefab("Prefab_Enemy", go =>
			{
				go.tag = "Enemy";
				// A kinematic body lets the enemy's collider take part in trigger events while
				// code moves it.
				Make.Add<CircleCollider2D>(go).radius = 15f;
				Make.Add<Rigidbody2D>(go).isKinematic = true;
				Make.Add<GrowInScript>(go);
				EnemyScript enemy = Make.Add<EnemyScript>(go);
				enemy.Prefab_IceBoltTrail1 = Make.Prefab("Prefab_IceBoltTrail1", trail => Make.Add<TrailRenderer>(trail));
				enemy.Prefab_IceBoltTrail2 = Make.Prefab("Prefab_IceBoltTrail2", trail => Make.Add<TrailRenderer>(trail));
				enemy.Prefab_ArmourDrop = Make.Prefab("Prefab_ArmourDrop", drop => Make.Fill(Make.Add<EnemyArmourDropScript>(drop)));
				enemy.EnemySprite = Make.Child<tk2dSprite>("EnemySprite", go.transform);
				enemy.EnemyAnimation = Make.Add<tk2dSpriteAnimator>(enemy.EnemySprite.gameObject);
				enemy.ShadowSprite = Make.Child<tk2dSprite>("ShadowSprite", go.transform, 0f, 0f, 0.01f);
				// The status sprites all hang from EffectScale, so scaling that one object scales
				// every one of them.
				enemy.EffectScale = Make.Obj("EffectScale", go.transform).transform;
				enemy.FreezeSprite = SpriteAt("FreezeSprite", enemy.EffectScale, "Effects_Enemies_Freeze");
				enemy.ShieldSprite = SpriteAt("ShieldSprite", enemy.EffectScale, "Effects_Enemies_Shield");
				Make.Add<GrowInScript>(enemy.ShieldSprite.gameObject);
				enemy.IgniteSprite = SpriteAt("IgniteSprite", enemy.EffectScale, "Effects_Enemies_Ignite");
				enemy.SlowSprite = SpriteAt("SlowSprite", enemy.EffectScale, "Effects_Enemies_Slow");
				enemy.AcidSprite = SpriteAt("AcidSprite", enemy.EffectScale, "Effects_Enemies_Acid");
				enemy.StunSprite = SpriteAt("StunSprite", enemy.EffectScale, "Effects_Enemies_Stun");
				// The health bar floats 25 above the enemy, with the clipped bar just in front of
				// its background.
				enemy.HealthBarBackground = Make.Child<tk2dSprite>("HealthBarBackground", go.transform, 0f, 25f, -0.01f);
				enemy.HealthBar = Make.Child<tk2dClippedSprite>("HealthBar", enemy.HealthBarBackground.transform, 0f, 0f, -0.01f);
				Make.Fill(enemy);
			});
		}

		static GameObject EnemyRagdollPrefab()
		{
			return Make.Prefab("Prefab_EnemyRagdoll", go =>
			{
				EnemyRagdollScript ragdoll = Make.Add<EnemyRagdollScript>(go);
				// This body keeps Rigidbody2D's default dynamic type, unlike the kinematic one on
				// the enemy, so physics moves the ragdoll.
				ragdoll.PhysicsBody = Make.Add<Rigidbody2D>(go);
				Make.Fill(ragdoll);
			});
		}

		// A trap: the sprites on the root, the trigger on a child that reports to it
		static GameObject MinePrefab()
		{
			return Make.Prefab("Prefab_Mine", go =>
			{
				MineScript mine = Make.Add<MineScript>(go);
				mine.CollisionScript = Make.Child<MineCollisionScript>("MineCollision", go.transform);
				// The back-reference lets the child that receives trigger events reach its mine.
				mine.CollisionScript.MineScript = mine;
				mine.CollisionScript.TriggerCollider = Make.Add<BoxCollider2D>(mine.CollisionScript.gameObject);
				mine.CollisionScript.TriggerCollider.isTrigger = true;
				// The trigger is 70 square, smaller than the 100 tile it lies on.
				mine.CollisionScript.TriggerCollider.size = new Vector2(70f, 70f);
				Make.Fill(mine);
			});
		}

		// A tower: the range trigger on the root beside TowerScript, the turret turning with its spawn point
		static GameObject TowerPrefab()
		{
			return Make.Prefab("Prefab_Tower", go =>
			{
				TowerScript tower = Make.Add<TowerScript>(go);
				// The range trigger shares the root with TowerScript; its radius is not set in
				// this builder.
				tower.RangeCollider = Make.Add<CircleCollider2D>(go);
				tower.RangeCollider.isTrigger = true;
				tower.Prefab_AttachedPowerOrb = Make.Prefab("Prefab_AttachedPowerOrb", orb => Make.Fill(Make.Add<TowerPowerOrbScript>(orb)));
				Transform turret = Make.Obj("TurretTransform", go.transform, 0f, 0f, -0.1f).transform;
				Make.Set(tower, "TurretTransform", turret);
				Make.Set(tower, "TurretSprite", Make.Child<tk2dSprite>("TurretSprite", turret));
				Make.Set(tower, "TurretSpriteEffect1", Make.Child<tk2dSprite>("TurretSpriteEffect1", turret, 0f, 0f, -0.01f));
				Make.Set(tower, "TurretSpriteEffect2", Make.Child<tk2dSprite>("TurretSpriteEffect2", turret, 0f, 0f, -0.01f));
				// The spawn point is a child of the turret, 40 along its x axis, so it turns with
				// the turret and stays at the muzzle.
				tower.ProjectileSpawnPoint = Make.Obj("ProjectileSpawnPoint", turret, 40f, 0f).transform;
				Make.Set(tower, "UpgradeArrow", Make.Add<BounceScript>(SpriteAt("UpgradeArrow", go.transform, "Towers_Upgrade_Arrow", 25f, 30f, -0.2f).gameObject));
				tower.PowerOrbSelection = SpriteAt("PowerOrbSelection", go.transform, "Towers_PowerOrb_Selection", 0f, 0f, -0.3f).gameObject;
				// Each listed name is used for both the child object and the TowerScript field it
				// goes into; all eleven are plain sprites at the root's origin.
				foreach (string sprite in new[] { "BaseSprite", "ColorBaseSprite", "FlashSprite", "ChargeSprite", "BottomSprite", "TopSprite", "TopCapSprite", "FreezeSprite", "MeterSprite", "LightningSprite1", "LightningSprite2" })
				{
					Make.Set(tower, sprite, Make.Child<tk2dSprite>(sprite, go.transform));
				}
			});
		}

		// A support: one bridge a side, turned toward its neighbour, with two beam pulses on each
		static GameObject SupportPrefab()
		{
			return Make.Prefab("Prefab_SupportTower", go =>
			{
				SupportScript support = Make.Add<SupportScript>(go);
				Make.Set(support, "BaseSprite", Make.Child<tk2dSprite>("BaseSprite", go.transform));
				string[] sides = { "North", "East", "South", "West" };
				// Angles are about z, in the same order as sides; for example i = 1 makes
				// EastBridge turned -90, clockwise from north. The beams are children of their
				// bridge, so they take its turn.
				float[] angles = { 0f, -90f, 180f, 90f };
				for (int i = 0; i < 4; i++)
				{
					tk2dSprite bridge = Make.Child<tk2dSprite>(sides[i] + "Bridge", go.transform, 0f, 0f, 0.01f);
					bridge.transform.localEulerAngles = new Vector3(0f, 0f, angles[i]);
					Make.Set(support, sides[i] + "Bridge", bridge);
					Make.Set(support, sides[i] + "Beam1", Make.Child<tk2dSprite>(sides[i] + "Beam1", bridge.transform));
					Make.Set(support, sides[i] + "Beam2", Make.Child<tk2dSprite>(sides[i] + "Beam2", bridge.transform));
				}
			});
		}

		// The missile item: it moves along the tunnel with its trigger child; the rocket it carries has a RocketTop
		static GameObject MissilePrefab()
		{
			return Make.Prefab("Prefab_Missile", go =>
			{
				MissileScript missile = Make.Add<MissileScript>(go);
				Make.Add<MovementScript>(go);
				missile.MissileTrigger = Make.Child<MissileTriggerScript>("MissileTrigger", go.transform);
				// The trigger child holds its missile, so its trigger events can be passed back to
				// that missile.
				missile.MissileTrigger.Missile = missile;
				CircleCollider2D trigger = Make.Add<CircleCollider2D>(missile.MissileTrigger.gameObject);
				trigger.isTrigger = true;
				trigger.radius = 20f;
				// Prefab_Missile holds the rocket prefab, named Prefab_Rocket; its RocketTop sits
				// 10 ahead along x, just in front.
				missile.Prefab_Missile = Make.Prefab("Prefab_Rocket", rocket =>
				{
					Make.Add<tk2dSprite>(rocket).SetSprite("Effects_Missile_Rocket");
					SpriteAt("RocketTop", rocket.transform, "Effects_Missile_RocketTop", 10f, 0f, -0.01f);
				});
				missile.Prefab_MissileExplosion = ParticlePrefab("Prefab_MissileExplosion");
				missile.Prefab_Fireball = Make.Prefab("Prefab_Fireball", fireball => Make.Add<tk2dSprite>(fireball).SetSprite("Effects_Missile_Fireball"));
				missile.Prefab_FireballExplosion = ParticlePrefab("Prefab_FireballExplosion");
			});
		}

		static GameObject BossProjectilePrefab()
		{
			return Make.Prefab("Prefab_BossProjectile", go => Make.Fill(Make.Add<BossProjectile>(go)));
		}

		// The credits after the final boss: a background button to skip, the two lines and the credits on the parent that
		// scrolls up (the last credit reaches mid-screen as they fade out), and a continue button pinned to the screen's foot
		static GameObject GameCompletePrefab()
		{
			return Make.Prefab("Prefab_GameCompleteScreen", go =>
			{
				GameCompleteScript complete = Make.Add<GameCompleteScript>(go);
				Make.Set(complete, "Background", Make.Child<tk2dSlicedSprite>("Background", go.transform, 0f, 0f, 0.1f));
				GameObject scroll = Make.Obj("TextScrollParent", go.transform);
				Make.Set(complete, "TextScrollParent", scroll);
				// The two fade lines stand 60 above and below the scroll parent's origin; the
				// credits lie 500 apart below them, at -600, -1100 and -1600, and all five move
				// with the parent.
				Make.Set(complete, "FadeText1Label", LabelAt("FadeText1Label", scroll.transform, 0f, 60f));
				Make.Set(complete, "FadeText2Label", LabelAt("FadeText2Label", scroll.transform, 0f, -60f));
				Make.Set(complete, "CreditsLabels", new[]
				{
					LabelAt("CreditsLabels0", scroll.transform, 0f, -600f),
					LabelAt("CreditsLabels1", scroll.transform, 0f, -1100f),
					LabelAt("CreditsLabels2", scroll.transform, 0f, -1600f)
				});
				// The skip button stands at x -150, and the continue button at x 150 under the
				// anchor.
				GameObject skip = Make.ClickableAt("GameCompleteBackground", go.transform, -150f, 0f);
				Make.Add<tk2dSprite>(skip);
				Make.Set(complete, "BackgroundButton", Make.Add<tk2dButton>(skip));
				GameObject anchor = Make.Obj("ContinueButtonAnchor", go.transform);
				Make.Set(complete, "ContinueButtonAnchor", Make.Add<tk2dCameraAnchor>(anchor));
				// This is the anchor component added on the line before, fetched back to set its
				// point.
				anchor.GetComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.LowerCenter;
				// Being under the bottom-centre anchor, the continue button stays 100 above the
				// screen's foot while the credits scroll.
				GameObject next = Make.ClickableAt("ContinueButton", anchor.transform, 150f, 100f);
				Make.Add<tk2dSlicedSprite>(next);
				Make.Set(complete, "ContinueButton", Make.Add<tk2dButton>(next));
				Make.Set(complete, "ContinueButtonLabel", TermAt("ContinueButtonLabel", next.transform));
				Make.Fill(complete);
			});
		}

		// Pooled: a projectile with its trigger, a burn tile with its trigger, a floating text
		static GameObject ProjectilePrefab()
		{
			return Make.Prefab("Prefab_Projectile", go =>
			{
				ProjectileScript projectile = Make.Add<ProjectileScript>(go);
				CircleCollider2D trigger = Make.Add<CircleCollider2D>(go);
				trigger.isTrigger = true;
				// A projectile's trigger has a radius of 8.
				trigger.radius = 8f;
				projectile.ProjectileSprite = Make.Child<tk2dSprite>("ProjectileSprite", go.transform);
			});
		}

		static GameObject BurnTilePrefab()
		{
			return Make.Prefab("Prefab_BurnTile", go =>
			{
				GroundTileEffectScript burn = Make.Add<GroundTileEffectScript>(go);
				burn.triggerCollider = Make.Add<CircleCollider2D>(go);
				burn.triggerCollider.isTrigger = true;
				// The burn trigger's radius of 50 is half a tile, so it reaches the tile's edges
				// from its centre.
				burn.triggerCollider.radius = 50f;
				Make.Fill(burn);
			});
		}

		static GameObject TextEffectPrefab()
		{
			// The floating text prefab holds only a TextEffectScript, passed to Make.Fill; the
			// pool puts it under TextEffectParent.
			return Make.Prefab("Prefab_TextEffect", go => Make.Fill(Make.Add<TextEffectScript>(go)));
		}
	}
}
