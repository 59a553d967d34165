// Stand-in for Unibill's Unibiller (in-app billing): the game's products, none owned, every purchase unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Unibill;

public enum UnibillState
{
	SUCCESS,
	CRITICAL_ERROR
}

public static class Unibiller
{
	public static Action<UnibillState> onBillerReady;
	public static Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static Action<PurchasableItem> onPurchaseDeferred;
	public static Action<PurchaseFailedEvent> onPurchaseFailed;
	public static Action<PurchasableItem> onPurchaseRefunded;
	public static Action<bool> onTransactionsRestored;

	public static bool Initialised { get; private set; }
	public static PurchasableItem[] AllNonConsumablePurchasableItems { get; private set; }

	static Dictionary<string, PurchasableItem> items = new Dictionary<string, PurchasableItem>();
	static Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();

	// The game passes null: the products come from the inventory file, as with Unibill.
	public static void Initialise(object runtimeProducts)
	{
		List<PurchasableItem> nonConsumables = new List<PurchasableItem>();
		string path = Path.Combine(AppContext.BaseDirectory, "Resources", "unibillInventory.json");
		using (JsonDocument inventory = JsonDocument.Parse(File.ReadAllText(path)))
		{
			foreach (JsonElement product in inventory.RootElement.EnumerateArray())
			{
				PurchasableItem item = new PurchasableItem(product.GetProperty("id").GetString(), product.GetProperty("price").GetString());
				items[item.Id] = item;
				if (!product.GetProperty("consumable").GetBoolean())
				{
					nonConsumables.Add(item);
				}
			}
		}
		AllNonConsumablePurchasableItems = nonConsumables.ToArray();
		Initialised = true;

		if (onBillerReady != null)
		{
			onBillerReady(UnibillState.SUCCESS);
		}
	}

	public static PurchasableItem GetPurchasableItemById(string unibillPurchasableId)
	{
		PurchasableItem item;
		items.TryGetValue(unibillPurchasableId, out item);
		return item;
	}

	public static int GetPurchaseCount(PurchasableItem item)
	{
		int count;
		purchaseCounts.TryGetValue(item.Id, out count);
		return count;
	}

	// A fresh player (Player.Reset): nothing owned.
	internal static void Reset()
	{
		purchaseCounts.Clear();
	}

	// No store here takes payment, so the purchase fails.
	public static void initiatePurchase(PurchasableItem purchasable, string developerPayload)
	{
		Console.WriteLine("Unibill: purchase of " + purchasable.Id + " failed (not paid)");
		if (onPurchaseFailed != null)
		{
			onPurchaseFailed(new PurchaseFailedEvent(purchasable));
		}
	}

	public static void restoreTransactions()
	{
		Console.WriteLine("Unibill: restoring " + purchaseCounts.Count + " products bought");
		if (onTransactionsRestored != null)
		{
			onTransactionsRestored(true);
		}
	}

	// For tests only: records a purchase of the product and reports it as the store would.
	public static void TestMarkPurchased(string id)
	{
		PurchasableItem item = GetPurchasableItemById(id);
		purchaseCounts[id] = GetPurchaseCount(item) + 1;
		if (onPurchaseCompleteEvent != null)
		{
			onPurchaseCompleteEvent(new PurchaseEvent(item));
		}
	}
}
