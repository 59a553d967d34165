// Stand-in for 2D Toolkit's tk2dSpriteAnimator: Play runs the named clip for one second at the default rate (scaled by ClipFps), then raises AnimationCompleted.
using System;
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
	// Every clip is this many frames at this rate: one second long.
	private const float DefaultFps = 15f;

	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	[SerializeField]
	private tk2dSpriteAnimationClip currentClip;
	[SerializeField]
	private float clipFps = DefaultFps;
	[SerializeField]
	private float clipTime;
	[SerializeField]
	private bool playing;
	[SerializeField]
	private bool paused;

	public float ClipFps
	{
		get { return clipFps; }
		set { clipFps = value; }
	}

	// Playing the clip that is already playing lets it go on; the sprite beside the animator shows the clip's name.
	public void Play(string name)
	{
		if (playing && currentClip.name == name)
		{
			return;
		}

		currentClip = new tk2dSpriteAnimationClip { name = name };
		clipTime = 0f;
		playing = true;
		paused = false;
		GetComponent<tk2dBaseSprite>().SetSprite(name);
	}

	public void Pause()
	{
		paused = true;
	}

	public void Resume()
	{
		paused = false;
	}

	public void Stop()
	{
		playing = false;
	}

	void Update()
	{
		if (!playing || paused)
		{
			return;
		}

		clipTime += Time.deltaTime * clipFps / DefaultFps;
		if (clipTime >= 1f)
		{
			playing = false;
			if (AnimationCompleted != null)
			{
				AnimationCompleted(this, currentClip);
			}
		}
	}
}
