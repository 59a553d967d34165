/*
 * Shows one slot of an item bar: its icon, frame, diamond cost and a cooldown overlay. Setup binds
 * an ItemDefinition and resets the cooldown and purchase count, StartCooldown begins a cooldown,
 * and Update counts it down in game-speed time while the game is not paused. UpdateButton picks
 * sprites from the Locked, Selected, Enabled and cooldown state; it is re-run after Setup,
 * MakeFree, ForceDisabled, the Selected setter, and when a cooldown starts or ends.
 */
using UnityEngine;
using Dig.Common;

namespace Dig
{
	public class ItemBarButton : MonoBehaviour
	{
		public tk2dSprite BorderSprite;
		public tk2dSprite IconSprite;
		public GameObject CostParent;
		public TMPro.TextMeshPro CostLabel;
		public TMPro.TextMeshPro CostLabelOutline;

		public tk2dSlicedSprite DisabledSprite;

		public ItemDefinition ItemDefinition;
		/// <summary>
		/// A free item costs 0, so the diamond check in CanUse and Enabled cannot fail for it
		/// unless Diamonds is negative.
		/// </summary>
		public int Cost
		{
			get
			{
				if (isFree)
					return 0;
				else
					return ItemDefinition.DiamondCost;
			}
		}
		public string ItemShortName
		{
			get
			{
				return ItemDefinition.ShortName;
			}
		}

		float cooldownCounter = 0;
		public int TimesBought=0;

		// Externals can only turn it off
		bool forcedDisabled = false;
		bool isFree=false;
		bool _selected=false;
		public bool Locked=false;
		
		/// <summary>
		/// Unlike Enabled, this also requires the button to be selected and its cooldown to be
		/// over.
		/// </summary>
		public bool CanUse
		{
			get
			{
				return
					!Locked &&
					Selected &&
					!forcedDisabled &&
					cooldownCounter <= 0 &&
					!(Cost > Utils.playerData.Diamonds);
			}
		}
		// Enables the highlighting of the item
		public bool Enabled
		{
			get
			{
				return
					!Locked &&
					!forcedDisabled &&
					!(Cost > Utils.playerData.Diamonds);
			}
		}
		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				_selected = value;
				UpdateButton();
			}
		}
		void Awake ()
		{

		}
		void Start()
		{
			DisabledSprite.gameObject.SetActive(false);
		}
		// Update is called once per frame
		void Update ()
		{
			if(Utils.gameState.Paused)
				return;
			if (cooldownCounter > 0)
			{
				// The cooldown runs in game-speed time: with Cooldown 10 and SpeedModifier 2 it
				// ends after 5 seconds. It is clamped at 0 so the overlay size never goes
				// negative.
				cooldownCounter -= Time.deltaTime * Utils.gameState.SpeedModifier;
				if (cooldownCounter <= 0)
					cooldownCounter = 0;
				UpdateCooldown();
			}
		}

		public void MakeFree(bool free)
		{
			isFree = free;
			CostLabel.text = Cost.ToString();
			CostLabelOutline.text = Cost.ToString();

			UpdateButton();
		}

		public void Setup(ItemDefinition id)
		{
			ItemDefinition = id;
			cooldownCounter = 0;
			TimesBought = 0;
			CostLabel.text = Cost.ToString();
			CostLabelOutline.text = Cost.ToString();

			UpdateButton();
		}

		public void StartCooldown()
		{
			cooldownCounter = ItemDefinition.Cooldown;
			UpdateCooldown();
			UpdateButton();
			// Free uses start the cooldown but are not counted.
			if (!isFree)
				TimesBought++;
		}

		public void UpdateButton()
		{
			// Show or hide price
			CostParent.SetActive(!Locked);

			// The State of the button
			BorderSprite.SetSprite(Selected ? "Interface_Items_Frame_Highlight" : "Interface_Items_Frame");
			
			// The icon
			if (Locked)
			{
				IconSprite.SetSprite("Interface_Items_Locked");
			}
			else if (Selected)
			{
				IconSprite.SetSprite(!Enabled || cooldownCounter > 0 ? "Interface_Items_Tick_Grey" : "Interface_Items_Tick");
			}else if (!Enabled || cooldownCounter > 0)
			{
				IconSprite.SetSprite(ItemDefinition.IconName + "_Grey");
			}
			else
			{
				IconSprite.SetSprite(ItemDefinition.IconName);
			}
		}

		public void ForceDisabled(bool disable)
		{
			forcedDisabled = disable;
			UpdateButton();
		}

		void UpdateCooldown()
		{
			if (cooldownCounter > 0)
			{
				DisabledSprite.gameObject.SetActive(true);
				// The overlay height follows the fraction of cooldown left: Cooldown 10 with 4
				// remaining gives 50 by 20.
				DisabledSprite.dimensions = new Vector2(50, 50 * (cooldownCounter / ItemDefinition.Cooldown));
			}
			else
			{
				DisabledSprite.gameObject.SetActive(false);
				// Once the cooldown is over, the icon is redrawn without the grey cooldown look.
				UpdateButton();
			}
		}
	}
}
