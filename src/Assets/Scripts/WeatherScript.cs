/*
 * Drives the in-game background for a chapter index. ChangeWeather switches the sky and layered
 * sprites to that index's variants, starts the index's particle effects and sets target castle and
 * cloud tints. For an animated change, the second sprite set and Sky2 take the old images and fade
 * out over the new ones. Meanwhile Update drains a shared counter that also blends the tints and
 * eases the grass and hills into place. Update scrolls two cloud groups on every frame, and the
 * castle sprite follows the selected-castle event.
 */
using UnityEngine;
using Dig.Common;

namespace Dig
{
	/// <summary>
	/// Attach to a weather parent object to handle overall weather effects in game
	/// </summary>
	public class WeatherScript : MonoBehaviour
	{
		public tk2dSprite[] SpriteList1;
		public tk2dSprite[] SpriteList2;
		
		public tk2dSlicedSprite Sky1;
		public tk2dSlicedSprite Sky2;
		
		public tk2dSprite CastleSprite;
		
		public tk2dSprite Grass1;
		public tk2dSprite Hills1;
		
		public tk2dSprite[] CloudSprites;
	
		public ParticleSystem Weather_Sunray;
		public ParticleSystem Weather_Ember;
		public ParticleSystem Weather_Rain;
		public ParticleSystem Weather_SummerLeaves;
		public ParticleSystem Weather_AutumnLeaves;
		public ParticleSystem Weather_Snow;
		public ParticleSystem Weather_SnowStorm;
		public ParticleSystem Weather_Moonray;
	
		public Transform CloudGroup1;
		public Transform CloudGroup2;
		
		public BackgroundStars backgroundStars;

		/// <summary>
		/// Only x is written each frame; y and z stay zero.
		/// </summary>
		private Vector3 CloudVector = Vector3.zero;
		
		private bool animate = false;
		
		private int currentIndex = 1;

		/// <summary>
		/// Runs from 1 to 0 and serves as both the alpha of the fading overlay and the weight of
		/// the start tints.
		/// </summary>
		private float counter = 1.0f;
		
		private Color alphaColor = Color.white;
		
		private Color castleTint_Start = Color.white;
		private Color castleTint_End = Color.white;
		
		private Color cloudTint_Start = Color.white;
		private Color cloudTint_End = Color.white;

		private void Awake ()
		{
			// Removed again in OnDestroy so a destroyed object's handler does not stay on the
			// event. Removing with a new delegate works because delegates compare by target and
			// method.
			Utils.SelectedCastleChanged += new System.EventHandler(Utils_SelectedCastleChanged);
		}
		
		private void OnDestroy ()
		{
			Utils.SelectedCastleChanged -= new System.EventHandler(Utils_SelectedCastleChanged);
		}
		
		private void Start ()
		{
			Weather_Sunray.gameObject.SetActive(false);
			Weather_Ember.gameObject.SetActive(false);
			Weather_Rain.gameObject.SetActive(false);
			Weather_SummerLeaves.gameObject.SetActive(false);
			Weather_AutumnLeaves.gameObject.SetActive(false);
			Weather_Snow.gameObject.SetActive(false);
			Weather_SnowStorm.gameObject.SetActive(false);
			Weather_Moonray.gameObject.SetActive(false);
				
			UpdateCastleSprite();
		}
		
		private void Update ()
		{
			if (animate)
			{
				// At 1.75 per second the fade takes about 0.57 s.
				counter -= Time.deltaTime * 1.75f;

				UpdateAlphaAndTint();
			}
			
			// Clouds move right 5 units per second; a group that reaches x 800 jumps back 1600,
			// which keeps each group cycling over a 1600-unit span.
			CloudVector.x = Time.deltaTime * 5.0f;

			CloudGroup1.localPosition += CloudVector;
			CloudGroup2.localPosition += CloudVector;
			
			if (CloudGroup1.localPosition.x >= 800)
				CloudGroup1.localPosition += new Vector3(-1600, 0, 0);
				
			if (CloudGroup2.localPosition.x >= 800)
				CloudGroup2.localPosition += new Vector3(-1600, 0, 0);
		}

