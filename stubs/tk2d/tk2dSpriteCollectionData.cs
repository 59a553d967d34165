// Stand-in for 2D Toolkit's sprite collection data: a table that gives each sprite name an id on first use; every name is a blank sprite.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteCollectionData : Object
{
	// The collection of every sprite that was not given another one.
	internal static readonly tk2dSpriteCollectionData Default = new tk2dSpriteCollectionData();

	internal readonly List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();
	private readonly Dictionary<string, int> ids = new Dictionary<string, int>();

	internal int GetSpriteIdByName(string name)
	{
		int id;
		if (!ids.TryGetValue(name, out id))
		{
			id = spriteDefinitions.Count;
			ids[name] = id;
			spriteDefinitions.Add(new tk2dSpriteDefinition { name = name });
		}
		return id;
	}
}
