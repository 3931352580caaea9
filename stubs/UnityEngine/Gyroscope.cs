// Stand-in for Unity 4's UnityEngine.Gyroscope (Input.gyro; a device lying still, settable by the host).
namespace UnityEngine
{
	public class Gyroscope
	{
		public bool enabled { get; set; }

		/// Gravity in the device's frame; the host may set it (stand-in only setter).
		public Vector3 gravity { get; set; }
	}
}
