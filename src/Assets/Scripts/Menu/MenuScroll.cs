/*
 * Scrolls this object up and down between MinYPosition and MaxYPosition when the primary mouse
 * button is dragged. Update does all the work. While the button is held, the object follows the
 * pointer's movement, and on release the drag may turn into a fling that slows to a stop. When no
 * drag is happening, Update runs one automatic motion: a delayed upward auto-scroll, the fling, or
 * a short eased quick scroll started by QuickScrollToShowRange. Timing uses real time measured
 * between frames. Other code can lock input, set the range, jump or ease to show a content span,
 * and start or cancel auto-scroll.
 */
using UnityEngine;

namespace Dig{
	public class MenuScroll : MonoBehaviour{
		
		/// <summary>
		/// Set true once a press becomes a real drag and cleared on release, so a drag can be told
		/// apart from a tap.
		/// </summary>
		public bool UserIsScrolling;
		
		public float MinYPosition = 415f;
		public float MaxYPosition = 860f;
		/// <summary>
		/// Height of the visible window in the same local units as the position; the show-range
		/// methods use it to find the bottom edge.
		/// </summary>
		public float VisibleScreenHeight = 650f;

		/// <summary>
		/// A press moves the content only after it has been held longer than this many seconds, or
		/// after the pointer has moved more than ScrollMoveThreshold pixels from the last applied
		/// sample, so short taps do not nudge the list.
		/// </summary>
		private float ScrollTimeThreshold = 0.8f;
		private float ScrollMoveThreshold = 10f;
		
		private bool locked;
		private Vector3 _translation = Vector3.zero;
		private Vector3 _desiredPosition = Vector3.zero;
		/// <summary>
		/// Converts screen pixels to local units and is set in Start. With a native height of 960
		/// on a 480-pixel screen it is 2, so a 15-pixel drag moves 30 units.
		/// </summary>
		private float scrollToScreenSizeRatio = 1f;
		/// <summary>
		/// Null when no press is being tracked; otherwise the pointer y at which the last drag step
		/// was applied.
		/// </summary>
		private float? previousYPosition;
		private float holdTime = 0f;
		
		
		/// <summary>
		/// Units per second; it is positive, so auto-scroll moves toward MaxYPosition.
		/// </summary>
		private float autoScrollSpeed = 25f;
		private bool autoScroll;
		private float autoScrollDelayCounter;

		private float quickScrollStartY;
		private float quickScrollEndY;
		private float quickScrollCounter;
		
		private bool slipperyScroll;
		private bool slipperyScrollPositive = true;
		private float slipperyScrollPixelsPerSecond = 0f;
		private float slipperyScrollCounter;
		private float slipperyScrollNewY;

		private float lastUpdateTime;
		private float realDeltaTime;
		
		void Awake() {
		}
		
		void Start () {
			scrollToScreenSizeRatio = Common.Utils.ScreenNativeHeight / Common.Utils.ScreenHeight;
			// Seeds the frame timer so the first Update does not count all the time since launch
			// as one frame.
			lastUpdateTime = Time.realtimeSinceStartup;
		}
		
