/*
 * Runs an upgrade screen where the player spends stars on Ice, Fire, Lightning and Earth tower
 * skills and relics on relic skills, showing one category page at a time. Awake wires the tab,
 * action and confirmation buttons, and Start prepares the five skill groups and collects the
 * tagged skill buttons. Show resets to the first page and picks a tutorial or relic tip, while
 * Hide saves after a short delay. Update tells taps from scroll drags and slides the description
 * panel to a height that fits its text. Purchases, increments and undos write to the player save,
 * then refresh buttons, connecting lines and counters; an undo cascades to dependent skills and
 * asks for confirmation when more than one would be refunded.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using I2.Loc;
using System;
using Dig.Common;

namespace Dig
{
	public class UpgradeScreen : MonoBehaviour
	{
		// Components
		public PopupDialog popupScript;
		public MenuScroll scrollScript;
		public tk2dButton backgroundButton;
		public Transform background;
		public UpgradeScreenTutorial tutorial;
		public tk2dSprite US_IceButton;
		public tk2dSprite US_FireButton;
		public tk2dSprite US_LightningButton;
		public tk2dSprite US_EarthButton;
		public tk2dSprite US_RelicButton;
		public GameObject DescriptionPanel;
		public GameObject MultiUndoPanel;
		public tk2dButton PurchaseSkillButton;
		public tk2dButton IncrementSkillButton;
		public tk2dButton DecrementSkillButton;
		public tk2dButton UndoSkillButton;
		public tk2dButton MultiUndoYesButton;
		public tk2dButton MultiUndoNoButton;
		public TextMeshPro MultiUndoTitle;
		public ParticleSystem UpgradeEffect;

		// Objects
		private int selectedPage;
		public SkillButtonGroup IceGroup;
		public SkillButtonGroup FireGroup;
		public SkillButtonGroup LightningGroup;
		public SkillButtonGroup EarthGroup;
		public SkillButtonGroup RelicGroup;
		/// <summary>
		/// Every skill button of every category, filled once in Start, so any lookup in it must
		/// match on category as well as skill index.
		/// </summary>
		private List<SkillButton> AllSkillButtons = new List<SkillButton>();
		/// <summary>
		/// Skills waiting to be refunded by an undo; each entry also has its own FlaggedForDelete
		/// set, and both are cleared together by the reset methods or HideMultiUndoPanel.
		/// </summary>
		private List<SkillButton> FlaggedForDeleteButtons = new List<SkillButton>();
		public TextMeshPro AvailableStarsLabel;
		public TextMeshPro AvailableRelicsLabel;
		public Localize UpgradeTitle;
		public Localize UpgradeDescription;

		// Data
		private SkillButton SelectedSkillButton;
		private bool mouseHolding;
		private float mouseHoldTime;
		/// <summary>
		/// A press held longer than this many seconds no longer counts as a click.
		/// </summary>
		private float mouseHoldTimeThreshold = 0.8f;
		/// <summary>
		/// Signed vertical drag in screen pixels for the current press, summed frame by frame; a
		/// click is only valid while it stays strictly between -20 and 20.
		/// </summary>
		private float mouseScrollDistance;
		private float mousePreviousY;

		// Positions
		private bool testUpgradePanelPosition; // Have to wait until end of Update
		private bool hideUpgradePanel;
		/// <summary>
		/// -330 is the hidden height of the panel background, and start and end are the two ends of
		/// the current slide.
		/// </summary>
		private float upgradePanelStartPosition = -330;
		private float upgradePanelEndPosition = -330;
		/// <summary>
		/// Runs from 1 down to 0 at five units per second, so each slide lasts 0.2 seconds.
		/// </summary>
		private float upgradePanelCounter;

		/// <summary>
		/// Subscribes each handler once. All five tabs share one handler, which tells them apart by
		/// GameObject name.
		/// </summary>
		private void Awake()
		{
			// Page buttons event systems
			US_IceButton.GetComponent<tk2dButton>().ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(UpgradeScreen_ButtonPressedEvent);
			US_FireButton.GetComponent<tk2dButton>().ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(UpgradeScreen_ButtonPressedEvent);
			US_LightningButton.GetComponent<tk2dButton>().ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(UpgradeScreen_ButtonPressedEvent);
			US_EarthButton.GetComponent<tk2dButton>().ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(UpgradeScreen_ButtonPressedEvent);
			US_RelicButton.GetComponent<tk2dButton>().ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(UpgradeScreen_ButtonPressedEvent);

			// Main buttons event systems
			PurchaseSkillButton.ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(HandlePurchaseSkillButtonPressedEvent);
			UndoSkillButton.ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(HandleUndoSkillButtonPressedEvent);
			IncrementSkillButton.ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(HandleIncrementSkillButtonPressedEvent);
			DecrementSkillButton.ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(HandleDecrementSkillButtonPressedEvent);

			// Multi-undo panel event systems
			MultiUndoYesButton.ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(MultiUndoYesButtonPressedEvent);
			MultiUndoNoButton.ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(MultiUndoNoButtonPressedEvent);

			// Background button
			backgroundButton.ButtonPressedEvent += (source) => {
				if (ValidMouseClick()) {
					Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.WindowClose);
					DeselectSkillButton();
				}
			};
		}

		// Use this for initialization
		void Start ()
		{
			// Position upgrade panel, hide it if Start isn't called again.
			InstantHideUpgradePanel();

			// Setup panels
			HideDescriptionPanel();
			HideMultiUndoPanel();

			// Groups
			IceGroup.SetupGroup(Utils.SkillCategory.Ice);
			FireGroup.SetupGroup(Utils.SkillCategory.Fire);
			LightningGroup.SetupGroup(Utils.SkillCategory.Lightning);
			EarthGroup.SetupGroup(Utils.SkillCategory.Earth);
			RelicGroup.SetupGroup(Utils.SkillCategory.Relic);

			// Buttons
			GameObject[] skillButtons = GameObject.FindGameObjectsWithTag("SkillButton");
			foreach (GameObject button in skillButtons) {
				button.GetComponent<tk2dButton>().ButtonPressedEvent += new tk2dButton.ButtonHandlerDelegate(HandleSkillButtonPressedEvent);
				AllSkillButtons.Add(button.GetComponent<SkillButton>());
			}

			UpdateCounters();
			// Moves the screen to its local origin, keeping its depth.
			gameObject.transform.localPosition = new Vector3(0, 0, gameObject.transform.localPosition.z);
		}

		private void Update()
		{
			// Check for any mouse holding
			if (Input.GetMouseButton(0)) {
				if (!mouseHolding) {
					mouseHolding = true;
					mousePreviousY = Input.mousePosition.y;
					mouseHoldTime = 0;
					mouseScrollDistance = 0;
				}
				else {
					mouseHoldTime += Time.deltaTime;
					mouseScrollDistance += mousePreviousY - Input.mousePosition.y;
					mousePreviousY = Input.mousePosition.y;
				}
			}
			else if (mouseHolding) {
				mouseHolding = false;
			}
			else {
				mouseHoldTime = 0;
				mouseScrollDistance = 0;
			}

			// Check for panel position
			if (testUpgradePanelPosition) {
				testUpgradePanelPosition = false;

				if (hideUpgradePanel) {
					upgradePanelStartPosition = upgradePanelEndPosition;
					upgradePanelEndPosition = -330;
				}
				else if (MultiUndoPanel.activeSelf || UpgradeDescription.GetComponent<TextMeshPro>().bounds.size.y < 95) {
					upgradePanelStartPosition = upgradePanelEndPosition;
					upgradePanelEndPosition = -175;
				}
				else if (UpgradeDescription.GetComponent<TextMeshPro>().bounds.size.y < 120) {
					upgradePanelStartPosition = upgradePanelEndPosition;
					upgradePanelEndPosition = -145;
				}
				else if (UpgradeDescription.GetComponent<TextMeshPro>().bounds.size.y < 145) {
					upgradePanelStartPosition = upgradePanelEndPosition;
					upgradePanelEndPosition = -115;
				}
				else {
					upgradePanelStartPosition = upgradePanelEndPosition;
					upgradePanelEndPosition = -100;
				}

				// The slide only starts when the target height actually changes, so reselecting a
				// skill whose text is the same height leaves the panel still.
				if (upgradePanelStartPosition != upgradePanelEndPosition) {
					upgradePanelCounter = 1;
				}
			}

			if (upgradePanelCounter > 0) {
				upgradePanelCounter -= Time.deltaTime * 5;
				if (upgradePanelCounter < 0) {
					upgradePanelCounter = 0;
				}

				// End and start are passed in reverse order because the counter counts down, so
				// the panel starts at the old height and settles at the new one when the counter
				// reaches 0.
				background.transform.localPosition = new Vector3(background.transform.localPosition.x, Mathfx.Hermite(upgradePanelEndPosition, upgradePanelStartPosition, upgradePanelCounter), background.transform.localPosition.z);
			}
		}

		/// <summary>
		/// SelectPage(0) also deselects and snaps the panel hidden, so the screen always opens on
		/// the Ice page with nothing selected.
		/// </summary>
		public void Show()
		{
			// Set page
			SelectPage(0);
			RefreshAllButtons();

			// Update lock states
			IceGroup.UpdateUnlockableUpgrades();
			FireGroup.UpdateUnlockableUpgrades();
			LightningGroup.UpdateUnlockableUpgrades();
			EarthGroup.UpdateUnlockableUpgrades();
			RelicGroup.UpdateUnlockableUpgrades();

			// The upgrade tutorial only starts once the player has stars to spend. Scrolling stays
			// locked until the tutorial purchase at step 4 unlocks it.
			if (!Utils.playerSave.CompletedUpgradeScreenTutorial && Utils.playerSave.AvailableStars > 0) {
				tutorial.ShowMessage1();
				scrollScript.SetLocked(true);
			}
			else if (Utils.playerSave.TotalRelics == 0) {
				if (Utils.playerSave.LevelData[6].Unlocked && !Utils.playerSave.SeenRelicReminder1)
				{
					Utils.playerSave.SeenRelicReminder1 = true;
					Utils.playerSave.SeenRelicUpgrades = true;
					tutorial.ShowRelicTipMessage();
				}
				else if (Utils.playerSave.LevelData[11].Unlocked && !Utils.playerSave.SeenRelicReminder2)
				{
					Utils.playerSave.SeenRelicReminder2 = true;
					Utils.playerSave.SeenRelicUpgrades = true;
					tutorial.ShowRelicTipMessage();
				}
				else if (Utils.playerSave.LevelData[16].Unlocked && !Utils.playerSave.SeenRelicReminder3)
				{
					Utils.playerSave.SeenRelicReminder3 = true;
					Utils.playerSave.SeenRelicUpgrades = true;
					tutorial.ShowRelicTipMessage();
				}
				else
				{
					tutorial.Hide();
				}
			}
			else {
				tutorial.Hide();
			}

			popupScript.Show(true);
		}

		/// <summary>
		/// The save is started as a coroutine with a 0.3 second delay rather than written at once.
		/// </summary>
		public void Hide(bool animate)
		{
			popupScript.Hide(animate);

			// Save state
			StartCoroutine(Utils.Save(0.3f));
		}

		/// <summary>
		/// A click counts only if the press lasted at most 0.8 seconds and moved less than 20
		/// pixels either way.
		/// </summary>
		private bool ValidMouseClick()
		{
			return mouseHoldTime <= mouseHoldTimeThreshold && mouseScrollDistance < 20 && mouseScrollDistance > -20;
		}

		private void UpgradeScreen_ButtonPressedEvent(tk2dButton source)
		{
			if (ValidMouseClick()) {
				// Matches on GameObject names, so a renamed tab silently does nothing. Pages 0 to
				// 4 are Ice, Fire, Lightning, Earth and Relic.
				switch (source.name)
				{
					case "US_IceButton":
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
						SelectPage(0);
						break;
					case "US_FireButton":
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
						SelectPage(1);

						// Special tutorial check
						if (tutorial.CurrentTutorialScreen == 2)
						{
							tutorial.ShowMessage3();
						}
						break;
					case "US_LightningButton":
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
						SelectPage(2);
						break;
					case "US_EarthButton":
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
						SelectPage(3);
						break;
					case "US_RelicButton":
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
						SelectPage(4);

						// The relic introduction only appears when no other tutorial screen is
						// showing, and only once.
						if (!Utils.playerSave.SeenRelicUpgrades && tutorial.CurrentTutorialScreen == 0)
						{
							Utils.playerSave.SeenRelicUpgrades = true;
							tutorial.ShowRelicMessage();
						}
						break;
				}
			}
		}

		/// <summary>
		/// Selecting a skill moves the highlight, drops any pending multi-undo flags, fills the
		/// description panel and scrolls the button into view.
		/// </summary>
		private void HandleSkillButtonPressedEvent(tk2dButton source)
		{
			if (ValidMouseClick()) {
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.WindowOpen);

				// Tutorial - Step 3: only respond to the first skill i.e. index 0
				if (tutorial.CurrentTutorialScreen == 3)
				{
					if (source.GetComponent<SkillButton>().SkillDefinition.SkillIndex != 0)
						return;

					tutorial.ShowMessage4();
				}

				if (SelectedSkillButton != null)
					SelectedSkillButton.Selected = false;

				SelectedSkillButton = source.GetComponent<SkillButton>();
				SelectedSkillButton.Selected = true;
				HideMultiUndoPanel();
				ShowSkillDescription();
				// Asks the scroller to show a band from 270 to 355 units below the button's local
				// height.
				scrollScript.QuickScrollToShowRange(SelectedSkillButton.transform.localPosition.y - 270, SelectedSkillButton.transform.localPosition.y - 270 - 85);
			}
		}

		/// <summary>
		/// Relic skills are paid for in relics and recorded in the relic flags, while the other
		/// categories pay in stars and use the tower entry for their category. Both need the button
		/// to be affordable and not yet bought, and the purchase button is disabled in
		/// ShowSkillDescription when the skill is locked.
		/// </summary>
		private void HandlePurchaseSkillButtonPressedEvent(tk2dButton source)
		{
			if (SelectedSkillButton != null)
			{
				if (SelectedSkillButton.SkillDefinition.SkillCategory == Utils.SkillCategory.Relic)
				{
					if (SelectedSkillButton.Affordable && !SelectedSkillButton.Purchased)
					{
						Utils.playerSave.AvailableRelics -= SelectedSkillButton.SkillDefinition.SkillCost;
						Utils.playerSave.SetRelicUpgradeByIndex(SelectedSkillButton.SkillDefinition.SkillIndex, true);
						PlayUpgradeEffect(SelectedSkillButton.transform);
						RefreshAllButtons();
						UpdateCounters();
						// The event is logged before DeselectSkillButton clears
						// SelectedSkillButton, which this line still reads.
						Utils.LogEvent("Upgrade Actions", "Skill Purchased", SelectedSkillButton.SkillDefinition.SkillCategory + " - " + Utils.ZeroPadInt(SelectedSkillButton.SkillDefinition.SkillIndex, 2), false, true);

						DeselectSkillButton();
					}
				}
				else
				{
					int index = Utils.playerSave.GetTowerUpgradeIndex(SelectedSkillButton.SkillDefinition.SkillCategory);

					if (SelectedSkillButton.Affordable && !SelectedSkillButton.Purchased)
					{
						Utils.playerSave.AvailableStars -= SelectedSkillButton.SkillDefinition.SkillCost;
						Utils.playerSave.TowerUpgrades[index].SetByIndex(SelectedSkillButton.SkillDefinition.SkillIndex, true);
						PlayUpgradeEffect(SelectedSkillButton.transform);
						RefreshAllButtons();
						UpdateCounters();
						Utils.LogEvent("Upgrade Actions", "Skill Purchased", SelectedSkillButton.SkillDefinition.SkillCategory + " - " + Utils.ZeroPadInt(SelectedSkillButton.SkillDefinition.SkillIndex, 2), false, true);

						DeselectSkillButton();

						// The first tower purchase made on tutorial screen 4 ends the tutorial,
						// unlocks scrolling and saves straight away.
						if (tutorial.CurrentTutorialScreen == 4)
						{
							Utils.playerSave.CompletedUpgradeScreenTutorial = true;
							tutorial.ShowMessage5();
							scrollScript.SetLocked(false);

							Utils.Save();
						}
					}
				}
			}
		}

		/// <summary>
		/// One shared particle effect is re-parented under the purchased button and placed at its
		/// origin, offset -1 in z, so each purchase moves it from the last one.
		/// </summary>
		private void PlayUpgradeEffect(Transform parent)
		{
			UpgradeEffect.transform.parent = parent;
			UpgradeEffect.transform.localPosition = new Vector3(0, 0, -1);
			UpgradeEffect.gameObject.SetActive(true);
			UpgradeEffect.Play();
			Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Upgrade);
		}

		/// <summary>
		/// Passing true lets ResetUpgrade ask for confirmation when the undo would refund more than
		/// one skill.
		/// </summary>
		private void HandleUndoSkillButtonPressedEvent(tk2dButton source)
		{
			Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
			ResetUpgrade(true);
		}

		/// <summary>
		/// Passing false refunds everything flagged without asking. ResetUpgrade may already have
		/// deselected, which makes the following deselect do nothing.
		/// </summary>
		private void MultiUndoYesButtonPressedEvent(tk2dButton source)
		{
			Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
			ResetUpgrade(false);
			DeselectSkillButton();
		}

		/// <summary>
		/// Cancelling clears the pending flags with no refund and shows the still-selected skill
		/// again.
		/// </summary>
		private void MultiUndoNoButtonPressedEvent(tk2dButton source)
		{
			Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
			HideMultiUndoPanel();
			ShowSkillDescription();
		}

		/// <summary>
		/// Each press spends one skill cost in stars and raises UnlockDamageBonus1 on the
		/// category's tower entry, whichever incremental skill is selected. Only affordability is
		/// checked here.
		/// </summary>
		private void HandleIncrementSkillButtonPressedEvent(tk2dButton source)
		{
			if (SelectedSkillButton != null && SelectedSkillButton.SkillDefinition.Incremental && SelectedSkillButton.Affordable)
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				int index = Utils.playerSave.GetTowerUpgradeIndex(SelectedSkillButton.SkillDefinition.SkillCategory);
				Utils.playerSave.AvailableStars -= SelectedSkillButton.SkillDefinition.SkillCost;
				Utils.playerSave.TowerUpgrades[index].UnlockDamageBonus1++;
				RefreshAllButtons();
				UpdateCounters();
			}
		}

		/// <summary>
		/// This is the reverse of an increment. It refunds one cost and lowers the same counter,
		/// and only while the button reports it as purchased.
		/// </summary>
		private void HandleDecrementSkillButtonPressedEvent(tk2dButton source)
		{
			if (SelectedSkillButton != null && SelectedSkillButton.SkillDefinition.Incremental && SelectedSkillButton.Purchased)
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				int index = Utils.playerSave.GetTowerUpgradeIndex(SelectedSkillButton.SkillDefinition.SkillCategory);
				Utils.playerSave.AvailableStars += SelectedSkillButton.SkillDefinition.SkillCost;
				Utils.playerSave.TowerUpgrades[index].UnlockDamageBonus1--;
				RefreshAllButtons();
				UpdateCounters();
			}
		}

		/// <summary>
		/// The scroll limit depends on the page and on whether the bonus chapter is open: the relic
		/// page uses 545 or 425, and the other pages use 395 or 335. Any number outside 0 to 4
		/// hides all five groups.
		/// </summary>
		private void SelectPage(int pageNumber)
		{
			selectedPage = pageNumber;

			if (Utils.BonusChapter1Unlocked())
				scrollScript.SetMaxRange(selectedPage == 4 ? 545 : 395);
			else
				scrollScript.SetMaxRange(selectedPage == 4 ? 425 : 335);
			scrollScript.Reset();

			// Sprites
			US_IceButton.SetSprite(selectedPage == 0 ? "Menu_Upgrade_Tab_Ice_Active" : "Menu_Upgrade_Tab_Ice");
			US_FireButton.SetSprite(selectedPage == 1 ? "Menu_Upgrade_Tab_Fire_Active" : "Menu_Upgrade_Tab_Fire");
			US_LightningButton.SetSprite(selectedPage == 2 ? "Menu_Upgrade_Tab_Lightning_Active" : "Menu_Upgrade_Tab_Lightning");
			US_EarthButton.SetSprite(selectedPage == 3 ? "Menu_Upgrade_Tab_Earth_Active" : "Menu_Upgrade_Tab_Earth");
			US_RelicButton.SetSprite(selectedPage == 4 ? "Menu_Upgrade_Tab_Relic_Active" : "Menu_Upgrade_Tab_Relic");

			// Visibility
			IceGroup.gameObject.SetActive(selectedPage == 0);
			FireGroup.gameObject.SetActive(selectedPage == 1);
			LightningGroup.gameObject.SetActive(selectedPage == 2);
			EarthGroup.gameObject.SetActive(selectedPage == 3);
			RelicGroup.gameObject.SetActive(selectedPage == 4);

			// Update
			UpdateCounters();
			// Changing page always drops the selection and snaps the panel hidden without sliding.
			DeselectSkillButton();
			InstantHideUpgradePanel();
		}

		/// <summary>
		/// True as soon as any group reports a purchasable upgrade; later groups are not checked
		/// once one does.
		/// </summary>
		public bool CanAffordUpgrades()
		{
			return IceGroup.HasUpgradeAvailableToPurchase() || FireGroup.HasUpgradeAvailableToPurchase() ||
				LightningGroup.HasUpgradeAvailableToPurchase() || EarthGroup.HasUpgradeAvailableToPurchase() ||
				RelicGroup.HasUpgradeAvailableToPurchase();
		}

		/// <summary>
		/// Buttons are refreshed before the lines, so the lines are redrawn after every button's
		/// state has been updated.
		/// </summary>
		private void RefreshAllButtons()
		{
			for (int i = 0; i < AllSkillButtons.Count; i++) {
				AllSkillButtons[i].RefreshButton();
			}

			RefreshAllLines();
		}

		private void RefreshAllLines()
		{
			IceGroup.UpdateLines();
			FireGroup.UpdateLines();
			LightningGroup.UpdateLines();
			EarthGroup.UpdateLines();
			RelicGroup.UpdateLines();
		}

		/// <summary>
		/// Requests a deferred panel height check, hides all four action buttons, and then shows
		/// only those that fit the selected skill's state.
		/// </summary>
		private void ShowSkillDescription()
		{
			if (SelectedSkillButton != null) {
				hideUpgradePanel = false;
				testUpgradePanelPosition = true;

				DescriptionPanel.SetActive(true);
				IncrementSkillButton.gameObject.SetActive(false);
				DecrementSkillButton.gameObject.SetActive(false);
				PurchaseSkillButton.gameObject.SetActive(false);
				UndoSkillButton.gameObject.SetActive(false);

				// Set description
				if (DescriptionPanel.activeSelf) {
					// Title and description terms are the skill's key with _Name and _Desc
					// appended. Setting them changes the text size that Update then measures.
					UpgradeTitle.SetTerm(SelectedSkillButton.SkillDefinition.SkillLocaliseKey + "_Name", null);
					UpgradeDescription.SetTerm(SelectedSkillButton.SkillDefinition.SkillLocaliseKey + "_Desc", null);

					// Show correct buttons e.g. Purchase or Undo(ReSale)
					if (SelectedSkillButton.SkillDefinition.Incremental) {
						if (!SelectedSkillButton.Locked && SelectedSkillButton.Affordable) {
							IncrementSkillButton.gameObject.SetActive(true);
						}
						if (SelectedSkillButton.Purchased) {
							DecrementSkillButton.gameObject.SetActive(true);
						}
					}
					else if (SelectedSkillButton.Purchased) {
						UndoSkillButton.gameObject.SetActive(true);
					}
					else {
						PurchaseSkillButton.gameObject.SetActive(true);

						// Make green if unlocked and affordable
						if (!SelectedSkillButton.Locked && SelectedSkillButton.Affordable)
						{
							EnabledUpgradeButton(PurchaseSkillButton, true);
						}
						else
						{
							EnabledUpgradeButton(PurchaseSkillButton, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when nothing is selected, so repeated calls are harmless. Otherwise it
		/// clears pending undos and starts a slide back to the hidden height.
		/// </summary>
		private void DeselectSkillButton()
		{
			if (SelectedSkillButton != null)
			{
				hideUpgradePanel = true;
				testUpgradePanelPosition = true;

				SelectedSkillButton.Selected = false;
				SelectedSkillButton = null;
				HideDescriptionPanel();
				HideMultiUndoPanel();
			}
		}

		/// <summary>
		/// The longer of the two counts sets the layout for both labels. Three or more characters
		/// uses 20 and -18, two uses 15 and -18, and one uses 13 and -22. For example, 105 stars
		/// with 4 relics uses 20 and -18.
		/// </summary>
		private void UpdateCounters()
		{
			AvailableStarsLabel.text = Utils.playerSave.AvailableStars.ToString();
			AvailableRelicsLabel.text = Utils.playerSave.AvailableRelics.ToString();

			// Counter position
			if (AvailableStarsLabel.text.Length >= 3 || AvailableRelicsLabel.text.Length >= 3)
			{
				UpdateCounterPosition(20, -18);
			}
			else if (AvailableStarsLabel.text.Length == 2 || AvailableRelicsLabel.text.Length == 2)
			{
				UpdateCounterPosition(15, -18);
			}
			else
			{
				UpdateCounterPosition(13, -22);
			}
		}

		/// <summary>
		/// Moves each label and its parent along x only. Each label must have a parent transform.
		/// </summary>
		private void UpdateCounterPosition(float parentX, float childX)
		{
			AvailableStarsLabel.transform.localPosition = new Vector3(childX, AvailableStarsLabel.transform.localPosition.y, AvailableStarsLabel.transform.localPosition.z);
			AvailableStarsLabel.transform.parent.localPosition = new Vector3(parentX, AvailableStarsLabel.transform.parent.localPosition.y, AvailableStarsLabel.transform.parent.localPosition.z);
			AvailableRelicsLabel.transform.localPosition = new Vector3(childX, AvailableRelicsLabel.transform.localPosition.y, AvailableRelicsLabel.transform.localPosition.z);
			AvailableRelicsLabel.transform.parent.localPosition = new Vector3(parentX, AvailableRelicsLabel.transform.parent.localPosition.y, AvailableRelicsLabel.transform.parent.localPosition.z);
		}

		/// <summary>
		/// Disabling the tk2dButton component is what stops presses; the grey sprite and 0.4 grey
		/// text only show that state.
		/// </summary>
		private void EnabledUpgradeButton(tk2dButton button, bool enable)
		{
			if (enable)
			{
				button.enabled = true;
				button.GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Green");
				button.GetComponentInChildren<TextMeshPro>().color = Color.white;
			}
			else
			{
				button.enabled = false;
				button.GetComponent<tk2dSlicedSprite>().SetSprite("Menu_Button_Grey");
				button.GetComponentInChildren<TextMeshPro>().color = new Color(0.4f, 0.4f, 0.4f);
			}
		}

		/// <summary>
		/// Flags the selected skill and, recursively, the purchased skills that depend on it. With
		/// testFirst set and more than one flag, the flags are kept and a confirmation opens, with
		/// the count replacing [X] in its title. Otherwise they are refunded now and the list ends
		/// up empty. Undoing an unpurchased skill flags nothing, so it just deselects.
		/// </summary>
		private void ResetUpgrade(bool testFirst)
		{
			if (SelectedSkillButton != null) {
				if (SelectedSkillButton.SkillDefinition.SkillCategory == Utils.SkillCategory.Relic) {
					FlagRelicUpgradesForReset(SelectedSkillButton);

					// If just a single, update straight away - No confirmation necessary
					if (!testFirst || FlaggedForDeleteButtons.Count == 1) {
						ResetFlaggedRelicUpgrades();
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.WindowClose);
					}
				}
				else {
					FlagTowerUpgradesForReset(SelectedSkillButton);

					// If just a single, update straight away - No confirmation necessary
					if (!testFirst || FlaggedForDeleteButtons.Count == 1) {
						ResetFlaggedTowerUpgrades();
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.WindowClose);
					}
				}

				if (FlaggedForDeleteButtons.Count > 0) {
					HideDescriptionPanel();
					MultiUndoPanel.SetActive(true);
					MultiUndoTitle.text = LocalizationManager.GetTermTranslation("Label/UndoMultipleUpgrades", false).Replace("[X]", FlaggedForDeleteButtons.Count.ToString());
					testUpgradePanelPosition = true;
					hideUpgradePanel = false;
				}
				else {
					DeselectSkillButton();
				}

				RefreshAllButtons();
				UpdateCounters();
			}
		}

		/// <summary>
		/// A purchased skill in the same category depends on this one when one of its prerequisites
		/// is this skill and the other is -1, not owned, or already flagged. For example, if skill
		/// 5 needs skills 2 and 3 and both are owned, undoing 2 alone keeps 5.
		/// </summary>
		private void FlagTowerUpgradesForReset(SkillButton skillButton)
		{
			SkillDefinition definition = skillButton.SkillDefinition;
			int index = Utils.playerSave.GetTowerUpgradeIndex(definition.SkillCategory);

			if (Utils.playerSave.TowerUpgrades[index].GetByIndex(definition.SkillIndex)) {
				// Mark any upgrades purchased after this to be refunded
				for (int i = 0; i < AllSkillButtons.Count; i++) {
					if (AllSkillButtons[i].SkillDefinition.SkillCategory == definition.SkillCategory &&
						Utils.playerSave.TowerUpgrades[index].GetByIndex(AllSkillButtons[i].SkillDefinition.SkillIndex)) {
						if (AllSkillButtons[i].SkillDefinition.SkillPrerequisite1 == definition.SkillIndex &&
							(AllSkillButtons[i].SkillDefinition.SkillPrerequisite2 == -1 ||
							 !Utils.playerSave.TowerUpgrades[index].GetByIndex(AllSkillButtons[i].SkillDefinition.SkillPrerequisite2) ||
							 IsSkillButtonFlaggedForDelete(definition.SkillCategory, AllSkillButtons[i].SkillDefinition.SkillPrerequisite2))) {

							// The flag check avoids duplicate list entries and stops the recursion
							// from revisiting a skill reached through both prerequisites.
							if (!AllSkillButtons[i].FlaggedForDelete) {
								AllSkillButtons[i].FlaggedForDelete = true;
								FlaggedForDeleteButtons.Add(AllSkillButtons[i]);
								FlagTowerUpgradesForReset(AllSkillButtons[i]);
							}
						}
						else if (AllSkillButtons[i].SkillDefinition.SkillPrerequisite2 == definition.SkillIndex &&
								 (AllSkillButtons[i].SkillDefinition.SkillPrerequisite1 == -1 ||
								  !Utils.playerSave.TowerUpgrades[index].GetByIndex(AllSkillButtons[i].SkillDefinition.SkillPrerequisite1) ||
								  IsSkillButtonFlaggedForDelete(definition.SkillCategory, AllSkillButtons[i].SkillDefinition.SkillPrerequisite1))) {

							if (!AllSkillButtons[i].FlaggedForDelete) {
								AllSkillButtons[i].FlaggedForDelete = true;
								FlaggedForDeleteButtons.Add(AllSkillButtons[i]);
								FlagTowerUpgradesForReset(AllSkillButtons[i]);
							}
						}
					}
				}

				// Flag any upgrades to be refunded
				if (!skillButton.FlaggedForDelete) {
					skillButton.FlaggedForDelete = true;
					FlaggedForDeleteButtons.Add(skillButton);
				}
			}
		}

		/// <summary>
		/// Walking backwards lets RemoveAt run safely during the loop and refunds the skills in the
		/// opposite order from flagging. Each skill's cost goes back as stars, and the list is
		/// always empty afterwards.
		/// </summary>
		private void ResetFlaggedTowerUpgrades()
		{
			for (int i = FlaggedForDeleteButtons.Count - 1; i >= 0; i--)
			{
				Utils.playerSave.TowerUpgrades[Utils.playerSave.GetTowerUpgradeIndex(FlaggedForDeleteButtons[i].SkillDefinition.SkillCategory)].
					SetByIndex(FlaggedForDeleteButtons[i].SkillDefinition.SkillIndex, false);
				Utils.playerSave.AvailableStars += FlaggedForDeleteButtons[i].SkillDefinition.SkillCost;

				Utils.LogEvent("Upgrade Actions", "Skill Undo", FlaggedForDeleteButtons[i].SkillDefinition.SkillCategory + " - " + Utils.ZeroPadInt(FlaggedForDeleteButtons[i].SkillDefinition.SkillIndex, 2), false, true);

				FlaggedForDeleteButtons[i].FlaggedForDelete = false;
				FlaggedForDeleteButtons.RemoveAt(i);
			}
		}

		/// <summary>
		/// The same dependency rules as the tower version, checked against the relic purchase flags
		/// instead of a tower entry.
		/// </summary>
		private void FlagRelicUpgradesForReset(SkillButton skillButton)
		{
			SkillDefinition definition = skillButton.SkillDefinition;

			if (Utils.playerSave.GetRelicUpgradeByIndex(definition.SkillIndex)) {
				// Mark any upgrades purchased after this to be refunded
				for (int i = 0; i < AllSkillButtons.Count; i++) {
					if (AllSkillButtons[i].SkillDefinition.SkillCategory == definition.SkillCategory &&
						Utils.playerSave.GetRelicUpgradeByIndex(AllSkillButtons[i].SkillDefinition.SkillIndex)) {
						if (AllSkillButtons[i].SkillDefinition.SkillPrerequisite1 == definition.SkillIndex &&
							(AllSkillButtons[i].SkillDefinition.SkillPrerequisite2 == -1 ||
							 !Utils.playerSave.GetRelicUpgradeByIndex(AllSkillButtons[i].SkillDefinition.SkillPrerequisite2) ||
							 IsSkillButtonFlaggedForDelete(definition.SkillCategory, AllSkillButtons[i].SkillDefinition.SkillPrerequisite2))) {

							if (!AllSkillButtons[i].FlaggedForDelete) {
								AllSkillButtons[i].FlaggedForDelete = true;
								FlaggedForDeleteButtons.Add(AllSkillButtons[i]);
								FlagRelicUpgradesForReset(AllSkillButtons[i]);
							}
						}
						else if (AllSkillButtons[i].SkillDefinition.SkillPrerequisite2 == definition.SkillIndex &&
								 (AllSkillButtons[i].SkillDefinition.SkillPrerequisite1 == -1 ||
								  !Utils.playerSave.GetRelicUpgradeByIndex(AllSkillButtons[i].SkillDefinition.SkillPrerequisite1) ||
								  IsSkillButtonFlaggedForDelete(definition.SkillCategory, AllSkillButtons[i].SkillDefinition.SkillPrerequisite1))) {

							if (!AllSkillButtons[i].FlaggedForDelete) {
								AllSkillButtons[i].FlaggedForDelete = true;
								FlaggedForDeleteButtons.Add(AllSkillButtons[i]);
								FlagRelicUpgradesForReset(AllSkillButtons[i]);
							}
						}
					}
				}

				// Flag any upgrades to be refunded
				if (!skillButton.FlaggedForDelete) {
					skillButton.FlaggedForDelete = true;
					FlaggedForDeleteButtons.Add(skillButton);
				}
			}
		}
		
		/// <summary>
		/// The relic version of the tower refund: costs go back to AvailableRelics and the list is
		/// emptied.
		/// </summary>
		private void ResetFlaggedRelicUpgrades()
		{
			for (int i = FlaggedForDeleteButtons.Count - 1; i >= 0; i--)
			{
				Utils.playerSave.SetRelicUpgradeByIndex(FlaggedForDeleteButtons[i].SkillDefinition.SkillIndex, false);
				Utils.playerSave.AvailableRelics += FlaggedForDeleteButtons[i].SkillDefinition.SkillCost;
				Utils.LogEvent("Upgrade Actions", "Skill Undo", FlaggedForDeleteButtons[i].SkillDefinition.SkillCategory + " - " + Utils.ZeroPadInt(FlaggedForDeleteButtons[i].SkillDefinition.SkillIndex, 2), false, true);

				FlaggedForDeleteButtons[i].FlaggedForDelete = false;
				FlaggedForDeleteButtons.RemoveAt(i);
			}
		}

		/// <summary>
		/// Returns the flag of the first button matching both category and index, and false when no
		/// button matches, such as for index -1.
		/// </summary>
		private bool IsSkillButtonFlaggedForDelete(Utils.SkillCategory skillCategory, int skillIndex)
		{
			for (int i = 0; i < AllSkillButtons.Count; i++) {
				if (AllSkillButtons[i].SkillDefinition.SkillCategory == skillCategory && AllSkillButtons[i].SkillDefinition.SkillIndex == skillIndex) {
					return AllSkillButtons[i].FlaggedForDelete;
				}
			}

			return false;
		}

		/// <summary>
		/// Clearing flags here refunds nothing. Every selection change, page change or deselect
		/// that passes through here discards a pending multi-undo.
		/// </summary>
		private void HideMultiUndoPanel()
		{
			// Clear any flagged upgrades
			for (int i = FlaggedForDeleteButtons.Count - 1; i >= 0; i--) {
				FlaggedForDeleteButtons[i].FlaggedForDelete = false;
				FlaggedForDeleteButtons.RemoveAt(i);
			}
			RefreshAllLines();

			MultiUndoPanel.SetActive(false);
		}

		private void HideDescriptionPanel()
		{
			DescriptionPanel.SetActive(false);
			IncrementSkillButton.gameObject.SetActive(false);
			DecrementSkillButton.gameObject.SetActive(false);
			PurchaseSkillButton.gameObject.SetActive(false);
			UndoSkillButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Cancels any pending height check or running slide and puts the background straight at
		/// the hidden height.
		/// </summary>
		private void InstantHideUpgradePanel()
		{
			testUpgradePanelPosition = false;
			upgradePanelStartPosition = -330;
			upgradePanelEndPosition = -330;
			hideUpgradePanel = true;
			upgradePanelCounter = 0;
			background.transform.localPosition = new Vector3(background.transform.localPosition.x, upgradePanelEndPosition, background.transform.localPosition.z);
        }

		/// <summary>
		/// Returns true only when the popup was open and this call closed it, so the caller knows
		/// whether the back press was used.
		/// </summary>
		public bool HandleBackButton()
		{
			if (popupScript.IsActive())
			{
				Hide(true);
				return true;
			}

			return false;
		}
    }
}
