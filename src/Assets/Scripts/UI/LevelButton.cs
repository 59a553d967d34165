/*
 * Level-select button that shows a level's lock state, stars, map and relic, and can reveal newly
 * earned ones one after another. PrepToAnimateLevelData compares old and new LevelData, sets a
 * flag per newly earned item and draws the old state. StartAnimation then starts a delay, and
 * Update works through the flags in a fixed order, fading in each sprite and finally highlighting
 * the shield. SetLevelData instead draws a state at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dig
{
	public class LevelButton : MonoBehaviour
	{
		public GameObject Prefab_GetStarEffect;
		public GameObject Prefab_ShieldEffect;

		public tk2dSprite ShieldSprite;
		public TMPro.TextMeshPro LevelNumber;

		public tk2dSprite StarSprite1;
		public tk2dSprite StarSprite2;
		public tk2dSprite StarSprite3;
		public tk2dSprite MapSprite;
		public tk2dSprite RelicSprite;

		public tk2dSprite BackSprite;
		public tk2dSprite ShimmerShield;

		/// <summary>
		/// Holds the newest data given, even while the old state is still drawn during an
		/// animation.
		/// </summary>
		public Dig.Common.LevelData LevelData = new Dig.Common.LevelData();

		/// <summary>
		/// Set by PrepToAnimateLevelData when anything was newly earned; StartAnimation does
		/// nothing unless it is true.
		/// </summary>
		public bool WaitingToAnimate = false;

		private bool animate = false;
		private float counter = 0.0f;
		private float shimmerCounter = 0.0f;

		private bool animateStar1 = false;
		private bool animateStar2 = false;
		private bool animateStar3 = false;
		private bool animateMap = false;
		private bool animateRelic = false;
		private bool animateShield = false;

		/// <summary>
		/// Sprites currently fading in; each leaves the list once its alpha reaches 1.
		/// </summary>
		private List<tk2dSprite> animationList = new List<tk2dSprite>();

		// === MONOBEHAVIOUR FUNCTIONS ====================================================================================

		private void Awake()
		{
		}

		private void Start()
		{
			ShimmerShield.gameObject.SetActive(false);
		}

		private void Update()
		{
			// Animate!
			if(animate)
			{
				counter -= Time.deltaTime;

				// Each expiry reveals the next flagged item. Stars and map wait 0.5 s before the
				// next item, the relic 1.0 s, and the shield none. Example: going from 1 star to 3
				// stars with a new relic shows star 2 after the delay, star 3 at +0.5 s, the relic
				// at +1.0 s and the shield at +2.0 s.
				if(counter <= 0.0f)
				{
					if(animateStar1)
					{
						animateStar1 = false;
						counter = 0.5f;
						
						AddSpriteToAnimationList(StarSprite1);
					}
					else if(animateStar2)
					{
						animateStar2 = false;
						counter = 0.5f;
						
						AddSpriteToAnimationList(StarSprite2);
					}
					else if(animateStar3)
					{
						animateStar3 = false;
						counter = 0.5f;
						
						AddSpriteToAnimationList(StarSprite3);
					}
					else if(animateMap)
					{
						animateMap = false;
						counter = 0.5f;
						
						AddSpriteToAnimationList(MapSprite);
					}
					else if(animateRelic)
					{
						animateRelic = false;
						counter = 1.0f;
						
						AddSpriteToAnimationList(RelicSprite);
					}
					else if(animateShield)
					{
						animateShield = false;
						
						BackSprite.SetSprite("Menu_LS_Shield_Highlight");

						shimmerCounter = 1.0f;
						
						ShimmerShield.gameObject.SetActive(true);
						
						ShowShieldEffect(ShimmerShield.transform);
						
						// Play Sound
						Dig.Common.Utils.gameAudioManager.PlayMenuSound(Dig.Common.GameAudioManager.MenuSoundEffect.LevelButtonShield);
					}

					// The shield branch, or having no flags left, leaves counter at or below zero,
					// which ends the sequence.
					if(counter <= 0.0f)
					{
						animate = false;
					}
				}
			}
			
			// Shimmer Shield
			if(ShimmerShield.gameObject.activeSelf)
			{
				// shimmerCounter starts at 1, so dividing by 3 fades the alpha to 0 over 3
				// seconds.
				shimmerCounter -= Time.deltaTime / 3.0f; // 3 seconds

				if(shimmerCounter <= 0.0f)
				{
					ShimmerShield.gameObject.SetActive(false);
				}
				else
				{
					ShimmerShield.color = new Color(1.0f, 1.0f, 1.0f, shimmerCounter);
				}
			}
			
			if(animationList.Count > 0)
			{
				Color color = Color.white;

				// Iterates backwards so RemoveAt doesn't skip the element after a removed one.
				for(int i = animationList.Count - 1; i >= 0; i--)
				{
					color = animationList[i].color;
					// Alpha rises by 2 per second, so each fade-in takes 0.5 s.
					color.a += Time.deltaTime * 2.0f;
					
					if(color.a >= 1.0f)
					{
						animationList[i].color = Color.white;
						animationList[i].scale = new Vector3(1.0f, 1.0f, 1.0f);
						
						ShowGetStarEffect(animationList[i].transform);

						// Play Sound
						Dig.Common.Utils.gameAudioManager.PlayMenuSound(Dig.Common.GameAudioManager.MenuSoundEffect.LoadingClang);

						animationList.RemoveAt(i);
					}
					else
					{
						animationList[i].color = color;

						// Scale shrinks from 2 to 1 as alpha rises; at alpha 0.25 the scale is
						// 1.75.
						animationList[i].scale = new Vector3(1.0f + (1.0f - color.a), 1.0f + (1.0f - color.a), 1.0f);
					}
				}
			}
		}

		// === GENERAL FUNCTIONS ==========================================================================================

		public void SetLevelData(Dig.Common.LevelData data)
		{
			LevelData = data;

			Refresh(data);
		}
		
		private void ShowGetStarEffect(Transform parent)
		{
			ParticleSystem ps = GameObject.Instantiate(Prefab_GetStarEffect).GetComponent<ParticleSystem>();
			
			ps.transform.parent = parent;
			ps.transform.localPosition = new Vector3(0.0f, 0.0f, 0.01f);
			
			ps.Play();
		}
		
		private void ShowShieldEffect(Transform parent)
		{
			ParticleSystem ps = GameObject.Instantiate(Prefab_ShieldEffect).GetComponent<ParticleSystem>();
			
			ps.transform.parent = parent;
			ps.transform.localPosition = new Vector3(0.0f, 0.0f, -0.01f);
			
			ps.Play();
		}
		
		private void Refresh(Dig.Common.LevelData data)
		{
			// Locked levels show the locked shield and hide the back plate and the number. The
			// back plate is highlighted only with a relic and at least 3 stars.
			ShieldSprite.SetSprite(data.Unlocked ? "Menu_LS_Shield" : "Menu_LS_Locked_2");
			
			BackSprite.gameObject.SetActive(data.Unlocked);
			BackSprite.SetSprite((data.Relic && data.Stars >= 3) ? "Menu_LS_Shield_Highlight" : "Menu_LS_Shield_Active");
			
			LevelNumber.gameObject.SetActive(data.Unlocked);
			LevelNumber.text = data.LevelNumber.ToString();
			
			StarSprite1.gameObject.SetActive(data.Stars >= 1);
			StarSprite2.gameObject.SetActive(data.Stars >= 2);
			StarSprite3.gameObject.SetActive(data.Stars >= 3);
			MapSprite.gameObject.SetActive(data.MapFound);
			RelicSprite.gameObject.SetActive(data.Relic);
		}
		
		private void AddSpriteToAnimationList(tk2dSprite sprite)
		{
			// Starts transparent at double size; Update fades it in and shrinks it back.
			sprite.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			sprite.scale = new Vector3(2.0f, 2.0f, 1.0f);

			animationList.Add(sprite);
			
			// Activated here because Refresh(oldData) hid any sprite the old data hadn't earned.
			sprite.gameObject.SetActive(true);
		}

		// === PREP ANIMATION FUNCTIONS ===================================================================================
		
		public void PrepToAnimateLevelData(Dig.Common.LevelData oldData, Dig.Common.LevelData newData)
		{
			LevelData = newData;

			if(oldData.Stars < 1 && LevelData.Stars >= 1)
			{
				animateStar1 = true;
			}
			
			if(oldData.Stars < 2 && LevelData.Stars >= 2)
			{
				animateStar2 = true;
			}
			
			if(oldData.Stars < 3 && LevelData.Stars >= 3)
			{
				animateStar3 = true;
			}
			
			if(!oldData.MapFound && LevelData.MapFound)
			{
				animateMap = true;
			}
			
			if(!oldData.Relic && LevelData.Relic)
			{
				animateRelic = true;
			}
			
			// The shield animates only when the level first reaches relic plus 3 stars.
			if(!(oldData.Relic && oldData.Stars >= 3))
			{
				if(LevelData.Relic && LevelData.Stars >= 3)
				{
					animateShield = true;
				}
				
			}

			if(animateStar1 || animateStar2 || animateStar3 || animateMap || animateRelic || animateShield)
			{
				WaitingToAnimate = true;
			}

			// Draws the old state so the new items can appear during the animation.
			Refresh(oldData);
		}

		public void StartAnimation(float delay)
		{
			if(WaitingToAnimate)
			{
				WaitingToAnimate = false;
				
				// Delay before the first reveal; later gaps come from Update.
				counter = delay;
				
				animate = true;
			}
		}
	}
}
