using UnityEngine;

namespace Dig
{
	/// <summary>
	/// Grows an object in from nothing, or shrinks it away and hides it (enemies as they spawn, their shield, the portal)
	/// </summary>
	public class GrowInScript : ScaleScript
	{
		private const float duration = 0.25f;

		public void GrowIn()
		{
			ScaleIn(0f, 1f, duration);
			gameObject.SetActive(true);
		}

		public void ShrinkOut()
		{
			ScaleOut(transform.localScale.x, 0f, duration, true);
		}
	}
}
