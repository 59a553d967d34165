// Stand-in for 2D Toolkit's tk2dSpriteAnimationClip: an animation clip, known by its name.
using System;

[Serializable]
public class tk2dSpriteAnimationClip
{
	public string name;
}
