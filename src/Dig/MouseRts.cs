/*
 * Turns vertical mouse or touch drags into camera-style vertical movement of this object, and adds
 * a decaying fling after a fast release plus eased scrolls to a target y. Update is the only input
 * path: each frame it either follows the drag, starts a fling from the last four velocity samples,
 * or advances an auto or fling scroll. All movement funnels through
 * UpdatePositionAndParallaxToDesiredPosition, which clamps y, shifts eight parallax layers and
 * passes y to the audio manager. ForcedAutoScroll blocks dragging until its scroll ends and raises
 * ForcedScrollFinished.
 */
using UnityEngine;
using Dig.Common;

namespace Dig
{
	public class MouseRts : MonoBehaviour
	{
		/// <summary>
		/// Offsets are computed before any AutoScroll call can use them; the static subscription is
		/// removed in OnDestroy so the event does not keep calling a destroyed instance.
		/// </summary>
		void Awake ()
		{	
			UpdateScreenOffsets();
			Utils.ShowAdsChanged += HandleShowAdsChanged;
		}
		
		void OnDestroy()
		{
			Utils.ShowAdsChanged -= HandleShowAdsChanged;
		}

		void HandleShowAdsChanged (bool showAds)
		{
			UpdateScreenOffsets();
		}
		
		void Start ()
		{
			// Converts screen pixels into native units, e.g. native height 480 on a 960-pixel
			// screen gives 0.5, so a 20-pixel drag moves 10 units.
			scrollToScreenSizeRatio = Utils.ScreenNativeHeight / Utils.ScreenHeight;
			// Replaces the 480 default, so AutoScroll calls made before Start use the default
			// half-height.
			autoScrollScreenOffset = Utils.AdjustedScreenHeight / 2f;
		}
		
