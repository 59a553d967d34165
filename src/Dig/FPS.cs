using UnityEngine;

namespace Dig
{
	/// <summary>
	/// Measures the frame rate over each half second of real time, for analytics
	/// </summary>
	public class FPS : MonoBehaviour
	{
		private float updateInterval = 0.5f;
		private float timeCounter;
		private int frameCounter;
		private float fps;

		private void Update()
		{
			// Uses unscaled time so the reading stays correct while timeScale is 0 or changed.
			timeCounter += Time.unscaledDeltaTime;
			frameCounter++;

			if (timeCounter >= updateInterval)
			{
				// For example, 28 frames counted over 0.5 s gives 56.
				fps = frameCounter / timeCounter;
				timeCounter = 0f;
				frameCounter = 0;
			}
		}

		public string GetFPS()
		{
			return Mathf.RoundToInt(fps).ToString();
		}

		/// <summary>
		/// The frame rate in steps of 15 (0, 15, 30, 45, 60 ...)
		/// </summary>
		public string GetFPSToNearest15()
		{
			// For example, 52 fps: 52 / 15 = 3.47, which rounds to 3 and reports "45".
			return (Mathf.RoundToInt(fps / 15f) * 15).ToString();
		}
	}
}
