using UnityEngine;

namespace Dig
{
	/// <summary>
	/// Bounces an attention sprite (alerts, tutorial arrow, tower upgrade arrow, tick) up from where it rests.
	/// Runs on unscaled time, so it also bounces while the game is paused.
	/// </summary>
	public class BounceScript : MonoBehaviour
	{
		private bool playing = true;
		private float counter;
		private float offset;
		private float height = 10f;
		private float bouncesPerSecond = 2f;

		private void Update()
		{
			if (playing)
			{
				counter += Time.unscaledDeltaTime;
				SetOffset(Mathf.Abs(Mathf.Sin(counter * bouncesPerSecond * Mathf.PI)) * height);
			}
		}

		/// <summary>
		/// Puts the sprite back where it rests and starts the bounce again from there.
		/// </summary>
		public void ResetPosition()
		{
			counter = 0f;
			SetOffset(0f);
		}

		public void Activate()
		{
			ResetPosition();
			playing = true;
			gameObject.SetActive(true);
		}

		public void Deactivate()
		{
			gameObject.SetActive(false);
		}

		public bool IsActive()
		{
			return gameObject.activeSelf;
		}

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
			ResetPosition();
		}

		// The offset is kept apart from the position, so moving the sprite elsewhere keeps working
		private void SetOffset(float newOffset)
		{
			transform.localPosition += new Vector3(0f, newOffset - offset, 0f);
			offset = newOffset;
		}
	}
}
