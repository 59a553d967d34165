/*
 * Runs the settings popup: it wires every object tagged "SettingsButton" to one press handler,
 * which sends each press by object name to the toggles, the reset confirmation, the language
 * choice or restoring purchases. Each toggle flips a flag in Utils.playerData, updates its icon
 * and logs an analytics event. Show records the active language and Hide compares against it, so a
 * language change is logged only when the popup closes with animation. Closing always starts a
 * save, while confirming a reset replaces the player save and reloads the splash scene.
 */
using Dig.Common;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

namespace Dig
{
	public class SettingsScreen : MonoBehaviour
	{

		public float zIndex;
		public PopupDialog popupScript;
		public PopupDialog resetScreen;
		public GameObject VideoAdToggleButton;
		public GameObject EffectsToggleButton;
		public tk2dSprite SoundSprite;
		public tk2dSprite MusicSprite;
		public tk2dSprite VibrateSprite;
		public GameObject CheckedSprite_VideoAds;
		public GameObject CheckedSprite_Effects;

		/// <summary>
		/// Highlight targets for the language choice; slots left null in the inspector are skipped
		/// when greying them out.
		/// </summary>
		public tk2dSlicedSprite[] LanguageButtons = new tk2dSlicedSprite[12];

		/// <summary>
		/// Language active when the popup last opened; Hide compares against it to decide whether
		/// to log a change.
		/// </summary>
		private string languageOnOpen = string.Empty;

		void Awake()
		{
			// FindGameObjectsWithTag only returns active objects, so any settings button inactive
			// at Awake gets no handler.
			foreach(var button in GameObject.FindGameObjectsWithTag("SettingsButton")) {
				button.GetComponent<tk2dButton>().ButtonPressedEvent += HandleButtonPressedEvent;	
			}

		}

		void Start()
		{
			// Places the screen at the configured depth, keeping x and y at the origin of its
			// parent.
			gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, zIndex);
			// Runs before Hide(false) because GameObject.Find only locates active objects.
			SetInitialLanguageHighlight();
			resetScreen.Hide(false);
			Hide(false);
			
		}
		
		void Update()
		{
			
		}

		/// <summary>
		/// Icons are refreshed from player data on every open, so changes made elsewhere show up
		/// here; the reset confirmation is closed first so it never opens stacked on top.
		/// </summary>
		public void Show(bool animate)
		{
			SetupToggleButtons();
			resetScreen.Hide(false);
			popupScript.Show(animate);
			languageOnOpen = LocalizationManager.CurrentLanguage;
		}

		/// <summary>
		/// Start calls this with animate false, which skips the language logging, so only a close
		/// made by the user can report a change.
		/// </summary>
		public void Hide(bool animate)
		{
			popupScript.Hide(animate);

			// We only track language changes
			if (animate && languageOnOpen != LocalizationManager.CurrentLanguage)
			{
				Utils.LogEvent("Language - Changed", "Selected Language", LocalizationManager.CurrentLanguage, true, true);
				// The stored default language is logged once as the original and then cleared, so
				// later changes don't report it again.
				if (Utils.playerData.DefaultLanguage != null && Utils.playerData.DefaultLanguage != string.Empty)
				{
					Utils.LogEvent("Language - Default Changed", "Original Language", Utils.playerData.DefaultLanguage, true, true);
					Utils.playerData.DefaultLanguage = string.Empty;
				}
			}
			// Settings are saved on every close, whether or not anything changed.
			StartCoroutine(Utils.Save(0.3f));		
		}

