/*
 * Fades a set of star sprites between fully transparent and the alpha each one started with. Start
 * records each sprite's starting alpha. FadeIn and FadeOut set a direction and reset a shared
 * counter, and Update moves the counter at 1.75 per second, so a fade takes about 0.57 seconds.
 */
using UnityEngine;
using I2.Loc;
using Dig.Common;

namespace Dig
{
	public class BackgroundStars : MonoBehaviour {
	
		[SerializeField]
		private tk2dSprite[] Stars;
		private float[] originalAlpha;
		
		private bool fadeIn = false;
		private bool fadeOut = false;
		
		private float counter = 0f;
		
		/// <summary>
		/// This flag tracks the target state, not the current alpha, so it flips as soon as a fade
		/// begins.
		/// </summary>
		private bool visible = true;
	
		void Start () {
			originalAlpha = new float[Stars.Length];
			
			for (int i = 0; i < Stars.Length; i++)
			{
				originalAlpha[i] = Stars[i].color.a;
			}
		}
		
		// Update is called once per frame
		void Update () {
			if (fadeIn)
			{
				counter += Time.deltaTime * 1.75f;
				if (counter >= 1f)
				{
					counter = 1f;
					fadeIn = false;
				}

				for (int i = 0; i < Stars.Length; i++)
				{
					// RGB is forced to white, so any tint set on a sprite is replaced during a
					// fade.
					Stars[i].color = new Color(1, 1, 1, Mathf.Lerp(0, originalAlpha[i], counter));
				}
			}
			else if (fadeOut)
			{
				counter += Time.deltaTime * 1.75f;
				if (counter >= 1f)
				{
					counter = 1f;
					fadeOut = false;
				}

				for (int i = 0; i < Stars.Length; i++)
				{
					Stars[i].color = new Color(1, 1, 1, Mathf.Lerp(originalAlpha[i], 0, counter));
				}
			}
		}
		
		public void FadeIn ()
		{
			// Asking again for the state already targeted is ignored; reversing partway through
			// restarts the counter at 0, so the alpha jumps to the start of the new fade.
			if (!visible)
			{
				fadeIn = true;
				fadeOut = false;
				counter = 0f;
				visible = true;
			}
		}
		
		public void FadeOut ()
		{
			if (visible)
			{
				fadeIn = false;
				fadeOut = true;
				counter = 0f;
				visible = false;
			}
		}
	}
}
