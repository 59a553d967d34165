/*
 * Builds in code the objects that last the whole session and the scene component that links them
 * to the main camera. PersistentSetup makes the setup component, gives it a fresh copy of the
 * prefab, and adds four placeholders under the camera. PersistentObjectsPrefab fills the prefab
 * root with the audio manager, social and ad helpers, the help, achievements and shop screens, the
 * loading screen and the achievement toast. Each screen helper first wires its references, by
 * field assignment or by Make.Set with the field name as a string, and calls Make.Fill after those
 * steps.
 */
using Dig;
using Dig.Common;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Example
{
	// The objects that live for the whole session (Prefab_PersistentObjects) and the scene part that makes them.
	public static partial class Scenes
	{
		// A scene's PersistentObjectsSetup: the first one instantiates the prefab; each moves the screens under its placeholders.
		public static PersistentObjectsSetup PersistentSetup(Camera mainCamera, Transform parent)
		{
			PersistentObjectsSetup setup = Make.Child<PersistentObjectsSetup>("PersistentObjectsSetup", parent);
			setup.MainCamera = mainCamera;
			// Each call to PersistentSetup builds a new prefab object through
			// PersistentObjectsPrefab rather than sharing one.
			setup.Prefab_PersistentObjects = PersistentObjectsPrefab();
			// The placeholders hang off the camera at local depths 1, 2, 3 and 4, so the loading
			// screen sits nearest the camera and the help screen farthest.
			setup.Placeholder_LoadingScreen = Make.Obj("Placeholder_LoadingScreen", mainCamera.transform, 0f, 0f, 1f).transform;
			setup.Placeholder_AchievementsScreen = Make.Obj("Placeholder_AchievementsScreen", mainCamera.transform, 0f, 0f, 2f).transform;
			setup.Placeholder_ShopScreen = Make.Obj("Placeholder_ShopScreen", mainCamera.transform, 0f, 0f, 3f).transform;
			setup.Placeholder_HelpScreen = Make.Obj("Placeholder_HelpScreen", mainCamera.transform, 0f, 0f, 4f).transform;
			return setup;
		}

		public static GameObject PersistentObjectsPrefab()
		{
			return Make.Prefab("Prefab_PersistentObjects", root =>
			{
				GameAudioManager audio = Make.Child<GameAudioManager>("GameAudioManager", root.transform);
				// These strings are field names on GameAudioManager and must match them exactly,
				// since Make.Set finds the field by name.
				foreach (string sources in new[] { "SE_EnemyKilledEffects", "SE_EnemyBigKilledEffects", "SE_CastleExplosionEffects", "SE_SplashEffects", "SE_BurnEffects", "TOWER_Ice", "TOWER_Fire", "TOWER_Lightning", "TOWER_Earth", "TOWER_Shock", "TOWER_Rapid", "TRAP_Damage", "TRAP_Freeze" })
				{
					// Each listed field gets a new two-slot array, and this happens before
					// Make.Fill runs on the manager.
					Make.Set(audio, sources, new AudioSource[2]);
				}
				Make.Fill(audio);

				Make.Child<SocialUtils>("SocialUtils", root.transform);

				AdDefault ad = Make.Child<AdDefault>("AdDefault", root.transform);
				Make.Fill(ad);

				HelpScreen(root.transform);
				AchievementsScreen(root.transform);
				ShopScreen(root.transform);

				// The loading label and the tip ride on the doors, which slide off the screen when it opens
				LoadingScreen loading = Make.Child<LoadingScreen>("LoadingScreen", root.transform);
				// Top and Bottom are the two door objects, and each label is parented to one of
				// them so it moves with that door.
				GameObject top = Make.Obj("Top", loading.transform);
				GameObject bottom = Make.Obj("Bottom", loading.transform);
				Make.Set(loading, "Top", top);
				Make.Set(loading, "Bottom", bottom);
				Make.Set(loading, "LoadingLabel", Make.Obj("LoadingLabel", top.transform).transform);
				// The tip is a TextMeshPro on Bottom, while LoadingLabel is set as a bare
				// Transform under Top.
				Make.Set(loading, "TipLabel", Make.Child<TextMeshPro>("TipLabel", bottom.transform));
				Make.Fill(loading);

				AchievementScript toast = Make.Child<AchievementScript>("AchievementScript", root.transform);
				// The Localize component and the TextMeshPro share one child object, so both act
				// on the same text.
				toast.AchievementNameLocalise = Make.Child<Localize>("AchievementName", toast.transform);
				toast.AchievementName = toast.AchievementNameLocalise.gameObject.AddComponent<TextMeshPro>();
				Make.Fill(toast);
			});
		}

		// The popups of the help and achievements screens sit on a child: the screen's own Start (which hides it) must run
		// in the first frame, and the scene's PersistentObjectsSetup.Start hides the popup before that.
		static void HelpScreen(Transform parent)
		{
			// The popup is a child of HelpMenu, and the menu buttons, back button, card scroller
			// and background all hang under the popup.
			HelpMenu help = Make.Child<HelpMenu>("HelpMenu", parent);
			help.PopupScript = Make.Child<PopupDialog>("HelpPopup", help.transform);
			help.Prefab_HelpCard = HelpCardPrefab();
			// The six topic buttons are grouped under one parent so they can be shown or hidden as
			// a set, apart from Close and Back.
			help.HelpMainMenuParent = Make.Obj("HelpMainMenuParent", help.PopupScript.transform);
			foreach (string name in new[] { "Help_Towers", "Help_Traps", "Help_Enemies", "Help_Support", "Help_Resources", "Help_Items" })
			{
				Make.Button(name, help.HelpMainMenuParent.transform, "HelpButton");
			}
			Make.Button("Help_Close", help.PopupScript.transform, "HelpButton");
			help.HelpBackButton = Make.Button("Help_Back", help.PopupScript.transform, "HelpButton").gameObject;
			help.MenuScroll = Make.Child<MenuScroll>("HelpCardParent", help.PopupScript.transform);
			// The MenuScroll object also serves as the parent that cards are placed under.
			help.HelpCardParent = help.MenuScroll.transform;
			// The background sits 0.1 further from the camera than the popup's buttons and is made
			// after them.
			Cover(Make.Obj("HelpBackground", help.PopupScript.transform, 0f, 0f, 0.1f));
			Make.Fill(help, 3, help.PopupScript.transform);
		}

		// A card of the encyclopedia, picked by its box on the ClickableObject layer (HelpMenu.GetClickedGameObject).
		public static GameObject HelpCardPrefab()
		{
			return Make.Prefab("Prefab_HelpCard", card =>
			{
				// The layer name must exist in the project, or NameToLayer returns -1 and
				// assigning it fails.
				card.layer = LayerMask.NameToLayer("ClickableObject");
				// off the slot grid in x and off the level buttons (x -140, 0, 140)
				BoxCollider box = Make.Add<BoxCollider>(card);
				box.center = new Vector3(80f, -65f, 0f);
				// The box is 36 by 36 in the card plane and 10 deep, so a ray along the camera
				// axis can hit it.
				box.size = new Vector3(36f, 36f, 10f);
				HelpCardScript script = Make.Add<HelpCardScript>(card);
				// Each detail prefab gets only its script, and Make.Fill then fills that script's
				// fields.
				script.Prefab_EnemyDetails = Make.Prefab("Prefab_HelpCardEnemyDetails", go => Make.Fill(Make.Add<HelpCardEnemyDetails>(go)));
				script.Prefab_TowerDetails = Make.Prefab("Prefab_HelpCardTowerDetails", go => Make.Fill(Make.Add<HelpCardTowerDetails>(go)));
				script.Prefab_GeneralDetails = Make.Prefab("Prefab_HelpCardGeneralDetails", go => Make.Fill(Make.Add<HelpCardGeneralDetails>(go)));
				script.Prefab_ResourceValue = Make.Prefab("Prefab_HelpCardResourceValue", go => Make.Fill(Make.Add<HelpCardResourceValue>(go)));
				script.Prefab_BottomBorder = BottomBorderPrefab();
				Make.Fill(script);
				// CardTitle is not assigned in this method before Make.Fill, so this line has to
				// stay after Make.Fill.
				script.CardTitle.gameObject.AddComponent<TextContainer>();
			});
		}

		/// <summary>
		/// Called once for the help card and once for the achievement card, so each card script
		/// gets its own empty border prefab.
		/// </summary>
		static GameObject BottomBorderPrefab()
		{
			return Make.Prefab("Prefab_BottomBorder", go => { });
		}

		static void AchievementsScreen(Transform parent)
		{
			AchievementsScreen screen = Make.Child<AchievementsScreen>("AchievementsScreen", parent);
			screen.PopupScript = Make.Child<PopupDialog>("AchievementsPopup", screen.transform);
			// The card prefab is built inline, unlike the help card, and its script gets the same
			// kind of empty bottom border.
			screen.Prefab_AchievementCard = Make.Prefab("Prefab_AchievementCard", card =>
			{
				AchievementCardScript script = Make.Add<AchievementCardScript>(card);
				script.Prefab_BottomBorder = BottomBorderPrefab();
				Make.Fill(script);
			});
			Make.Button("Achievements_Close", screen.PopupScript.transform, "AchievementButton");
			screen.MenuScroll = Make.Child<MenuScroll>("AchievementCardParent", screen.PopupScript.transform);
			screen.AchievementCardParent = screen.MenuScroll.transform;
			Cover(Make.Obj("AchievementsBackground", screen.PopupScript.transform, 0f, 0f, 0.1f));
		}

		// The shop keeps its own object active (its Start is a coroutine); the popups are children. In a level Game handles
		// Shop_Close, so it is on the GUIButton layer, made before the shop's cover. The screens' boxes all reach the camera,
		// where the ray takes the first made: so what shows in front (the purchase dialog, the shop's dialog, the safe) is made
		// first, each with its cover after its own buttons.
		static void ShopScreen(Transform parent)
		{
			ShopScreen shop = Make.Child<ShopScreen>("ShopScreen", parent);
			// The IAP dialog is made first and placed 5 units nearer the camera than the shop's
			// other children, so it stands in front of them.
			ShopIAPDialog iap = Make.Child<ShopIAPDialog>("ShopIAPDialog", shop.transform, 0f, 0f, -5f);
			PopupDialog popup = Make.Child<PopupDialog>("ShopPopup", shop.transform);
			// Make.Set is used with field names such as "popupScript" and "shopDialog" for fields
			// that are not assigned directly here.
			Make.Set(shop, "popupScript", popup);
			PopupDialog dialog = Make.Child<PopupDialog>("ShopDialog", popup.transform);
			GameObject safe = Make.Obj("SafeScreen", popup.transform);
			Make.Button("Shop_Close", popup.transform, "ShopButton").gameObject.layer = LayerMask.NameToLayer(GUIButton);
			foreach (string name in new[] { "Shop_SupportForum", "Shop_JewellerInfo", "Shop_Diamonds1", "Shop_Diamonds2", "Shop_Diamonds3", "Shop_Diamonds4" })
			{
				Make.Button(name, popup.transform, "ShopButton");
			}
			// The Jeweller button is made with a tk2dSlicedSprite, and the shop keeps that sprite
			// rather than the button.
			Make.Set(shop, "JewellerButtonSprite", Make.Button<tk2dSlicedSprite>("Shop_Jeweller", popup.transform, "ShopButton").GetComponent<tk2dSlicedSprite>());
			Make.Set(shop, "SafeButton", Make.Button("Shop_Safe", popup.transform, "ShopButton").gameObject);
			Make.Set(shop, "RemoveAdsBadge", Make.Obj("RemoveAdsBadge", popup.transform));
			Cover(Make.Obj("ShopBackground", popup.transform, 0f, 0f, 0.1f));

			Make.Set(shop, "SafeScreen", safe);
			for (int d = 1; d <= 3; d++)
			{
				// Each dial is a button with ten number sprites under it, and the dial's SafeDial
				// is added after those sprites exist.
				tk2dButton dial = Make.Button("SafeDial" + d, safe.transform);
				for (int n = 0; n < 10; n++)
				{
					// "0" at the window, the next numbers below it, on a loop of ten 70-px rows
					float y = -70f * n;
					// Worked through: n=0 gives y=0 at the window, n=1 gives -70 below it, and n=5
					// gives -350, which is kept. n=6 gives -420, which wraps to 280, and n=9 gives
					// -630, which wraps to 70. So 9 sits just above 0, and the ten rows span 280
					// down to -350.
					SpriteAt(n.ToString(), dial.transform, "Menu_Shop_Safe_" + n, 0f, y < -350f ? y + 700f : y);
				}
				Make.Set(shop, "SafeDial" + d, Make.Add<SafeDial>(dial.gameObject));
				// The mask height of 70 matches one row, so only the number at the window shows.
				Make.Add<WindowMask>(dial.gameObject).Height = 70f;
			}
			foreach (string name in new[] { "Safe_Facebook", "Safe_CodeSubmit", "Safe_Back" })
			{
				Make.Button(name, safe.transform, "ShopButton");
			}
			Cover(Make.Obj("SafeBackground", safe.transform, 0f, 0f, 0.1f));

			Make.Set(shop, "shopDialog", dialog);
			// The invalid-code dialog is a child of the shop's dialog, so showing that dialog is
			// what brings it into view.
			GameObject invalid = Make.Obj("Dialog_InvalidSafeCode", dialog.transform);
			Make.Set(shop, "Dialog_InvalidSafeCode", invalid);
			Localize invalidText = Make.Child<Localize>("InvalidCodeText", invalid.transform);
			invalidText.gameObject.AddComponent<TextMeshPro>();
			Make.Set(shop, "InvalidCodeText", invalidText);
			Make.Button("Shop_DialogClose", dialog.transform, "ShopButton");
			Cover(Make.Obj("DialogBackground", dialog.transform, 0f, 0f, 0.1f));

			shop.iapDialog = iap;
			// The IAP dialog's PopupDialog sits on its own object, unlike the shop's popups, which
			// are children.
			iap.PopupScript = Make.Add<PopupDialog>(iap.gameObject);
			iap.Shop_IAPDialog_JewellerIAP = Make.Obj("Shop_IAPDialog_JewellerIAP", iap.transform);
			iap.Shop_IAPDialog_JewellerIAP_BuyButton = Make.Button("Shop_IAPDialog_Jeweller", iap.Shop_IAPDialog_JewellerIAP.transform, "ShopButton").gameObject;
			iap.Shop_IAPDialog_JewellerIAP_RemovesAdsBadge = Make.Obj("Shop_IAPDialog_JewellerIAP_RemovesAdsBadge", iap.Shop_IAPDialog_JewellerIAP.transform);
			iap.Shop_IAPDialog_Special1IAP = Make.Obj("Shop_IAPDialog_Special1IAP", iap.transform);
			Make.Button("Shop_IAPDialog_Special1", iap.Shop_IAPDialog_Special1IAP.transform, "ShopButton");
			iap.Shop_IAPDialog_Special2IAP = Make.Obj("Shop_IAPDialog_Special2IAP", iap.transform);
			Make.Button("Shop_IAPDialog_Special2", iap.Shop_IAPDialog_Special2IAP.transform, "ShopButton");
			// Each offer's price labels sit on the offer
			foreach (string offer in new[] { "Jeweller", "Special1", "Special2" })
			{
				// FindChild looks the group up by name, so this string must match the names given
				// to the offer objects just above.
				Transform group = iap.transform.FindChild("Shop_IAPDialog_" + offer + "IAP");
				// Every offer gets a main price label and a backup price label, both set on the
				// shop by field name.
				Make.Set(shop, "Popup" + offer + "PriceLabel", LabelAt("Popup" + offer + "PriceLabel", group));
				Make.Set(shop, "Popup" + offer + "PriceLabelBackup", LabelAt("Popup" + offer + "PriceLabelBackup", group));
			}
			iap.Success_General = Make.Obj("Success_General", iap.transform);
			iap.SuccessGeneralTitle = Make.Child<Localize>("SuccessGeneralTitle", iap.Success_General.transform);
			iap.SuccessGeneralTitle.gameObject.AddComponent<TextMeshPro>();
			iap.SuccessGeneralDesc = Make.Child<TextMeshPro>("SuccessGeneralDesc", iap.Success_General.transform);
			iap.Result_General = Make.Obj("Result_General", iap.transform);
			iap.ResultGeneralTitle = Make.Child<Localize>("ResultGeneralTitle", iap.Result_General.transform);
			iap.ResultGeneralTitle.gameObject.AddComponent<TextMeshPro>();
			iap.ResultGeneralDesc = Make.Child<Localize>("ResultGeneralDesc", iap.Result_General.transform);
			iap.ResultGeneralDesc.gameObject.AddComponent<TextMeshPro>();
			iap.Result_Failed = Make.Obj("Result_Failed", iap.transform);
			// Only the failed result gets its localisation terms here; the general success and
			// result labels are left without one.
			TermAt("ResultFailedTitle", iap.Result_Failed.transform).Term = "Shop/FailedTitle";
			TermAt("ResultFailedDesc", iap.Result_Failed.transform).Term = "Shop/FailedDesc";
			Make.Button("IAPDialog_Close", iap.transform, "ShopButton");
			Cover(Make.Obj("IAPDialogBackground", iap.transform, 0f, 0f, 0.1f));
			// The IAP dialog is filled before the shop itself.
			Make.Fill(iap);

			// The shop is filled last, after every Make.Set on it, including the IAP price labels
			// set in the loop above.
			Make.Fill(shop, 3, popup.transform);
		}
	}
}
