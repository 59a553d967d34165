using System;
using TMPro;
using UnityEngine;
using Dig.Common;

namespace Dig
{
	public class TitleScreen : MonoBehaviour
	{
		
		public event EventHandler TitleFinishedAnimation;
		
		public tk2dSprite SplashSprite;
		public tk2dSlicedSprite SplashSpriteTop;
		public tk2dSlicedSprite SplashSpriteBottom;
		public tk2dSprite CopyrightSprite;
		public tk2dSlicedSprite SplashBackgroundSprite;
		public tk2dSprite Logo;
		public tk2dSlicedSprite PlayButton;
		public TextMeshPro PlayButtonLabel;
		public tk2dSprite InfoSprite;
		public tk2dSprite SettingsSprite;
		public tk2dSprite FacebookSprite;
		public tk2dSprite TwitterSprite;
		public tk2dSprite NewsSprite;
		public TextMeshPro BetaLabel;
		public TextMeshPro BetaLabelOutline;
		/// <summary>
		/// Public completion flag, set together with the event at the end of the intro, or set
		/// directly when the intro is skipped.
		/// </summary>
		public bool TitleFinishedAnimating;

		private bool animate = false;
		/// <summary>
		/// Each element group waits out its counter in seconds, then moves its percent from 1
		/// toward 0: the background bar after 0.5 s, the splash after 3 s and the title after 3.5
		/// s.
		/// </summary>
		private float splashBackgroundFadeWaitCounter = 0.5f;
		private float splashBackgroundFadePercent = 1f;
		private float splashFadeWaitCounter = 3f;
		private float splashFadePercent = 1;		
		private float titleFadeWaitCounter = 3.5f;
		private float titleFadePercent = 1f;

		public bool Animating
		{
			get
			{
				return this.animate;
			}
		}
		
