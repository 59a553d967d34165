/*
 * Runs the victory pop-up. Show works out a star rating from the share of towers left, records the
 * win through the player save and, when animated, loads a set of countdown fields. Update drains
 * those fields one at a time. Its else-if chain lets only the first nonzero counter advance each
 * frame, so the reveal runs in a fixed order: the shield grows, a short pause, stars one to three,
 * the map, the relic, and then the diamond count animation.
 */
using UnityEngine;
using Dig.Common;

namespace Dig
{
	/// <summary>
	/// Used in Game to show the victory pop up
	/// </summary>
	public class VictoryScreen : MonoBehaviour
	{
		public PopupDialog PopupScript;
		public GameOverTip GameOverTip;
		public GameOverDiamonds GameOverDiamonds;

		public GameObject ShieldParent;

		public tk2dSprite Star1;
		public tk2dSprite Star2;
		public tk2dSprite Star3;
		
		public tk2dSprite Map;
		public GameObject MapBackground;

		public tk2dSprite Relic;
		public GameObject RelicBackground;
		
		public GameObject ReplayButton;
		
		public ParticleSystem Star1Effect;
		public ParticleSystem Star2Effect;
		public ParticleSystem Star3Effect;
		
		public ParticleSystem MapRelicEffect;
		
		public ParticleSystem Star1ConstantEffect;
		public ParticleSystem Star2ConstantEffect;
		public ParticleSystem Star3ConstantEffect;

		/// <summary>
		/// Each counter runs from 1 down to 0. It drives its stage's progress and also marks
		/// whether that stage is still pending, so a counter that Show leaves at 0 skips its stage
		/// entirely.
		/// </summary>
		private float shieldCounter = 0.0f;
		
		private float waitCounter = 0.0f;
		
		private float starCounter1 = 0.0f;
		private float starCounter2 = 0.0f;
		private float starCounter3 = 0.0f;
		
		private float mapCounter = 0.0f;

		private float relicCounter = 0.0f;
		
		/// <summary>
		/// Set by an animated Show and cleared once every counter has reached zero, which is the
		/// one place the diamond animation is started.
		/// </summary>
		private bool animateEnd = false;

		private void Awake()
		{

		}
		
		private void Start ()
		{
			// Closes the pop-up at once and turns the reward sprites off; Update turns each one on
			// as its stage begins.
			Hide(false);
			
			Star1.gameObject.SetActive(false);
			Star2.gameObject.SetActive(false);
			Star3.gameObject.SetActive(false);
			
			Map.gameObject.SetActive(false);

			Relic.gameObject.SetActive(false);
		}

		private void Update ()
		{
			if (animateEnd)
			{
				// Set to 0.5 s after the shield finishes, so the stars begin after a short pause.
				if (waitCounter > 0)
				{
					waitCounter -= Time.deltaTime;
				}
				else if (shieldCounter > 0)
				{
					// Draining at 1.5 per second, the shield grows over about 0.67 s, with Hermite
					// easing the scale from 0 to 1 as 1 - shieldCounter climbs. Setting exactly 1
					// on the last frame keeps the final scale from stopping slightly short.
					shieldCounter -= Time.deltaTime * 1.5f;
					if (shieldCounter <= 0)
					{
						ShieldParent.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
						waitCounter = 0.5f;
					}
					else
					{
						ShieldParent.transform.localScale = new Vector3(Mathfx.Hermite(0.0f, 1.0f, 1.0f - shieldCounter), Mathfx.Hermite(0.0f, 1.0f, 1.0f - shieldCounter), 1);
					}
				}
				else if (starCounter1 > 0)
				{
					// Each reward stage drains at 2 per second, so it lasts about 0.5 s; clamping
					// to 0 keeps the final scale and alpha exact and lets the next stage start.
					starCounter1 -= Time.deltaTime * 2;
					
					if (starCounter1 <= 0)
					{
						starCounter1 = 0;
					}
					else if (starCounter1 < 0.15f && (starCounter1 + Time.deltaTime * 2) >= 0.15f)
					{
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.LoadingClang);
					
						Star1Effect.gameObject.SetActive(true);
						Star1Effect.Play();
						   
						Star1ConstantEffect.gameObject.SetActive(true);
						Star1ConstantEffect.Play();
					}
					
					Star1.gameObject.SetActive(true);
					// Scale shrinks from about 1.67 (1 + 1/1.5) to 1 while alpha rises from 0 to
					// 1, so the star drops in and settles.
					Star1.transform.localScale = new Vector3(1.0f + starCounter1 / 1.5f, 1.0f + starCounter1 / 1.5f, 1.0f);
					Star1.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - starCounter1);
				}
				else if (starCounter2 > 0)
				{
					starCounter2 -= Time.deltaTime * 2;
					
					if (starCounter2 <= 0)
					{
						starCounter2 = 0;
					}
					else if (starCounter2 < 0.15f && (starCounter2 + Time.deltaTime * 2) >= 0.15f)
					{
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.LoadingClang);
					
						Star2Effect.gameObject.SetActive(true);
						Star2Effect.Play();
						
						Star2ConstantEffect.gameObject.SetActive(true);
						Star2ConstantEffect.Play();
					}
										