		void HandleButtonPressedEvent(tk2dButton source) {
			// Dispatches on the GameObject name, so renaming a button in the scene silently
			// disconnects it; names with no case are ignored. The click sound plays after each
			// toggle or language change, so a sound toggle is heard with its new state.
			switch(source.name) {
			case "Settings_Close":
				Hide(true);
				break;
			case "Settings_ToggleSound":
				ToggleSound();
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_ToggleMusic":
				ToggleMusic();
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_ToggleVibrate":
				ToggleVibrate();
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_ToggleVideoAds":
				ToggleVideoAds();
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_ToggleEffects":
				ToggleEffects();
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			// Opens the confirmation only; nothing is cleared until "Settings_Reset_OK" is
			// pressed.
			case "Settings_ResetProgress":
				resetScreen.Show(true);
				break;
			case "Settings_Reset_OK":
				Utils.LogEvent("Settings", "Reset Game", "Yes", false, true);
				ResetProgress();
				break;
			case "Settings_Reset_Cancel":
				Utils.LogEvent("Settings", "Reset Game", "No", false, true);
				resetScreen.Hide(true);
				break;
			// Closing the confirmation dialog counts as declining and logs the same "No" event as
			// Cancel.
			case "Settings_Reset_Close":
				Utils.LogEvent("Settings", "Reset Game", "No", false, true);
				resetScreen.Hide(true);
				break;
			case "Settings_Language_English":
				SetLanguage(source, Utils.LANG_ENGLISH);
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_Language_French":
				SetLanguage(source, Utils.LANG_FRENCH);
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_Language_German":
				SetLanguage(source, Utils.LANG_GERMAN);
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_Language_Spanish":
				SetLanguage(source, Utils.LANG_SPANISH);
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_Language_Portuguese":
				SetLanguage(source, Utils.LANG_PORTUGUESE);
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_Language_Russian":
				SetLanguage(source, Utils.LANG_RUSSIAN);
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_Language_Turkish":
				SetLanguage(source, Utils.LANG_TURKISH);
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_Language_ChineseSimplified":
				SetLanguage(source, Utils.LANG_CHINESE_SIMPLIFIED);
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_Language_ChineseTraditional":
				SetLanguage(source, Utils.LANG_CHINESE_TRADITIONAL);
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_Language_Italian":
				SetLanguage(source, Utils.LANG_ITALIAN);
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				break;
			case "Settings_RestorePurchases":
				Unibiller.restoreTransactions();
				break;
			}
		}

		private void SetupToggleButtons()
		{
			SoundSprite.SetSprite(Utils.playerData.PlaySounds ? "Menu_Icon_Sound_On" : "Menu_Icon_Sound_Off");
			MusicSprite.SetSprite(Utils.playerData.PlayMusic ? "Menu_Icon_Music_On" : "Menu_Icon_Music_Off");
			VibrateSprite.SetSprite(Utils.playerData.PlayVibrations ? "Menu_Icon_Vibrate_On" : "Menu_Icon_Vibrate_Off");

			// Video ads and effects use a check mark shown or hidden rather than swapped icons.
			CheckedSprite_VideoAds.SetActive(Utils.playerData.OfferVideoAds);
			CheckedSprite_Effects.SetActive(Utils.playerData.HighQualityEffects);

			// Both of these toggle buttons are deactivated on every open, so their handlers can't
			// be reached from this screen while that holds.
			VideoAdToggleButton.SetActive(false);
			EffectsToggleButton.SetActive(false);
		}

		private void ToggleMusic()
		{
			Utils.playerData.PlayMusic = !Utils.playerData.PlayMusic;
			MusicSprite.SetSprite(Utils.playerData.PlayMusic ? "Menu_Icon_Music_On" : "Menu_Icon_Music_Off");
			Utils.LogEvent("Settings", "Play Music", "Menu Settings: " + Utils.playerData.PlayMusic.ToString(), false, true);
			// Music is paused and resumed rather than stopped, so it carries on from where it was.
			if (Utils.playerData.PlayMusic)
			{
				Utils.gameAudioManager.UnpauseMusic();
			}
			else
			{
				Utils.gameAudioManager.PauseMusic();
			}
			
		}

		private void ToggleSound()
		{
			Utils.playerData.PlaySounds = !Utils.playerData.PlaySounds;
			SoundSprite.SetSprite(Utils.playerData.PlaySounds ? "Menu_Icon_Sound_On" : "Menu_Icon_Sound_Off");
			Utils.LogEvent("Settings", "Play Sounds", "Menu Settings: " + Utils.playerData.PlaySounds.ToString(), false, true);
		}

		private void ToggleVibrate()
		{
			Utils.playerData.PlayVibrations = !Utils.playerData.PlayVibrations;
			VibrateSprite.SetSprite(Utils.playerData.PlayVibrations ? "Menu_Icon_Vibrate_On" : "Menu_Icon_Vibrate_Off");
			Utils.LogEvent("Settings", "Play Vibrations", "Menu Settings: " + Utils.playerData.PlayVibrations.ToString(), false, true);
		}

