// Stand-in for 2D Toolkit's tk2dCamera: sets the Camera beside it to show the native 600x960 view (1 unit a pixel) zoomed by ZoomFactor.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	private const float NativeHalfHeight = 480f;

	[SerializeField]
	private float zoomFactor = 1f;

	public Camera ScreenCamera
	{
		get { return GetComponent<Camera>(); }
	}

	public float ZoomFactor
	{
		get { return zoomFactor; }
		set
		{
			zoomFactor = value;
			ScreenCamera.orthographicSize = NativeHalfHeight / zoomFactor;
		}
	}

	void Awake()
	{
		ScreenCamera.orthographicSize = NativeHalfHeight / zoomFactor;
	}
}
