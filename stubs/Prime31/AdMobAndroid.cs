// Stand-in for Prime31's AdMob Android plug-in: a banner ad is never received, so the game shows its own house ad.
using System;
using UnityEngine;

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
		// A banner asks again for an ad about once a minute of play time, from its creation until it is destroyed.
		const float RefreshSeconds = 60f;
		static bool bannerCreated;
		static float nextRequest;

		static AdMobAndroid()
		{
			Player.FrameStarted += RefreshBanner;
		}

		public static void createBanner(string adUnitId, AdMobAndroidAd type, AdMobAdPlacement placement)
		{
			bannerCreated = true;
			FailToReceiveAd();
		}

		public static void destroyBanner()
		{
			bannerCreated = false;
		}

		public static void refreshAd()
		{
			FailToReceiveAd();
		}

		public static void hideBanner(bool shouldHide)
		{
		}

		static void RefreshBanner()
		{
			if (bannerCreated && Time.realtimeSinceStartup >= nextRequest)
			{
				FailToReceiveAd();
			}
		}

		static void FailToReceiveAd()
		{
			nextRequest = Time.realtimeSinceStartup + RefreshSeconds;
			if (AdMobAndroidManager.failedToReceiveAdEvent != null)
			{
				AdMobAndroidManager.failedToReceiveAdEvent("no ad network");
			}
		}
	}
}
