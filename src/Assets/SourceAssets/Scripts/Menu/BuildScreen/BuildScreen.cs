/*
 * Runs a popup with six pages: four castles, the jeweller, and ad removal. The user steps through
 * them with Next and Prev, and index holds the current page. ShowPage wraps the index and sets the
 * localized text, badges, tower count, in-game check box, and buy button, then UpdateGraphic shows
 * either the castle or the item sprite. The buy button selects an owned castle or starts a
 * purchase. Purchase results come back through the Utils and shop screen events, which all call
 * Refresh to redraw the page. Start subscribes to Utils.shopScreen, so that object must exist by
 * then.
 */
using UnityEngine;
using I2.Loc;
using TMPro;
using Dig.Common;

namespace Dig
{
	public class BuildScreen : MonoBehaviour {
	
		[SerializeField]
		private PopupDialog popupScript;
		
		[SerializeField]
		private MenuCastle castle;

		[SerializeField]
		private Localize Title;

		[SerializeField]
		private Localize Description;
		
		[SerializeField]
		private GameObject RemoveAdsBadge;
		
		[SerializeField]
		private GameObject NewItemBadge;
		
		[SerializeField]
		private tk2dSlicedSprite BuyButton;
		
		[SerializeField]
		private tk2dButton BuyButtonScript;
		
		[SerializeField]
		private TextMeshPro BuyButtonLabel;

		[SerializeField]
		private TextMeshPro BuyButtonLabelBackup;
		
		[SerializeField]
		private TextMeshPro TowerCount;
		
		[SerializeField]
		private GameObject ShowInGameCheckBox;
		
		[SerializeField]
		private GameObject ShowInGameCheckSprite;
		
		[SerializeField]
		private tk2dSprite Sheep;
		
		[SerializeField]
		private ParticleSystem SheepEffect;
		
		[SerializeField]
		private tk2dSprite Jeweller;
		
		[SerializeField]
		private ParticleSystem JewellerEffect;
		
		[SerializeField]
		private ParticleSystem StarEffect;
		
		[SerializeField]
		private GameObject BuildMenuAlert;
		
		/// <summary>
		/// Always 0 to 5, because ShowPage wraps the value before storing it.
		/// </summary>
		private int index;
		
		private bool buyButtonEnabled = true;
		
		/// <summary>
		/// The page count comes from this array's length; a new page also needs matching cases in
		/// ShowPage, UpdateGraphic, and HandleBuyButton.
		/// </summary>
		private string[] localiseKeys = new string[6];
		
		void Awake ()
		{
			localiseKeys[0] = "Build/Castle_Default";
			localiseKeys[1] = "Build/Castle_Dwarf";
			localiseKeys[2] = "Build/Castle_Dark";
			localiseKeys[3] = "Build/Castle_Freeze";
			localiseKeys[4] = "Build/Jeweller";
			localiseKeys[5] = "Build/RemoveAds";		
	        
			foreach (GameObject button in GameObject.FindGameObjectsWithTag("BuildButton"))
			{
	            button.GetComponent<tk2dButton>().ButtonPressedEvent += HandleButtonPressedEvent;
			}
			
			Utils.HasJewellerChanged += Utils_HasJewellerChanged;
            Utils.ShowAdsChanged += Utils_ShowAdsChanged;
		}
	    
		void OnDestroy()
		{
            Utils.ShowAdsChanged -= Utils_ShowAdsChanged;
			Utils.HasJewellerChanged -= Utils_HasJewellerChanged;
            Utils.shopScreen.IAPHandled -= shopScreen_IAPHandled;
		}

		void Start () {
	        Utils.shopScreen.IAPHandled += shopScreen_IAPHandled;
	        
	        // The page is filled in before the first Hide, so its contents are ready before it is
	        // ever shown.
	        ShowPage(index);

	        Hide(false);
		}
	
		void Update ()
		{
		}

		public void Show(bool animate)
    	{
			// Until the ice castle has been seen, every open jumps to page 3, and because ShowPage
			// stores the index, Next and Prev continue from there.
			if (!Utils.playerSave.SeenBuildIceCastle)
			{
	            // If this is the first time opening the build menu, show the ice castle
	            ShowPage(3);
			}
			else
			{
			    ShowPage(index);
			}
			
			popupScript.Show(animate);
		}

