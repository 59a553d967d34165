// Stand-in for 2D Toolkit's tk2dSprite: the plain sprite, and sprites made from a texture.
using UnityEngine;

public class tk2dSprite : tk2dBaseSprite
{
	// A new object showing the texture as a sprite of a collection of its own.
	public static GameObject CreateFromTexture<T>(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor) where T : tk2dBaseSprite
	{
		GameObject go = new GameObject("Sprite");
		go.AddComponent<T>().SetSprite(new tk2dSpriteCollectionData(), texture.name);
		return go;
	}
}
