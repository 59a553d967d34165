using UnityEngine;

namespace Dig
{
	/// <summary>
	/// Shakes the camera it sits on. It belongs on the camera under the scrolling camera controller:
	/// the shake is an offset added to and taken back from the camera's own local position, so scrolling is left alone.
	/// Runs on unscaled time, so a shake always settles, paused or not.
	/// </summary>
	public class CameraShake : MonoBehaviour
	{
		private float shakeCounter;
		private float shakeAmount;
		private float shakeTime = 0.4f;
		private float amountPerMultiplier = 3f;
		private Vector3 offset = Vector3.zero;

		private void Update()
		{
			if (shakeCounter <= 0f)
			{
				return;
			}

			shakeCounter -= Time.unscaledDeltaTime;

			if (shakeCounter <= 0f)
			{
				SetOffset(Vector3.zero);
			}
			else
			{
				// Dies away over the shake
				float amount = shakeAmount * (shakeCounter / shakeTime);
				SetOffset(new Vector3(Mathf.Sin(shakeCounter * 70f) * amount, Mathf.Cos(shakeCounter * 55f) * amount, 0f));
			}
		}

		public void Shake(float multiplier)
		{
			shakeAmount = multiplier * amountPerMultiplier;
			shakeCounter = shakeTime;
		}

		private void SetOffset(Vector3 newOffset)
		{
			transform.localPosition += newOffset - offset;
			offset = newOffset;
		}
	}
}
