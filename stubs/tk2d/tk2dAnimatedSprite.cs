// Stand-in for 2D Toolkit 1's tk2dAnimatedSprite (a sprite playing named clips of frames).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class tk2dAnimatedSprite : tk2dSprite
{
	/// <summary>Stand-in only: the clips the host gives the sprite; a clip's id is its index here.</summary>
	public List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();

	/// <summary>Called when a clip that does not loop reaches its end: (sprite, clip id).</summary>
	[NonSerialized] public Action<tk2dAnimatedSprite, int> animationCompleteDelegate;
	/// <summary>Called on reaching a frame whose triggerEvent is set: (sprite, clip, frame, frame number).</summary>
	[NonSerialized] public Action<tk2dAnimatedSprite, tk2dSpriteAnimationClip, tk2dSpriteAnimationFrame, int> animationEventDelegate;
	/// <summary>Called on reaching each frame: (frame number).</summary>
	[NonSerialized] public Action<int> frameChangeDelegate;

	[NonSerialized] tk2dSpriteAnimationClip _clip;
	// Time into the clip in frames; its whole part is the frame shown (for loops, modulo the frame count).
	[NonSerialized] float _time;
	// The last frame step whose events were raised (-1: the start frame is still to be raised).
	[NonSerialized] int _step;
	[NonSerialized] float _fps;
	[NonSerialized] bool _playing;
	[NonSerialized] bool _paused;
	// Counts Play/Stop calls, so an update stops when a delegate switched the clip.
	[NonSerialized] int _plays;

	public tk2dSpriteAnimationClip CurrentClip
	{
		get { return _clip; }
	}

	/// <summary>The current clip's index in clips, -1 when none.</summary>
	public int clipId
	{
		get { return _clip == null ? -1 : clips.IndexOf(_clip); }
	}

	/// <summary>True from Play until Stop or the end of a clip that does not loop (also while paused).</summary>
	public bool Playing
	{
		get { return _clip != null && _playing; }
	}

	/// <summary>The current clip's playing speed; Play sets it back to the clip's fps.</summary>
	public float ClipFps
	{
		get { return _fps; }
		set { _fps = value; }
	}

	public float ClipTimeSeconds
	{
		get { return _fps > 0f ? _time / _fps : 0f; }
	}

	/// <summary>Plays the named clip from its start; an unknown name plays nothing.</summary>
	public void Play(string name)
	{
		Play(_find(name), 0f);
	}

	/// <summary>
	/// Plays the named clip unless it is already playing. keepFrame: when another clip is playing, goes on
	/// from the same frame and time; otherwise randomFrame starts at a random frame, else at the start.
	/// </summary>
	public void Play(string name, bool randomFrame, bool keepFrame)
	{
		int id = _find(name);
		if (id < 0)
		{
			_start(null, 0f, -1);
			return;
		}

		tk2dSpriteAnimationClip clip = clips[id];
		if (clip == _clip && _playing)
		{
			return;
		}

		int count = _count(clip);
		if (keepFrame && _clip != null && _playing && count > 0)
		{
			float time = _time;
			if (time >= count)
			{
				time = clip.loop ? time % count : count - 1;
			}
			_start(clip, time, (int)Math.Floor(time));
		}
		else if (randomFrame && count > 0)
		{
			int frame = UnityEngine.Random.Range(0, count);
			_start(clip, frame, frame - 1);
		}
		else
		{
			_start(clip, 0f, -1);
		}
	}

	/// <summary>
	/// Plays clip clipId from clipStartTime seconds; frames before that time raise nothing. A bad id plays
	/// nothing.
	/// </summary>
	public void Play(int clipId, float clipStartTime)
	{
		if (clipId < 0 || clipId >= clips.Count || clips[clipId] == null)
		{
			_start(null, 0f, -1);
			return;
		}

		tk2dSpriteAnimationClip clip = clips[clipId];
		float time = Math.Max(0f, clipStartTime) * clip.fps;
		_start(clip, time, time > 0f ? (int)Math.Floor(time) : -1);
	}

	public void Pause()
	{
		_paused = true;
	}

	public void Resume()
	{
		_paused = false;
	}

	/// <summary>Stops on the frame shown; CurrentClip stays.</summary>
	public void Stop()
	{
		_playing = false;
		_paused = false;
		_plays++;
	}

	void Update()
	{
		UpdateAnimation(Time.deltaTime);
	}

	/// <summary>Moves the clip on by deltaTime seconds, raising the delegates of the frames reached.</summary>
	public void UpdateAnimation(float deltaTime)
	{
		if (_clip == null || !_playing || _paused)
		{
			return;
		}

		tk2dSpriteAnimationClip clip = _clip;
		int count = _count(clip);
		if (count == 0)
		{
			return;
		}

		int plays = _plays;
		_time += deltaTime * _fps;
		int target = (int)Math.Floor(_time);
		if (!clip.loop && target >= count)
		{
			target = count - 1;
		}

		while (_step < target)
		{
			_step++;
			int frame = _step % count;
			if (frameChangeDelegate != null)
			{
				frameChangeDelegate(frame);
				if (plays != _plays)
				{
					return;
				}
			}
			tk2dSpriteAnimationFrame info = clip.frames[frame];
			if (info != null && info.triggerEvent && animationEventDelegate != null)
			{
				animationEventDelegate(this, clip, info, frame);
				if (plays != _plays)
				{
					return;
				}
			}
		}

		if (clip.loop)
		{
			if (_time >= count)
			{
				int laps = (int)(_time / count);
				_time -= laps * count;
				_step -= laps * count;
			}
		}
		else if (_time >= count)
		{
			_time = count;
			_playing = false;
			_plays++;
			if (animationCompleteDelegate != null)
			{
				animationCompleteDelegate(this, clips.IndexOf(clip));
			}
		}
	}

	/// <summary>Writes the clip, frame, time, speed and playing state.</summary>
	public void SaveState(BinaryWriter writer)
	{
		writer.Write(clipId);
		writer.Write(_step);
		writer.Write(_time);
		writer.Write(_fps);
		writer.Write(_playing);
		writer.Write(_paused);
	}

	/// <summary>Reads what SaveState wrote and goes on from there.</summary>
	public void LoadState(BinaryReader reader)
	{
		int id = reader.ReadInt32();
		_clip = id >= 0 && id < clips.Count ? clips[id] : null;
		_step = reader.ReadInt32();
		_time = reader.ReadSingle();
		_fps = reader.ReadSingle();
		_playing = reader.ReadBoolean();
		_paused = reader.ReadBoolean();
		_plays++;
	}

	void _start(tk2dSpriteAnimationClip clip, float time, int step)
	{
		_clip = clip;
		_time = time;
		_step = step;
		_fps = clip != null ? clip.fps : 0f;
		_playing = clip != null;
		_paused = false;
		_plays++;
	}

	int _find(string name)
	{
		for (int i = 0; i < clips.Count; i++)
		{
			if (clips[i] != null && clips[i].name == name)
			{
				return i;
			}
		}
		return -1;
	}

	static int _count(tk2dSpriteAnimationClip clip)
	{
		return clip.frames == null ? 0 : clip.frames.Length;
	}
}
