/*
 * Startup scene script. Awake fixes portrait orientation and the frame rate and picks the tk2d
 * asset platform before anything else loads. Start then initialises ads and an analytics session,
 * logs the load, and moves on to the splash scene.
 */
using Dig.Common;
using UnityEngine;

public class LoaderScript : MonoBehaviour
{
	public LoaderScript()
	{
	}

	private void Awake()
	{
		Screen.orientation = ScreenOrientation.Portrait;
		Application.targetFrameRate = Dig.Common.Utils.TargetFramerate;

		if(Utils.TestMode && Utils.TestMode_ScreenshotMode)
		{
			if(Utils.TestMode_ScreenshotMode1x)
			{
				tk2dSystem.CurrentPlatform = "1x";
			}
			else
			{
				tk2dSystem.CurrentPlatform = "2x";
			}
		}
		else
		{
			// 1x is chosen if the longer screen side is at most 1280 pixels, memory is at most
			// 1024 MB, or the device model matches; for example, a 1080x1920 device with 2048 MB
			// and no model match gets 2x.
			if(Mathf.Max(Screen.height, Screen.width) <= 1280 || SystemInfo.systemMemorySize <= 1024 || PhoneModel1xOnly())
			{
				tk2dSystem.CurrentPlatform = "1x";
			}
			else
			{
				tk2dSystem.CurrentPlatform = "2x";
			}
		}
	}
	
	private bool PhoneModel1xOnly()
	{
		// Matching uses the uppercased model string, so differences in letter case in the reported
		// name don't matter.
		if(SystemInfo.deviceModel.ToUpper().Contains("GALAXY S5") || SystemInfo.deviceModel.ToUpper().Contains("SM-G900"))
		{
			return true;
		}
		else if(SystemInfo.deviceModel.ToUpper().Contains("GALAXY S4"))
		{
			return true;
		}

		return false;
	}
	
	private void Start ()
	{
		Utils.InitializeIncentivisedAds();
		Utils.StartFlurrySession();
		Utils.LogGameLoad();

		Application.LoadLevel("SplashScene");
	}
	
	private void Update ()
	{
	}
}
