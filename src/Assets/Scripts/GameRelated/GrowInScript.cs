using UnityEngine;
using Dig.Common;

namespace Dig
{
	/// <summary>
	/// Grows an object in from nothing, or shrinks it away and hides it (enemies as they spawn, their shield)
	/// </summary>
	public class GrowInScript : MonoBehaviour
	{
		private bool animating;
		private bool growing;
		private float scale = 1f;
		private float speed = 4f;

		private void Update()
		{
			if (Utils.gameState.Paused || !animating)
			{
				return;
			}

			if (growing)
			{
				scale = Mathf.Min(1f, scale + Time.deltaTime * speed * Utils.gameState.SpeedModifier);
				SetScale();

				if (scale >= 1f)
				{
					animating = false;
				}
			}
			else
			{
				scale = Mathf.Max(0f, scale - Time.deltaTime * speed * Utils.gameState.SpeedModifier);
				SetScale();

				if (scale <= 0f)
				{
					animating = false;
					gameObject.SetActive(false);
				}
			}
		}

		public void GrowIn()
		{
			scale = 0f;
			growing = true;
			animating = true;
			SetScale();
			gameObject.SetActive(true);
		}

		public void ShrinkOut()
		{
			growing = false;
			animating = true;
		}

		private void SetScale()
		{
			transform.localScale = new Vector3(Mathfx.Hermite(0f, 1f, scale), Mathfx.Hermite(0f, 1f, scale), 1f);
		}
	}
}
