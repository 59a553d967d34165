/*
 * Runs the in-game item bar: five item buttons, the diamond counter and a panel that slides up
 * from below. Start locks every button until the player has seen a diamond and builds each button
 * from its item definition. After that the bar reacts to the static diamonds event and to calls
 * from game code. UseItem is the core and works in two taps: the first tap selects an item and
 * shows its description, and the second tap spends the diamonds and starts the cooldown. The
 * UseItem_* wrappers, the MakeXFree switches and the Update* refresh methods all feed into the
 * same five buttons.
 */
using System;
using UnityEngine;
using Dig.Common;

namespace Dig
{
	public class ItemBarScript : MonoBehaviour
	{	
		public ItemBarButton Item_Missile;
		public ItemBarButton Item_Freeze;
		public ItemBarButton Item_Fireball;
		public ItemBarButton Item_Treasure;
		public ItemBarButton Item_Repair;

		public tk2dSprite DiamondButton;
		public TMPro.TextMeshPro DiamondLabel;
		public TMPro.TextMeshPro DiamondLabelOutline;

		public GameObject Background;
		public tk2dSlicedSprite ItemDescriptionBackground;
		public I2.Loc.Localize ItemDescription;
		/// <summary>
		/// The panel's local positions when shown and hidden. Show and Hide snap between them, and
		/// Update eases between them while a show animation runs.
		/// </summary>
		private Vector3 showPosition = new Vector3(0, -120, 0);
		private Vector3 hidePosition = new Vector3(0, -370, 0);
		private bool animating = false;
		/// <summary>
		/// Seconds since the show animation started. The animation ends once this reaches 1.
		/// </summary>
		private float animationCounter = 0;
		
		void Awake()
		{
			// The subscription is removed in OnDestroy, so the event never calls back into a
			// destroyed bar.
			Utils.DiamondsUpdated += HandleDiamondsUpdated;
		}
		
		void OnDestroy()
		{
			Utils.DiamondsUpdated -= HandleDiamondsUpdated;
		}
		
		// Use this for initialization
		void Start ()
		{
			// Buttons stay locked until the diamond has been seen. UnlockItems is the way back.
			if (!Utils.playerSave.SeenDiamond) 
			{
				Item_Missile.Locked = true;
				Item_Freeze.Locked = true;
				Item_Fireball.Locked = true;
				Item_Treasure.Locked = true;
				Item_Repair.Locked = true;
			}
			
			Item_Missile.Setup(ItemDefinitions.GetItemDefinition(Item.Missile));
			Item_Freeze.Setup(ItemDefinitions.GetItemDefinition(Item.Freeze));
			Item_Fireball.Setup(ItemDefinitions.GetItemDefinition(Item.Fireball));
			Item_Treasure.Setup(ItemDefinitions.GetItemDefinition(Item.Treasure));
			Item_Repair.Setup(ItemDefinitions.GetItemDefinition(Item.Repair));
			
			// SetupDiamondLabel must run before UpdateDiamondLabel, because the label text is only
			// written while the label object is active.
			SetupDiamondLabel();
			UpdateAllowMissiles();
			UpdateAllowRepair();
			UpdateDiamondLabel();
			// This also hides the description panel, so the bar starts with nothing selected.
			DeselectItems();

			// The bar starts hidden, and a later Show call brings it up.
			Background.transform.localPosition = hidePosition;
		}
		
		/// <summary>
		/// The event's sender is converted to an integer and shown as a floating diamond amount
		/// near the counter. The buttons are then refreshed, since a new balance can change which
		/// items are affordable.
		/// </summary>
		private void HandleDiamondsUpdated(object sender, EventArgs e)
		{
			Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Diamonds, 
			                                                         Convert.ToInt32(sender), 
			                                                         DiamondLabel.transform, 
			                                                         new Vector3(40, 40, -0.01f));
			UpdateDiamondLabel();
			UpdateAffordability();
		}
		
		// Update is called once per frame
		void Update () 
		{
			// This eases the panel from the hidden to the shown position over about one second of
			// frame time, then snaps to the exact shown position and stops.
			if (animating)
			{
				animationCounter += Time.deltaTime;
			
				if(animationCounter < 1)
				{
					Background.transform.localPosition = Mathfx.Vector3Hermite(hidePosition, showPosition, animationCounter);	
				}
				else
				{
					Background.transform.localPosition = showPosition;
					animating = false;
				}
			}
		}
		
		private void UpdateDiamondLabel()
		{
			// While the label is inactive (the diamond not yet seen), the text is left as it is.
			if (DiamondLabel.gameObject.activeSelf)
			{
				DiamondLabel.text = Utils.playerData.Diamonds.ToString();
				// The outline is a second text object that mirrors the main label.
				DiamondLabelOutline.text = DiamondLabel.text;
			}
		}
		
