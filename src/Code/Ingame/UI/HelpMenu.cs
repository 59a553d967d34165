/*
 * Runs an encyclopedia popup that lists help cards by category. Awake clones a fixed pool of
 * inactive cards per category (12 tower, 9 resource, 4 support, 4 trap, 35 enemy, 5 item) and
 * hooks the buttons tagged HelpButton to HandleButtonPressedEvent. That handler shows one list
 * through ShowHelpCards and fills it with the matching Refresh method. CurrentHelpCards points at
 * the list on screen, and setting layingOutItems asks LateUpdate to stack those cards and size the
 * scroll range. Update turns a short press and release on one card into SelectHelpCard, which
 * opens or closes the card and marks it for scrolling into view.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Dig.Common;
using I2.Loc;

// State maintained:
// CurrentHelpCards: null or one of the HelpCard lists

namespace Dig
{
	public class HelpMenu : MonoBehaviour
	{
#region Settings
		/// <summary>
		/// Cloned once per card in Awake; each clone must carry a HelpCardScript, since that
		/// component is what the lists store.
		/// </summary>
		public GameObject Prefab_HelpCard;
		public MenuScroll MenuScroll;
		public PopupDialog PopupScript;
		public GameObject HelpMainMenuParent;
		/// <summary>
		/// Parent of every cloned card; HandleBackButton reads its active state to tell an open
		/// card list from the main menu.
		/// </summary>
		public Transform HelpCardParent;
		public Localize HeaderTitle;
		public GameObject HelpBackButton;
#endregion
#region Private Vars
		/// <summary>
		/// One pool per category, sized in Awake; the Refresh methods index these lists directly,
		/// so each size set there must cover the highest index its Refresh method uses.
		/// </summary>
		List<HelpCardScript> TowerHelpCards = new List<HelpCardScript>();
		List<HelpCardScript> TrapHelpCards = new List<HelpCardScript>();
		List<HelpCardScript> SupportHelpCards = new List<HelpCardScript>();
		List<HelpCardScript> EnemyHelpCards = new List<HelpCardScript>();
		List<HelpCardScript> ResourceHelpCards = new List<HelpCardScript>();
		List<HelpCardScript> ItemHelpCards = new List<HelpCardScript>();
		/// <summary>
		/// Refers to one of the pools above rather than a copy, so card changes made through it
		/// land in that pool.
		/// </summary>
		List<HelpCardScript> CurrentHelpCards = null;

		// this informs LateUpdate that it needs to position cards
		bool layingOutItems = false;
		
		// Click drag detection
		float mouseHoldTime = 0;
		/// <summary>
		/// The clickable object hit when the left button went down; a release counts as a click
		/// only if it hits this same object. mouseHoldTime uses -1 to mean that no press is being
		/// timed.
		/// </summary>
		GameObject leftMouseDownGameObject = null;

		// time keeping for caclulation of mouseHoldTime
		float lastUpdateTime = 0;

		/// <summary>
		/// Position in CurrentHelpCards of the card last opened or closed, or -1; LateUpdate
		/// scrolls to it on its next layout pass and then clears it.
		/// </summary>
		int JustSelectedIndex = -1;
#endregion
		
#region MonoBehaviour Methods
		/// <summary>
		/// Each list must get at least one card here, because the last-item marking below indexes
		/// Count-1 and would throw on an empty list.
		/// </summary>
		void Awake()
		{
			// Instantiate Prefabs for all the cards, and set them to inactive
			for (int i=0; i<12;i++)
				InstantiateHelpCard(i, TowerHelpCards);
			for (int i=0; i<9;i++)
				InstantiateHelpCard(i, ResourceHelpCards);
			for (int i=0; i<4;i++)
				InstantiateHelpCard(i, SupportHelpCards);
			for (int i=0; i<4;i++)
				InstantiateHelpCard(i, TrapHelpCards);
			for (int i=0; i<35;i++)
				InstantiateHelpCard(i, EnemyHelpCards);
			for (int i=0; i<5;i++)
				InstantiateHelpCard(i, ItemHelpCards);
			
			
			// Attach listener for the buttons
			GameObject[] helpButtons = GameObject.FindGameObjectsWithTag("HelpButton");
			foreach (GameObject button in helpButtons)
			{
				// FindGameObjectsWithTag only finds active objects, and the handler dispatches on
				// the button's name, so a new category button needs the tag, to be active at
				// Awake, and a case in HandleButtonPressedEvent.
				button.GetComponent<tk2dButton>().ButtonPressedEvent += HandleButtonPressedEvent;
			}

			// layout marker for bottom of card list
			ResourceHelpCards[ResourceHelpCards.Count-1].SetAsLastItem();
			TowerHelpCards[TowerHelpCards.Count-1].SetAsLastItem();
			SupportHelpCards[SupportHelpCards.Count-1].SetAsLastItem();
			TrapHelpCards[TrapHelpCards.Count-1].SetAsLastItem();
			EnemyHelpCards[EnemyHelpCards.Count-1].SetAsLastItem();
			ItemHelpCards[ItemHelpCards.Count-1].SetAsLastItem();
		}

		/// <summary>
		/// Seeding lastUpdateTime keeps the first hold-time delta small; Hide(false) closes the
		/// popup at once and, because it does not animate, does not hide off-screen cards.
		/// </summary>
		void Start()
		{
			// center card horizontally
			this.gameObject.transform.localPosition = new Vector3(0,this.gameObject.transform.localPosition.y,this.gameObject.transform.localPosition.z);
			lastUpdateTime = Time.realtimeSinceStartup;
			Hide(false);
		}

		/// <summary>
		/// Example: a press on HelpCard_7 at 0.0s and a release on the same object at 0.3s, while
		/// the list is not scrolling, runs SelectHelpCard(7,false). A 0.6s hold, or a release over
		/// another object, selects nothing.
		/// </summary>
		void Update()
		{
			if (Input.GetMouseButtonDown(0))
			{
				mouseHoldTime = 0;
				// Only the first press is recorded; the field is cleared on every release.
				if (leftMouseDownGameObject == null)
				{
					leftMouseDownGameObject = GetClickedGameObject();
				}
			}
			else if (Input.GetMouseButtonUp(0))
			{
				if (!MenuScroll.UserIsScrolling && mouseHoldTime < 0.5f) // 1/2 sec
				{
					if (leftMouseDownGameObject != null)
					{
						GameObject g = GetClickedGameObject();
						if (g != null)
						{
							if (g == leftMouseDownGameObject)
							{
								try
								{
									// InstantiateHelpCard names each clone HelpCard_ plus its
									// index, so the suffix parses back to a list position, which
									// is then looked up in CurrentHelpCards. The catch also
									// swallows any exception thrown by SelectHelpCard, such as an
									// index past the current list, so a bad hit selects nothing.
									if (g.name.StartsWith("HelpCard_"))
									{
										SelectHelpCard(Convert.ToInt32(g.name.Replace("HelpCard_",string.Empty)),false);
									}
								}
								catch
								{
									// Parse error
								}
							}
						}
					}
				}
				leftMouseDownGameObject = null;
				// -1 turns off the timing branch below until the next press resets the value to 0.
				mouseHoldTime = -1;
			}
			else if (mouseHoldTime >= 0) // we're still holding mouse down, update
			{
				// Real time is accumulated rather than scaled game time, so pausing or speeding up
				// the game does not change the half-second click limit.
				mouseHoldTime += Time.realtimeSinceStartup - lastUpdateTime;
			}
			lastUpdateTime = Time.realtimeSinceStartup;
		}

		/// <summary>
		/// Example with card heights 100, 150 and 80: the cards land at y 0, -100 and -250, zOffset
		/// ends at 330 and the scroll maximum becomes 5. The flag is cleared before the pass and
		/// raised again if any card is still changing height, so layout repeats every frame until
		/// all heights settle.
		/// </summary>
		void LateUpdate()
		{
			// NOTE: This must be done in LateUpdate() because the HelpCard 
			//       game objects are positioned when they experience a Start() 
			//       event. LateUpdate() runs after this happens
			if (layingOutItems)
			{
				if (CurrentHelpCards != null)
				{
					layingOutItems = false;

					// Layout cards in their right position
					// Also checks on those who are desiring an update in position ( UpdatingHeight )
					float zOffset = 0;
					for (int i=0; i<CurrentHelpCards.Count; i++)
					{
						CurrentHelpCards[i].transform.localPosition = new Vector3(0,-zOffset,0);
						zOffset += CurrentHelpCards[i].Height;
						if (CurrentHelpCards[i].UpdatingHeight)
						{
							layingOutItems = true;
						}
					}
					// Scrolls only when the marked card ended up open, bringing into view the span
					// from its top down through its expanded height; a card that was just closed
					// is not scrolled to.
					if (JustSelectedIndex != -1 && CurrentHelpCards[JustSelectedIndex].Selected)
					{
						MenuScroll.MoveToShowRange(
							CurrentHelpCards[JustSelectedIndex].transform.localPosition.y,
							CurrentHelpCards[JustSelectedIndex].transform.localPosition.y - CurrentHelpCards[JustSelectedIndex].ExpandedHeight);
					}
					JustSelectedIndex = -1;
					// When the stacked cards are shorter than 325 in total, the value passed is
					// negative.
					MenuScroll.SetMaxRange(zOffset-325); // 325 is the visible height for the scroll window in screenspace
				}
			}
		}
#endregion
#region Private Methods
		/// <summary>
		/// Casts a ray from the main camera through the pointer, up to 1000 units, against the
		/// ClickableObject layer only. Returns null when nothing is hit, which Update treats as no
		/// click.
		/// </summary>
		GameObject GetClickedGameObject()
		{
			LayerMask layermask = 1 << LayerMask.NameToLayer("ClickableObject");
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 1000, layermask))
			{
				return hit.collider.gameObject;
			}
			return null;
		}
#endregion
#region Public Methods (Refresh)
		/// <summary>
		/// Each card is set up with its own list position as its index; list order here is the
		/// top-to-bottom order in which LateUpdate stacks the cards.
		/// </summary>
		public void RefreshTowerCards()
		{
			TowerHelpCards[0].Setup(0, Common.Utils.TowerType.IceBolt);
			TowerHelpCards[1].Setup(1, Common.Utils.TowerType.FrostBolt);
			TowerHelpCards[2].Setup(2, Common.Utils.TowerType.LongBolt);
			TowerHelpCards[3].Setup(3, Common.Utils.TowerType.Fire);
			TowerHelpCards[4].Setup(4, Common.Utils.TowerType.Rapid);
			TowerHelpCards[5].Setup(5, Common.Utils.TowerType.FireBomb);
			TowerHelpCards[6].Setup(6, Common.Utils.TowerType.Lightning);
			TowerHelpCards[7].Setup(7, Common.Utils.TowerType.Branching);
			TowerHelpCards[8].Setup(8, Common.Utils.TowerType.Charging);
			TowerHelpCards[9].Setup(9, Common.Utils.TowerType.Earth);
			TowerHelpCards[10].Setup(10, Common.Utils.TowerType.Splash);
			TowerHelpCards[11].Setup(11, Common.Utils.TowerType.Concussion);
		}

		public void RefreshResourceCards()
		{
			ResourceHelpCards[0].Setup(0, Common.Utils.TileType.Gold);
			ResourceHelpCards[1].Setup(1, Common.Utils.TileType.Crystal);
			ResourceHelpCards[2].Setup(2, Common.Utils.TileType.Power);
			ResourceHelpCards[3].Setup(3, Common.Utils.TileType.Diamond);
			ResourceHelpCards[4].Setup(4, Common.Utils.TileType.Map);
			ResourceHelpCards[5].Setup(5, Common.Utils.TileType.Stone);
			ResourceHelpCards[6].Setup(6, Common.Utils.TileType.Tunnel);
			ResourceHelpCards[7].Setup(7, Common.Utils.TileType.Relic);
			ResourceHelpCards[8].Setup(8, Common.Utils.TileType.Lava);
		}

		public void RefreshSupportCards()
		{
			SupportHelpCards[0].Setup(0, Common.Utils.SupportType.Range);
			SupportHelpCards[1].Setup(1, Common.Utils.SupportType.XP);
			SupportHelpCards[2].Setup(2, Common.Utils.SupportType.Damage);
			SupportHelpCards[3].Setup(3, Common.Utils.SupportType.Gold);
		}

		public void RefreshTrapCards()
		{
			TrapHelpCards[0].Setup(0, Common.Utils.MineType.Damage);
			TrapHelpCards[1].Setup(1, Common.Utils.MineType.Freeze);
			TrapHelpCards[2].Setup(2, Common.Utils.MineType.Sticky);
			TrapHelpCards[3].Setup(3, Common.Utils.MineType.Acid);
		}

		public void RefreshItemCards()
		{
			ItemHelpCards[0].Setup(0, Common.Utils.ItemType.Missile);
			ItemHelpCards[1].Setup(1, Common.Utils.ItemType.PowerOrb);
			ItemHelpCards[2].Setup(2, Common.Utils.ItemType.Freeze);
			ItemHelpCards[3].Setup(3, Common.Utils.ItemType.TreasureChest);
			ItemHelpCards[4].Setup(4, Common.Utils.ItemType.Fireball);
		}

		/// <summary>
		/// Enemy cards also take a level, and ShowEnemyHelp finds a card by matching both type and
		/// level, so a type and level pair that is not listed here has no card to open.
		/// </summary>
		public void RefreshEnemyCards()
		{
			EnemyHelpCards[0].Setup(0, Common.Utils.EnemyType.Weak, 1, false);
			EnemyHelpCards[1].Setup(1, Common.Utils.EnemyType.Weak, 2, false);
			EnemyHelpCards[2].Setup(2, Common.Utils.EnemyType.Fast, 1, false);
			EnemyHelpCards[3].Setup(3, Common.Utils.EnemyType.Fast, 2, false);
			EnemyHelpCards[4].Setup(4, Common.Utils.EnemyType.Fast, 3, false);
			EnemyHelpCards[5].Setup(5, Common.Utils.EnemyType.Fast, 4, false);
			EnemyHelpCards[6].Setup(6, Common.Utils.EnemyType.Normal, 1, false);
			EnemyHelpCards[7].Setup(7, Common.Utils.EnemyType.Normal, 2, false);
			EnemyHelpCards[8].Setup(8, Common.Utils.EnemyType.Normal, 3, false);
			EnemyHelpCards[9].Setup(9, Common.Utils.EnemyType.Tough, 1, false);
			EnemyHelpCards[10].Setup(10, Common.Utils.EnemyType.Tough, 2, false);
			EnemyHelpCards[11].Setup(11, Common.Utils.EnemyType.Tough, 3, false);
			EnemyHelpCards[12].Setup(12, Common.Utils.EnemyType.Armored, 1, false);
			EnemyHelpCards[13].Setup(13, Common.Utils.EnemyType.Armored, 2, false);
			EnemyHelpCards[14].Setup(14, Common.Utils.EnemyType.Armored, 3, false);
			EnemyHelpCards[15].Setup(15, Common.Utils.EnemyType.Ogre, 1, false);
			EnemyHelpCards[16].Setup(16, Common.Utils.EnemyType.IceElemental, 1, false);
			EnemyHelpCards[17].Setup(17, Common.Utils.EnemyType.FireElemental, 1, false);
			EnemyHelpCards[18].Setup(18, Common.Utils.EnemyType.LightningElemental, 1, false);
			EnemyHelpCards[19].Setup(19, Common.Utils.EnemyType.EarthElemental, 1, false);
			EnemyHelpCards[20].Setup(20, Common.Utils.EnemyType.Splitter, 1, false);
			EnemyHelpCards[21].Setup(21, Common.Utils.EnemyType.Splitter, 2, false);
			EnemyHelpCards[22].Setup(22, Common.Utils.EnemyType.Splitter, 3, false);
			EnemyHelpCards[23].Setup(23, Common.Utils.EnemyType.Splitter, 4, false);
			EnemyHelpCards[24].Setup(24, Common.Utils.EnemyType.Ghost, 1, false);
			EnemyHelpCards[25].Setup(25, Common.Utils.EnemyType.Ghost, 2, false);
			EnemyHelpCards[26].Setup(26, Common.Utils.EnemyType.Taunt, 1, false);
			EnemyHelpCards[27].Setup(27, Common.Utils.EnemyType.Taunt, 2, false);
			EnemyHelpCards[28].Setup(28, Common.Utils.EnemyType.Spawner, 1, false);
			EnemyHelpCards[29].Setup(29, Common.Utils.EnemyType.Spawner, 2, false);
			EnemyHelpCards[30].Setup(30, Common.Utils.EnemyType.Destroyer, 3, false);
			EnemyHelpCards[31].Setup(31, Common.Utils.EnemyType.Destroyer, 4, false);
			EnemyHelpCards[32].Setup(32, Common.Utils.EnemyType.Destroyer, 1, false);
			EnemyHelpCards[33].Setup(33, Common.Utils.EnemyType.Destroyer, 2, false);
			EnemyHelpCards[34].Setup(34, Common.Utils.EnemyType.FinalBoss, 1, false);
		}
#endregion
#region Public Methods (Show/Hide)
		// Show/Hide just the Popup menu itself
		public void Hide(bool animate)
		{
			// Only an animated hide also hides the current cards that are off screen; an instant
			// hide leaves the card objects as they are.
			PopupScript.Hide(animate);
			if (animate)
			{
				HideCardsOffScreen();
			}
		}
		/// <summary>
		/// Always lands on the main menu, which clears any card list left over from the last visit.
		/// </summary>
		public void Show(bool animate)
		{
			gameObject.SetActive(true);
			PopupScript.Show(animate);
			ShowMainMenu();
		}		
		// Hide the cards of the current set that are off screen
		void HideCardsOffScreen()
		{
			// Does nothing while the main menu is showing, since CurrentHelpCards is null then.
			if (CurrentHelpCards != null)
				for (int i=0;i<CurrentHelpCards.Count;i++)
					CurrentHelpCards[i].HideIfOffScreen();
		}
		void ShowAllCards()
		{
			if (CurrentHelpCards != null)
				for (int i=0;i<CurrentHelpCards.Count;i++)
					CurrentHelpCards[i].Show();
		}
#endregion
#region State Switching
		/// <summary>
		/// Deselecting every card before hiding it means a list reopened later starts with no card
		/// selected. Clearing CurrentHelpCards also stops the layout work in LateUpdate.
		/// </summary>
		public void ShowMainMenu()
		{
			HeaderTitle.SetTerm("Label/Encyclopedia");
			if (CurrentHelpCards != null)
			{
				// Disable all cards in the current card set			
				for (int i=0; i<CurrentHelpCards.Count; i++)
				{
					CurrentHelpCards[i].Select(false,false);
					CurrentHelpCards[i].Hide();
				}
				CurrentHelpCards = null;
			}

			// the scrolling window
			HelpCardParent.gameObject.SetActive(false);
			
			// the main menu
			HelpMainMenuParent.SetActive(true);
			
			// the backbutton
			HelpBackButton.SetActive(false);
		}

		/// <summary>
		/// Opens the enemy card for the type and level that the game state records as newly seen.
		/// </summary>
		public void ShowEnemyHelp()
		{
			ShowEnemyHelp(Utils.gameState.NewlySeenEnemy, Utils.gameState.NewlySeenEnemyLevel);
		}
		
		/// <summary>
		/// The list is shown and refreshed before the search. forceSelect makes SelectHelpCard open
		/// the match even if it is already open, and when nothing matches, the list appears with no
		/// card selected.
		/// </summary>
		public void ShowEnemyHelp(Utils.EnemyType enemyType, int enemyLevel)
		{
			ShowHelpCards("Label/Enemies", EnemyHelpCards);
			RefreshEnemyCards();
			foreach (HelpCardScript hc in EnemyHelpCards)
			{
				if (hc.EnemyType == enemyType && hc.EnemyLevel == enemyLevel)
				{
					SelectHelpCard(hc.Index, true);
					break;
				}
			}
		}

		void ShowHelpCards(string LocaliseKey, List<HelpCardScript> list)
		{
			// Resetting the scroll first makes every list start from its top; the cards themselves
			// are positioned later, in LateUpdate.
			MenuScroll.Reset();
			
			// Set window title to something sensible
			HeaderTitle.SetTerm(LocaliseKey);
			
			//show back button
			HelpBackButton.SetActive(true);
			
			// Enable this set of cards
			CurrentHelpCards = list;
			for (int i=0;i<CurrentHelpCards.Count;i++)
				CurrentHelpCards[i].Show();
			
			//activate container
			HelpCardParent.gameObject.SetActive(true);

			// disable main menu
			HelpMainMenuParent.SetActive(false);

			// make sure everything is showing
			gameObject.SetActive(true);
			
			// Signal LateUpdate() to position cards
			layingOutItems = true;
		}
#endregion
#region Events
		// What to do when a HelpCard is pressed:
		void SelectHelpCard(int index, bool forceSelect)
		{
			// programatically selecting
			if (forceSelect || !CurrentHelpCards[index].Selected)
			{
				// Example: tapping a closed card opens it with the open sound, and tapping it
				// again closes it with the close sound; a forced call always opens. Both paths
				// mark the card, so LateUpdate can scroll to it if it ends up open.
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.WindowOpen);
				CurrentHelpCards[index].Select(true);
				JustSelectedIndex = index;
			}
			else
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.WindowClose);
				CurrentHelpCards[index].Select(false);
				JustSelectedIndex = index;
			}
			// Signal LateUpdate() to position cards
			layingOutItems = true;
		}

		/// <summary>
		/// Clones start inactive under HelpCardParent and stay hidden until ShowHelpCards shows
		/// their list; the name carries the index that Update parses back on a click.
		/// </summary>
		void InstantiateHelpCard(int index, List<HelpCardScript> list)
		{
			GameObject h = Instantiate(Prefab_HelpCard);
			h.transform.parent = HelpCardParent;
			h.name = "HelpCard_" + index;
			h.SetActive (false);
			list.Add(h.GetComponent<HelpCardScript>());
		}
		
		/// <summary>
		/// Names with no case do nothing. Each category case plays a sound, shows its list, fills
		/// it through its Refresh method and logs the page view.
		/// </summary>
		void HandleButtonPressedEvent(tk2dButton source)
		{
			switch (source.name)
			{
			case "Help_Close":
			{
				// Closing animates the popup and, unlike the other cases, plays no sound here.
				Hide(true);
				break;
			}
			case "Help_Back":
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				ShowMainMenu();
				break;
			}
			case "Help_Towers":
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				ShowHelpCards("Label/Defense_Towers", TowerHelpCards);
				RefreshTowerCards();
				Utils.LogEvent("Encyclopedia Details", "Page", "Defense Towers", false, true);
				break;
			}
			case "Help_Traps":
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				ShowHelpCards("Label/Traps", TrapHelpCards);
				RefreshTrapCards();
				Utils.LogEvent("Encyclopedia Details", "Page", "Traps", false, true);
				break;
			}
			case "Help_Enemies":
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				ShowHelpCards("Label/Enemies", EnemyHelpCards);
				RefreshEnemyCards();
				Utils.LogEvent("Encyclopedia Details", "Page", "Enemies", false, true);
				break;
			}
			case "Help_Support":
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				ShowHelpCards("Label/Support_Towers", SupportHelpCards);
				RefreshSupportCards();
				Utils.LogEvent("Encyclopedia Details", "Page", "Support Towers", false, true);
				break;
			}
			case "Help_Resources":
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				ShowHelpCards("Label/Resources", ResourceHelpCards);
				RefreshResourceCards();
				Utils.LogEvent("Encyclopedia Details", "Page", "Resources", false, true);
				break;
			}
			case "Help_Items":
			{
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.Button);
				ShowHelpCards("Label/Items", ItemHelpCards);
				RefreshItemCards();
				Utils.LogEvent("Encyclopedia Details", "Page", "Items", false, true);
				break;
			}
			}
		}
#endregion
		// General help methods
		public bool HandleBackButton()
		{
			// Returns true when the popup is open: from a card list it goes back to the main menu,
			// and from the main menu it closes the popup. Returns false otherwise, so the caller
			// can handle the back button itself.
			if (PopupScript.IsActive())
			{
				if (HelpCardParent.gameObject.activeSelf)
					ShowMainMenu();
				else
					Hide(true);

				return true; // handled BackButton
			}
			return false; // did not handle back button
		}
	}
}
