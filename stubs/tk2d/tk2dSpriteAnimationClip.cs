// Stand-in for 2D Toolkit 1's tk2dSpriteAnimationClip and tk2dSpriteAnimationFrame (a named clip of frames).
using System;

[Serializable]
public class tk2dSpriteAnimationClip
{
	public string name = "";
	public float fps = 30f;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	/// <summary>True: the clip repeats; false: it plays once and stops on its last frame.</summary>
	public bool loop;
}

[Serializable]
public class tk2dSpriteAnimationFrame
{
	public string eventInfo = "";
	/// <summary>Raises animationEventDelegate when the frame is reached.</summary>
	public bool triggerEvent;
}