		// Update is called once per frame
		void Update ()
		{
			// locked starts true, so nothing moves until another script clears it.
			if (!Utils.gameState.Paused && !locked) {
				// While a forced scroll runs, a held button falls through to the else branch, so
				// the forced scroll keeps advancing under the finger.
				if ((Input.GetMouseButton (0)) && !autoScrollLocked) {
					// Any drag cancels a running auto scroll or fling.
					autoScroll = false;
					slipperyScroll = false;
					//For this control/DigUp style, don't take mouse position, just take delta
					_translation = Vector3.zero;

					holdTime += Time.deltaTime;

					float newMousePositionY = Input.mousePosition.y;
		
					// previousYPosition is null only on the first held frame, so the four velocity
					// samples are cleared once per press.
					if (previousYPosition == null) {	//Mouse down first frame
						previousYPosition = Input.mousePosition.y;
						slipperyScrollPixelsPerSecond1 = 0;
						slipperyScrollPixelsPerSecond2 = 0;
						slipperyScrollPixelsPerSecond3 = 0;
						slipperyScrollPixelsPerSecond4 = 0;
					}
					
					else if (UserIsScrolling || holdTime > ScrollTimeThreshold || Mathf.Abs (previousYPosition.Value - newMousePositionY) > ScrollMoveThreshold) {
						
						// Shift the four-sample window so sample 4 is always the newest.
						slipperyScrollPixelsPerSecond1 = slipperyScrollPixelsPerSecond2;
						slipperyScrollPixelsPerSecond2 = slipperyScrollPixelsPerSecond3;
						slipperyScrollPixelsPerSecond3 = slipperyScrollPixelsPerSecond4;
						
						// Per-second velocity in native units, e.g. a 5-pixel move in a 1/60 s
						// frame at ratio 1 gives 300.
						slipperyScrollPixelsPerSecond4 = (Input.mousePosition.y - previousYPosition.Value) * (1 / Time.deltaTime) * scrollToScreenSizeRatio;
						
						// On a change of direction the older samples are zeroed, and that also
						// blocks the release check below until three further samples arrive.
						if ((slipperyScrollPixelsPerSecond4 > 0 && slipperyScrollPixelsPerSecond3 < 0) || (slipperyScrollPixelsPerSecond4 < 0 && slipperyScrollPixelsPerSecond3 > 0)) {
							slipperyScrollPixelsPerSecond1 = 0;
							slipperyScrollPixelsPerSecond2 = 0;
							slipperyScrollPixelsPerSecond3 = 0;
						}
						
						// The object moves opposite to the finger: dragging up by 20 pixels at
						// ratio 1 lowers y by 20.
						_translation += new Vector3 (0, (previousYPosition.Value - newMousePositionY) * scrollToScreenSizeRatio, 0);
						previousYPosition = newMousePositionY;
						
						UserIsScrolling = true;
					}
					
					_desiredPosition = transform.position + _translation;
					UpdatePositionAndParallaxToDesiredPosition ();
				}
		
				else {
					// Runs only on the first frame after release, while previousYPosition is still
					// set, and only when all four samples are non-zero.
					if (previousYPosition != null && slipperyScrollPixelsPerSecond1 != 0 && slipperyScrollPixelsPerSecond2 != 0 && slipperyScrollPixelsPerSecond3 != 0 && slipperyScrollPixelsPerSecond4 != 0) {
						slipperyScrollPositive = slipperyScrollPixelsPerSecond4 > 0;
						// The four samples are averaged, and the newest sample caps the result
						// when they share a sign. For example, 300, 400, 500 and 600 average to
						// 450; 600 is not below 450, so 450 stays.
						slipperyScrollPixelsPerSecond = (slipperyScrollPixelsPerSecond1 + slipperyScrollPixelsPerSecond2 + slipperyScrollPixelsPerSecond3 + slipperyScrollPixelsPerSecond4) / 4f;
						
						if (slipperyScrollPixelsPerSecond > 0 && slipperyScrollPixelsPerSecond4 > 0) {
							if (slipperyScrollPixelsPerSecond4 < slipperyScrollPixelsPerSecond) {
								slipperyScrollPixelsPerSecond = slipperyScrollPixelsPerSecond4;
							}
						}
						else if (slipperyScrollPixelsPerSecond < 0 && slipperyScrollPixelsPerSecond4 < 0) {
							if (slipperyScrollPixelsPerSecond4 > slipperyScrollPixelsPerSecond) {
								slipperyScrollPixelsPerSecond = slipperyScrollPixelsPerSecond4;
							}
						}
						else {
							// Average and newest sample disagree in sign, so no fling.
							slipperyScrollPixelsPerSecond = 0;
						}
						
						// Only speeds beyond ±200 start a fling, at 40% of their magnitude (450
						// gives 180). A press held over half a second uses speed 2, so the fling
						// lasts 0.5 s instead of 1/3 s.
						if (slipperyScrollPixelsPerSecond < -200 || slipperyScrollPixelsPerSecond > 200) {
							slipperyScrollPixelsPerSecond = Mathf.Abs(slipperyScrollPixelsPerSecond) * 0.4f;
							slipperyScroll = true;
							slipperyScrollCounter = 0;
							slipperyScrollSpeed = holdTime > 0.5f ? 2f : 3f;
						}

					}
					
					// Cleared every released frame, so the next press starts fresh.
					holdTime = 0f;
					previousYPosition = null;
					
					UserIsScrolling = false;
					
					if (autoScroll) {
						// speed acts as a duration in seconds: speed 2 reaches distance 1 after 2
						// seconds.
						autoScrollDistance += Time.deltaTime / autoScrollSpeed;

						_desiredPosition =  new Vector3(transform.position.x, Mathfx.Sinerp (autoScrollStartY, autoScrollEndY, autoScrollDistance), transform.position.z);
						UpdatePositionAndParallaxToDesiredPosition ();

						if (autoScrollDistance >= 1f) {
							autoScroll = false;
							
							// Only a forced scroll sets the lock, so only it raises
							// ForcedScrollFinished.
							if (autoScrollLocked) {
								autoScrollLocked = false;
								
								if (ForcedScrollFinished != null) {
									ForcedScrollFinished ();
								}
							}
						}
					}
					
					else if(slipperyScroll) {
						// Counter runs from 0 to 1; slipperyScrollSpeed sets how fast.
						slipperyScrollCounter += Time.deltaTime * slipperyScrollSpeed;
						if (slipperyScrollCounter >= 1f) {
							slipperyScroll = false;
						} 
						else {
							// Velocity eases from the fling speed toward 0 across the counter. A
							// positive finger velocity moves y down, matching the drag direction.
							slipperyScrollNewY = transform.position.y + (Mathfx.Hermite (slipperyScrollPixelsPerSecond, 0, slipperyScrollCounter) * (slipperyScrollPositive ? -1 : 1) * Time.deltaTime);						
							_desiredPosition = new Vector3 (transform.position.x, slipperyScrollNewY, transform.position.z);
							UpdatePositionAndParallaxToDesiredPosition ();
						}
					}
				}
					
			
			}
			else {
				// Pausing or locking cancels any fling and drag state, but a pending auto scroll
				// keeps its progress and resumes afterwards.
				slipperyScroll = false;
				holdTime = 0f;
				previousYPosition = null;
				UserIsScrolling = false;
			}
		}


