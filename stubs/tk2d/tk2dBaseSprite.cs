// Stand-in for 2D Toolkit's tk2dBaseSprite: a sprite named in its collection, with tint and scale; the art is a blank placeholder.
using UnityEngine;

/// <summary>
/// Any sprite name is accepted, where 2D Toolkit reports names missing from the collection; reading
/// spriteId adds the name to it.
/// </summary>
public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor
	{
		LowerLeft,
		LowerCenter,
		LowerRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		UpperLeft,
		UpperCenter,
		UpperRight
	}

	[SerializeField]
	private tk2dSpriteCollectionData collection = tk2dSpriteCollectionData.Default;
	[SerializeField]
	private string spriteName = "";
	[SerializeField]
	private Color spriteColor = Color.white;
	[SerializeField]
	private Vector3 spriteScale = Vector3.one;

	public Color color
	{
		get { return spriteColor; }
		set { spriteColor = value; }
	}

	public Vector3 scale
	{
		get { return spriteScale; }
		set { spriteScale = value; }
	}

	public tk2dSpriteCollectionData Collection
	{
		get { return collection; }
	}

	public int spriteId
	{
		get { return collection.GetSpriteIdByName(spriteName); }
		set { spriteName = collection.spriteDefinitions[value].name; }
	}

	public int GetSpriteIdByName(string name)
	{
		return collection.GetSpriteIdByName(name);
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		return collection.spriteDefinitions[spriteId];
	}

	public void SetSprite(string newSpriteName)
	{
		spriteName = newSpriteName;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, string newSpriteName)
	{
		collection = newCollection;
		spriteName = newSpriteName;
	}
}
