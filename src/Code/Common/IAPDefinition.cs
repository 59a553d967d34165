/*
 * Holds one store product's rewards and list price in public fields, which the constructor sets in
 * its argument order.
 */
namespace Dig.Common
{
	/// <summary>
	/// What one store product gives the player.
	/// </summary>
	public class IAPDefinition
	{
		public string SimpleID;
		public int Diamonds;
		public bool UnlocksJeweller;
		public bool HidesAds;
		public double BasePrice;

		public IAPDefinition(string simpleID, int diamonds, bool unlocksJeweller, bool hidesAds, double basePrice)
		{
			SimpleID = simpleID;
			Diamonds = diamonds;
			UnlocksJeweller = unlocksJeweller;
			HidesAds = hidesAds;
			BasePrice = basePrice;
		}
	}
}
