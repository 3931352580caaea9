// Stand-in for Unity 4's UnityEngine.Rect (engine value type).
namespace UnityEngine
{
	public struct Rect
	{
		float _x;
		float _y;
		float _width;
		float _height;

		public Rect(float left, float top, float width, float height)
		{
			_x = left;
			_y = top;
			_width = width;
			_height = height;
		}

		public float x { get { return _x; } set { _x = value; } }
		public float y { get { return _y; } set { _y = value; } }
		public float width { get { return _width; } set { _width = value; } }
		public float height { get { return _height; } set { _height = value; } }
		/// <summary>
		/// Read-only here, unlike Unity, where setting xMax or yMax changes width or height.
		/// </summary>
		public float xMax { get { return _x + _width; } }
		public float yMax { get { return _y + _height; } }

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _width, _height);
		}
	}
}
