/*
 * Loading curtain made of a Top and a Bottom panel that slide together to cover the screen (Show)
 * or apart to reveal it (Hide). Update drives both directions with its own clock from
 * realtimeSinceStartup, so it keeps running while timeScale is 0. Timing is an optional wait, then
 * a one-second slide; after closing, a further 1.25 s passes before persistent objects are reset
 * and LoadingFinishedAnimating is raised. Show also positions the tip label and, when animated,
 * picks the next tip from the player's save.
 */
using UnityEngine;

namespace Dig
{
	public class LoadingScreen : MonoBehaviour
	{
		[SerializeField]
		private GameObject Top;
		
		[SerializeField]
		private GameObject Bottom;

		[SerializeField]
		private GameObject BlockingLayer;
		
		[SerializeField]
		private ParticleSystem DustEffect;
		
		[SerializeField]
		private Transform LoadingLabel;
		
		[SerializeField]
		private TMPro.TextMeshPro TipLabel;
		
		[SerializeField]
		private GameObject BetaLabel;
		
		private bool animating = false;

		private float waitCounter = 0.0f;
		private float counter = 0.0f;
		private float raiseEventCounter = 0.0f;
		/// <summary>
		/// Frame time taken from realtimeSinceStartup instead of Time.deltaTime, so it is
		/// unaffected by timeScale.
		/// </summary>
		private float deltaTime = 0.0f;
		private float lastUpdateTime = 0.0f;

		private bool opening = true;

		private Vector3 position = Vector3.zero;
		/// <summary>
		/// Panel travel distance; stays 770 until Start replaces it based on the screen ratio.
		/// </summary>
		private float offScreenPosition = 770.0f;

		public delegate void LoadingFinishedAnimatingEvenHandler();
		/// <summary>
		/// Raised only after an animated Show finishes closing; an opening ends without reaching
		/// it.
		/// </summary>
		public event LoadingFinishedAnimatingEvenHandler LoadingFinishedAnimating;
		
		// === MONOBEHAVIOUR FUNCTIONS ====================================================================================

