// Stand-in for 2D Toolkit's tk2dClippedSprite: a sprite showing only the part in ClipRect (0..1 of its size).
using UnityEngine;

public class tk2dClippedSprite : tk2dBaseSprite
{
	[SerializeField]
	private Rect clipRect = new Rect(0f, 0f, 1f, 1f);

	public Rect ClipRect
	{
		get { return clipRect; }
		set { clipRect = value; }
	}
}
