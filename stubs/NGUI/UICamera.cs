// Stand-in for NGUI 2's UICamera: its statics (current camera, last hit, fall-through receiver) and event mask; it casts no rays.
// currentCamera is the camera of the UICamera that last woke up or updated. EngineHost.OnReset clears the statics.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static Camera currentCamera;
	public static RaycastHit lastHit;
	public static GameObject fallThrough;

	public LayerMask eventReceiverMask = -1;

	static UICamera()
	{
		EngineHost.OnReset += () =>
		{
			currentCamera = null;
			lastHit = new RaycastHit();
			fallThrough = null;
		};
	}

	void Awake()
	{
		currentCamera = GetComponent<Camera>();
	}

	void Update()
	{
		currentCamera = GetComponent<Camera>();
	}
}
