// Stand-in for Unibill's purchase events: the item a completed or failed purchase was for.
namespace Unibill
{
	public class PurchaseEvent
	{
		public PurchasableItem PurchasedItem;

		internal PurchaseEvent(PurchasableItem purchasedItem)
		{
			PurchasedItem = purchasedItem;
		}
	}

	public class PurchaseFailedEvent
	{
		public PurchasableItem PurchasedItem;

		internal PurchaseFailedEvent(PurchasableItem purchasedItem)
		{
			PurchasedItem = purchasedItem;
		}
	}
}
