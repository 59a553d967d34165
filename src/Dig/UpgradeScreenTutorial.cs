/*
 * Runs a numbered upgrade-screen tutorial through localized dialog and overlay steps.
 * CurrentTutorialScreen records the step: steps 1 and 5 and the relic messages use the popup
 * dialog, and steps 2 to 4 use the overlay with repositioned blockers, message and one of three
 * tails. The dialog's OK button moves step 1 on to step 2 and resets any other step to 0. Steps 3,
 * 4 and 5 must be started by other code calling their methods.
 */
using UnityEngine;

namespace Dig
{
	public class UpgradeScreenTutorial : MonoBehaviour
	{

		[SerializeField]
		private GameObject TutorialOverlay;
		[SerializeField]
		private PopupDialog TutorialDialog;
		[SerializeField]
		private tk2dButton TutorialDialogOKButton;
		[SerializeField]
		private GameObject BlockingParent;
		[SerializeField]
		private GameObject BlockingTop;
		[SerializeField]
		private GameObject BlockingBottom;
		[SerializeField]
		private GameObject TutorialMessage;
		[SerializeField]
		private GameObject Tail1;
		[SerializeField]
		private GameObject Tail2;
		[SerializeField]
		private GameObject Tail3;
		
		[SerializeField]
		private I2.Loc.Localize overlayText;
		[SerializeField]
		private I2.Loc.Localize dialogTitle;
		[SerializeField]
		private I2.Loc.Localize dialogText;

		/// <summary>
		/// Step number; the relic messages and Hide set it back to 0.
		/// </summary>
		public int CurrentTutorialScreen = 0; //0 is off

		void Start ()
		{
			TutorialOverlay.SetActive (false);
			TutorialDialog.Hide (false);
			// Subscribed once in Start, so the OK handler works only after this component has
			// started.
			TutorialDialogOKButton.ButtonPressedEvent += TutorialDialogOKButton_ButtonPressedEvent;
		}
		
		void Update ()
		{
		
		}

		void TutorialDialogOKButton_ButtonPressedEvent (tk2dButton source)
		{
			// Step 2 is shown before the dialog hides, so the overlay appears as the dialog goes
			// away.
			if (CurrentTutorialScreen == 1) {
				ShowMessage2 ();
			} else {
				// Any other step ends the tutorial state but leaves the object active.
				CurrentTutorialScreen = 0;
			}
			TutorialDialog.Hide (true);
		}

		public void ShowMessage1 ()
		{
			CurrentTutorialScreen = 1;

			dialogTitle.SetTerm ("Upgrade/Tutorial_01_Title");
			dialogText.SetTerm ("Upgrade/Tutorial_01");
			
			TutorialOverlay.SetActive (false);
			// Hidden without animation first, then shown with animation.
			TutorialDialog.Hide (false);
			TutorialDialog.Show (true);

			this.gameObject.SetActive (true);
		}

		public void ShowMessage2 ()
		{
			CurrentTutorialScreen = 2;

			overlayText.SetTerm ("Upgrade/Tutorial_02");
			
			TutorialOverlay.SetActive (true);
			this.gameObject.SetActive (true);

			// Each overlay step sets the blocking group, mirrored top and bottom offsets (+45/-45
			// here) and the message height.
			BlockingParent.transform.localPosition = new Vector3 (BlockingParent.transform.localPosition.x, 275, BlockingParent.transform.localPosition.z);
			BlockingTop.transform.localPosition = new Vector3 (BlockingTop.transform.localPosition.x, 45, BlockingTop.transform.localPosition.z);
			BlockingBottom.transform.localPosition = new Vector3 (BlockingBottom.transform.localPosition.x, -45, BlockingBottom.transform.localPosition.z);
			TutorialMessage.transform.localPosition = new Vector3 (TutorialMessage.transform.localPosition.x, 160, TutorialMessage.transform.localPosition.z);

			// Exactly one tail is active per overlay step: Tail1 for step 2, Tail2 for step 3,
			// Tail3 for step 4.
			Tail1.SetActive (true);
			Tail2.SetActive (false);
			Tail3.SetActive (false);
			
		}

		public void ShowMessage3 ()
		{
			CurrentTutorialScreen = 3;
			
			overlayText.SetTerm ("Upgrade/Tutorial_03");
			
			TutorialOverlay.SetActive (true);
			this.gameObject.SetActive (true);
			
			BlockingParent.transform.localPosition = new Vector3 (BlockingParent.transform.localPosition.x, 180, BlockingParent.transform.localPosition.z);
			BlockingTop.transform.localPosition = new Vector3 (BlockingTop.transform.localPosition.x, 50, BlockingTop.transform.localPosition.z);
			BlockingBottom.transform.localPosition = new Vector3 (BlockingBottom.transform.localPosition.x, -50, BlockingBottom.transform.localPosition.z);
			TutorialMessage.transform.localPosition = new Vector3 (TutorialMessage.transform.localPosition.x, 60, TutorialMessage.transform.localPosition.z);
			
			Tail1.SetActive (false);
			Tail2.SetActive (true);
			Tail3.SetActive (false);
			
		}

		public void ShowMessage4 ()
		{
			CurrentTutorialScreen = 4;
			
			overlayText.SetTerm ("Upgrade/Tutorial_04");
			
			TutorialOverlay.SetActive (true);
			this.gameObject.SetActive (true);
			
			BlockingParent.transform.localPosition = new Vector3 (BlockingParent.transform.localPosition.x, -242, BlockingParent.transform.localPosition.z);
			BlockingTop.transform.localPosition = new Vector3 (BlockingTop.transform.localPosition.x, 65, BlockingTop.transform.localPosition.z);
			BlockingBottom.transform.localPosition = new Vector3 (BlockingBottom.transform.localPosition.x, -65, BlockingBottom.transform.localPosition.z);
			TutorialMessage.transform.localPosition = new Vector3 (TutorialMessage.transform.localPosition.x, -110, TutorialMessage.transform.localPosition.z);
			
			Tail1.SetActive (false);
			Tail2.SetActive (false);
			Tail3.SetActive (true);
			
		}

		public void ShowMessage5 ()
		{
			CurrentTutorialScreen = 5;
			
			dialogTitle.SetTerm ("Upgrade/Tutorial_05_Title");
			dialogText.SetTerm ("Upgrade/Tutorial_05");
			
			// Clears any overlay from steps 2 to 4 before the final dialog.
			TutorialOverlay.SetActive (false);
			TutorialDialog.Show (true);
			
			this.gameObject.SetActive (true);
		}

		public void ShowRelicMessage()
		{
			// Step 0, so OK only closes the dialog and starts no further step.
			CurrentTutorialScreen = 0;

			dialogTitle.SetTerm ("Upgrade/Tutorial_Relic_Title");
			dialogText.SetTerm ("Upgrade/Tutorial_Relic");

			TutorialOverlay.SetActive (false);
			TutorialDialog.Show (true);

			this.gameObject.SetActive (true);
		}

		public void ShowRelicTipMessage()
		{
			CurrentTutorialScreen = 0;

			dialogTitle.SetTerm ("Upgrade/Tutorial_RelicTip_Title");
			dialogText.SetTerm ("Upgrade/Tutorial_RelicTip");

			TutorialOverlay.SetActive (false);
			TutorialDialog.Show (true);

			this.gameObject.SetActive (true);
		}

		public void Hide ()
		{
			CurrentTutorialScreen = 0;

			// Deactivates everything, overlay and dialog included, without hiding them one by one.
			this.gameObject.SetActive (false);
		}
		
	}
}
