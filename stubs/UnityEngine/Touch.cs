// Stand-in for Unity 4's UnityEngine.Touch (engine value type: one finger on the screen, set by the host).
namespace UnityEngine
{
	public struct Touch
	{
		Vector2 _position;
		Vector2 _deltaPosition;
		TouchPhase _phase;

		/// Stand-in only: how the host makes a touch for Input.touches.
		public Touch(Vector2 position, Vector2 deltaPosition, TouchPhase phase)
		{
			_position = position;
			_deltaPosition = deltaPosition;
			_phase = phase;
		}

		public Vector2 position { get { return _position; } }
		public Vector2 deltaPosition { get { return _deltaPosition; } }
		public TouchPhase phase { get { return _phase; } }
	}
}
