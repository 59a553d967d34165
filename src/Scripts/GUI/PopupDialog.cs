using System;
using UnityEngine;

namespace Dig
{
	/// <summary>
	/// Shows and hides a popup: it grows in from nothing and shrinks away, then is deactivated.
	/// Runs on unscaled time, as popups also open while the game is paused (timeScale 0).
	/// </summary>
	public class PopupDialog : MonoBehaviour
	{
		// Raised when a hide has finished (the popup is gone)
		public event EventHandler PopupClosed;

		// Raised when an animated show has finished
		public event EventHandler FinishedAnimating;

		private bool shown;
		private bool animating;
		private bool growing;
		private float scale = 1f;
		private float showDelay;
		private float growSpeed = 4f;
		private float shrinkSpeed = 6f;

		private void Update()
		{
			if (!animating)
			{
				return;
			}

			if (showDelay > 0)
			{
				showDelay -= Time.unscaledDeltaTime;
				return;
			}

			if (growing)
			{
				scale = Mathf.Min(1f, scale + Time.unscaledDeltaTime * growSpeed);
				UpdateScale();

				if (scale >= 1f)
				{
					animating = false;

					if (FinishedAnimating != null)
					{
						FinishedAnimating(this, EventArgs.Empty);
					}
				}
			}
			else
			{
				scale = Mathf.Max(0f, scale - Time.unscaledDeltaTime * shrinkSpeed);
				UpdateScale();

				if (scale <= 0f)
				{
					animating = false;
					gameObject.SetActive(false);

					if (PopupClosed != null)
					{
						PopupClosed(this, EventArgs.Empty);
					}
				}
			}
		}

		public void Show(bool animate)
		{
			Show(animate, 0f);
		}

		/// <summary>
		/// Shows the popup; an animated show waits delay seconds, then grows in.
		/// </summary>
		public void Show(bool animate, float delay)
		{
			// A hidden popup grows in from nothing; one that is shrinking grows back from where it is
			if (!shown && !animating)
			{
				scale = 0f;
			}

			shown = true;
			gameObject.SetActive(true);

			if (animate)
			{
				showDelay = delay;
				growing = true;
				animating = true;
			}
			else
			{
				scale = 1f;
				animating = false;
			}

			UpdateScale();
		}

		public void Hide(bool animate)
		{
			if (animate)
			{
				if (shown)
				{
					shown = false;
					showDelay = 0f;
					growing = false;
					animating = true;
				}
			}
			else
			{
				bool closing = shown || animating;

				shown = false;
				animating = false;
				scale = 0f;
				UpdateScale();
				gameObject.SetActive(false);

				if (closing && PopupClosed != null)
				{
					PopupClosed(this, EventArgs.Empty);
				}
			}
		}

		public bool IsActive()
		{
			return shown;
		}

		private void UpdateScale()
		{
			float s = Mathfx.Hermite(0f, 1f, scale);
			transform.localScale = new Vector3(s, s, 1f);
		}
	}
}
