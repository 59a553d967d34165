/*
 * Drives the shop popup. Every button tagged ShopButton is routed by its object name to a store
 * purchase, a sub-dialog or the safe screen. Purchase results reported by Utils come back through
 * HandleIAPTransactionFinished, which applies the item and shows an outcome dialog. Prices are
 * refreshed whenever the shop or an offer dialog opens and whenever jeweller ownership changes.
 * The safe screen reads a three-dial code, fetches a remote code list at most once per five
 * minutes and grants diamonds for a matching unused row. Purchases queued in player data are
 * replayed one at a time, two seconds after Start and again each time the purchase dialog is
 * closed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Dig.Common;
using I2.Loc;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Dig
{
	public class ShopScreen : MonoBehaviour
	{
		/// <summary>
		/// Failure outcomes of a safe-code check; ShowCodeDialog logs each by name and maps it to a
		/// localisation term.
		/// </summary>
		private enum CodeResult
		{
			InvalidCode = 1,
			ExpiredCode = 2,
			CodeAlreadyUsed = 3,
			CannotValidate = 4
		};
		
		/// <summary>
		/// Raised after every store transaction callback, whatever its state, once the shop has
		/// reacted to it.
		/// </summary>
		public delegate void IAPHandledEventHandler();
		public event IAPHandledEventHandler IAPHandled;
		
		[SerializeField]
		private PopupDialog popupScript;
		
		[SerializeField]
		private PopupDialog shopDialog;
		
		[SerializeField]
		public ShopIAPDialog iapDialog;
		
		[SerializeField]
		private GameObject SafeScreen;

		[SerializeField]
		private Localize InvalidCodeText;
		
		[SerializeField]
		private GameObject SafeButton;
		
		[SerializeField]
		private GameObject RemoveAdsBadge;
		
		/// <summary>
		/// Each price label has a Backup twin, and the two are always handed to
		/// Utils.SetLocalisedPrice together for the same product.
		/// </summary>
		[SerializeField]
		private TextMeshPro Diamonds1PriceLabel;
		
		[SerializeField]
		private TextMeshPro Diamonds1PriceLabelBackup;
		
		[SerializeField]
		private TextMeshPro Diamonds2PriceLabel;
		
		[SerializeField]
		private TextMeshPro Diamonds2PriceLabelBackup;
		
		[SerializeField]
		private TextMeshPro Diamonds3PriceLabel;
		
		[SerializeField]
		private TextMeshPro Diamonds3PriceLabelBackup;
		
		[SerializeField]
		private TextMeshPro Diamonds4PriceLabel;
		
		[SerializeField]
		private TextMeshPro Diamonds4PriceLabelBackup;
		
		[SerializeField]
		private TextMeshPro JewellerPriceLabel;
		
		[SerializeField]
		private TextMeshPro JewellerPriceLabelBackup;
		
		[SerializeField]
		private TextMeshPro PopupJewellerPriceLabel;
		
		[SerializeField]
		private TextMeshPro PopupJewellerPriceLabelBackup;
		
		[SerializeField]
		private TextMeshPro PopupSpecial1PriceLabel;
		
		[SerializeField]
		private TextMeshPro PopupSpecial1PriceLabelBackup;
		
		[SerializeField]
		private TextMeshPro PopupSpecial2PriceLabel;
		
		[SerializeField]
		private TextMeshPro PopupSpecial2PriceLabelBackup;
		
		[SerializeField]
		private tk2dSlicedSprite JewellerButtonSprite;
		
		[SerializeField]
		private SafeDial SafeDial1;
		
		[SerializeField]
		private SafeDial SafeDial2;
		
		[SerializeField]
		private SafeDial SafeDial3;
		
		[SerializeField]
		private GameObject Dialog_InvalidSafeCode;

		/// <summary>
		/// Time of the last successful code-list download. It stays MinValue until one succeeds,
		/// and the list is refetched once it is more than five minutes old.
		/// </summary>
		private DateTime codesLastChecked = DateTime.MinValue;
		/// <summary>
		/// Downloaded safe-code list with spaces removed, one row per CRLF-separated line holding a
		/// code, an amount and optional license IDs; null until a download succeeds.
		/// </summary>
		private ObscuredString codes = null;

		#region Lifecycle methods

		private void Awake()
		{
			// Every object tagged ShopButton is expected to carry a tk2dButton, and all of them
			// share one handler that switches on the object name.
			var shopButtons = GameObject.FindGameObjectsWithTag("ShopButton");
			
			foreach (GameObject go in shopButtons)
			{
				tk2dButton button = go.GetComponent<tk2dButton>();				
				button.ButtonPressedEvent += HandleButtonPressedEvent;
			}
			
			// These static subscriptions are removed again in OnDestroy, so a destroyed screen is
			// not called back.
			Utils.IAPTransactionFinished += HandleIAPTransactionFinished;
			Utils.HasJewellerChanged += HandleHasJewellerChanged;
			Utils.ShowAdsChanged += HandleShowAdsChanged;
		}
		
		private IEnumerator Start()
		{	
			// Zeroes only the x offset and keeps the y and z set in the scene.
			gameObject.transform.localPosition = new Vector3(0, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
			
			ShowSafeScreen(false);
			shopDialog.Hide(false);			
			// The screen starts hidden, with the safe screen and the message dialog closed.
			Hide(false);
			
			// Queued purchases are replayed only after this two-second delay.
			yield return new WaitForSeconds(2);
			
			HandleUnhandledPurchases();
		}
		
		private void Update()
		{
		}
		
		#endregion
		
		#region Public methods
				
		/// <summary>
		/// Opening always returns to the main shop view and re-reads the ad flag and prices, so a
		/// safe screen or message dialog left open earlier does not reappear.
		/// </summary>
		public void Show(bool animate)
		{
			popupScript.Show(animate);
			ShowSafeScreen(false);
			shopDialog.Hide(false);
			RemoveAdsBadge.SetActive(Utils.ShowAds);
			RefreshPrices();
		}
		
		public void Hide(bool animate)
		{
			popupScript.Hide(animate);
		}
		
		public void ShowJewellerIAPDialog()
		{
			iapDialog.Show(ShopIAPDialog.DialogType.Shop_IAPDialog_Jeweller, true);
			RefreshPrices();
		}

		public IEnumerator ShowSpecialOfferDialogWithDelay(float delay)
		{
			yield return new WaitForSeconds(delay);
			
			ShowSpecialOfferDialog();
		}
		
		public void ShowSpecialOfferDialog()
		{
			iapDialog.Show(ShopIAPDialog.DialogType.Shop_IAPDialog_SpecialOffer, true);
			// The save runs as a coroutine owned by this screen, so it stops if this object is
			// disabled or destroyed.
			StartCoroutine(Utils.Save(0.3f));
			
			RefreshPrices();
		}

		#endregion
		
		#region Button handlers
		
		/// <summary>
		/// Matching is by GameObject name, so renaming a button in the scene disconnects it;
		/// unknown names fall through with no effect.
		/// </summary>
		private void HandleButtonPressedEvent(tk2dButton source)
		{
			switch (source.name)
			{
			case "Shop_Close":
				// Closing is ignored while Utils.InGame is true.
				if (Utils.InGame == false)
				{
					Hide(true);
				}
				break;
			case "Shop_Safe":
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				// The list downloads in the background without validating, while the dials reset
				// and the screen appears, so a later submit can often reuse the cached list.
				StartCoroutine(GetSafeCodes(false));
				SafeDial1.ResetDial();
				SafeDial2.ResetDial();
				SafeDial3.ResetDial();
				
				ShowSafeScreen(true);
				Utils.LogEvent("View Shop Safe", false, true);
				break;
			case "Safe_Facebook":
				Utils.OpenURL("Safe", "https://www.facebook.com/ExampleGameStudio");
				break;
			case "Safe_CodeSubmit":
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				// Submitting may download first; validation runs only after the download step has
				// finished.
				StartCoroutine(GetSafeCodes(true));
				break;
			case "Safe_Back":
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				ShowSafeScreen(false);
				break;
			case "Shop_SupportForum":
				Utils.OpenURL("Shop", "http://www.gamestudio.example/community/forum/support/");
				break;
			case "Shop_DialogClose":
				shopDialog.Hide(true);
				break;
			case "IAPDialog_Close":
				iapDialog.Hide(true);
				// Closing the purchase dialog is what advances the purchase queue to its next
				// item.
				HandleUnhandledPurchases();
				break;
			case "Shop_JewellerInfo":
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				ShowJewellerIAPDialog();
				break;
			case "Shop_Diamonds1":
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				Utils.PurchaseLicense("Shop", "com.selrivik.diamonds1");
				break;
			case "Shop_Diamonds2":
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				Utils.PurchaseLicense("Shop", "com.selrivik.diamonds2");
				break;
			case "Shop_Diamonds3":
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				Utils.PurchaseLicense("Shop", "com.selrivik.diamonds3");
				break;
			case "Shop_Diamonds4":
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				Utils.PurchaseLicense("Shop", "com.selrivik.diamonds4");
				break;
			case "Shop_Jeweller":
				// The jeweller can be bought only once; taps are ignored once it is owned.
				if (Utils.HasJeweller == false)
				{
					Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
					Utils.PurchaseLicense("Shop", "com.selrivik.jeweller");
				}
				break;
			case "Shop_IAPDialog_Jeweller":
				if (Utils.HasJeweller == false)
				{
					// The first argument labels where the purchase began: inside the open shop
					// popup, or from a dialog shown on its own.
					Utils.PurchaseLicense(popupScript.IsActive() ? "Shop Dialog" : "Standalone Dialog", "com.selrivik.jeweller");
				}
				break;
			case "Shop_IAPDialog_Special1":
				// Special1 is offered only while the jeweller is unowned; Special2 below has no
				// such check.
				if (Utils.HasJeweller == false)
				{
					Utils.PurchaseLicense(popupScript.IsActive() ? "Shop Dialog" : "Standalone Dialog", "com.selrivik.special1");
				}
				break;
			case "Shop_IAPDialog_Special2":
				Utils.PurchaseLicense(popupScript.IsActive() ? "Shop Dialog" : "Standalone Dialog", "com.selrivik.special2");
				break;
			}
		}
		
		#endregion
		
		#region Event handlers
		
		/// <summary>
		/// Only Complete applies the item. Every other listed state just shows its result dialog,
		/// and a state not listed shows nothing but still raises IAPHandled.
		/// </summary>
		private void HandleIAPTransactionFinished(PurchasableItem storeItem, Utils.IAPTransactionState transactionState)
		{
			// If we have successfully make a purchase
			if (transactionState == Utils.IAPTransactionState.Complete)
			{
				// Enact the benefit of the purchase in game										
				Utils.HandleIAP(storeItem.Id);
				
				iapDialog.ShowSuccessIAP(storeItem.Id);					
			}
			else if (transactionState == Utils.IAPTransactionState.NotInitialised)
			{
				iapDialog.Show(ShopIAPDialog.DialogType.Result_NotInitialised, true);
			}
			else if (transactionState == Utils.IAPTransactionState.Failed)
			{
				iapDialog.Show(ShopIAPDialog.DialogType.Result_Failed, true);
			}
			else if (transactionState == Utils.IAPTransactionState.Deferred)
			{
				iapDialog.Show(ShopIAPDialog.DialogType.Result_Deferred, true);
			}
			else if (transactionState == Utils.IAPTransactionState.Refunded)
			{
				iapDialog.Show(ShopIAPDialog.DialogType.Result_Refunded, true);
			}
			else if (transactionState == Utils.IAPTransactionState.Restored)
			{
				iapDialog.Show(ShopIAPDialog.DialogType.Result_Restored, true);
				
				Utils.LogEvent("Restore Purchases", "Success", "1", true, true);
			}
			
			// Fire event to tell anyone interested we've handled the IAP
			if (IAPHandled != null)
			{
				IAPHandled();
			}
		}
		
		private void HandleShowAdsChanged(bool showAds)
		{
			RemoveAdsBadge.SetActive(Utils.ShowAds);
		}
		
		private void HandleHasJewellerChanged(object sender, EventArgs e)
		{
			RefreshPrices();
		}
		
		#endregion
		
		#region Private methods

		/// <summary>
		/// Diamond prices are always refreshed, but jeweller and special-offer prices only while
		/// the jeweller is unowned. Once it is owned, the jeweller label shows the translated
		/// Shop/Purchased term, its backup is hidden and the popup labels keep their last values.
		/// </summary>
		private void RefreshPrices()
		{
			Utils.SetLocalisedPrice(Diamonds1PriceLabel, Diamonds1PriceLabelBackup, "com.selrivik.diamonds1");
			Utils.SetLocalisedPrice(Diamonds2PriceLabel, Diamonds2PriceLabelBackup, "com.selrivik.diamonds2");
			Utils.SetLocalisedPrice(Diamonds3PriceLabel, Diamonds3PriceLabelBackup, "com.selrivik.diamonds3");
			Utils.SetLocalisedPrice(Diamonds4PriceLabel, Diamonds4PriceLabelBackup, "com.selrivik.diamonds4");

			if (Utils.HasJeweller == false)
			{
				Utils.SetLocalisedPrice(JewellerPriceLabel, JewellerPriceLabelBackup, "com.selrivik.jeweller");				
				Utils.SetLocalisedPrice(PopupJewellerPriceLabel, PopupJewellerPriceLabelBackup, "com.selrivik.jeweller");
				Utils.SetLocalisedPrice(PopupSpecial1PriceLabel, PopupSpecial1PriceLabelBackup, "com.selrivik.special1");
				Utils.SetLocalisedPrice(PopupSpecial2PriceLabel, PopupSpecial2PriceLabelBackup, "com.selrivik.special2");
				
				JewellerButtonSprite.SetSprite("Menu_Button_Green");
			}
			else
			{				
				JewellerButtonSprite.SetSprite("Menu_Button_Grey");
				
				JewellerPriceLabel.text = LocalizationManager.GetTermTranslation("Shop/Purchased", false);
				JewellerPriceLabel.gameObject.SetActive(true);
				JewellerPriceLabelBackup.gameObject.SetActive(false);
			}
		}						
		
		/// <summary>
		/// Downloads only when the cache condition below holds, then validates if asked. A failed
		/// download keeps the previous list and timestamp, so the next call tries again.
		/// </summary>
		private IEnumerator GetSafeCodes(bool validateCode)
		{
			// Only download a new list of safe codes if we are downloading for the first time, or we are downloading after a 5 minute break
			// This should save us some data, but keep people up-to-date
			if (codes == null || DateTime.Now > this.codesLastChecked.AddMinutes(5))
			{
				// The tick count appended to the query makes each request URL different.
				WWW wwwCodes = new WWW("https://www.gamestudio.example/downloads/news/3.pt?t=" + DateTime.Now.Ticks.ToString());
				yield return wwwCodes;
				
				if (wwwCodes.error == null)
				{
					// Spaces are stripped so that a row such as "ABC, 50" splits into clean
					// fields.
					codes = wwwCodes.text.Replace(" ", string.Empty);
					this.codesLastChecked = DateTime.Now; // We have the codes, so make a note of the fact, for reuse in next 5 mins
				}
				wwwCodes.Dispose();
			}
			
			// If called from the code submit button, validate the code
			if (validateCode)
			{
				ValidateCode();
			}
		}
		
		private void ValidateCode()
		{
			try
			{
				// Does the code exist?
				string theCode = this.SafeDial1.GetDialNumber() + this.SafeDial2.GetDialNumber() + this.SafeDial3.GetDialNumber();
			
				// With no list ever downloaded there is nothing to compare against, which is
				// reported as CannotValidate rather than InvalidCode.
				if (this.codes == null)
				{
					this.ShowCodeDialog(CodeResult.CannotValidate);
					return;
				}
				
				// Check if code has already been used
				if (Utils.playerData.UsedSafeCodes.ToString().Contains(theCode))
				{
					this.ShowCodeDialog(CodeResult.CodeAlreadyUsed);
					return;
				}

				// Rows split on CRLF only and fields on commas, and rows with fewer than two
				// fields are skipped. Example: ABC,50 pays 50 diamonds to anyone, ABC,50,X1,X2
				// pays only players whose licenseID is X1 or X2, and ABC,0 reports ExpiredCode.
				string[] data = this.codes.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string d in data)
				{
					string[] bits = d.ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
					
					// Have we found the code in the list?
					if (bits.Length >= 2 && bits[0] == theCode)
					{
						// A non-numeric amount throws here and ends in the catch as
						// CannotValidate.
						int amount = Convert.ToInt32(bits[1]);
						// Code matches, no validation required, so check to see if it's a valid code
						if (amount <= 0)
						{
							this.ShowCodeDialog(CodeResult.ExpiredCode);
							return;
						}
						else
						{
							// Valid code - but is there a custom ID?
							if (bits.Length > 2)
							{
								// Check each custom ID until we find ours
								for (int i = 2; i < bits.Length; i++)
								{
									// If no listed ID matches, scanning continues with later rows,
									// so another row for the same code may still apply.
									if (bits[i] == Utils.playerData.licenseID)
									{
										// Valid code and ID matches
										Utils.playerData.UsedSafeCodes += theCode + ",";
										// The code was just appended to UsedSafeCodes, so
										// submitting it again hits the CodeAlreadyUsed check.
										Utils.AddDiamonds(amount, true);
										Utils.LogEvent("Safe Code Success", "Success Code", theCode, true, true);
										this.iapDialog.ShowSuccessSafeDiamonds(amount);
										return;
									}
								}
							}
							else
							{
								// Valid code (no custom ID needed)
								Utils.playerData.UsedSafeCodes += theCode + ",";
								Utils.AddDiamonds(amount, true);
								Utils.LogEvent("Safe Code Success", "Success Code", theCode, true, true);
								this.iapDialog.ShowSuccessSafeDiamonds(amount);
								return;
							}
						}
					}
				}
				
				// Reached when no row matched the code, or when every matching row required a
				// different license ID.
				this.ShowCodeDialog(CodeResult.InvalidCode);
			}
			catch (Exception)
			{
				// If we have passed through any bad data, or any other exception occurs
				this.ShowCodeDialog(CodeResult.CannotValidate);
			}
		}
		
		/// <summary>
		/// Every failure is logged by enum name and shown in the shared message dialog, which
		/// Shop_DialogClose or the back button closes.
		/// </summary>
		private void ShowCodeDialog(CodeResult result)
		{
			this.Dialog_InvalidSafeCode.SetActive(true);
			Utils.LogEvent("Safe Code Error", "Error Code", result.ToString(), false, true);

			switch (result)
			{
			case CodeResult.CannotValidate:
				InvalidCodeText.SetTerm("Shop/Safe_CantValidateCode", null);
				break;
			case CodeResult.ExpiredCode:
				InvalidCodeText.SetTerm("Shop/Safe_ExpiredCode", null);
				break;
			case CodeResult.InvalidCode:
				InvalidCodeText.SetTerm("Shop/Safe_InvalidCode", null);
				break;
			case CodeResult.CodeAlreadyUsed:
				InvalidCodeText.SetTerm("Shop/Safe_UsedCode", null);
				break;
			}
			this.shopDialog.Show(true);
		}
		
        /// <summary>
        /// Hides the safe button while the safe screen is up. The remove-ads badge shows only on
        /// the main view, and only while ads are enabled.
        /// </summary>
        private void ShowSafeScreen(bool show)
		{
			SafeScreen.SetActive(show);
			
			SafeButton.SetActive(!show);
			RemoveAdsBadge.SetActive(!show && Utils.ShowAds);
		}

		#endregion

		#region Cleanup

		private void OnDestroy()
		{
			Utils.IAPTransactionFinished -= HandleIAPTransactionFinished;
			Utils.HasJewellerChanged -= HandleHasJewellerChanged;
			Utils.ShowAdsChanged -= HandleShowAdsChanged;
		}
		
		#endregion

		#region Back button handlers

		/// <summary>
		/// Closes the topmost layer in this order: message dialog, purchase dialog, then safe
		/// screen. It returns true when one was closed, so the caller can stop handling the back
		/// press.
		/// </summary>
		public bool HandleBackButtonForDialogs()
		{
			if (shopDialog.IsActive())
			{
				shopDialog.Hide(true);
				return true;
			}
			else if (iapDialog.IsActive())
			{
				iapDialog.Hide(true);
				return true;
			}
			else if (SafeScreen.activeSelf)
			{
				ShowSafeScreen(false);
				return true;
			}
			
			return false;
		}
			
		/// <summary>
		/// Closes the shop itself when its popup is open, and returns false otherwise.
		/// </summary>
		public bool HandleBackButtonForMain()
		{
			if (popupScript.IsActive())
			{
				Hide(true);
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Any exception during replay is swallowed, leaving the queue untouched for the next call.
		/// </summary>
		public void HandleUnhandledPurchases()
		{			
			if (Utils.playerData.IAPQueue != null || Utils.playerData.IAPQueue != string.Empty)
			{
				// IAP handling isn't synchronous so we must be mindful of this fact and wait for the previous handle to have completed before processing the next one
				// So only handle the first one in the queue and when that's complete we will re-enter and process the remainder
				try
				{
					string[] queue = Utils.playerData.IAPQueue.ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);						
					// A queue holding only commas splits to nothing and is reset to empty.
					if (queue.Length == 0)
					{
						Utils.playerData.IAPQueue = string.Empty;
					}
					else
					{
						Utils.HandleIAP(queue[0]);
						iapDialog.ShowSuccessIAP(queue[0]);
					}
									
				}
				catch (Exception) {}
			}
		}
		#endregion
	}
}
