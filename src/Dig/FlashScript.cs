using UnityEngine;

namespace Dig
{
	/// <summary>
	/// A full-screen flash: the sprite it sits on shows at full strength and fades away, then hides
	/// (it hides at once if it starts shown). Runs on unscaled time, so a flash always finishes, paused or not.
	/// </summary>
	public class FlashScript : MonoBehaviour
	{
		private tk2dBaseSprite sprite;
		private float alpha;
		private float fadeSpeed = 2f;

		private void Awake()
		{
			sprite = GetComponent<tk2dBaseSprite>();
		}

		private void Update()
		{
			// With fadeSpeed 2 a flash lasts half a second of real time.
			alpha -= Time.unscaledDeltaTime * fadeSpeed;

			if (alpha <= 0f)
			{
				gameObject.SetActive(false);
			}
			else
			{
				sprite.color = new Color(1f, 1f, 1f, alpha);
			}
		}

		public void Activate()
		{
			// Each call restarts at full strength, so flashes triggered in quick succession do not
			// stack.
			alpha = 1f;
			gameObject.SetActive(true);
			sprite.color = new Color(1f, 1f, 1f, alpha);
		}
	}
}
