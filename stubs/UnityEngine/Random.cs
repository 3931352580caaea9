// Stand-in for Unity 4's UnityEngine.Random (engine random numbers, on a seeded System.Random).
namespace UnityEngine
{
	public static class Random
	{
		static int _seed;
		static System.Random _random = new System.Random(0);

		/// Setting it restarts the sequence, so a test can make the game's choices repeatable. Starts at 0.
		public static int seed
		{
			get { return _seed; }
			set
			{
				_seed = value;
				_random = new System.Random(value);
			}
		}

		/// A float between min and max, both included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * (float)_random.NextDouble();
		}

		/// An int from min up to, but not including, max (min itself if they are equal).
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			if (min < max)
				return _random.Next(min, max);
			return min - _random.Next(0, min - max);
		}
	}
}
