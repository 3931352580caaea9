/*
 * Two door sprites slide together to cover the screen and apart to reveal it, driven by a pair of
 * position tweens set up once in Start. Show plays both tweens forward with the show curve and
 * method, and Hide plays them backward with the hide ones. Both tweens report to handlers that let
 * only the second finisher act, through _isFirstDone, so the stored callback and the direction
 * delegate fire once per animation, after both doors stop. The object is kept across scene loads,
 * so one gate can span a scene change.
 */
using UnityEngine;
using System;

public class LoadingGate : MonoBehaviour
{
	private const int DOORS_HEIGHT = 727;
	
	public GameObject upDoor; 
	public GameObject downDoor;
	
	public UILabel label;
	public UILabel logLabel;
		
	public TweenPosition upTween;
	public TweenPosition downTween;
	
	public AnimationCurve hideCurve;
	public AnimationCurve showCurve;
	public UITweener.Method hideTweenMethod;
	public UITweener.Method showTweenMethod;
	
	public delegate void AnimationDelegate();
	public AnimationDelegate OnOpenAnimationDone;
	public AnimationDelegate OnCloseAnimationStart;
	
	private bool _isFirstDone;
	private Action<string> _callback;
	private string _callbackParam;
	
	private void Start()
	{
		DontDestroyOnLoad(gameObject);
		
		UIRoot uiRoot = gameObject.FindInParents<UIRoot>();
		
		// k converts screen pixels to UI units; e.g. activeHeight 720 on a 1440-pixel screen gives
		// 0.5, so a 2560-pixel width is 1280 units, and with a door x scale of 1024 scaleWidth is
		// 1.25 while scaleHeight is 720/727, about 0.99, so both doors grow by the larger 1.25 and
		// cover both dimensions.
		float k = (float)uiRoot.activeHeight / (float)Screen.height;
		float scaleWidth = (Screen.width * k) / downDoor.transform.localScale.x;
		float scaleHeight = (Screen.height * k) / DOORS_HEIGHT;
		float maxScale = scaleWidth > scaleHeight ? scaleWidth : scaleHeight;
		
		upDoor.transform.localPosition = new Vector3(0, uiRoot.activeHeight * 0.5f);
		downDoor.transform.localPosition = new Vector3(0, -uiRoot.activeHeight * 0.5f - 10);
		
		downDoor.transform.localScale = downDoor.transform.localScale * maxScale;
		upDoor.transform.localScale = upDoor.transform.localScale * maxScale;      
		
		// from copies the edge position set above, so this must come after the placement; playing
		// forward then moves each door from its screen edge toward the centre.
		upTween.from = upDoor.transform.localPosition;
		upTween.to = new Vector3(0, -100*maxScale);
		upTween.onFinished += OnUpFinished;
		
		
		downTween.from = downDoor.transform.localPosition;
		downTween.to = new Vector3(0, 0*maxScale);
		downTween.onFinished += OnDownFinished;
		
	
		label.text = Localization.instance.Get(label.GetComponent<UILocalize>().key);
		logLabel.transform.localPosition = new Vector3(downDoor.transform.localPosition.x + downDoor.transform.localScale.x * 0.5f - 10, 
		                                               downDoor.transform.localPosition.y + 50, -30);
	}
	
	private void OnUpFinished(UITweener tweener)
	{
		if (!_isFirstDone)
		{
			_isFirstDone = true;
			return;
		}
		ApplyCallback(tweener);
	}
	
	private void OnDownFinished(UITweener tweener)
	{
		if (!_isFirstDone)
		{
			_isFirstDone = true;
			return;
		}
		ApplyCallback(tweener);
	}
	
	public void Hide()
	{
		// The close waits for both doors again, as Show's open does.
		_isFirstDone = false;
		
		upTween.animationCurve = hideCurve;
		upTween.method = hideTweenMethod;
		
		downTween.animationCurve = hideCurve;
		downTween.method = hideTweenMethod;

		upTween.Play(false);
		downTween.Play(false);
	}
	
	public void Show(string local, Action<string> callback, string callbackParam)
	{      
		_isFirstDone = false;
		_callback = callback;
		_callbackParam = callbackParam;
		
		upTween.animationCurve = showCurve;
		upTween.method = showTweenMethod;
		
		downTween.animationCurve = showCurve;
		downTween.method = showTweenMethod;
		
		upTween.Play(true);
		downTween.Play(true);
	}
	
	void OnLevelWasLoaded(int levelID) 
	{
		
	}
	
	private void ApplyCallback(UITweener tweener)
	{
		if (_callback != null)
		{
			_callback(_callbackParam);
			// Clearing the callback makes it run once per Show, so the following Hide does not
			// call it again.
			_callback = null;
		}
		
		// Forward is the direction Show plays and reverse the one Hide plays, so each animation
		// picks its own delegate.
		AnimationDelegate animationDelegate = (tweener.direction == AnimationOrTween.Direction.Forward) ? OnOpenAnimationDone
			: OnCloseAnimationStart;
		
		if (animationDelegate != null)
		{
			animationDelegate();
		}
	}
}
