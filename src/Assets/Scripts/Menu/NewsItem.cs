using System;
using Dig.Common;

namespace Common
{
	/// <summary>
	/// One item of the news feed (an element of NewsItemCollection's XML).
	/// </summary>
	public class NewsItem
	{
		// Negative for the default items that are built in the game
		public int ID = -1;
		public string URLLink;
		public string InGameLink;
		public string BaseURL;
		public string Filename;
		public bool Popup;
		public bool HideIfJewellerPurchased;
		public bool HideIfAdsRemoved;
		public bool LargeAd;

		// Lowest and highest game version to show the item in; empty means no limit
		public string MinVersion;
		public string MaxVersion;

		public bool IsValidVersion()
		{
			Version version = new Version(Utils.VersionNumber);

			if (!string.IsNullOrEmpty(MinVersion) && version < new Version(MinVersion)) { return false; }
			if (!string.IsNullOrEmpty(MaxVersion) && version > new Version(MaxVersion)) { return false; }

			return true;
		}
	}
}
