// Stand-in for 2D Toolkit's tk2dCameraAnchor: keeps its object at an anchor point of the camera's view, moved by a pixel offset.
using UnityEngine;

public class tk2dCameraAnchor : MonoBehaviour
{
	[SerializeField]
	private Camera anchorCamera;
	[SerializeField]
	private tk2dBaseSprite.Anchor anchorPoint = tk2dBaseSprite.Anchor.UpperLeft;
	[SerializeField]
	private Vector2 anchorOffsetPixels;

	// The camera whose view the object is pinned to; Camera.main when not set.
	public Camera AnchorCamera
	{
		get { return anchorCamera; }
		set { anchorCamera = value; }
	}

	public tk2dBaseSprite.Anchor AnchorPoint
	{
		get { return anchorPoint; }
		set { anchorPoint = value; }
	}

	// Offset from the anchor point in screen pixels, x to the right and y up.
	public Vector2 AnchorOffsetPixels
	{
		get { return anchorOffsetPixels; }
		set { anchorOffsetPixels = value; }
	}

	void Start()
	{
		UpdateAnchor();
	}

	void LateUpdate()
	{
		UpdateAnchor();
	}

	private void UpdateAnchor()
	{
		Camera camera = anchorCamera != null ? anchorCamera : Camera.main;
		if (camera == null)
		{
			return;
		}

		float halfHeight = camera.orthographicSize;
		float halfWidth = halfHeight * Screen.width / Screen.height;
		float unitsPerPixel = 2f * halfHeight / Screen.height;

		// Anchor values run lower, middle, upper rows of left, center, right.
		int column = (int)anchorPoint % 3;
		int row = (int)anchorPoint / 3;

		Vector3 cameraPosition = camera.transform.position;
		transform.position = new Vector3(
			cameraPosition.x + (column - 1) * halfWidth + anchorOffsetPixels.x * unitsPerPixel,
			cameraPosition.y + (row - 1) * halfHeight + anchorOffsetPixels.y * unitsPerPixel,
			transform.position.z);
	}
}
