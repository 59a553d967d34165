/*
 * Info popup that shows the install's license ID and the version, and turns presses on info
 * buttons into link opens, a review prompt or closing. Awake wires every object tagged InfoButton
 * to one handler, which dispatches on the pressed object's name. Show resets the scroll list
 * before opening the popup, and HandleBackButton lets outside back-button logic close it.
 */
using UnityEngine;

namespace Dig
{
	public class InfoScreen : MonoBehaviour
	{
		public PopupDialog popupScript;
		public MenuScroll menuScroll;
		
		public TMPro.TextMeshPro InstallID;
		public TMPro.TextMeshPro VersionLabel;
		
		// === MONOBEHAVIOUR FUNCTIONS ====================================================================================

		private void Awake()
		{
			// Every tagged object must carry a tk2dButton; otherwise GetComponent returns null and
			// the subscription throws.
			GameObject[] infoButtons = GameObject.FindGameObjectsWithTag("InfoButton");

			foreach(var button in infoButtons)
				button.GetComponent<tk2dButton>().ButtonPressedEvent += HandleButtonPressedEvent;
		}

		private void Start()
		{
			// Centres the screen horizontally while keeping its depth.
			gameObject.transform.localPosition = new Vector3(0, 0, gameObject.transform.localPosition.z);

			InstallID.text = Dig.Common.Utils.playerData.licenseID;
			VersionLabel.text = "v" + Dig.Common.Utils.VersionNumber;

			// Starts hidden without animation, so it only appears through Show.
			Hide(false);
		}

		private void Update()
		{
		}

		// === GENERAL FUNCTIONS ==========================================================================================

		public void Show(bool animate)
		{
			// Resets the list and scrolls back to position 0, so each opening starts from the same
			// place.
			menuScroll.Reset();
			menuScroll.AutoScroll(0);

			popupScript.Show(animate);
		}

		public void Hide(bool animate)
		{
			popupScript.Hide(animate);
		}

		// === BUTTON FUNCTIONS ===========================================================================================
		
		private void HandleButtonPressedEvent(tk2dButton source)
		{
			// Names not listed here do nothing beyond cancelling the auto-scroll below.
			switch(source.name)
			{
				case "Info_Close":
					Hide(true);
					break;
				
				// Studio
				case "Info_WebsiteLink":
					Dig.Common.Utils.OpenURL("Info", "http://www.studio.example");
					break;

				case "Info_Facebook":
					Dig.Common.Utils.OpenURL("Info", "https://www.facebook.com/ExampleStudio");
					break;

				case "Info_Twitter":
					Dig.Common.Utils.OpenURL("Info", "https://twitter.com/examplestudio");
					break;

				case "Info_GooglePlus":
					Dig.Common.Utils.OpenURL("Info", "https://plus.google.com/+ExampleStudio/posts");
					break;

				case "Info_SupportForum":
					Dig.Common.Utils.OpenURL("Info", "http://www.studio.example/community/forum/support/");
					break;

				case "Info_TermsOfService":
					Dig.Common.Utils.OpenURL("Info", "http://www.studio.example/terms/");
					break;

				case "Info_PrivacyPolicy":
					Dig.Common.Utils.OpenURL("Info", "http://www.studio.example/privacy/");
					break;

				// Team
				case "Info_TwitterMember1":
					Dig.Common.Utils.OpenURL("Info", "https://twitter.com/example_member1");
					break;

				case "Info_TwitterMember2":
					Dig.Common.Utils.OpenURL("Info", "https://twitter.com/example_member2");
					break;
					
				// Rate Us
				case "Info_RateUs":
					Debug.Log("Rate Us");
					Dig.Common.Utils.ReviewGame();
					break;
			}

			// Any press, matched or not, stops the auto-scroll started in Show.
			menuScroll.CancelAutoScroll();
		}

		// === BACK BUTTON FUNCTIONS ======================================================================================

		public bool HandleBackButton()
		{
			// Returns true only when the popup was open and is now closing, which tells the caller
			// the back press has been used.
			if(popupScript.IsActive())
			{
				Hide(true);

				return true;
			}

			return false;
		}
	}
}
