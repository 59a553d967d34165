// Stand-in for Prime31's AdMob Android plug-in: a banner ad is never received, so the game shows its own house ad.
using System;

namespace Prime31
{
	public enum AdMobAndroidAd
	{
		smartBanner
	}

	public enum AdMobAdPlacement
	{
		BottomCenter
	}

	public static class AdMobAndroidManager
	{
		public static Action receivedAdEvent;
		public static Action<string> failedToReceiveAdEvent;
	}

	public static class AdMobAndroid
	{
		public static void createBanner(string adUnitId, AdMobAndroidAd type, AdMobAdPlacement placement)
		{
			FailToReceiveAd();
		}

		public static void destroyBanner()
		{
		}

		public static void refreshAd()
		{
			FailToReceiveAd();
		}

		public static void hideBanner(bool shouldHide)
		{
		}

		static void FailToReceiveAd()
		{
			if (AdMobAndroidManager.failedToReceiveAdEvent != null)
			{
				AdMobAndroidManager.failedToReceiveAdEvent("no ad network");
			}
		}
	}
}
