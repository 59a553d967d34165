/*
 * ItemDefinition is a plain record of one purchasable item: its names, diamond price, cooldown and
 * sprite names. ItemDefinitions builds a fresh record for an index from a fixed table.
 */
using UnityEngine;

public class ItemDefinition
{
	public string ShortName;
	public string LocaliseKey;
	public int DiamondCost;
	public float Cooldown;
	public string Description;
	public string IconName;
	public string HelpIconName;

	public ItemDefinition(string shortName, string localiseKey, int cost, float cooldown, string iconName, string helpIconName)
	{
		ShortName = shortName;
		DiamondCost = cost;
		Cooldown = cooldown;
		IconName = iconName;
		LocaliseKey = localiseKey;
		HelpIconName = helpIconName;
	}
}

public static class ItemDefinitions
{
	public static int Count = 11;
	
	/// <summary>
	/// Indices 0 to 4 map to the table and any other index returns null, so callers must check the
	/// result. Each call allocates a new instance, so changes made to a returned object are not
	/// kept.
	/// </summary>
	public static ItemDefinition GetItemDefinition(int index)
	{
		switch(index)
		{
			case 0: return new ItemDefinition("Missile", "Item/Missile", 150, 1.0f, "Interface_Items_Missile", "Menu_Tutorial_Item_Missile");
			case 1: return new ItemDefinition("Freeze", "Item/Freeze", 250, 8.0f, "Interface_Items_Freeze", "Menu_Tutorial_Item_Freeze");
			case 2: return new ItemDefinition("Fireball", "Item/Fireball", 750, 12.0f, "Interface_Items_Fireball", "Menu_Tutorial_Item_Fireball");
			case 3: return new ItemDefinition("Treasure", "Item/Treasure", 600, 0.5f, "Interface_Items_Treasure", "Menu_Tutorial_Item_Treasure");
			case 4: return new ItemDefinition("Repair", "Item/Repair", 500, 0.5f, "Interface_Items_Repair", "Menu_Tutorial_Item_Repair");
			default: return null;
		}
	}
	
	public static bool BuyItem(int index)
	{
		return false;
	}
}