		public void Show(bool animate)
		{
			if (animate)
			{
				animating = true;
				animationCounter = 0;
				// The panel restarts from the hidden position, so a repeated Show always replays
				// the full slide.
				Background.transform.localPosition = hidePosition;
			}
			else
			{
				Background.transform.localPosition = showPosition;
			}
		}
		
		public void Hide()
		{
			// Clearing the flag stops Update from pulling the panel back up after it has been
			// hidden.
			animating = false;
			Background.transform.localPosition = hidePosition;
		}
		
		/// <summary>
		/// Returns true only when the item was actually bought. A locked item clears every
		/// selection. An unselected item becomes selected and shows its short description. A
		/// selected item that cannot be used keeps its selection and returns false.
		/// </summary>
		public bool UseItem(ItemBarButton item)
		{
			if (item.Locked)
			{
				DeselectItems();
				return false;
			}
			
			if(!item.Selected)
			{
				DeselectItems();
				item.Selected = true;
				ItemDescriptionBackground.gameObject.SetActive(true);
				// The localisation term is built from the item's key plus "_ShortDesc".
				ItemDescription.SetTerm(item.ItemDefinition.LocaliseKey + "_ShortDesc", null);
				
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.ButtonSmall);
				return false;
			}
			else
			{
				if (item.CanUse)
				{
					DeselectItems();
					// The cost is subtracted by adding a negative amount. With a cost of 0 the
					// balance does not change.
					Utils.AddDiamonds(-item.Cost, false);
					item.StartCooldown();
					
					// Only paid uses are logged, so free uses never reach analytics.
					if (item.Cost > 0)
					{
						if (Utils.gameState.SurvivalMode)
						{
							// Survival logs pair the zero-padded wave number with the item name.
							// Campaign logs record the level and also a per-level-group wave
							// event.
							Utils.LogEvent("Items - Survival Wave", 
								"Survival 01", Utils.ZeroPadInt(Utils.gameState.WaveNumber, 2) + ": " + item.ItemShortName, false, true);
						}
						else
						{
							Utils.LogEvent("Items - Campaign",
                                item.ItemShortName, Utils.gameState.LevelDefinition.LevelNumber.ToString(), false, true);
							Utils.LogEvent("Items - Campaign Wave " + Utils.GetLevelNumberGroup((int) Utils.ActiveLevelNumber), 
								"Level " + Utils.ActiveLevelNumber, Utils.ZeroPadInt(Utils.gameState.WaveNumber, 2) + ": " + item.ItemShortName, false, true);
						}
					}
					return true;
				}
			}
			return false;
		}
		
		public void DeselectItems()
		{			
			Item_Missile.Selected = false;
			Item_Freeze.Selected = false;
			Item_Fireball.Selected = false;
			Item_Treasure.Selected = false;
			Item_Repair.Selected = false;
			
			// Hiding the description here keeps it tied to having a selection.
			ItemDescriptionBackground.gameObject.SetActive(false);
		}
		
		public void UnlockItems()
		{
			// The label is set up again first, so that it becomes visible before its text is
			// refreshed.
			SetupDiamondLabel();
			UpdateDiamondLabel();
			Item_Missile.Locked = false;
			Item_Freeze.Locked = false;
			Item_Fireball.Locked = false;
			Item_Treasure.Locked = false;
			Item_Repair.Locked = false;
			// Unlocking alone does not redraw the buttons. UpdateButton makes them show their real
			// affordable state.
			UpdateAffordability();
		}
		
		/// <summary>
		/// Only missile, freeze and fireball take part in the free switches. Treasure and repair
		/// are never touched here.
		/// </summary>
		public void MakeNothingFree()
		{
			Item_Missile.MakeFree(false);
			Item_Freeze.MakeFree(false);
			Item_Fireball.MakeFree(false);			
		}
		
		public void MakeMissileFree()
		{
			Item_Missile.MakeFree(true);
			Item_Freeze.MakeFree(false);
			Item_Fireball.MakeFree(false);			
		}
		
		public void MakeFreezeFree()
		{
			Item_Missile.MakeFree(false);
			Item_Freeze.MakeFree(true);
			Item_Fireball.MakeFree(false);			
		}
		
		public void MakeFireballFree()
		{
			Item_Missile.MakeFree(false);
			Item_Freeze.MakeFree(false);
			Item_Fireball.MakeFree(true);			
		}
		
		public bool UseItem_Missile()
		{
			return UseItem(Item_Missile);
		}
		
		public bool UseItem_Freeze()
		{
			return UseItem(Item_Freeze);
		}
		
		public bool UseItem_Fireball()
		{
			return UseItem(Item_Fireball);
		}
		
		public bool UseItem_Repair()
		{
			return UseItem(Item_Repair);
		}
		
		/// <summary>
		/// When the purchase succeeds, three reward text effects are stacked to the left of the
		/// diamond label: 500 gold, 300 crystal and 1 power crystal. This method itself only
		/// displays them.
		/// </summary>
		public bool UseItem_Treasure()
		{
			if(UseItem(Item_Treasure))
			{
				Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Gold, 500, DiamondLabel.transform, new Vector3(-164, 90, -0.01f));
				Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.Crystal, 300, DiamondLabel.transform, new Vector3(-164, 65, -0.01f));
				Utils.gameState.ObjectPool.GetAvailableTextEffect().Show(TextEffectScript.EffectType.PowerCyrstal1, 1, DiamondLabel.transform, new Vector3(-164, 40, -0.01f));
				return true;
			}
			else
			{
				return false;
			}
		}
		
		public void UpdateAffordability()
		{
			Item_Missile.UpdateButton();
			Item_Freeze.UpdateButton();
			Item_Fireball.UpdateButton();
			Item_Repair.UpdateButton();
			Item_Treasure.UpdateButton();
		}
		
		/// <summary>
		/// The three attack items are disabled when no enemies are alive and none are waiting to
		/// spawn. They are enabled again as soon as either list has entries.
		/// </summary>
		public void UpdateAllowMissiles()
		{
			if(Utils.gameState.ActiveEnemies.Count == 0 && Utils.gameState.CurrentEnemySpawnData.Count == 0)
			{
			 	Item_Missile.ForceDisabled(true);
				Item_Freeze.ForceDisabled(true);
				Item_Fireball.ForceDisabled(true);
			}
			else
			{
				Item_Missile.ForceDisabled(false);
				Item_Freeze.ForceDisabled(false);
				Item_Fireball.ForceDisabled(false);
			}
		}
		
		public void UpdateAllowRepair()
		{
			// Repair is disabled whenever no towers are missing, meaning the remaining count is at
			// or above the maximum.
			Item_Repair.ForceDisabled(Utils.gameState.TowersRemaining >= Utils.gameState.TowersRemainingMax);
		}
		
		public void SetupDiamondLabel()
		{			
			// The three visual states are: locked (sprite only, no count), beta mode (count
			// without the plus sprite), and the normal sprite with the count.
			if (!Utils.playerSave.SeenDiamond)
			{
				DiamondButton.SetSprite("Interface_Items_Diamonds_Locked");
				DiamondLabel.gameObject.SetActive(false);
			}
			else if(Utils.BetaMode)
			{
				DiamondButton.SetSprite("Interface_Items_Diamonds_NoPlus");
				DiamondLabel.gameObject.SetActive(true);
			}
			else
			{
				DiamondButton.SetSprite("Interface_Items_Diamonds");
				DiamondLabel.gameObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// Meant to run once when a level ends. It sends one event for each item bought at least
		/// once, then one event with the total diamonds spent, keyed by game mode.
		/// </summary>
		public void LogItemUsageAndSpend()
		{
			if (Item_Missile.TimesBought > 0)
			{
				Utils.LogEvent("Items Used - Missile", Utils.gameState.SurvivalMode ? "Survival" : "Campaign", Item_Missile.TimesBought.ToString(), true, true);
			}
			if (Item_Freeze.TimesBought > 0)
			{
				Utils.LogEvent("Items Used - Freeze", Utils.gameState.SurvivalMode ? "Survival" : "Campaign", Item_Freeze.TimesBought.ToString(), true, true);
			}
			if (Item_Fireball.TimesBought > 0)
			{
				Utils.LogEvent("Items Used - Fireball", Utils.gameState.SurvivalMode ? "Survival" : "Campaign", Item_Fireball.TimesBought.ToString(), true, true);
			}
			if (Item_Treasure.TimesBought > 0)
			{
				Utils.LogEvent("Items Used - Treasure", Utils.gameState.SurvivalMode ? "Survival" : "Campaign", Item_Treasure.TimesBought.ToString(), true, true);
			}
			if (Item_Repair.TimesBought > 0)
			{
				Utils.LogEvent("Items Used - Repair", Utils.gameState.SurvivalMode ? "Survival" : "Campaign", Item_Repair.TimesBought.ToString(), true, true);
			}

			if (Utils.gameState.SurvivalMode)
			{
				Utils.LogEvent("Level Spend - Survival", "Diamonds Spent - Survival", Utils.gameState.DiamondsSpent.ToString(), true, true);
			}
			else
			{
				Utils.LogEvent("Level Spend - " + Utils.GetLevelNumberGroup((int) Utils.ActiveLevelNumber), 
					"Diamonds Spent - Level " + Utils.ZeroPadInt((int) Utils.ActiveLevelNumber, 3), 
					Utils.gameState.DiamondsSpent.ToString(), true, true);
			}
		}
	}
}
