/*
 * Turns ten digit objects, children named "0" to "9", into a looping dial the user drags up and
 * down. A press on this object's tk2dButton starts a drag. While the button is held, the pointer's
 * movement shifts every digit, and digits wrap from one end to the other. On release, the digit
 * nearest y = 0 is eased onto 0. GetDialNumber reads the digit at that centre, and ResetDial puts
 * "0" there.
 */
using UnityEngine;

namespace Dig{
	public class SafeDial : MonoBehaviour {
		
		/// <summary>
		/// The index of each entry equals the digit in its child's name.
		/// </summary>
		private GameObject[] DialNumbers = new GameObject[10];

		/// <summary>
		/// Spacing between digits. Digits wrap at five spacings on either side of 0, so the ten
		/// digits span 700 units.
		/// </summary>
		private float NumberHeight = 70f;
		private Vector3 _translation = Vector3.zero;
		private Vector3 _desiredPosition = Vector3.zero;
		private float scrollToScreenSizeRatio = 1f;
		
		private bool Scrolling;
		/// <summary>
		/// A drag moves the digits only after a hold longer than 0.15 s or a move of more than 10
		/// pixels.
		/// </summary>
		private float ScrollTimeThreshold = 0.15f;
		private float ScrollMoveThreshold = 10f;
		private float holdTime = 0f;
		private float? previousYPosition;
		private float currentYPosition;
		
		private GameObject autoScrollClosestNumberToHome;
		private float autoScrollStartY;
		private float autoScrollCounter;
		private float lastRealtime;	
		private float deltaTime;
		
		void Awake() {
			for(int i = 0; i < DialNumbers.Length; i++){
				DialNumbers[i] = transform.FindChild(i.ToString()).gameObject;
			}
			
			GetComponent<tk2dButton>().ButtonDownEvent += HandleButtonDownEvent;
		}

		void HandleButtonDownEvent (tk2dButton source)
		{
			Scrolling = true;
        }
		
		void Start () {
			scrollToScreenSizeRatio = Common.Utils.ScreenNativeHeight / Common.Utils.ScreenHeight;
			lastRealtime = Time.realtimeSinceStartup;
		}
		
		void Update () {
			
			deltaTime = Time.realtimeSinceStartup - lastRealtime;
			lastRealtime = Time.realtimeSinceStartup;
			
			
			// Only a release after a press on this dial starts the snap; other releases are
			// ignored.
			if(Input.GetMouseButtonUp(0)){
				
				if(Scrolling){
					Scrolling = false;
					SetupAutoScrollHome();
					
					//reset data
					autoScrollCounter = 0f;
					holdTime = 0f;
					previousYPosition = null;
				}
				
			}else if(Scrolling){
				_translation = Vector3.zero;
				
				holdTime += Time.deltaTime;
				currentYPosition = Input.mousePosition.y;
				if(previousYPosition == null){
					
					//Setup tracking
					previousYPosition = currentYPosition;
					
				} else if(holdTime > ScrollTimeThreshold || Mathf.Abs(previousYPosition.Value - currentYPosition) > ScrollMoveThreshold){
					//Stop the auto scroll
					autoScrollClosestNumberToHome = null;
					
					//Calculate difference and update position
					_translation = new Vector3(0f, (currentYPosition - previousYPosition.Value) * scrollToScreenSizeRatio, 0f);
					previousYPosition = currentYPosition;
					
					// The snap target was cleared above, so a snap still running stops before this
					// step moves the digits.
					MoveNumbers(_translation);
					
				}
				
				
			
			}
			
			if(autoScrollClosestNumberToHome != null){
				
				// The snap counter gains 5 per second, so the ease takes 0.2 s. Each frame, every
				// digit shifts by the amount that puts the chosen digit at Mathfx.Hermite(start y,
				// 0, counter), which ends on 0.
				autoScrollCounter += deltaTime * 5f;
				
				if(autoScrollCounter >= 1f){
					autoScrollCounter = 1f;
				}
				
				MoveNumbers(new Vector3(0f, -(autoScrollClosestNumberToHome.transform.localPosition.y - Mathfx.Hermite(autoScrollStartY, 0f, autoScrollCounter)), 0f));
				
				if(autoScrollCounter >= 1f){
					autoScrollClosestNumberToHome = null;
				}
			}
			
		}
		
		public void ResetDial(){
			// Shifts all digits so "0" lands on y = 0, without animation.
			MoveNumbers(new Vector3(0f, -DialNumbers[0].transform.localPosition.y, 0f));
		}
		
		
		/// <summary>
		/// Returns the index of the digit nearest y = 0 as a string. On a tie the lower digit wins,
		/// because only a strictly smaller distance replaces it.
		/// </summary>
		public string GetDialNumber(){
			//Find the index  which is closest to 0
			int closestIndex = 0;
			for(int i = 1; i < DialNumbers.Length; i++){
				if(Mathf.Abs(DialNumbers[i].transform.localPosition.y) < Mathf.Abs(DialNumbers[closestIndex].transform.localPosition.y)){
					closestIndex = i;
				}
			}
			
			return closestIndex.ToString();
		}
		
		/// <summary>
		/// Wraps a digit by a full 700 units once it passes ±350: a digit at 340 moved by 20
		/// reaches 360 and goes to -340.
		/// </summary>
		private void MoveNumbers(Vector3 distance){
			for(int i = 0; i < DialNumbers.Length; i++){
				_desiredPosition = DialNumbers[i].transform.localPosition;
				_desiredPosition += distance;
				if(_desiredPosition.y > NumberHeight * 5f){
					_desiredPosition -= new Vector3(0f, NumberHeight * 10f, 0f);
				}else if(_desiredPosition.y < NumberHeight * -5f){
					_desiredPosition += new Vector3(0f, NumberHeight * 10f , 0f);
				}
				
				DialNumbers[i].transform.localPosition = _desiredPosition;
			}
		}
		
		/// <summary>
		/// Picks the digit nearest y = 0, the lowest index on ties, and records its y as the start
		/// of the ease.
		/// </summary>
		private void SetupAutoScrollHome(){
			//Find the closest
			
			autoScrollClosestNumberToHome = DialNumbers[0];
			for(int i = 1; i < DialNumbers.Length; i++){
				if(Mathf.Abs(DialNumbers[i].transform.localPosition.y) < Mathf.Abs(autoScrollClosestNumberToHome.transform.localPosition.y)){
					autoScrollClosestNumberToHome = DialNumbers[i];
				}
			}
			
			autoScrollStartY = autoScrollClosestNumberToHome.transform.localPosition.y;
		}
		
	}
}
