// Stand-in for the Unity engine: MonoBehaviour with coroutines and Invoke, and the yield instructions.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	/// <summary>Resumes the next frame.</summary>
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>Resumes once that much scaled time has passed.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;
		internal int waitFrame;
		internal double waitUntil;
		internal bool finished;

		internal Coroutine()
		{
		}
	}

	/// <summary>Awake, Start, Update, OnDestroy and OnApplicationPause are found by name (any access) and called by EngineHost.</summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		/// <summary>Debug.Log.</summary>
		public static void print(object message)
		{
			Debug.Log(message);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineHost.StartCoroutine(this, routine, null);
		}

		/// <summary>Runs the method of that name that returns an IEnumerator; only these can be stopped by name.</summary>
		public Coroutine StartCoroutine(string methodName)
		{
			var method = EngineHost.FindMethod(GetType(), methodName, 0);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine;
			try
			{
				routine = (IEnumerator)method.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
			return EngineHost.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
				routine.finished = true;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			EngineHost.StopCoroutines(c => c.owner == this && c.routine == routine);
		}

		/// <summary>As in Unity, stops only the coroutines started by StartCoroutine(string) with that name.</summary>
		public void StopCoroutine(string methodName)
		{
			EngineHost.StopCoroutines(c => c.owner == this && c.methodName == methodName);
		}

		public void StopAllCoroutines()
		{
			EngineHost.StopCoroutines(c => c.owner == this);
		}

		/// <summary>Calls the method of that name after that much scaled time.</summary>
		public void Invoke(string methodName, float time)
		{
			EngineHost.AddInvoke(this, methodName, time);
		}

		public void CancelInvoke()
		{
			EngineHost.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			EngineHost.CancelInvokes(this, methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return EngineHost.IsInvoking(this, methodName);
		}
	}
}
