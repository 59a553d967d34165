// Stand-in for Unibill's PurchasableItem: a product's id and its price from the inventory.
public class PurchasableItem
{
	public string Id;
	public string localizedPriceString;

	internal PurchasableItem(string id, string price)
	{
		Id = id;
		localizedPriceString = price;
	}
}