		// Use this for initialization
		private void Start()
		{
			gameObject.transform.localPosition = new Vector3(0, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
		}

		// Update is called once per frame
		private void Update()
		{
			// Is the title currently animating?
			if (animate == true)
			{
				// Splash background bar at the top
				if (this.splashBackgroundFadeWaitCounter >= 0)
				{
					this.splashBackgroundFadeWaitCounter -= Time.deltaTime;
				}
				else if (splashBackgroundFadePercent >= 0f)
				{
					// This fade lasts 1.5 seconds, so the bar is gone about 2 seconds after
					// Animate(true).
					splashBackgroundFadePercent -= Time.deltaTime / 1.5f;
					
					SplashBackgroundSprite.color = new Color(1f, 1f, 1f, splashBackgroundFadePercent);
				}
				
				// Splash (back-lit and background)
				if (this.splashFadeWaitCounter >= 0)
				{
					this.splashFadeWaitCounter -= Time.deltaTime;
				}
				else if (splashFadePercent >= 0f)
				{
					splashFadePercent -= Time.deltaTime / 1f;

					if (splashFadePercent <= 0)
					{
						SplashSprite.gameObject.SetActive(false);
	                }
					else
					{
						CopyrightSprite.color = new Color(1f, 1f, 1f, splashFadePercent - 0.1f);
						SplashSprite.color = new Color(1f, 1f, 1f, splashFadePercent);
						
						SplashSpriteTop.color = new Color(1f, 1f, 1f, splashFadePercent);
						SplashSpriteBottom.color = new Color(1f, 1f, 1f, splashFadePercent);
					}
				}

				// The title animates with a hesitation at the end
				if (titleFadeWaitCounter > 0) 
				{				
					titleFadeWaitCounter -= Time.deltaTime;
				}
				else if (titleFadePercent >= 0f)
				{
					// The fade is slow at first: 1 to 0.5 takes 1.5 s with a divisor of 3, 0.5 to
					// 0.25 takes 0.375 s with 1.5, and the last quarter takes 0.25 s, about 2.1 s
					// in all after the wait.
					titleFadePercent -= Time.deltaTime / (titleFadePercent > 0.5f ? 3 : titleFadePercent > 0.25f ? 1.5f : 1);
		
					// Alpha is 1 minus the percent, so these elements fade in while the splash
					// fades out.
					Logo.color = new Color(1f, 1f, 1f, 1f - titleFadePercent);
					
					PlayButton.color = new Color(1f, 1f, 1f, 1f - titleFadePercent);
					// Text labels keep their own RGB, and only their alpha changes.
					PlayButtonLabel.color = new Color(PlayButtonLabel.color.r, PlayButtonLabel.color.g, PlayButtonLabel.color.b, 1f - titleFadePercent);
					
					InfoSprite.color = new Color(1f, 1f, 1f, 1f - titleFadePercent);
					SettingsSprite.color = new Color(1f, 1f, 1f, 1f - titleFadePercent);
					FacebookSprite.color = new Color(1f, 1f, 1f, 1f - titleFadePercent);
					TwitterSprite.color = new Color(1f, 1f, 1f, 1f - titleFadePercent);
					NewsSprite.color = new Color(1f, 1f, 1f, 1f - titleFadePercent);
					BetaLabel.color = new Color(BetaLabel.color.r, BetaLabel.color.g, BetaLabel.color.b, 1f - titleFadePercent);
					BetaLabelOutline.color = new Color(BetaLabelOutline.color.r, BetaLabelOutline.color.g, BetaLabelOutline.color.b, 1f - titleFadePercent);
	                    
					// The objects are switched on at the first fade frame, when their alpha is
					// already near zero, so they appear from almost transparent.
					if (PlayButton.gameObject.activeSelf == false)
					{
						Logo.gameObject.SetActive(true);
						PlayButton.gameObject.SetActive(true);
						InfoSprite.gameObject.SetActive(true);
						SettingsSprite.gameObject.SetActive(true);
						FacebookSprite.gameObject.SetActive(true);
						TwitterSprite.gameObject.SetActive(true);
						NewsSprite.gameObject.SetActive(true);
						// The beta labels appear only when Utils.BetaMode is set.
						BetaLabel.gameObject.SetActive(Utils.BetaMode);
						BetaLabelOutline.gameObject.SetActive(Utils.BetaMode);
					}
				}

				// End of the animation - turn off the splashes
				if (titleFadePercent <= 0f && splashFadePercent <= 0 && splashBackgroundFadePercent <= 0f)
				{
					animate = false;
					TitleFinishedAnimating = true;

					if (TitleFinishedAnimation != null)
					{
						TitleFinishedAnimation(null, null);
					}
				}
			}
		}
		
		public void Animate(bool animateTitle)
		{
			// With true, every title element is made transparent and inactive before animating
			// starts, so Update can fade them in.
			if (animateTitle == true)
			{
				Logo.color = new Color(1f, 1f, 1f, 0);
				
				PlayButton.color = new Color(1f, 1f, 1f, 0);
				PlayButtonLabel.color = new Color(PlayButtonLabel.color.r, PlayButtonLabel.color.g, PlayButtonLabel.color.b, 0);
				
				InfoSprite.color = new Color(1f, 1f, 1f, 0);
				SettingsSprite.color = new Color(1f, 1f, 1f, 0);
				FacebookSprite.color = new Color(1f, 1f, 1f, 0);
				TwitterSprite.color = new Color(1f, 1f, 1f, 0);
				NewsSprite.color = new Color(1f, 1f, 1f, 0);
				BetaLabel.color = new Color(BetaLabel.color.r, BetaLabel.color.g, BetaLabel.color.b, 0);
				BetaLabelOutline.color = new Color(BetaLabelOutline.color.r, BetaLabelOutline.color.g, BetaLabelOutline.color.b, 0);
				
				Logo.gameObject.SetActive(false);
				PlayButton.gameObject.SetActive(false);
				InfoSprite.gameObject.SetActive(false);
				SettingsSprite.gameObject.SetActive(false);
				FacebookSprite.gameObject.SetActive(false);
				TwitterSprite.gameObject.SetActive(false);
				NewsSprite.gameObject.SetActive(false);
				BetaLabel.gameObject.SetActive(false);
				BetaLabelOutline.gameObject.SetActive(false);
				
				this.animate = true;
				this.TitleFinishedAnimating = false;
			}
			else
			{
				// The skip path does not raise TitleFinishedAnimation; only the
				// TitleFinishedAnimating flag reports completion.
				SplashSprite.gameObject.SetActive(false);
				TitleFinishedAnimating = true;
				BetaLabel.gameObject.SetActive(Utils.BetaMode);
				BetaLabelOutline.gameObject.SetActive(Utils.BetaMode);
			}
		}
	}
}
