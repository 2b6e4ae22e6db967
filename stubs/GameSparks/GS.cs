// Stand-in for the GameSparks SDK's service object (GameSparks.Core.GS) and for the SDK component
// that, in a Unity scene, hands the service's answers to the game on the main thread.
// The service here is the in-process backend (Stubs.GameSparksBackend), so it is always available;
// like the real SDK, every answer (and the "available" notice) reaches the game on a later frame,
// never inside the call that sent the request.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameSparks.Core
{
	public static class GS
	{
		static Action<bool> availableHandlers;

		/// <summary>True: the in-process backend is always reachable.</summary>
		public static bool Available { get { return true; } }

		/// <summary>
		/// Raised with true when the service can be used. A handler added here is told on the next
		/// frame, as the SDK tells its listeners once it has connected.
		/// </summary>
		public static event Action<bool> GameSparksAvailable
		{
			add
			{
				availableHandlers += value;
				if (value != null)
				{
					GSCallbacks.Post(() =>
					{
						// Only if it is still listening by then.
						if (availableHandlers != null && Array.IndexOf(availableHandlers.GetInvocationList(), value) >= 0)
							value(Available);
					});
				}
			}
			remove
			{
				availableHandlers -= value;
			}
		}

		internal static void Reset()
		{
			availableHandlers = null;
		}
	}

	/// <summary>
	/// Runs queued SDK callbacks on the next frame, from the Update of a hidden object that lives
	/// across scene loads (made on first use). Each callback runs through EngineHost.Call, so an
	/// exception in it is reported like any other callback's.
	/// </summary>
	public class GSCallbacks : MonoBehaviour
	{
		static readonly List<Action> queue = new List<Action>();
		static GSCallbacks pump;

		public static void Post(Action callback)
		{
			if (callback == null)
				return;
			queue.Add(callback);
			EnsurePump();
		}

		/// <summary>Forgets queued callbacks (a new run).</summary>
		public static void Clear()
		{
			queue.Clear();
			pump = null;
		}

		static void EnsurePump()
		{
			if (pump != null)
				return;
			var go = new GameObject("GameSparks");
			pump = go.AddComponent<GSCallbacks>();
			DontDestroyOnLoad(go);
		}

		void Update()
		{
			if (pump != this)
				return;
			if (queue.Count == 0)
				return;
			// Callbacks posted while these run wait for the next frame.
			var batch = queue.ToArray();
			queue.Clear();
			foreach (var callback in batch)
				EngineHost.Call(callback);
		}

		void OnDestroy()
		{
			if (pump == this)
				pump = null;
		}
	}
}