		private void Awake()
		{
			gameObject.transform.localPosition = new Vector3(0, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
		}
		
		private void Start()
		{
			BetaLabel.SetActive(Dig.Common.Utils.BetaMode);

			// Taller screens need a longer travel: ratio 1.5 gives 620, 2.0 gives 695 and 2.2
			// gives 790.
			if(Dig.Common.Utils.ScreenRatio < 1.8)
			{
				offScreenPosition = 620.0f;
			}
			else if(Dig.Common.Utils.ScreenRatio < 2.1)
			{
				offScreenPosition = 695.0f;
			}
			else
			{
				offScreenPosition = 790.0f;
			}
		}

		private void Update()
		{
			// Hide and Show reset lastUpdateTime when they start an animation, so the first step
			// doesn't include time from inactive frames.
			deltaTime = (Time.realtimeSinceStartup - lastUpdateTime);
			lastUpdateTime = Time.realtimeSinceStartup;

			if(animating)
			{
				if(waitCounter > 0.0f)
				{
					waitCounter -= deltaTime;
					
					// The woosh plays once, on the frame the pre-open wait runs out.
					if(waitCounter <= 0.0f && opening)
					{
						// Play Sound
						if(Dig.Common.Utils.gameAudioManager != null)
						{
							Dig.Common.Utils.gameAudioManager.PlayMenuSound(Dig.Common.GameAudioManager.MenuSoundEffect.LoadingWoosh);
						}
					}
				}
				else if(counter < 1.0f)
				{
					counter += deltaTime;
					
					// Clamped so the panels land exactly on their end positions.
					if(counter >= 1.0f)
					{
						counter = 1.0f;

						if(opening)
						{
							animating = false;
						}
						else
						{
							raiseEventCounter = 1.25f;
						}
					}

					if(opening)
					{
						position.y = Mathfx.Hermite(0.0f, offScreenPosition, counter);
						
						Top.transform.localPosition = position;
						// Bottom mirrors Top through the origin.
						Bottom.transform.localPosition = -position;
					}
					else
					{
						position.y = Mathfx.Hermite(offScreenPosition, 0.0f, counter);
						
						Top.transform.localPosition = position;
						Bottom.transform.localPosition = -position;

						// True only on the frame counter crosses 0.95. The time restore, dust and
						// clang therefore happen once per close, near its end.
						if(counter - deltaTime < 0.95f && counter >= 0.95f)
						{
							Time.timeScale = 1.0f;

							DustEffect.gameObject.SetActive(true);
							DustEffect.Play();

							// Play Sound
							if(Dig.Common.Utils.gameAudioManager != null)
							{
								Dig.Common.Utils.gameAudioManager.PlayMenuSound(Dig.Common.GameAudioManager.MenuSoundEffect.LoadingClang);
							}
						}
					}
				}
				else if(raiseEventCounter > 0.0f)
				{
					raiseEventCounter -= deltaTime;
					
					if(raiseEventCounter <= 0.0f)
					{
						animating = false;
						
						if(!opening)
						{
							Dig.Common.Utils.ResetPersisentObjects();
						}

						if(LoadingFinishedAnimating != null)
						{
							LoadingFinishedAnimating();
						}
					}
				}
			}
		}

		// === GENERAL FUNCTIONS ==========================================================================================

		public void Hide(bool animate)
		{
			BlockingLayer.SetActive(false);

			// Animate
			if(animate)
			{
				animating = true;
				opening = true;

				// Half-second pause before the panels start to part.
				waitCounter = 0.5f;
				
				counter = 0.0f;
				lastUpdateTime = Time.realtimeSinceStartup;
				raiseEventCounter = 0.0f;
				
				position = new Vector3(0.0f, 0.0f, 0.0f);
				Top.transform.localPosition = position;
				Bottom.transform.localPosition = -position;
				
				gameObject.SetActive(true);
			}
			// Don't Animate
			else
			{
				animating = false;

				raiseEventCounter = 0.0f;
				
				gameObject.SetActive(false);
			}
		}

		public void Show(bool animate)
		{
			BlockingLayer.SetActive(true);

			SetupTipAndLabels(animate);

			// Animate
			if(animate)
			{
				animating = true;
				opening = false;
				
				counter = 0.0f;
				lastUpdateTime = Time.realtimeSinceStartup;
				raiseEventCounter = 0.0f;

				// Starts from fully open so the panels close in from offscreen.
				position = new Vector3(0.0f, offScreenPosition, 0.0f);
				Top.transform.localPosition = position;
				Bottom.transform.localPosition = -position;

				gameObject.SetActive(true);

				// Play Sound
				if(Dig.Common.Utils.gameAudioManager != null)
				{
					Dig.Common.Utils.gameAudioManager.PlayMenuSound(Dig.Common.GameAudioManager.MenuSoundEffect.LoadingWoosh);
				}
			}
			// Don't Animate
			else
			{
				animating = false;

				raiseEventCounter = 0.0f;
				
				position = new Vector3(0.0f, 0.0f, 0.0f);
				Top.transform.localPosition = position;
				Bottom.transform.localPosition = -position;

				gameObject.SetActive(true);
			}
		}

		private void SetupTipAndLabels(bool loadNewTip)
		{
			// Centres the tip between y = -240 and the lower screen edge plus 60, less 90 when ads
			// show. For AdjustedScreenHeight 1136 without ads, ((568+60)-240)/2 = 194, so y =
			// -434; with ads, (388-90)/2 = 149, so y = -389.
			TipLabel.transform.localPosition = new Vector3
			(
				TipLabel.transform.localPosition.x, 
				-240.0f - ((Dig.Common.Utils.AdjustedScreenHeight / 2.0f + 60f) - 240.0f - ((Dig.Common.Utils.ShowAds) ? 90.0f : 0.0f)) / 2.0f,
				TipLabel.transform.localPosition.z
			);

			// A new tip is chosen only on animated shows.
			if(loadNewTip)
			{
				// The same level loaded three times in a row gets Tip_30. Clearing LastLevelPlayed
				// stops that tip from showing again on the next load.
				if(Dig.Common.Utils.ActiveLevelNumber != -1 &&
				   Dig.Common.Utils.ActiveLevelNumber == Dig.Common.Utils.playerSave.LastLevelPlayed &&
				   Dig.Common.Utils.ActiveLevelNumber == Dig.Common.Utils.playerSave.SecondLastLevelPlayed)
				{
					TipLabel.text = I2.Loc.LocalizationManager.GetTermTranslation("Tip/Tip_30");

					Dig.Common.Utils.playerSave.LastLevelPlayed = 0;
				}
				else if(Dig.Common.Utils.ActiveLevelNumber == 8)
				{
					TipLabel.text = I2.Loc.LocalizationManager.GetTermTranslation("Tip/Tip_08");
				}
				else
				{
					// Steps through tips 1 to NumberOfTipMessages and wraps back to 1 after the
					// last. ZeroPadInt with width 2 builds the key suffix, matching keys such as
					// Tip_08.
					Dig.Common.Utils.playerSave.LastTipMessage++;

					if(Dig.Common.Utils.playerSave.LastTipMessage > Dig.Common.Utils.NumberOfTipMessages)
					{
						Dig.Common.Utils.playerSave.LastTipMessage = 1;
					}

					TipLabel.text = I2.Loc.LocalizationManager.GetTermTranslation("Tip/Tip_" + Dig.Common.Utils.ZeroPadInt(Dig.Common.Utils.playerSave.LastTipMessage, 2));
				}

				Debug.Log("Loading: " + Dig.Common.Utils.ActiveLevelNumber + " | Last: " + Dig.Common.Utils.playerSave.LastLevelPlayed + " | 2nd Last: " + Dig.Common.Utils.playerSave.SecondLastLevelPlayed);
			}
		}
	}
}