		public void Hide(bool animate)
    	{
            // The seen flag is set only on an animated hide, such as the user closing the popup,
            // so the Hide(false) in Start does not clear it.
            if (animate && !Utils.playerSave.SeenBuildIceCastle)
            {
                Utils.playerSave.SeenBuildIceCastle = true;
                BuildMenuAlert.gameObject.SetActive(false);
            }
            
			popupScript.Hide(animate);
			
			// The save coroutine, passed 0.3f, runs on every hide, including the first one from
			// Start.
			StartCoroutine(Utils.Save(0.3f));
		}
		
		void HandleButtonPressedEvent (tk2dButton source)
		{
			switch (source.name)
            {
                case "Build_Close":
					Hide(true);
                    break;
				case "Build_Next":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                    // Wrapping happens in ShowPage, so Next on page 5 goes to page 0 and Prev on
                    // page 0 goes to page 5.
                    ShowPage(index + 1);
					break;
				case "Build_Prev":
                    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
                    ShowPage(index - 1);
					break;
				case "ShowInGameCheckBox":
				    Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
					// The check box matters only on the jeweller page (4) and the ad removal page
					// (5); each press flips that page's flag, updates the tick, and logs the new
					// value as "1" or "0".
					if (index == 4)
					{
						Utils.playerData.ShowJewellerInGame = !Utils.playerData.ShowJewellerInGame;
						ShowInGameCheckSprite.gameObject.SetActive(Utils.playerData.ShowJewellerInGame);

                        Utils.LogEvent("Build Graphic Toggled - Jeweller", "Turned On", Utils.playerData.ShowJewellerInGame ? "1" : "0", true, true);
					}
					else if (index == 5)
					{
						Utils.playerData.ShowRemoveAdsInGame = !Utils.playerData.ShowRemoveAdsInGame;
						ShowInGameCheckSprite.gameObject.SetActive(Utils.playerData.ShowRemoveAdsInGame);

                        Utils.LogEvent("Build Graphic Toggled - Remove Ads", "Turned On", Utils.playerData.ShowRemoveAdsInGame ? "1" : "0", true, true);
					}
					break;
				case "Build_Buy":
					HandleBuyButton();
					break;
            }
		}
		
		void HandleBuyButton ()
		{
            Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);

			// Castle 0 can always be selected. Castles 1 to 3 are selected if owned, otherwise a
			// purchase starts. Pages 4 and 5 start a purchase only while the item is not owned;
			// otherwise the press plays only the button sound.
			switch (index)
			{
				case 0:
					Utils.SetSelectedCastle(0);
									
					StarEffect.gameObject.SetActive(true);
					StarEffect.Play();
					
					Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Upgrade);
					
					// Redrawing the current page switches its button to the greyed Active state
					// for the newly selected castle.
					Refresh(true, false); //hack to show new activated castle graphic
					break;
				case 1:
					if (Utils.HasCastle1)
					{	
						Utils.SetSelectedCastle(1);
						
						StarEffect.gameObject.SetActive(true);
						StarEffect.Play();
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Upgrade);

						Refresh(true, false); //hack to show new activated castle graphic
					}
					else
					{
						Utils.PurchaseLicense("Build", "com.selrivik.castle1");
					}
					break;
				case 2:
					if (Utils.HasCastle2)
					{
						Utils.SetSelectedCastle(2);
						
						StarEffect.gameObject.SetActive(true);
						StarEffect.Play();
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Upgrade);