		private void ToggleVideoAds()
		{
			Utils.playerData.OfferVideoAds = !Utils.playerData.OfferVideoAds;
			CheckedSprite_VideoAds.SetActive(Utils.playerData.OfferVideoAds);
			Utils.LogEvent("Settings", "Offer Video Ads", "Menu Settings: " + Utils.playerData.OfferVideoAds.ToString(), false, true);
		}

		private void ToggleEffects()
		{
			Utils.playerData.HighQualityEffects = !Utils.playerData.HighQualityEffects;
			CheckedSprite_Effects.SetActive(Utils.playerData.HighQualityEffects);
			Utils.LogEvent("Settings", "High Quality Effects", "Menu Settings: " + Utils.playerData.HighQualityEffects.ToString(), false, true);
		}

		private void ResetProgress()
		{
			// Clears the static level state before building a fresh PlayerSave, so nothing from
			// the old run survives into the reload; only playerSave is replaced, not playerData.
			Utils.gameState = null;
			Utils.ActiveLevelNumber = null;
			Utils.currentLevelOriginalData = null;
			Utils.playerSave = new PlayerSave();
			Utils.Save();
			Application.LoadLevel("SplashScene");
		}

		private void SetLanguage(tk2dButton button, string language)
		{
			UntoggleLanguageButtons();
			// Greys every language button first, then turns the pressed one blue, so exactly one
			// stays highlighted.
			button.GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			LocalizationManager.CurrentLanguage = language;

			// Releases assets that nothing references after the language switch.
			Resources.UnloadUnusedAssets();
		}

		private void UntoggleLanguageButtons()
		{
			for (int i = 0; i < LanguageButtons.Length; ++i)
			{
				if (LanguageButtons[i] != null)
				{
					LanguageButtons[i].SetSprite("Menu_Button_Grey");
				}
			}
		}

		private void SetInitialLanguageHighlight()
		{
			// Matches the current language against the known set; a language outside it leaves
			// every button unhighlighted.
			if (LocalizationManager.CurrentLanguage == Utils.LANG_ENGLISH)
			{
				GameObject.Find("Settings_Language_English").GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			}
			else if (LocalizationManager.CurrentLanguage == Utils.LANG_FRENCH)
			{
				GameObject.Find("Settings_Language_French").GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			}
			else if (LocalizationManager.CurrentLanguage == Utils.LANG_GERMAN)
			{
				GameObject.Find("Settings_Language_German").GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			}
			else if (LocalizationManager.CurrentLanguage == Utils.LANG_ITALIAN)
			{
				GameObject.Find("Settings_Language_Italian").GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			}
			else if (LocalizationManager.CurrentLanguage == Utils.LANG_SPANISH)
			{
				GameObject.Find("Settings_Language_Spanish").GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			}
			else if (LocalizationManager.CurrentLanguage == Utils.LANG_PORTUGUESE)
			{
				GameObject.Find("Settings_Language_Portuguese").GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			}
			else if (LocalizationManager.CurrentLanguage == Utils.LANG_CHINESE_SIMPLIFIED)
			{
				GameObject.Find("Settings_Language_ChineseSimplified").GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			}
			else if (LocalizationManager.CurrentLanguage == Utils.LANG_CHINESE_TRADITIONAL)
			{
				GameObject.Find("Settings_Language_ChineseTraditional").GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			}
			else if (LocalizationManager.CurrentLanguage == Utils.LANG_TURKISH)
			{
				GameObject.Find("Settings_Language_Turkish").GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			}
			else if (LocalizationManager.CurrentLanguage == Utils.LANG_RUSSIAN)
			{
				GameObject.Find("Settings_Language_Russian").GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Blue");
			}
		}

		/// <summary>
		/// Returns true when the back press was consumed. The reset confirmation is checked first
		/// so back closes it before the settings popup; false means neither is open and the caller
		/// should handle the press.
		/// </summary>
		public bool HandleBackButton()
		{
			if (resetScreen.IsActive())
			{
				resetScreen.Hide(true);
				return true;
			}
			else if (popupScript.IsActive())
			{
				Hide(true);
				return true;
			}
			return false;
		}

	}
}
