/*
 * Shows a banner that swaps between two tappable images every adCycleTime seconds while shown, and
 * opens a link when a banner is tapped without dragging. Update stores the pointer's Y when the
 * press starts and LateUpdate clears it on release, so the press handlers can compare the start
 * point with the current position. Show and Hide set the showing flag that controls rotation.
 * SetCamera points the anchor and both buttons at the camera that renders them.
 */
using UnityEngine;
using I2.Loc;
using Dig;
using Dig.Common;


public class AdDefault : MonoBehaviour {

	[SerializeField]
	private tk2dCameraAnchor Anchor;

	[SerializeField]
	private GameObject Banner_Blank;

	[SerializeField]
	private tk2dButton Banner_01;
	
	[SerializeField]
	private tk2dButton Banner_02;
	
	private string linkURL01 = "https://www.facebook.com/SelriVik";
	private string linkURL02 = "https://www.facebook.com/SelriVik";

	private float adCycleTime = 30f;
	
	private bool showing;
	private float cycleCounter;
	
	/// <summary>
	/// -99999 is the "no press recorded" marker that Update and LateUpdate test for.
	/// </summary>
	private float mouseButtonDownY = -99999f;


	void Awake () {
		Banner_01.ButtonPressedEvent += Banner_01_ButtonPressedEvent;
		Banner_02.ButtonPressedEvent += Banner_02_ButtonPressedEvent;

        Banner_Blank.gameObject.SetActive(false);
		Banner_01.gameObject.SetActive(true);
		Banner_02.gameObject.SetActive(false);
	}

	void Banner_01_ButtonPressedEvent (tk2dButton source)
	{
		// A press counts as a tap only if the absolute Y values differ by strictly less than 15
		// either way; for example, a press at 400 and a release at 420 gives -20, so no link opens
		// and the gesture is treated as a scroll.
		if (Mathf.Abs(mouseButtonDownY) - Mathf.Abs(Input.mousePosition.y) < 15f)
		{
			if (Mathf.Abs(mouseButtonDownY) - Mathf.Abs(Input.mousePosition.y) > -15f)
			{
				Utils.OpenURL("DefaultBannerAd", linkURL01);
			}
		}
	}

	void Banner_02_ButtonPressedEvent (tk2dButton source)
	{
		if (Mathf.Abs(mouseButtonDownY) - Mathf.Abs(Input.mousePosition.y) < 15f)
		{
			if (Mathf.Abs(mouseButtonDownY) - Mathf.Abs(Input.mousePosition.y) > -15f)
			{
				Utils.OpenURL("DefaultBannerAd", linkURL02);
			}
		}
	}
	
	void Start () {
	}
	
	void Update () {
		// Only the first press is recorded, and the stored Y stays fixed until LateUpdate restores
		// the marker on release.
		if (Input.GetMouseButtonDown(0) && mouseButtonDownY == -99999f)
		{
			mouseButtonDownY = Input.mousePosition.y;
		}
		
		RotateAd();
    }
	
	void LateUpdate()
	{
		if (Input.GetMouseButtonUp(0))
		{
			mouseButtonDownY = -99999f;
		}
	}

	void RotateAd ()
	{
		if (showing)
		{
			cycleCounter += Time.deltaTime;
			if (cycleCounter >= adCycleTime)
			{
				// Subtracting the cycle time rather than resetting to zero keeps the overshoot, so
				// 30.02 becomes 0.02 and later swaps do not drift.
				cycleCounter -= adCycleTime;

				SwitchAdSprite();
				
				// Refresh ad
				Utils.RefreshAd();
			}
		}
	}
	
	void SwitchAdSprite ()
	{
		// If neither banner is active, nothing changes.
		if (Banner_01.gameObject.activeSelf)
		{
			Banner_01.gameObject.SetActive(false);
			Banner_02.gameObject.SetActive(true);
		}
		else if (Banner_02.gameObject.activeSelf)
		{
			Banner_01.gameObject.SetActive(true);
			Banner_02.gameObject.SetActive(false);
		}
	}
	
	public void Show ()
	{
		// Calling Show again while already showing does nothing, so it does not jump back to the
		// first banner; cycleCounter is not reset either.
		if (!showing)
		{
			showing = true;
	        Banner_Blank.gameObject.SetActive(false);
			Banner_01.gameObject.SetActive(true);
			Banner_02.gameObject.SetActive(false);
		}
	}
	
	public void Hide (bool showBlank)
	{
		showing = false;
        // The blank placeholder appears only when showBlank is true, and both real banners are
        // always turned off.
        Banner_Blank.gameObject.SetActive(showBlank);
		Banner_01.gameObject.SetActive(false);
		Banner_02.gameObject.SetActive(false);

	}

	public void SetCamera (Camera camera)
	{
		Anchor.AnchorCamera = camera;
		Banner_01.viewCamera = camera;
		Banner_02.viewCamera = camera;
	}
}