					Star2.gameObject.SetActive(true);
					Star2.transform.localScale = new Vector3(1.0f + starCounter2 / 1.5f, 1.0f + starCounter2 / 1.5f, 1.0f);
					Star2.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - starCounter2);
				}
				else if (starCounter3 > 0)
				{
					starCounter3 -= Time.deltaTime * 2;
				
					if (starCounter3 <= 0)
					{
						starCounter3 = 0;
					}
					else if (starCounter3 < 0.15f && (starCounter3 + Time.deltaTime * 2) >= 0.15f)
					{
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.LoadingClang);
					
						Star3Effect.gameObject.SetActive(true);
						Star3Effect.Play();
						
						Star3ConstantEffect.gameObject.SetActive(true);
						Star3ConstantEffect.Play();
					}
					
					Star3.gameObject.SetActive(true);
					Star3.transform.localScale = new Vector3(1.0f + starCounter3 / 1.5f, 1.0f + starCounter3 / 1.5f, 1.0f);
					Star3.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - starCounter3);
				}
				else if (mapCounter > 0)
				{
					// The map and relic stages use the same timing as the stars and share
					// MapRelicEffect.
					mapCounter -= Time.deltaTime * 2;
					
					if (mapCounter <= 0)
					{
						mapCounter = 0;
					}
					else if (mapCounter < 0.15f && (mapCounter + Time.deltaTime * 2) >= 0.15f)
					{
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.LoadingClang);
					
						MapRelicEffect.gameObject.SetActive(true);
						MapRelicEffect.Play();
					}
					
					Map.gameObject.SetActive(true);
					Map.transform.localScale = new Vector3(1.0f + mapCounter / 1.5f, 1.0f + mapCounter / 1.5f, 1.0f);
					Map.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - mapCounter);
				}
				else if (relicCounter > 0)
				{
					relicCounter -= Time.deltaTime * 2;
					
					if (relicCounter <= 0)
					{
						relicCounter = 0;
					}
					else if (relicCounter < 0.15f && (relicCounter + Time.deltaTime * 2) >= 0.15f)
					{
						Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.LoadingClang);
					
						MapRelicEffect.gameObject.SetActive(true);
						MapRelicEffect.Play();
					}
					
					Relic.gameObject.SetActive(true);
					Relic.transform.localScale = new Vector3(1.0f + relicCounter / 1.5f, 1.0f + relicCounter / 1.5f, 1.0f);
					Relic.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - relicCounter);
				}
				else
				{
					// Reached once every counter is zero. Clearing animateEnd keeps later frames
					// from starting the coroutine again.
					animateEnd = false;

					if (Utils.gameState.DiamondsMined > 0)
					{
						StartCoroutine(GameOverDiamonds.PlayDiamondAnimation(1.25f, Utils.gameState.DiamondsMined));
					}
				}
			}
		}

		/// <summary>
		/// Shows the pop up
		/// </summary>
		public void Show(bool animate)
		{
			PopupScript.Show(animate);

			int levelNumber = Utils.gameState.LevelDefinition.LevelNumber;
			int towerCount = Utils.gameState.TowersRemaining;
			int towerCountMax = Utils.gameState.TowersRemainingMax;
			
			// A ratio of exactly 1 gives three stars, at least 0.5 gives two, and anything else
			// gives one; for example, 3 of 4 towers left is 0.75, which gives two stars. If both
			// counts are 0 the ratio is NaN, every comparison fails and one star is given.
			double percentRemaining = ((double)towerCount / (double)towerCountMax);
			
			int numStarsFilled = 1;
			if (percentRemaining == 1)
				numStarsFilled = 3;
			else if (percentRemaining >= 0.5)
				numStarsFilled = 2;
					
			// The stored star count is read before SaveNormalModeVictory below, so it reflects
			// earlier results. The button shows for any level already starred, and for every level
			// other than 15, 30, 45 and 60 even on a first win.
			bool showReplayButton = Utils.playerSave.LevelData[levelNumber].Stars > 0 || (levelNumber != 15 && levelNumber != 30 && levelNumber != 45 && levelNumber != 60);
			ReplayButton.SetActive(showReplayButton);
			
			GameOverTip.ShowTip(numStarsFilled, showReplayButton);

			MapBackground.SetActive(!Utils.gameState.MapAlreadyCollected);
			RelicBackground.SetActive(Utils.gameState.RelicMode);

			// The save happens on every Show, before any animation has run.
			Utils.playerSave.SaveNormalModeVictory(levelNumber, numStarsFilled, Utils.gameState.MapCollected, Utils.gameState.RelicsCollected, Utils.gameState.RelicCount);
			Utils.Save ();
			
			if (animate)
			{
				// Scale 0 hides the shield until Update grows it. Star one always animates because
				// the rating is at least one. The other stars animate only if earned, the map only
				// if collected, and the relic only in relic mode with every relic collected.
				ShieldParent.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
			
				animateEnd = true;
				shieldCounter = 1.0f;
				waitCounter = 0.0f;
			
				starCounter1 = 1.0f;
				starCounter2 = numStarsFilled >= 2 ? 1.0f : 0.0f;
				starCounter3 = numStarsFilled >= 3 ? 1.0f : 0.0f;
			
				mapCounter = Utils.gameState.MapCollected ? 1.0f : 0.0f;
				
				relicCounter = Utils.gameState.RelicMode && Utils.gameState.RelicsCollected == Utils.gameState.RelicCount ? 1.0f : 0.0f;
				
				Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.LoadingWoosh);
			}
		}

		/// <summary>
		/// Hides the pop up
		/// </summary>
		public void Hide(bool animate)
		{
			PopupScript.Hide(animate);
		}
		
		public bool IsActive()
		{
			return PopupScript.IsActive();
		}
	}
}
