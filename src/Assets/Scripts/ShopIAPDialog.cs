/*
 * Drives one shop popup that holds several panels: every entry point first hides all panels and
 * backgrounds, then turns on one panel with a background of matching size and shows the popup.
 * Show picks a panel by DialogType for offers and purchase outcomes, while the two success methods
 * build a localized text and play a particle effect. Success and result texts come from
 * localization terms, and the size of the diamond effect is chosen by amount thresholds in
 * ShowDiamondEffect.
 */
using Dig.Common;
using I2.Loc;
using UnityEngine;
using TMPro;

namespace Dig
{
	public class ShopIAPDialog : MonoBehaviour
	{
		public enum DialogType
		{
			Shop_IAPDialog_Jeweller,
			Shop_IAPDialog_SpecialOffer,
			Success_Diamonds1,
			Success_Diamonds2,
			Success_Diamonds3,
			Success_Diamonds4,
			Result_Failed,
			Result_Deferred,
			Result_Refunded,
			Result_Restored,
			Result_NotInitialised
		};

		public PopupDialog PopupScript;
		public GameObject Shop_IAPDialog_JewellerIAP;
		public GameObject Shop_IAPDialog_JewellerIAP_BuyButton;
		public GameObject Shop_IAPDialog_Special1IAP;
		public GameObject Shop_IAPDialog_Special2IAP;
		public GameObject Success_General;
		public GameObject Result_Failed;
		public GameObject Result_General;
		public GameObject Background_Small;
		public GameObject Background_Large;
		public GameObject Background_ExtraLarge;

		public GameObject Shop_IAPDialog_JewellerIAP_RemovesAdsBadge;

		public Localize SuccessGeneralTitle;
		public TextMeshPro SuccessGeneralDesc;

		public Localize ResultGeneralTitle;
		public Localize ResultGeneralDesc;

		public ParticleSystem StarEffect1;
		public ParticleSystem StarEffect2;

		public ParticleSystem Diamonds_XS;
		public ParticleSystem Diamonds_S;
		public ParticleSystem Diamonds_M;
		public ParticleSystem Diamonds_L;
		public ParticleSystem Diamonds_XL;

		public TextMeshPro Title;
		public TextMeshPro Description;

		/// <summary>
		/// Selects which special offer panel Show displays: 1 shows the first offer and any other
		/// value shows the second.
		/// </summary>
		public int ActiveSpecialOffer = 1;

		private void Start()
		{
			Hide(false);
		}

		private void Update()
		{

		}

		#region Public Methods

		public bool IsActive()
		{
			return PopupScript.IsActive();
		}

		public void ShowSuccessSafeDiamonds(int diamonds)
		{
			HideAllDialogs();
			Background_Small.SetActive(true);
			Success_General.SetActive(true);
			PopupScript.Show(true, 0.1f);
			// The count is placed ahead of the translated "Shop/Diamonds" term, e.g. 2500 gives
			// "2500 " followed by that translation.
			SuccessGeneralDesc.text = diamonds.ToString() + " " + LocalizationManager.GetTermTranslation("Shop/Diamonds", false);
			SuccessGeneralTitle.SetTerm("Shop/SafeOpened", null);
			ShowDiamondEffect(diamonds);
		}

		public void ShowSuccessIAP(string productID)
		{
			HideAllDialogs();
			Background_Small.SetActive(true);
			Success_General.SetActive(true);
			var iap = IAPDefinitions.IAPs[productID];

			// Each part is added only when it applies, with a newline only if text already exists.
			// E.g. an IAP with 5000 diamonds that also unlocks the jeweller and hides ads, while
			// fewer than 2 non-consumables are owned, gives the diamonds line, then the jeweller
			// line, then the ads line.
			var desc = iap.Diamonds > 0 ? iap.Diamonds.ToString() + " " + LocalizationManager.GetTermTranslation("Shop/Diamonds", false) : string.Empty;
			desc += iap.UnlocksJeweller ? (desc != string.Empty ? "\n" : string.Empty) + LocalizationManager.GetTermTranslation("Shop/JewellerUnlocked", false) : string.Empty;
			desc += productID == "com.selrivik.castle1" || productID == "com.selrivik.castle2" || productID == "com.selrivik.castle3" ? (desc != string.Empty ? "\n" : string.Empty) + LocalizationManager.GetTermTranslation("Shop/CastleUnlocked", false) : string.Empty;
			desc += productID == "com.selrivik.special2" ? (desc != string.Empty ? "\n" : string.Empty) + LocalizationManager.GetTermTranslation("Shop/CastlesUnlocked", false) : string.Empty;
			// The ads line appears only while fewer than two non-consumables are owned.
			desc += (iap.HidesAds && Utils.GetNumberOfNonConsumablesOwned() < 2) ? (desc != string.Empty ? "\n" : string.Empty) + LocalizationManager.GetTermTranslation("Shop/AdsRemoved", false) : string.Empty;

			PopupScript.Show(true, 0.1f);
			SuccessGeneralDesc.text = desc;
			SuccessGeneralTitle.SetTerm("Shop/PurchaseSuccessful", null);

			// A jeweller unlock with no diamonds plays the 4000 tier, which is the medium effect;
			// purchases with neither diamonds nor the jeweller get the upgrade sound and both star
			// effects instead.
			if (iap.Diamonds > 0)
			{
				ShowDiamondEffect(iap.Diamonds);
			}
			else if (iap.UnlocksJeweller)
			{
				ShowDiamondEffect(4000);
			}
			else
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Upgrade);
				StarEffect1.gameObject.SetActive(true);
				StarEffect1.Play();

