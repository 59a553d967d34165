/*
 * Test-mode screenshot tool: a key press pauses time, hides chosen UI objects, and then works
 * through five aspect ratios. For each ratio it shifts every tk2d camera anchor inward and waits
 * for the frame to finish rendering. It then crops that ratio out of a 720x1067 reference frame
 * and writes it as a PNG. Start records each anchor's base offset, which PositionAllOffsets adds
 * to and finally restores. With the language option, the whole pass repeats once per language in
 * the LanguageToggleScript cycle.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
	
namespace Dig
{
	public class CaptureScreenScript : MonoBehaviour
	{
		[SerializeField]
		private tk2dCameraAnchor[] anchors;
		[SerializeField]
		private LanguageToggleScript languageToggle;
		
		[SerializeField]
		private GameObject[] UIHideElements = new GameObject[0];
		/// <summary>
		/// Parallel to UIHideElements; holds each object's activeSelf from before a capture so the
		/// same state can be put back afterwards.
		/// </summary>
		private bool[] hideElementWasOn;
		[SerializeField]
		private GameObject[] UIAlwaysHideElements = new GameObject[0];
		private bool[] alwaysHideElementWasOn;
		/// <summary>
		/// Base AnchorOffsetPixels per anchor, read once in Start; every reposition is measured
		/// from these, so repeated captures never accumulate offsets.
		/// </summary>
		private Vector2[] offsets;

		private void Awake()
		{
			// Outside test mode the component removes itself, so none of its key handlers ever
			// run.
			if(!Dig.Common.Utils.TestMode)
				Destroy(this);	
		}
		
		private void Start()
		{
			offsets = new Vector2[anchors.Length];
			hideElementWasOn = new bool[UIHideElements.Length];
			alwaysHideElementWasOn = new bool[UIAlwaysHideElements.Length];

			for(int a = 0; a < anchors.Length; a++)
			{
				offsets[a] = anchors[a].AnchorOffsetPixels;
			}
		}
	
		// Update is called once per frame
		private void Update ()
		{
			if(Input.GetKeyDown(KeyCode.Q))
			{
				StartCoroutine(CaptureScreen(false));
			}
			else if(Input.GetKeyDown(KeyCode.W))
			{
				StartCoroutine(CaptureScreen(true));
			}
			else if(Input.GetKeyDown(KeyCode.E))
			{
				StartCoroutine(CaptureScreen(false, true));
			}
		}
		
		public IEnumerator CaptureScreen(bool hideUI, bool toggleLanguages = false)
		{
			// Ten passes match the ten languages ToggleLanguage cycles through, and the toggle
			// comes before each capture. Starting from any language in that ring, every language
			// is captured once, and the game ends on the language it started in.
			int loops = toggleLanguages && languageToggle != null ? 10 : 1;
			
			for(int l = 0; l < loops; l++)
			{
				if(toggleLanguages && languageToggle)
					languageToggle.ToggleLanguage();
				
				// Freezing time keeps gameplay still across the several frames the captures span;
				// each pass sets it back to 1 at its end.
				Time.timeScale = 0.0f;
				// Prefix made of a timestamp and the current language code; each image appends its
				// ratio suffix.
				string filename = String.Format("{0:yyyy-MM-dd_HHmmss_}{1}_", DateTime.Now, Dig.Common.Utils.GetCurrentLanguageCode());
				
				for(int i = 0; i < UIAlwaysHideElements.Length; i++)
				{
					alwaysHideElementWasOn[i] = UIAlwaysHideElements[i].activeSelf;
					UIAlwaysHideElements[i].SetActive(false);
				}

				if(hideUI)
				{
					for(int i = 0; i < UIHideElements.Length; i++)
					{
						hideElementWasOn[i] = UIHideElements[i].activeSelf;
						UIHideElements[i].SetActive(false);
					}
				}

				// 9x16 Screen Ratio
				PositionAllOffsets(60.0f, 0.0f);

				// ReadPixels copies from the current render target, so it must wait until the
				// frame with the new anchor offsets has finished rendering.
				yield return new WaitForEndOfFrame();

				SaveToDisk(600, 1067, filename + "9x16.png");

				// 3x5 Screen Ratio
				PositionAllOffsets(60.0f, 33.0f);

				yield return new WaitForEndOfFrame();

				SaveToDisk(600, 1000, filename + "3x5.png");
				
				// 10x16 Screen Ratio
				PositionAllOffsets(60.0f, 53.0f);

				yield return new WaitForEndOfFrame();

				SaveToDisk(600, 960, filename + "10x16.png");
				
				// 2x3 Screen Ratio
				PositionAllOffsets(40.0f, 53.0f);

				yield return new WaitForEndOfFrame();

				SaveToDisk(640, 960, filename + "2x3.png");
				
				// 3x4 Screen Ratio
				PositionAllOffsets(0.0f, 53.0f);

				yield return new WaitForEndOfFrame();

				SaveToDisk(720, 960, filename + "3x4.png");
				
				// Back to default offset
				PositionAllOffsets(0.0f, 0.0f);
				
				// Puts back the visibility saved before the pass, rather than forcing objects on.
				for(int i = 0; i < UIAlwaysHideElements.Length; i++)
				{
					UIAlwaysHideElements[i].SetActive(alwaysHideElementWasOn[i]);
				}
				
				if(hideUI)
				{
					for(int i = 0; i < UIHideElements.Length; i++)
					{
						UIHideElements[i].SetActive(hideElementWasOn[i]);
					}
				}

				Time.timeScale = 1.0f;
			}
		}
		
		private void PositionAllOffsets(float xOffset, float yOffset)
		{
			for(int a = 0; a < anchors.Length; a++)
			{
				PositionOffset(anchors[a], offsets[a], xOffset, yOffset);
			}
		}
		
		private void PositionOffset(tk2dCameraAnchor anchor, Vector2 baseOffset, float xOffset, float yOffset)
		{
			// Offsets are passed as inward distances, and the sign flips make them point toward
			// the screen centre: upper anchors move down and right anchors move left. Center
			// anchors get no horizontal shift. Any anchor point not listed, including LowerLeft,
			// takes both values as given.
			if(anchor.AnchorPoint == tk2dBaseSprite.Anchor.UpperLeft)
			{
				yOffset *= -1.0f;
			}
			else if(anchor.AnchorPoint == tk2dBaseSprite.Anchor.UpperRight)
			{
				xOffset *= -1.0f;
				yOffset *= -1.0f;
			}
			else if(anchor.AnchorPoint == tk2dBaseSprite.Anchor.LowerLeft)
			{
			}
			else if(anchor.AnchorPoint == tk2dBaseSprite.Anchor.LowerRight)
			{
				xOffset *= -1.0f;
			}
			else if(anchor.AnchorPoint == tk2dBaseSprite.Anchor.UpperCenter)
			{
				xOffset = 0.0f;
				yOffset *= -1.0f;
			}
			else if(anchor.AnchorPoint == tk2dBaseSprite.Anchor.LowerCenter)
			{
				xOffset = 0.0f;
			}

			anchor.AnchorOffsetPixels = baseOffset + new Vector2(xOffset, yOffset);
		}
		
		private void SaveToDisk(int x, int y, string fileName)
		{
			// The 2x platform renders at double size, so every pixel measure is doubled.
			float scale = tk2dSystem.CurrentPlatform == "1x" ? 1 : 2;
			Texture2D tex = new Texture2D(x * (int)scale, y * (int)scale, TextureFormat.RGB24, false);
		  	// The crop is centred in a 720x1067 frame, with integer division done before scaling.
		  	// For 600x1000 the origin is ((720-600)/2, (1067-1000)/2) = (60, 33), the same values
		  	// passed to PositionAllOffsets for that ratio, so anchored UI lands inside the crop.
		  	// At 2x it reads 1200x2000 pixels starting at (120, 66).
		  	tex.ReadPixels(new Rect((720 - x) / 2 * scale, (1067 - y) / 2 * scale, x * scale, y * scale), 0, 0);
			tex.Apply();
		
			byte[] bytes = tex.EncodeToPNG();
			// Only the encoded bytes are needed, so the texture is released straight away.
			Destroy(tex);

			// Written into the application data folder, using a backslash as separator.
			FileStream fs = File.Open(Application.dataPath + "\\" + fileName, FileMode.Create);
			BinaryWriter writer = new BinaryWriter(fs);
			writer.Write(bytes);
			fs.Close();
		}
	}
}
