// Stand-in for Unity 4's UnityEngine.UnityException and UnityEngine.MissingReferenceException.
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message)
		{
		}
	}
}
