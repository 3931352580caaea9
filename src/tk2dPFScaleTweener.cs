using UnityEngine;

/// <summary>
/// Tweens the scale of the tk2d sprite on this object from from to to.
/// </summary>
public class tk2dPFScaleTweener : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected tk2dBaseSprite _sprite;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (_sprite == null)
			_sprite = GetComponent<tk2dBaseSprite>();
		_sprite.scale = from*(1f - factor) + to*factor;
	}
}
