// Stand-in for 2D Toolkit's legacy tk2dButton: picks itself with a ray from its camera, raising ButtonDownEvent on press and ButtonPressedEvent on release over it;
// a box that the ray meets first (a popup in front) takes the press.
using UnityEngine;

public class tk2dButton : MonoBehaviour
{
	public delegate void ButtonHandlerDelegate(tk2dButton source);

	// The camera that sees the button; Camera.main when not set.
	public Camera viewCamera;

	public event ButtonHandlerDelegate ButtonDownEvent;
	public event ButtonHandlerDelegate ButtonPressedEvent;

	private bool pressed;

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			pressed = RayHitsButton();
			if (pressed && ButtonDownEvent != null)
			{
				ButtonDownEvent(this);
			}
		}

		if (Input.GetMouseButtonUp(0))
		{
			if (pressed && RayHitsButton() && ButtonPressedEvent != null)
			{
				ButtonPressedEvent(this);
			}
			pressed = false;
		}
	}

	private bool RayHitsButton()
	{
		Camera camera = viewCamera != null ? viewCamera : Camera.main;
		Ray ray = camera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		return GetComponent<Collider>().Raycast(ray, out hit, 1.0e8f) && Physics.Raycast(ray, out hit, 1.0e8f, ~0) && hit.collider == GetComponent<Collider>();
	}
}
