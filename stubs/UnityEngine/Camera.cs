// Stand-in for Unity 4's UnityEngine.Camera (an orthographic camera: conversions between screen, viewport and world).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// Half the screen height in world units (stand-in field; 320 maps one pixel to one unit on a 640 high screen).
		public float orthographicSize = 320f;

		float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

		/// world = position + (screen - screen centre) * units per pixel; z is the distance from the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float k = UnitsPerPixel;
			return new Vector3(c.x + (position.x - Screen.width / 2f) * k, c.y + (position.y - Screen.height / 2f) * k, c.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float k = UnitsPerPixel;
			return new Vector3((position.x - c.x) / k + Screen.width / 2f, (position.y - c.y) / k + Screen.height / 2f, position.z - c.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 s = WorldToScreenPoint(position);
			return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
		}
	}
}
