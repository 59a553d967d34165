/*
 * Fills and shows a news popup that holds either two small news buttons or one large one. Awake
 * gives the buttons default items and the two-button layout. DownloadAndLoadNews fetches an order
 * list and an item XML, or uses what is already stored. LoadNews then picks items in that order,
 * puts them on the buttons, sets the banner sprite and raises NewsFinishedLoading with whether a
 * popup should open. Show displays the popup, records the item IDs that were seen and saves. The
 * close button appears once the visible buttons report loaded, or after three seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Dig{
	public class NewsScreen : MonoBehaviour {
		
		public PopupDialog PopupScript;
		
		public GameObject Background;
		public GameObject CloseButton;
		
		/// <summary>
		/// The flag is true only when a shown item is marked Popup and the player data still allows
		/// news popups.
		/// </summary>
		public delegate void NewsFinishedLoadingEventHandler(bool popupRequested);
		public event NewsFinishedLoadingEventHandler NewsFinishedLoading;
		
		public NewsButton NewsButton1;
		public NewsButton NewsButton2;		
		public NewsButton NewsButtonLarge;
		public tk2dSprite TS_News;
		/// <summary>
		/// Seconds left before the close button is forced on; each Show resets it to 3.
		/// </summary>
		private float closeButtonCounter = 3f;
		
		/// <summary>
		/// Pipe-separated in-game link names an item may use; an item with any other non-empty link
		/// is skipped.
		/// </summary>
		private string ValidInGameLinks = "STORE|FEEDBACK";

		/// <summary>
		/// Gives each button a default item and starts with the two-button layout, with the large
		/// button hidden.
		/// </summary>
		void Awake(){
			
			global::Common.NewsItem feedbackInGameLink = new global::Common.NewsItem();
			feedbackInGameLink.InGameLink = "FEEDBACK";
			
			global::Common.NewsItem facebookButton = new global::Common.NewsItem();
			facebookButton.URLLink = "https://www.facebook.com/ExampleStudio/";
			
			global::Common.NewsItem blankButton = new global::Common.NewsItem();
			blankButton.URLLink = string.Empty;
			
			NewsButton1.defaultNewsItem = facebookButton;
			NewsButton2.defaultNewsItem = blankButton;
			
			NewsButtonLarge.defaultNewsItem = feedbackInGameLink;
			
			NewsButton1.DoNotShow = false;
			NewsButton2.DoNotShow = false;
			NewsButtonLarge.DoNotShow = true;

		}
		
		void Start () {
			
			NewsButton1.NewsButtonFinishedLoading += HandleNewsButtonFinishedLoading;
			NewsButton2.NewsButtonFinishedLoading += HandleNewsButtonFinishedLoading;
			NewsButtonLarge.NewsButtonFinishedLoading += HandleNewsButtonFinishedLoading;
			
			
			// Moves the popup to the local origin and hides it at once, without animation.
			transform.localPosition = new Vector3(0f, 0f, transform.localPosition.z);
			Hide(false);
		}

		void HandleNewsButtonFinishedLoading ()
		{
			CheckIfFullyLoaded();
		}
		
		/// <summary>
		/// The close button waits only on the buttons of the active layout: the large one alone, or
		/// both small ones.
		/// </summary>
		void CheckIfFullyLoaded(){
			if(!NewsButtonLarge.DoNotShow){
				if(NewsButtonLarge.Loaded){
					CloseButton.SetActive(true);
				}
			}else if(NewsButton1.Loaded && NewsButton2.Loaded){
				CloseButton.SetActive(true);
			}
		}
		
		void Update(){
			// Fallback so the popup can be closed even if a button never reports loaded; this
			// timer uses scaled time.
			if(!CloseButton.activeSelf){
				closeButtonCounter -= Time.deltaTime;
				if(closeButtonCounter <= 0f){
					CloseButton.SetActive(true);
				}
			}
		}
		
		public bool IsActive(){
			return Background.activeSelf;
		}

		public void Show(bool forceRefresh){
			PopupScript.Show(true);
			TS_News.SetSprite("Menu_News_Banner");

			// Hides the close button and restarts its timer, then checks right away in case the
			// buttons were already loaded by an earlier showing.
			CloseButton.SetActive(false);
			closeButtonCounter = 3f;
			
			CheckIfFullyLoaded();
			
			NewsButton1.Show(forceRefresh);
			NewsButton2.Show(forceRefresh);
			NewsButtonLarge.Show(forceRefresh);
			
			
			//log the displayed news
			if(!NewsButtonLarge.DoNotShow){
				// The large layout stores its ID in both last-displayed slots. Seeing a Popup item
				// turns news popups off until LoadNews finds a newer collection.
				if(NewsButtonLarge.newsItem != null && NewsButtonLarge.newsItem.ID >= 0){
					Common.Utils.LogEvent("News Item Viewed", "ID",  NewsButtonLarge.newsItem.ID.ToString(), true, true);
					Common.Utils.playerData.LastNewsItemDisplayed1 = NewsButtonLarge.newsItem.ID;
					Common.Utils.playerData.LastNewsItemDisplayed2 = NewsButtonLarge.newsItem.ID;
					if(NewsButtonLarge.newsItem.Popup){Common.Utils.playerData.AllowNewsPopup = false;}
				}
			}else{
				// Button 1 fills slot 1 and sets slot 2 to -1; slot 2 is then filled by button 2
				// if it holds a valid item.
				if(NewsButton1.newsItem != null && NewsButton1.newsItem.ID >= 0){
					Common.Utils.LogEvent("News Item Viewed", "ID",  NewsButton1.newsItem.ID.ToString(), true, true);
					Common.Utils.playerData.LastNewsItemDisplayed1 = NewsButton1.newsItem.ID;
					Common.Utils.playerData.LastNewsItemDisplayed2 = -1;
					if(NewsButton1.newsItem.Popup){Common.Utils.playerData.AllowNewsPopup = false;}
				}
				if(NewsButton2.newsItem != null && NewsButton2.newsItem.ID >= 0){
					Common.Utils.LogEvent("News Item Viewed", "ID",  NewsButton2.newsItem.ID.ToString(), true, true);
					Common.Utils.playerData.LastNewsItemDisplayed2 = NewsButton2.newsItem.ID;
					if(NewsButton2.newsItem.Popup){Common.Utils.playerData.AllowNewsPopup = false;}
				}
			}
			StartCoroutine(Common.Utils.Save(0.3f));
		}
		
		public void Hide(bool animate){
			PopupScript.Hide(animate);
		}
		
		public void DownloadAndLoadNews(){
			// The object is activated first because a coroutine can only be started on an active
			// GameObject.
			gameObject.SetActive(true);
			
			// On the first load the download is skipped and only news that is already stored is
			// used.
			if(Common.Utils.playerData.TimesLoaded > 1){
				StartCoroutine(DownloadNews());
			}else{
				LoadNews();
			}
		}
		
		IEnumerator DownloadNews () 
		{
			string listURL = "https://news.example/downloads/news/2a.pt";
			WWW wwwList = new WWW(listURL);
			
			// The item file is requested only after the order list succeeds, and both strings are
			// stored only when both succeed. On any error the previous strings are kept, and
			// LoadNews still runs.
			yield return wwwList;
			if (wwwList.error == null) 
			{
				//Download the news items
				string newsURL = "https://news.example/downloads/news/1.pt";
				WWW wwwNews = new WWW(newsURL);
				
				//Store to utils if able to load
				yield return wwwNews;

				if (wwwNews.error == null) 
				{
					//Store the xml to common
					Common.Utils.newsItems = wwwNews.text;
					Common.Utils.newsOrder = wwwList.text;
				}
				wwwNews.Dispose();
			}
			wwwList.Dispose();
			
			LoadNews();
		}

		/// <summary>
		/// Leaves the buttons alone unless both stored strings are non-empty. Any exception during
		/// parsing is logged and keeps the buttons as they were set up to that point.
		/// </summary>
		public void LoadNews(){
			
			//if the xml is good, parse it
			if(Common.Utils.newsItems != null && Common.Utils.newsItems != string.Empty && Common.Utils.newsOrder != null && Common.Utils.newsOrder != string.Empty){
				try{
					
					
					
					//Read the order
					int colonIndex = Common.Utils.newsOrder.IndexOf(":");
					// The order has the form collection ID, colon, then comma-separated item IDs:
					// "7:12,5,9" gives collection 7 and items 12, 5 and 9 in that order. A
					// collection ID above the stored one is recorded and allows the news popup
					// again.
					int fileID = System.Convert.ToInt32(Common.Utils.newsOrder.Substring(0, colonIndex));
					if(fileID > Common.Utils.playerData.NewsCollectionID){
						Common.Utils.playerData.NewsCollectionID = fileID;
						Common.Utils.playerData.AllowNewsPopup = true;
					}
					
					string orderString = Common.Utils.newsOrder.Substring(colonIndex + 1, Common.Utils.newsOrder.Length - colonIndex - 1);
					
					//Split the IDs based on the order
					string[] idOrder = orderString.Split(new string[]{","}, System.StringSplitOptions.RemoveEmptyEntries);
					
					XmlSerializer deserializer = new XmlSerializer(typeof(global::Common.NewsItemCollection));
					XmlReaderSettings readerSettings = new XmlReaderSettings();
					// With no resolver, the XML reader does not fetch external DTDs or entities.
					readerSettings.XmlResolver = null;
					global::Common.NewsItemCollection newsItemCollection = (global::Common.NewsItemCollection)deserializer.Deserialize(XmlReader.Create(new System.IO.StringReader(Common.Utils.newsItems), readerSettings));
					
					// Becomes true once button 1 has an item; after that, large items are skipped
					// so the layout stays two-button.
					bool non_event_setup = false;

					//Read in the order from the Order List
					for(int i = 0; i < idOrder.Length; i++){

						//Attempt to get the appropriete NewsItem
						global::Common.NewsItem newsItem = newsItemCollection.GetNewsItemByID (System.Convert.ToInt32(idOrder [i]));
						
						//Check the current news item
						if(newsItem != null){
							
							//Check all conditions

							if(newsItem.HideIfJewellerPurchased && Common.Utils.HasJeweller){continue;}
							if(newsItem.HideIfAdsRemoved && !Common.Utils.ShowAds){continue;}
							if(non_event_setup && newsItem.LargeAd){continue;}
							if(!newsItem.IsValidVersion()){continue;}
							// The link is upper-cased before the lookup, so STORE or FEEDBACK
							// match in any letter case.
							if(newsItem.InGameLink != null && newsItem.InGameLink != string.Empty && System.Array.IndexOf(ValidInGameLinks.Split('|'), newsItem.InGameLink.ToUpper()) < 0){continue;}

							// If a large item comes before any small one, it takes the whole
							// screen and ends the search. Otherwise the first two small items fill
							// buttons 1 and 2, and the search stops after the second.
							if(newsItem.LargeAd){
								NewsButtonLarge.newsItem = newsItem;
								NewsButtonLarge.DoNotShow = false;
								
								NewsButton1.DoNotShow = true;
								NewsButton2.DoNotShow = true;

								break;
							}else if(!non_event_setup){
								NewsButton1.newsItem = newsItem;
								non_event_setup = true;
								
								NewsButtonLarge.DoNotShow = true;
								
								NewsButton1.DoNotShow = false;
								NewsButton2.DoNotShow = false;
							}else{
								NewsButton2.newsItem = newsItem;
								
								NewsButtonLarge.DoNotShow = true;
								
								NewsButton1.DoNotShow = false;
								NewsButton2.DoNotShow = false;
								
								break;
							}
						}
					}
				}catch(System.Exception e){
					Debug.Log(e.Message);
				}
			}
			
			//Check the notification
			bool announceNews = false;
			// announceNews is set by any shown Popup item. updatedNews is set by a shown non-Popup
			// item whose ID is not among the last displayed ones, and it turns on the alert
			// banner. For example, last displayed 12 and 5 with buttons showing 12 and 9 gives an
			// alert for 9.
			bool updatedNews = false;
			if(!NewsButtonLarge.DoNotShow){
				if(NewsButtonLarge.newsItem != null && NewsButtonLarge.newsItem.ID >= 0){
					if(NewsButtonLarge.newsItem.Popup){
						announceNews = true;
					}else if(Common.Utils.playerData.LastNewsItemDisplayed1 != NewsButtonLarge.newsItem.ID){
						updatedNews = true;
					}
				}
			}else{
				if(NewsButton1.newsItem != null && NewsButton1.newsItem.ID >= 0){
					if(NewsButton1.newsItem.Popup){
						announceNews = true;
					}else if((NewsButton1.newsItem.ID != Common.Utils.playerData.LastNewsItemDisplayed1) && (NewsButton1.newsItem.ID != Common.Utils.playerData.LastNewsItemDisplayed2)){
						updatedNews = true;
					}
				}
				if(NewsButton2.newsItem != null && NewsButton2.newsItem.ID >= 0){
					if(NewsButton2.newsItem.Popup){
						announceNews = true;
					}else if((NewsButton2.newsItem.ID != Common.Utils.playerData.LastNewsItemDisplayed1) && (NewsButton2.newsItem.ID != Common.Utils.playerData.LastNewsItemDisplayed2)){
						updatedNews = true;
					}
				}
			}
			
			TS_News.SetSprite (updatedNews ? "Menu_News_Banner_Alert" : "Menu_News_Banner");
			
			// The event is raised only when it has subscribers.
			if(NewsFinishedLoading != null){
				NewsFinishedLoading(announceNews && Common.Utils.playerData.AllowNewsPopup);
			}
		}
		
		/// <summary>
		/// Returns true when the back press was used to close the open popup, and false so the
		/// caller can handle it.
		/// </summary>
		public bool HandleBackButton(){
			if(PopupScript.IsActive()){
				Hide(true);
				return true;
			}
			return false;
		}
	}
}
