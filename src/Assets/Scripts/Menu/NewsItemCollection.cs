using System.Collections.Generic;

namespace Common
{
	/// <summary>
	/// The news feed as the server sends it (the XML root).
	/// </summary>
	public class NewsItemCollection
	{
		public List<NewsItem> NewsItems = new List<NewsItem>();

		public NewsItem GetNewsItemByID(int id)
		{
			for (int i = 0; i < NewsItems.Count; i++)
			{
				if (NewsItems[i].ID == id)
				{
					return NewsItems[i];
				}
			}

			return null;
		}
	}
}
