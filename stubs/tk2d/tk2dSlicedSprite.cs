// Stand-in for 2D Toolkit's tk2dSlicedSprite: a sprite stretched to the given dimensions.
using UnityEngine;

public class tk2dSlicedSprite : tk2dBaseSprite
{
	[SerializeField]
	private Vector2 spriteDimensions;

	public Vector2 dimensions
	{
		get { return spriteDimensions; }
		set { spriteDimensions = value; }
	}
}
