/*
 * Shows either a built-in default news graphic or a news image downloaded at runtime, with a
 * loading indicator in between. Show decides which of the three visuals is active and, when a real
 * item (ID zero or above) still needs fetching, starts the LoadNews coroutine. LoadNews downloads
 * a PNG, builds a sprite from it and places it where DefaultNews sits. Loaded and currentlyLoading
 * are shared by both methods: Show does nothing while a download is running, and each settled
 * outcome sets Loaded and raises NewsButtonFinishedLoading.
 */
using UnityEngine;
using System.Collections;
using Common;
using Dig.Common;

namespace Dig
{
    public class NewsButton : MonoBehaviour
    {
        public delegate void NewsButtonFinishedLoadingEventHandler();
        /// <summary>
        /// Raised when a Show call or download settles on the default, downloaded or fallback
        /// image; not raised when an existing downloaded sprite is simply reshown or when the
        /// button is hidden.
        /// </summary>
        public event NewsButtonFinishedLoadingEventHandler NewsButtonFinishedLoading;

        /// <summary>
        /// When true, Show deactivates the whole button instead of loading anything, and Loaded is
        /// left unchanged.
        /// </summary>
        public bool DoNotShow;

        /// <summary>
        /// Once true, Show(false) returns immediately; only Show(true) reloads.
        /// </summary>
        public bool Loaded = false;

        public NewsItem defaultNewsItem = null;
        /// <summary>
        /// A null item or one with a negative ID means there is nothing to download and the default
        /// graphic is used.
        /// </summary>
        public NewsItem newsItem = null;
        public GameObject LoadingImage;
        public GameObject DefaultNews;
        /// <summary>
        /// Sprite built from the downloaded texture; a new one replaces it on each successful
        /// download.
        /// </summary>
        private GameObject DownloadedNews;

        /// <summary>
        /// Prevents a second download from starting while LoadNews is still running; cleared when
        /// the coroutine ends.
        /// </summary>
        private bool currentlyLoading = false;

        void Start()
        {

        }

        void Update()
        {

        }

        public void Show(bool forceRefresh)
        {
            if (forceRefresh || Loaded == false)
            {
                if (currentlyLoading == false)
                {
                    if (DoNotShow == false)
                    {
                        gameObject.SetActive(true);

                        if (newsItem == null || newsItem.ID < 0)
                        {
                            LoadingImage.SetActive(false);
                            DefaultNews.SetActive(true);

                            if (DownloadedNews != null) { DownloadedNews.SetActive(false); }

                            Loaded = true;

                            if (NewsButtonFinishedLoading != null) { NewsButtonFinishedLoading(); }
                        }
                        else if (forceRefresh || DownloadedNews == null)
                        {
                            // A real item with no sprite yet, or a forced refresh: show the
                            // spinner and start the download, leaving the default hidden until
                            // LoadNews decides what to show.
                            LoadingImage.SetActive(true);
                            DefaultNews.SetActive(false);

                            if (currentlyLoading == false)
                            {
                                currentlyLoading = true;
                                StartCoroutine(LoadNews());
                            }
                        }
                        else
                        {
                            // Already downloaded and no refresh requested, so the existing sprite
                            // is reshown without fetching again.
                            LoadingImage.SetActive(false);
                            DefaultNews.SetActive(false);
                            DownloadedNews.SetActive(true);
                        }
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                }
            }
        }

        private IEnumerator LoadNews()
        {
            if (newsItem != null && newsItem.ID >= 0)
            {
                // On the 2x platform the image comes from a 2x/ folder, and both the sprite rect
                // and pixelsPerMeter are doubled below.
                bool show2x = tk2dSystem.CurrentPlatform == "2x";

                Debug.Log("Loading News Image: " + newsItem.BaseURL + (show2x ? "2x/" : "1x/") + newsItem.Filename + "_" + Utils.GetCurrentLanguageCode() + ".png");

                // Example: Filename "promo", language code "en", 1x platform gives BaseURL +
                // "1x/promo_en.png", so each language needs its own image file.
                WWW www = new WWW(newsItem.BaseURL + (show2x ? "2x/" : "1x/") + newsItem.Filename + "_" + Utils.GetCurrentLanguageCode() + ".png");
                yield return www;

                if (www.error == null)
                {
                    tk2dSpriteCollectionSize scs = new tk2dSpriteCollectionSize();
                    scs.pixelsPerMeter = (show2x ? 2 : 1);

                    // The rect is 430 wide, and 620 tall for a large ad or 300 otherwise; on 2x a
                    // large ad becomes 860 by 1240.
                    float xSize = 430 * (show2x ? 2 : 1);
                    float ySize = (newsItem.LargeAd ? 620 : 300) * (show2x ? 2 : 1);
                    if (DownloadedNews != null) { Destroy(DownloadedNews); }
                    DownloadedNews = tk2dSprite.CreateFromTexture<tk2dSprite>(www.texture, scs, new Rect(0, 0, xSize, ySize), new Vector2(0, 0));

                    // Takes DefaultNews's parent and local position at unit scale, so the
                    // downloaded image fills the same slot.
                    DownloadedNews.transform.parent = DefaultNews.transform.parent;
                    DownloadedNews.transform.localPosition = DefaultNews.transform.localPosition;
                    DownloadedNews.transform.localScale = new Vector3(1, 1, 1);

                    DownloadedNews.SetActive(true);

                    LoadingImage.SetActive(false);

                    Loaded = true;

                    if (NewsButtonFinishedLoading != null) { NewsButtonFinishedLoading(); }
                }
                else
                {
                    // Clearing newsItem makes later Show calls and GetNewsItem fall back to the
                    // default, so this URL is not requested again until a new item is assigned.
                    newsItem = null;
                    DefaultNews.SetActive(true);
                    LoadingImage.SetActive(false);

                    if (DownloadedNews != null) { DownloadedNews.SetActive(false); }

                    Loaded = true;

                    if (NewsButtonFinishedLoading != null) { NewsButtonFinishedLoading(); }

                    Debug.Log("Failed to load news image. " + www.error);
                }

                www.Dispose();
            }

            // Also reached when there was no valid item, so the loading guard is always released.
            currentlyLoading = false;
        }

        public NewsItem GetNewsItem()
        {
            // Uses the same null-or-negative-ID rule as Show to fall back to defaultNewsItem.
            return (newsItem == null || newsItem.ID < 0 ? defaultNewsItem : newsItem);
        }
    }
}