		void Update(){
			// Uses unscaled frame time, so scrolling does not depend on Time.timeScale.
			realDeltaTime = Time.realtimeSinceStartup - lastUpdateTime;
			lastUpdateTime = Time.realtimeSinceStartup;
			
			if(!locked){
				// Holding the button cancels a quick scroll at once, while auto-scroll and the
				// fling are cancelled only when the press qualifies as a drag.
				if(Input.GetMouseButton(0)){
					//Stop all other movement

					quickScrollCounter = 0f;

					_translation = Vector3.zero;
					
					holdTime += realDeltaTime;
					float currentYPosition = Input.mousePosition.y;
					if(previousYPosition == null){
						
						//Setup tracking
						previousYPosition = Input.mousePosition.y;
						
					} else if(holdTime > ScrollTimeThreshold || Mathf.Abs(previousYPosition.Value - currentYPosition) > ScrollMoveThreshold){
						
						//Calculate differenc and update position
						_translation += new Vector3(0f, (currentYPosition - previousYPosition.Value) * scrollToScreenSizeRatio, 0f);
						// This is updated only when a step is applied, so slow movement builds up
						// until it crosses 10 pixels; once the hold time passes, the movement of
						// every frame is applied.
						previousYPosition = currentYPosition;
						autoScroll = false;
						slipperyScroll = false;
						UserIsScrolling = true;
					}
					
					// The clamp keeps the position in [MinYPosition, MaxYPosition], so dragging
					// past either end just stops there.
					_desiredPosition = gameObject.transform.localPosition;
					_desiredPosition += _translation;
					
					//Clamp to the screen
					if(_desiredPosition.y > MaxYPosition){
						_desiredPosition.y = MaxYPosition;
					} else if(_desiredPosition.y < MinYPosition){
						_desiredPosition.y = MinYPosition;
					}
					gameObject.transform.localPosition = _desiredPosition;
				} else{
					
					// On the first frame after release, a press that qualified as a drag may
					// become a fling.
					if(previousYPosition != null){
						
						if(holdTime > ScrollTimeThreshold || Mathf.Abs(previousYPosition.Value - Input.mousePosition.y) > ScrollMoveThreshold){
							
							slipperyScrollPositive = previousYPosition != null && Input.mousePosition.y > previousYPosition.Value;
							// Speed is the gap since the last applied sample divided by the last
							// frame time, in local units per second. A 6-pixel gap over 0.016 s at
							// ratio 1 gives 375, which passes the 20 threshold and is halved to
							// 187.5 as the starting speed.
							slipperyScrollPixelsPerSecond = Mathf.Abs(slipperyScrollPositive ? Input.mousePosition.y - previousYPosition.Value : previousYPosition.Value - Input.mousePosition.y) * (1f/realDeltaTime) * scrollToScreenSizeRatio;
							
							if(slipperyScrollPixelsPerSecond > 20f){
								slipperyScrollPixelsPerSecond *= 0.5f;
								slipperyScroll = true;
								slipperyScrollCounter = 0f;
							}
						}
					}
					
					// Clearing the tracking here makes the fling check above run once per release.
					holdTime = 0f;
					previousYPosition = null;
					UserIsScrolling = false;
				}
				
				// At most one automatic motion runs per frame: auto-scroll wins over the fling,
				// and the fling wins over the quick scroll.
				if(autoScroll){
					if(autoScrollDelayCounter > 0f){
						autoScrollDelayCounter -= realDeltaTime;
					} else {
						_desiredPosition = gameObject.transform.localPosition;
						_desiredPosition += new Vector3(0f, autoScrollSpeed * realDeltaTime, 0f);
						if(_desiredPosition.y >= MaxYPosition){
							_desiredPosition.y = MaxYPosition;
							autoScroll = false;
						}else if(_desiredPosition.y <= MinYPosition){
							_desiredPosition.y = MinYPosition;
							autoScroll = false;
						}
						gameObject.transform.localPosition = _desiredPosition;
					}
				}else if(slipperyScroll){
					// The counter gains 2 per second, so a fling lasts at most half a second.
					slipperyScrollCounter += 2f * realDeltaTime;
					if(slipperyScrollCounter >= 1f){
						slipperyScroll = false;
					}else{
						// Mathfx.Hermite eases the speed from its starting value to zero as the
						// counter rises. The result is signed by the release direction and scaled
						// by the frame time, and a bound stops the fling.
						slipperyScrollNewY = gameObject.transform.localPosition.y + ((Mathfx.Hermite(slipperyScrollPixelsPerSecond, 0f, slipperyScrollCounter)) * (slipperyScrollPositive ? 1 : -1) * realDeltaTime);
						
						if(slipperyScrollNewY <= MinYPosition){
							slipperyScrollNewY = MinYPosition;
							slipperyScroll = false;
						}else if(slipperyScrollNewY >= MaxYPosition){
							slipperyScrollNewY = MaxYPosition;
							slipperyScroll = false;
						}
						gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, slipperyScrollNewY, gameObject.transform.localPosition.z);
					}
				}else if(quickScrollCounter > 0f){
					// The counter falls by 5 per second, so a quick scroll lasts 0.2 s. Hermite
					// gets the target first and the start second, so a counter of 1 gives the
					// start y and 0 gives the target y.
					quickScrollCounter -= realDeltaTime * 5f;
					if(quickScrollCounter < 0f){quickScrollCounter = 0f;}
					gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, Mathfx.Hermite(quickScrollEndY, quickScrollStartY, quickScrollCounter), gameObject.transform.localPosition.z);
				}
			}
		}
		
		/// <summary>
		/// While locked, Update ignores input and all automatic motion. Either way, the drag
		/// tracking and any fling are cleared, but a pending auto-scroll or quick scroll is kept
		/// and resumes after unlocking.
		/// </summary>
		public void SetLocked(bool setLock){
			locked = setLock;
			ClearScrollingData();
		}
		
		/// <summary>
		/// Sets how far the content can scroll above MinYPosition. A negative range becomes 0,
		/// which pins the position to MinYPosition, and content already past the new maximum is
		/// pulled back.
		/// </summary>
		public void SetMaxRange(float range){
			if(range < 0f){range = 0f;}
			MaxYPosition = MinYPosition + range;
			
			if(gameObject.transform.localPosition.y > MaxYPosition){
				gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, MaxYPosition, gameObject.transform.localPosition.z);
			}
		}
		
		/// <summary>
		/// startY and endY are content offsets where lower means further down. The window shows
		/// offsets from MinYPosition - y at the top to that value minus VisibleScreenHeight at the
		/// bottom. A span starting above the top moves the top to it; otherwise, a span ending
		/// below the bottom moves the bottom to it. Example: Min 415, y 415 and height 650 show 0
		/// to -650, and a span from -700 to -760 sets y to 525.
		/// </summary>
		public void MoveToShowRange(float startY, float endY){
			float currentY = gameObject.transform.localPosition.y;
						
			if(MinYPosition - currentY < startY){
				Debug.Log("Start: " + (MinYPosition - startY).ToString());
				gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, MinYPosition - startY, gameObject.transform.localPosition.z);
			}else if(endY < MinYPosition - (currentY + VisibleScreenHeight)){
				Debug.Log("End: " + (MinYPosition - VisibleScreenHeight - endY).ToString());
				gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, MinYPosition - VisibleScreenHeight - endY, gameObject.transform.localPosition.z);
			}
		}
		
		/// <summary>
		/// Uses the same visibility test as MoveToShowRange, but stores the start and the target
		/// and sets the counter to 1 so Update eases there. A span that is already visible starts
		/// nothing.
		/// </summary>
		public void QuickScrollToShowRange(float startY, float endY){
			quickScrollStartY = gameObject.transform.localPosition.y;
			
			if(MinYPosition - quickScrollStartY < startY){
				quickScrollEndY = MinYPosition - startY;
				quickScrollCounter = 1f;
			}else if(endY < MinYPosition - (quickScrollStartY + VisibleScreenHeight)){
				quickScrollEndY =  MinYPosition - VisibleScreenHeight - endY;
				quickScrollCounter = 1f;
			}

		}
		
		/// <summary>
		/// Clears tracking and the fling, then snaps to MinYPosition. Auto-scroll and quick-scroll
		/// state are left unchanged.
		/// </summary>
		public void Reset(){

			ClearScrollingData();
			
			gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, MinYPosition, gameObject.transform.localPosition.z);
		}

		void ClearScrollingData(){
			previousYPosition = null;
			holdTime = 0f;
			
			
			slipperyScroll = false;
			slipperyScrollPositive = true;
			slipperyScrollPixelsPerSecond = 0f;
			slipperyScrollCounter = 0f;
			slipperyScrollNewY = 0f;
		}
		
		/// <summary>
		/// The delay is in real seconds. Auto-scroll then runs until it reaches a bound,
		/// CancelAutoScroll is called, or a drag starts.
		/// </summary>
		public void AutoScroll(float autoScrollDelay){
			autoScroll = true;
			autoScrollDelayCounter = autoScrollDelay;
		}
		
		public void CancelAutoScroll(){
			autoScroll = false;
		}
	}
}
