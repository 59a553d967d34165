// Stand-in for 2D Toolkit's tk2dSpriteCollectionSize: the pixel scale of a sprite made from a texture.
public class tk2dSpriteCollectionSize
{
	public float pixelsPerMeter;
}