				StarEffect2.gameObject.SetActive(true);
				StarEffect2.Play();
			}
		}

		public void Show(DialogType type, bool animate)
		{
			HideAllDialogs();
			// Types with no case here, such as the Success_Diamonds values, leave every panel and
			// background hidden.
			switch (type)
			{
				case DialogType.Result_Deferred:
					Background_Small.SetActive(true);
					Result_General.SetActive(true);
					ResultGeneralTitle.SetTerm("Shop/DeferredTitle", null);
					ResultGeneralDesc.SetTerm("Shop/DeferredDesc", null);
					break;
				case DialogType.Result_Refunded:
					Background_Small.SetActive(true);
					Result_General.SetActive(true);
					ResultGeneralTitle.SetTerm("Shop/RefundTitle", null);
					ResultGeneralDesc.SetTerm("Shop/RefundDesc", null);
					break;
				case DialogType.Result_NotInitialised:
					Background_Small.SetActive(true);
					Result_General.SetActive(true);
					ResultGeneralTitle.SetTerm("Shop/NotInitialisedTitle", null);
					ResultGeneralDesc.SetTerm("Shop/NotInitialisedDesc", null);
					break;
				case DialogType.Result_Restored:
					Background_Small.SetActive(true);
					Result_General.SetActive(true);
					ResultGeneralTitle.SetTerm("Shop/RestoredTitle", null);
					ResultGeneralDesc.SetTerm("Shop/RestoredDesc", null);
					break;
				case DialogType.Result_Failed:
					Background_Large.SetActive(true);
					Result_Failed.SetActive(true);
					break;
				case DialogType.Shop_IAPDialog_Jeweller:
					Background_Large.SetActive(true);
					Shop_IAPDialog_JewellerIAP.SetActive(true);
					// The remove-ads badge is shown only while Utils.ShowAds is true.
					Shop_IAPDialog_JewellerIAP_RemovesAdsBadge.SetActive(Utils.ShowAds);
					break;
				case DialogType.Shop_IAPDialog_SpecialOffer:
					Background_ExtraLarge.SetActive(true);
					if (ActiveSpecialOffer == 1)
					{
						Shop_IAPDialog_Special1IAP.SetActive(true);
						// Showing an offer marks it as seen in player data, which is saved later
						// elsewhere.
						Utils.playerData.SeenSpecialOffer1 = true;
					}
					else
					{
						Shop_IAPDialog_Special2IAP.SetActive(true);
						Utils.playerData.SeenSpecialOffer2 = true;
					}
					break;
			}

			PopupScript.Show(animate);
			// Runs for every dialog type, hiding the jeweller buy button once the jeweller is
			// owned.
			Shop_IAPDialog_JewellerIAP_BuyButton.SetActive(!Utils.HasJeweller);
		}

		public void Hide(bool animate)
		{
			PopupScript.Hide(animate);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Hides every panel and background so each Show call starts from one known state.
		/// </summary>
		private void HideAllDialogs()
		{
			Background_Small.SetActive(false);
			Background_Large.SetActive(false);
			Background_ExtraLarge.SetActive(false);
			Result_General.SetActive(false);
			Success_General.SetActive(false);
			Result_Failed.SetActive(false);
			Shop_IAPDialog_JewellerIAP.SetActive(false);
			Shop_IAPDialog_Special1IAP.SetActive(false);
			Shop_IAPDialog_Special2IAP.SetActive(false);
		}

		private void ShowDiamondEffect(int diamonds)
		{
			if (diamonds > 0)
			{
				// Resets time scale to 1 so the effects are not frozen if the game was paused with
				// time scale 0.
				Time.timeScale = 1.0f;
				if (Utils.gameAudioManager != null)
				{
					Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.GetDiamonds);
				}
				// Highest threshold first: 30000 and up plays XL, 10000 plays L, 4000 plays M,
				// 1500 plays S and below that XS; e.g. 12000 plays L and 1499 plays XS. Zero or
				// negative amounts play nothing.
				if (diamonds >= 30000)
				{
					Diamonds_XL.gameObject.SetActive(true);
					Diamonds_XL.Play();
				}
				else if (diamonds >= 10000)
				{
					Diamonds_L.gameObject.SetActive(true);
					Diamonds_L.Play();
				}
				else if (diamonds >= 4000)
				{
					Diamonds_M.gameObject.SetActive(true);
					Diamonds_M.Play();
				}
				else if (diamonds >= 1500)
				{
					Diamonds_S.gameObject.SetActive(true);
					Diamonds_S.Play();
				}
				else
				{
					Diamonds_XS.gameObject.SetActive(true);
					Diamonds_XS.Play();
				}
			}
		}

		#endregion
	}
}