		public void ChangeWeather(bool animateChange, int index)
		{
			// Called first so the start tints are captured from the current sprite colours before
			// UpdateAlphaAndTint below changes them.
			ShowWeatherEffectAndSetTint(index);
		
			// When index is unchanged, animate keeps its old value. A repeat call during a running
			// fade therefore restarts it from 1, and otherwise the change snaps.
			if (currentIndex != index)
			{
				currentIndex = index;
				animate = animateChange;
			}

			if (animate)
			{
				counter = 1.0f;

				// The overlays copy the current sprite ids before SpriteList1 switches below, so
				// they show the old images fading over the new ones. SpriteList2 needs at least as
				// many entries as SpriteList1.
				for (int i = 0; i < SpriteList1.Length; i++)
				{
					SpriteList2[i].spriteId = SpriteList1[i].spriteId;
					SpriteList2[i].gameObject.SetActive(true);
				}
				
				Sky2.spriteId = Sky1.spriteId;
				Sky2.gameObject.SetActive(true);
			}
			else
			{
				// A counter of 0 makes UpdateAlphaAndTint hide the overlays and apply the end
				// tints at once.
				counter = 0;
			}
			
			UpdateAlphaAndTint();
			
			Sky1.SetSprite("Background_Sky-0" + index.ToString());

			for (int i = 0; i < SpriteList1.Length; i++)
			{
				// Drops the last character of the current sprite name and appends the index, so a
				// name ending in 2 becomes one ending in 4 for index 4. Only a single-character
				// suffix is replaced.
				SpriteList1[i].SetSprite(SpriteList1[i].GetCurrentSpriteDef().name.Substring(0, SpriteList1[i].GetCurrentSpriteDef().name.Length - 1) + index.ToString());
			}
		}
		
		private void ShowWeatherEffectAndSetTint(int index)
		{
			// Weather
			Weather_Sunray.Stop();
			Weather_Ember.Stop();
			Weather_Rain.Stop();
			Weather_SummerLeaves.Stop();
			Weather_AutumnLeaves.Stop();
			Weather_Snow.Stop();
			Weather_SnowStorm.Stop();
			Weather_Moonray.Stop();

			// Tint
			castleTint_Start = CastleSprite.color;
			castleTint_End = Utils.GetChapterTint(index, true);

			cloudTint_Start = CloudSprites[0].color;
			cloudTint_End = Utils.GetCloudTint(index);

			// Indices 0 to 5 each play their own effects; any other index plays none and leaves
			// the background stars unchanged.
			switch (index)
			{
			case 0:
				PlayEffect(Weather_Ember);
				
				backgroundStars.FadeOut();
				break;
			case 1:
				PlayEffect(Weather_Sunray);
				PlayEffect(Weather_SummerLeaves);
				
				backgroundStars.FadeOut();
				break;
			case 2:
				PlayEffect(Weather_AutumnLeaves);
				
				backgroundStars.FadeOut();
				break;
			case 3:
				PlayEffect(Weather_Snow);
				
				backgroundStars.FadeOut();
				break;
			case 4:
				PlayEffect(Weather_SnowStorm);
				PlayEffect(Weather_Rain);
				
				backgroundStars.FadeOut();
				break;
			case 5:
				PlayEffect(Weather_Moonray);
				
				backgroundStars.FadeIn();
				break;
			}
		}
		
		private void PlayEffect (ParticleSystem ps)
		{
			if (!ps.gameObject.activeSelf)
			{
				ps.gameObject.SetActive(true);
			}
			
			ps.Play();
		}
		
		private void UpdateAlphaAndTint ()
		{
			if (counter > 0)
			{
				alphaColor.a = counter;
				Sky2.color = alphaColor;
				
				for (int i = 0; i < SpriteList1.Length; i++)
				{
					SpriteList2[i].color = alphaColor;
				}
				
				// At counter 1 the weight is about 0.67, so each layer starts several units below
				// its rest height and eases up to -615 and -256 as the fade ends.
				Grass1.transform.localPosition = new Vector3(0, Mathfx.Hermite(-615, -622, counter / 1.5f), -1);
				Hills1.transform.localPosition = new Vector3(0, Mathfx.Hermite(-256, -263, counter / 1.5f), 0.1f);
			}
			else
			{
				Sky2.gameObject.SetActive(false);

				Grass1.transform.localPosition = new Vector3(0, -615, -1);
				Hills1.transform.localPosition = new Vector3(0, -256, 0.1f);
				
				for (int i = 0; i < SpriteList1.Length; i++)
				{
					SpriteList2[i].gameObject.SetActive(false);
				}
		
				animate = false;
			}
			
			// Color.Lerp clamps its weight, so a counter below 0 still yields the end tint, and a
			// counter of 1 keeps the start tint.
			CastleSprite.color = Color.Lerp(castleTint_End, castleTint_Start, counter);

			Color cloudTint = Color.Lerp(cloudTint_End, cloudTint_Start, counter);
			for (int i = 0; i < CloudSprites.Length; i++)
			{
				CloudSprites[i].color = cloudTint;
			}
		}
		
		private void Utils_SelectedCastleChanged (object sender, System.EventArgs e)
		{
			UpdateCastleSprite();
		}
		
		private void UpdateCastleSprite ()
		{
			// Uses the same suffix swap as ChangeWeather, with the selected castle number as the
			// suffix.
			CastleSprite.SetSprite(CastleSprite.GetCurrentSpriteDef().name.Substring(0, CastleSprite.GetCurrentSpriteDef().name.Length - 1) + Utils.GetSelectedCastle().ToString());
		}
	}
}
