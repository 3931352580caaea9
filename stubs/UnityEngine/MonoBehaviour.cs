// Stand-in for Unity 4's UnityEngine.MonoBehaviour (engine: base of scripts; coroutines and invokes).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		/// OnEnable has run and OnDisable not since.
		internal bool isOn;
		internal bool started;

		/// Runs the routine up to its first yield now, then on in the frames as it asks.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				return null;
			return EngineHost.StartCoroutine(this, routine);
		}

		/// Starts the coroutine method of that name, passing value when it takes a parameter.
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = EngineHost.FindMethod(GetType(), methodName, value != null);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object routine;
			try
			{
				routine = m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { value } : null);
			}
			catch (TargetInvocationException e)
			{
				EngineHost.LogException(e.InnerException);
				return null;
			}
			return StartCoroutine(routine as IEnumerator);
		}

		/// Calls the method of that name after time game seconds.
		public void Invoke(string methodName, float time)
		{
			EngineHost.Invoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineHost.Invoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke(string methodName)
		{
			EngineHost.CancelInvoke(this, methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return EngineHost.IsInvoking(this, methodName);
		}
	}

	public class YieldInstruction
	{
	}

	/// What StartCoroutine returns; yielding it waits for that coroutine to end.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal object wait;
		internal int waitFrame;
		internal float waitUntil;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}

	/// Waits game (scaled) seconds.
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// Application.LoadLevelAsync's load, done on the next frame.
	public class AsyncOperation : YieldInstruction
	{
		internal bool isDone;
	}
}
