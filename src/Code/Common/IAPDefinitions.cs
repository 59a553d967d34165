/*
 * Maps each store product id to its rewards in one static dictionary, built when the class is
 * first used. Lookups go by the full id, and each entry also carries its own short SimpleID.
 */
using System.Collections.Generic;

namespace Dig.Common
{
	/// <summary>
	/// The store products by product id. Every non-consumable hides the ads; BasePrice is the USD list price.
	/// </summary>
	public static class IAPDefinitions
	{
		/// <summary>
		/// The arguments run SimpleID, diamonds, jeweller unlock, ad hiding and price; for example,
		/// the fourth diamond pack grants 30000 diamonds for 9.99. Only the first two entries
		/// unlock the jeweller, and a repeated key would throw when the dictionary is built.
		/// </summary>
		public static Dictionary<string, IAPDefinition> IAPs = new Dictionary<string, IAPDefinition>
		{
			{ "com.selrivik.jeweller", new IAPDefinition("Jeweller", 0, true, true, 2.99) },
			{ "com.selrivik.special1", new IAPDefinition("Special1", 0, true, true, 1.99) },
			{ "com.selrivik.special2", new IAPDefinition("Special2", 0, false, true, 4.99) },
			{ "com.selrivik.castle1", new IAPDefinition("Castle1", 0, false, true, 1.99) },
			{ "com.selrivik.castle2", new IAPDefinition("Castle2", 0, false, true, 1.99) },
			{ "com.selrivik.castle3", new IAPDefinition("Castle3", 0, false, true, 1.99) },
			{ "com.selrivik.removeads", new IAPDefinition("RemoveAds", 0, false, true, 0.99) },
			{ "com.selrivik.diamonds1", new IAPDefinition("Diamonds1", 1500, false, false, 0.99) },
			{ "com.selrivik.diamonds2", new IAPDefinition("Diamonds2", 4000, false, false, 1.99) },
			{ "com.selrivik.diamonds3", new IAPDefinition("Diamonds3", 10000, false, false, 4.99) },
			{ "com.selrivik.diamonds4", new IAPDefinition("Diamonds4", 30000, false, false, 9.99) }
		};
	}
}
