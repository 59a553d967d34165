using UnityEngine;
using Dig.Common;

public class SplashScreen : MonoBehaviour
{

	/// <summary>
	/// Seconds until MenuScene loads. Start resets timeScale so deltaTime, and this countdown,
	/// advances.
	/// </summary>
	float waitCounter = 1f; // the length of our SplashScreen
	public tk2dCamera MainCamera;

	// Use this for initialization
	void Awake ()
	{
		Screen.orientation = ScreenOrientation.Portrait;
		
		MainCamera.ZoomFactor = Utils.ZoomFactor;		
		
		// Get rid of all the unused shaders, reduce memory usage
		Resources.UnloadUnusedAssets();
	}

	void Start()
	{
		Time.timeScale = 1f;
	}
	void Update()
	{

		waitCounter -= Time.deltaTime;
		if (waitCounter <= 0f)
		{

			Application.LoadLevel("MenuScene");
		}
	
	}
}
