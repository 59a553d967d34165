// Stand-in for the game's radial 2D Toolkit sprite (not stock tk2d): a sprite filled round to VisibleAmount (0..1).
using UnityEngine;

public class tk2dRadialSprite : tk2dBaseSprite
{
	[SerializeField]
	private float visibleAmount = 1f;

	public float VisibleAmount
	{
		get { return visibleAmount; }
		set { visibleAmount = value; }
	}
}