						Refresh(true, false); //hack to show new activated castle graphic
					}
					else
					{
						Utils.PurchaseLicense("Build", "com.selrivik.castle2");
					}
					break;
				case 3:
					if (Utils.HasCastle3)
					{
						Utils.SetSelectedCastle(3);
						
						StarEffect.gameObject.SetActive(true);
						StarEffect.Play();
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Upgrade);

						Refresh(true, false); //hack to show new activated castle graphic
					}
					else
					{
						Utils.PurchaseLicense("Build", "com.selrivik.castle3");
					}
					break;
				case 4:
					if (!Utils.HasJeweller)
					{
						Utils.PurchaseLicense("Build", "com.selrivik.jeweller");
					}
	            	break;
				case 5:
					if (Utils.ShowAds)
					{
						Utils.PurchaseLicense("Build", "com.selrivik.removeads");
					}
	            	break;
			}
		}
		
		void Refresh (bool description, bool castle)
		{			
    		// Only a true description flag triggers a redraw, which reruns ShowPage on the same
    		// index without animating the graphic.
    		if (description)
			{
            	ShowPage(index);
			}
		}
		
		void ShowPage (int newIndex)
		{
			// Because this is true, each badge check reduces to Utils.ShowAds, so the remove-ads
			// badge shows on paid pages while ads are on.
			bool placeRemoveAdsBadge = true;
			
			// Out-of-range pages wrap around: -1 becomes 5 and 6 becomes 0.
			if (newIndex < 0)
			{
				newIndex = localiseKeys.Length - 1;
			}
			else if (newIndex >= localiseKeys.Length)
			{
				newIndex = 0;
			}
	
			// Update Texts
			Title.SetTerm(localiseKeys[newIndex] + "_Title");
			Description.SetTerm(localiseKeys[newIndex] + "_Desc");
			NewItemBadge.SetActive(false);
	
			// Setup page
			switch (newIndex)
			{
				case 0:
					RemoveAdsBadge.SetActive(false);
	            	TowerCount.gameObject.SetActive(true);
					// The tower count is inserted into the [X] placeholder of the localized label.
					TowerCount.text = LocalizationManager.GetTermTranslation("Label/CastleTowerCount").Replace("[X]", "10");
					ShowInGameCheckBox.SetActive(false);
					
					SetupBuyButtonAsActive(Utils.GetSelectedCastle() == 0);
	            	break;
				case 1:
					RemoveAdsBadge.SetActive(Utils.ShowAds == placeRemoveAdsBadge);
	            	TowerCount.gameObject.SetActive(true);
					TowerCount.text = LocalizationManager.GetTermTranslation("Label/CastleTowerCount").Replace("[X]", "8");
					ShowInGameCheckBox.SetActive(false);
					
					if (Utils.HasCastle1)
					{
						SetupBuyButtonAsActive(Utils.GetSelectedCastle() == 1);
					}
					else
					{
						SetupBuyButtonAsPrice("com.selrivik.castle1");
					}
	            	break;
				case 2:
					RemoveAdsBadge.SetActive(Utils.ShowAds == placeRemoveAdsBadge);
	            	TowerCount.gameObject.SetActive(true);
					TowerCount.text = LocalizationManager.GetTermTranslation("Label/CastleTowerCount").Replace("[X]", "7");
					ShowInGameCheckBox.SetActive(false);
					
					if (Utils.HasCastle2)
					{
						SetupBuyButtonAsActive(Utils.GetSelectedCastle() == 2);
					}
					else
					{
						SetupBuyButtonAsPrice("com.selrivik.castle2");
					}
	            	break;
				case 3:
					RemoveAdsBadge.SetActive(Utils.ShowAds == placeRemoveAdsBadge);
	            	TowerCount.gameObject.SetActive(true);
					TowerCount.text = LocalizationManager.GetTermTranslation("Label/CastleTowerCount").Replace("[X]", "7");
					ShowInGameCheckBox.SetActive(false);
					
					if (Utils.HasCastle3)
					{
						SetupBuyButtonAsActive(Utils.GetSelectedCastle() == 3);
					}
					else
					{
						SetupBuyButtonAsPrice("com.selrivik.castle3");
					}

					// The new-item badge on the ice castle page stays until the seen flag is set
					// by an animated Hide.
					if (!Utils.playerSave.SeenBuildIceCastle)
					{
						NewItemBadge.SetActive(true);
					}
	            	break;
				case 4:
					RemoveAdsBadge.SetActive(Utils.ShowAds == placeRemoveAdsBadge);
	            	TowerCount.gameObject.SetActive(false);
					// The check box appears only after the jeweller is owned, and its tick
					// reflects the saved in-game setting.
					ShowInGameCheckBox.SetActive(Utils.HasJeweller);
					ShowInGameCheckSprite.SetActive(Utils.playerData.ShowJewellerInGame);
					
					if (Utils.HasJeweller)
					{
						SetupBuyButtonAsPurchased();
					}
					else
					{
						SetupBuyButtonAsPrice("com.selrivik.jeweller");
					}
	            	break;
				case 5:
					RemoveAdsBadge.SetActive(false);
	            	TowerCount.gameObject.SetActive(false);
					// For ad removal, ownership means Utils.ShowAds is false, so the check box
					// appears only once ads are off.
					ShowInGameCheckBox.SetActive(!Utils.ShowAds);
					ShowInGameCheckSprite.SetActive(Utils.playerData.ShowRemoveAdsInGame);
					
					if (!Utils.ShowAds)
					{
						SetupBuyButtonAsPurchased();
					}
					else
					{					
						SetupBuyButtonAsPrice("com.selrivik.removeads");
					}
	            	break;
			}
			
			// The graphic animates only when the page actually changes; index is updated
			// afterwards so this comparison still sees the old page.
			UpdateGraphic(newIndex, index != newIndex);
	
			index = newIndex;
		}
		
		/// <summary>
		/// The index parameter hides the field of the same name, so the page drawn is the one
		/// passed in.
		/// </summary>
		void UpdateGraphic (int index, bool animate)
		{
			// Both item sprites are cleared first, so only the sprite for the chosen page stays
			// visible.
			Jeweller.gameObject.SetActive(false);
			Sheep.gameObject.SetActive(false);
			
			switch (index)
			{
				case 0:
	            	castle.Show();
					castle.SetupCastle(0, animate);
	            	break;
				case 1:
	            	castle.Show();
					castle.SetupCastle(1, animate);
	            	break;
				case 2:
	            	castle.Show();
					castle.SetupCastle(2, animate);
	            	break;
				case 3:
	            	castle.Show();
					castle.SetupCastle(3, animate);
	            	break;
				case 4:
					castle.Hide();

					Jeweller.gameObject.SetActive(true);

					JewellerEffect.gameObject.SetActive(true);
					JewellerEffect.Play();
	            	break;
				case 5:
					castle.Hide();

					Sheep.gameObject.SetActive(true);

					SheepEffect.gameObject.SetActive(true);
					SheepEffect.Play();
	            	break;
			}
		}
		
		void SetupBuyButtonAsActive (bool active)
		{
			// True means this castle is already selected: the button turns grey, shows Active, and
			// stops taking presses. False gives a green Select button.
			if (active)
			{
				BuyButtonLabel.text = LocalizationManager.GetTermTranslation("Label/Active");
				BuyButton.SetSprite("Menu_Button_Grey");
				BuyButtonScript.enabled = false;
			}
			else
			{
				BuyButtonLabel.text = LocalizationManager.GetTermTranslation("Label/Select");
				BuyButton.SetSprite("Menu_Button_Green");
				BuyButtonScript.enabled = true;
			}

			BuyButtonLabel.gameObject.SetActive(true);
			BuyButtonLabelBackup.gameObject.SetActive(false);
		}

		void SetupBuyButtonAsPrice (string IAP)
		{	
	        // Utils.SetLocalisedPrice fills both the label and the backup label; unlike the other
	        // setups, this method does not set which label is visible.
	        Utils.SetLocalisedPrice(BuyButtonLabel, BuyButtonLabelBackup, IAP);
			
			BuyButton.SetSprite("Menu_Button_Green");
			BuyButtonScript.enabled = true;
		}
		
		void SetupBuyButtonAsPurchased ()
		{
			// An owned item gets a grey, disabled button labelled Purchased.
			BuyButtonLabel.text = LocalizationManager.GetTermTranslation("Shop/Purchased");
			BuyButton.SetSprite("Menu_Button_Grey");
			BuyButtonScript.enabled = false;

			BuyButtonLabel.gameObject.SetActive(true);
			BuyButtonLabelBackup.gameObject.SetActive(false);
		}

        /// <summary>
        /// Ad, jeweller, and purchase events all just redraw the current page so its button and
        /// badges match the new ownership.
        /// </summary>
        void Utils_ShowAdsChanged(bool showAds)
		{
    		Refresh(true, false);
        }
        
		void Utils_HasJewellerChanged (object sender, System.EventArgs e)
		{
    		Refresh(true, false);
		}

        void shopScreen_IAPHandled ()
		{
    		Refresh(true, false);
		}
		
		public bool HandleBackButton ()
		{
            // Returns true only when the popup was open and has now been closed by this call.
            if (popupScript.IsActive())
            {
                Hide(true);

                return true;
            }

            return false;
		}
	}
}