		void UpdateScreenOffsets ()
		{

			//default: 240 == half screen height of 480.
			//default: 260 == minimum ingame scroll distance below stem (for help text of defense ingame)

			autoScrollScreenOffsetBottomAdjustment = 260 + ((Utils.ShowAds == true) ? Utils.AdHeight : 0);
		}






		void UpdatePositionAndParallaxToDesiredPosition ()
		{	
			//Clamp position between max and min
			if (_desiredPosition.y < MaxYPosition) {
				_desiredPosition.y = MaxYPosition;
			}
			else if (_desiredPosition.y > MinYPosition) {
				_desiredPosition.y = MinYPosition;
			}
				
			transform.position = _desiredPosition;
				
			//Parallax
			if (transform.position.y > -700) {
				Parallax1_GameObject.transform.localPosition = new Vector3 (Parallax1_GameObject.transform.localPosition.x, (_desiredPosition.y / Parallax1_Rate) + Parallax1_Offset, Parallax1_GameObject.transform.localPosition.z);
				Parallax2_GameObject.transform.localPosition = new Vector3 (Parallax2_GameObject.transform.localPosition.x, (_desiredPosition.y / Parallax2_Rate) + Parallax2_Offset, Parallax2_GameObject.transform.localPosition.z);
				Parallax3_GameObject.transform.localPosition = new Vector3 (Parallax3_GameObject.transform.localPosition.x, (_desiredPosition.y / Parallax3_Rate) + Parallax3_Offset, Parallax3_GameObject.transform.localPosition.z);
				Parallax4_GameObject.transform.localPosition = new Vector3 (Parallax4_GameObject.transform.localPosition.x, (_desiredPosition.y / Parallax4_Rate) + Parallax4_Offset, Parallax4_GameObject.transform.localPosition.z);
		
				//Nb. buttons move in front of castle and background Parallax, so don't move Button Parallax
				WallParallax1_GameObject.transform.localPosition = new Vector3 (WallParallax1_GameObject.transform.localPosition.x, (_desiredPosition.y / WallParallax1_Rate) + WallParallax1_Offset, WallParallax1_GameObject.transform.localPosition.z);
				WallParallax2_GameObject.transform.localPosition = new Vector3 (WallParallax2_GameObject.transform.localPosition.x, (_desiredPosition.y / WallParallax2_Rate) + WallParallax2_Offset, WallParallax2_GameObject.transform.localPosition.z);
				WallParallax3_GameObject.transform.localPosition = new Vector3 (WallParallax3_GameObject.transform.localPosition.x, (_desiredPosition.y / WallParallax3_Rate) + WallParallax3_Offset, WallParallax3_GameObject.transform.localPosition.z);
				WallParallax4_GameObject.transform.localPosition = new Vector3 (WallParallax4_GameObject.transform.localPosition.x, (_desiredPosition.y / WallParallax4_Rate) + WallParallax4_Offset, WallParallax4_GameObject.transform.localPosition.z);
			}
				
			Utils.gameAudioManager.AdjustEnvironmentEffect (transform.position.y);
		}
		
		
		
		/// <summary>
		/// Scrolls only when the target, with its margins, lies outside the view. Calls are ignored
		/// while a forced scroll runs.
		/// </summary>
		public void AutoScroll (float y, float speed)
		{
			if (!autoScrollLocked) {
				autoScrollStartY = transform.position.y;
					
				// Target above the view's top edge: e.g. start 0, half-height 240, y 100 gives
				// 0+240 < 340, so the end is 340-240 = 100.
				if (autoScrollStartY + autoScrollScreenOffset < y + autoScrollScreenOffsetTopAdjustment) {
					autoScrollEndY = y + autoScrollScreenOffsetTopAdjustment - autoScrollScreenOffset;
				}
				else if (autoScrollStartY - autoScrollScreenOffset > y - autoScrollScreenOffsetBottomAdjustment) {
					// Target below the view's bottom margin, so the scroll goes down until y minus
					// the bottom margin sits at the view's bottom edge.
					autoScrollEndY = y - autoScrollScreenOffsetBottomAdjustment + autoScrollScreenOffset;
				}
				else {
					// Already visible: any running auto scroll is left as it is.
					return;
				}
					
				autoScroll = true;
				autoScrollSpeed = speed;
				autoScrollDistance = 0f;
			}
		}
		
