/*
 * Runs a one-shot fade: Fade applies the start colour at once, and Update lerps toward the end
 * colour on game time, frozen while paused. It then sets the exact end colour and optionally hides
 * the object, while Hide stops the fade midway.
 */
using UnityEngine;
using Dig.Common;

namespace Dig
{
	/// <summary>
	/// Tints every sprite under it from one colour to another over game time (the frozen-screen overlay)
	/// </summary>
	public class FadeAllChildrenScript : MonoBehaviour
	{
		private Color fromColor;
		private Color toColor;
		private float fadeTime;
		private float counter;
		private bool fading;
		private bool hideOnComplete;

		private void Update()
		{
			if (Utils.gameState.Paused || !fading)
			{
				return;
			}

			// Speed mode doubles each step, so a 2-second fade ends after 1 real second.
			counter += Time.deltaTime * Utils.gameState.SpeedModifier;

			// A zero fade time completes on the first unpaused frame, before any division by it.
			if (counter >= fadeTime)
			{
				fading = false;
				SetColor(toColor);

				if (hideOnComplete)
				{
					gameObject.SetActive(false);
				}
			}
			else
			{
				SetColor(Color.Lerp(fromColor, toColor, counter / fadeTime));
			}
		}

		public void Fade(Color from, Color to, float time, bool hideOnComplete)
		{
			fromColor = from;
			toColor = to;
			fadeTime = time;
			counter = 0f;
			fading = true;
			this.hideOnComplete = hideOnComplete;

			gameObject.SetActive(true);
			SetColor(from);
		}

		public void Hide()
		{
			fading = false;
			gameObject.SetActive(false);
		}

		private void SetColor(Color color)
		{
			foreach (tk2dBaseSprite sprite in GetComponentsInChildren<tk2dBaseSprite>(true))
			{
				sprite.color = color;
			}
		}
	}
}