		/// <summary>
		/// Uses the given endpoints as they stand and sets the lock, so drags and AutoScroll are
		/// ignored until it completes.
		/// </summary>
		public void ForcedAutoScroll (float startY, float endY, float speed)
		{
			autoScrollStartY = startY;
			autoScrollEndY = endY;
			autoScrollLocked = true;
				
			autoScroll = true;
			autoScrollSpeed = speed;
			autoScrollDistance = 0f;
		}
		
		
		/// <summary>
		/// Still clamped and updates parallax, but leaves any running auto scroll or fling active.
		/// </summary>
		public void MoveToPositionInstant (float y)
		{
			_desiredPosition = transform.position;
			_desiredPosition.y = y;
			UpdatePositionAndParallaxToDesiredPosition ();
		}
		
		
		/// <summary>
		/// New wall offsets and rates take effect on the next position update, not immediately.
		/// </summary>
		public void SetCastleWallOffsets (float y1, float y2, float y3, float y4)
		{
			WallParallax1_Offset = y1;
			WallParallax2_Offset = y2;
			WallParallax3_Offset = y3;
			WallParallax4_Offset = y4;
		}
		
		
		public void SetCastleWallParallaxRates (float r1, float r2, float r3, float r4)
		{
			WallParallax1_Rate = r1;
			WallParallax2_Rate = r2;
			WallParallax3_Rate = r3;
			WallParallax4_Rate = r4;
		}
		
		public GameObject Parallax1_GameObject, Parallax2_GameObject, Parallax3_GameObject, Parallax4_GameObject;
		public float Parallax1_Offset, Parallax2_Offset, Parallax3_Offset, Parallax4_Offset, Parallax1_Rate, Parallax2_Rate, Parallax3_Rate, Parallax4_Rate;	//Parallax offsets from Zero
		public GameObject WallParallax1_GameObject, WallParallax2_GameObject, WallParallax3_GameObject, WallParallax4_GameObject;
		public float WallParallax1_Offset, WallParallax2_Offset, WallParallax3_Offset, WallParallax4_Offset, WallParallax1_Rate, WallParallax2_Rate, WallParallax3_Rate, WallParallax4_Rate;	//Parallax offsets from Zero
		

		public delegate void ForcedScrollFinishedEventHandler ();
		
		public event ForcedScrollFinishedEventHandler ForcedScrollFinished;
		
		/// <summary>
		/// True from the moment a drag passes the time or distance threshold until the button is
		/// released.
		/// </summary>
		public bool UserIsScrolling = false;
		
		private float MinYPosition = 160;
		public float MaxYPosition = -800;
		
		private float ScrollTimeThreshold = 1f;
		private float ScrollMoveThreshold = 10f;
		public bool locked = true;
		private float scrollToScreenSizeRatio = 1f;
		
		private Vector3 _translation = Vector3.zero;
		private Vector3 _desiredPosition = Vector3.zero;
		/// <summary>
		/// Null means no press is being tracked.
		/// </summary>
		private float? previousYPosition = null;
		
		private float holdTime = 0f;
		private bool autoScroll = false;
		public bool autoScrollLocked = false;
		private float autoScrollSpeed = 1f;
		private float autoScrollStartY;
		private float autoScrollEndY;
		private float autoScrollDistance;
		
		private float autoScrollScreenOffset = 480f;
		private float autoScrollScreenOffsetTopAdjustment = 240f;
		private float autoScrollScreenOffsetBottomAdjustment = 260f;
		
		private bool slipperyScroll = false;
		private float slipperyScrollPixelsPerSecond;
		private float slipperyScrollPixelsPerSecond1;
		private float slipperyScrollPixelsPerSecond2;
		private float slipperyScrollPixelsPerSecond3;
		private float slipperyScrollPixelsPerSecond4;	
		private float slipperyScrollCounter;
		private float slipperyScrollNewY;	
		private bool slipperyScrollPositive = true;
		private float slipperyScrollSpeed = 2;
	}
}
