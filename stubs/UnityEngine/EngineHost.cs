// Stand-in for the Unity engine: EngineHost is the engine loop the host drives (frames, scenes, lifecycle calls, coroutines, Invoke, destroys); it has no Unity counterpart.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineHost
	{
		class PendingInvoke
		{
			public MonoBehaviour Owner;
			public string Name;
			public double Due;
		}

		public const float FrameTime = 1f / 30f;

		/// <summary>Set by the host: builds the named scene with new GameObject / AddComponent and field sets.</summary>
		public static Action<string> SceneBuilder;

		/// <summary>Reports of the stand-ins ("URL opened: x", "Application quit", ...); standard error when unset.</summary>
		public static Action<string> Report;

		/// <summary>An exception inside Awake/Start/Update/a coroutine/an Invoke/a callback; standard error when unset.</summary>
		public static Action<Exception> ExceptionReported;

		public static string ActiveSceneName { get; private set; }

		static string dataPath;

		/// <summary>Application.persistentDataPath: env GAME_DATA, else ./data (a full path, created).</summary>
		public static string DataPath
		{
			get
			{
				if (dataPath == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_DATA");
					DataPath = string.IsNullOrEmpty(env) ? "data" : env;
				}
				return dataPath;
			}
			set
			{
				dataPath = Path.GetFullPath(value);
				Directory.CreateDirectory(dataPath);
			}
		}

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static int deferDepth;
		static string pendingScene;

		/// <summary>True while a prefab is built for Resources: its objects are assets, outside the scene.</summary>
		internal static bool BuildingAsset { get; set; }

		// ---- the host's calls ----

		/// <summary>The scene's objects without a parent, in creation order.</summary>
		public static IList<GameObject> Roots
		{
			get { return objects.Where(o => !o.destroyed && o.transform.parentTransform == null).ToList(); }
		}

		/// <summary>Builds the scene now, as SceneManager.LoadScene does at the end of a frame.</summary>
		public static void LoadFirstScene(string name)
		{
			BuildScene(name);
		}

		/// <summary>One frame: pending Starts, Updates, coroutines, Invokes, end-of-frame destroys, then a requested scene.</summary>
		public static void Frame()
		{
			Time.frames++;
			Time.delta = FrameTime * Time.timeScale;
			Time.scaledTime += Time.delta;
			Time.unscaledTimeValue += FrameTime;
			Time.realTime += FrameTime;
			Input.thisFrame.Clear();
			Input.thisFrame.UnionWith(Input.pressed);
			Input.pressed.Clear();

			RunStarts();
			foreach (var mb in components.OfType<MonoBehaviour>().ToList())
			{
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
					CallMessage(mb, "Update");
			}
			RunCoroutines();
			RunInvokes();
			FlushDestroys();
			Input.thisFrame.Clear();

			if (pendingScene != null)
			{
				string name = pendingScene;
				pendingScene = null;
				BuildScene(name);
			}
		}

		/// <summary>Frames until that much unscaled time has passed.</summary>
		public static void Wait(float seconds)
		{
			double end = Time.unscaledTimeValue + seconds - 1e-6;
			while (Time.unscaledTimeValue < end)
				Frame();
		}

		/// <summary>Input.GetKeyDown / GetKey answer true for that key during the next frame only.</summary>
		public static void PressKey(KeyCode key)
		{
			Input.pressed.Add(key);
		}

		/// <summary>Input.GetMouseButtonDown(button) answers true during the next frame only.</summary>
		public static void PressMouseButton(int button)
		{
			Input.pressed.Add(KeyCode.Mouse0 + button);
		}

		/// <summary>OnApplicationPause(true) on every live MonoBehaviour, a real sleep, then OnApplicationPause(false).</summary>
		public static void Pause(float realSeconds)
		{
			foreach (var mb in LiveBehaviours())
				CallMessage(mb, "OnApplicationPause", true);
			Thread.Sleep(TimeSpan.FromSeconds(realSeconds));
			Time.realTime += realSeconds;
			foreach (var mb in LiveBehaviours())
				CallMessage(mb, "OnApplicationPause", false);
		}

		/// <summary>Resources.Load(path) gives this prefab ("\" and "/" alike); each Instantiate of it calls the factory again.</summary>
		public static void RegisterPrefab(string path, Func<GameObject> factory)
		{
			path = Resources.Normalize(path);
			Resources.factories[path] = factory;
			Resources.loaded.Remove("prefab:" + path);
		}

		/// <summary>"/"-separated names from a root; "#N" is the N-th child (or root); null when missing.</summary>
		public static GameObject FindPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;
			IList<Transform> level = Roots.Select(g => g.transform).ToList();
			Transform current = null;
			foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Transform next = null;
				int n;
				if (part.StartsWith("#") && int.TryParse(part.Substring(1), out n))
					next = n >= 0 && n < level.Count ? level[n] : null;
				else
					next = level.FirstOrDefault(t => t.name == part);
				if (next == null)
					return null;
				current = next;
				level = current.children;
			}
			return current == null ? null : current.gameObject;
		}

		/// <summary>A new run: destroys every object, clears prefabs, coroutines, invokes, time, input and the PlayerPrefs cache.</summary>
		public static void Reset()
		{
			foreach (var root in Roots)
				DestroyNow(root);
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			pendingAwake = new List<MonoBehaviour>();
			deferDepth = 0;
			pendingScene = null;
			ActiveSceneName = null;
			BuildingAsset = false;
			Resources.factories.Clear();
			Resources.loaded.Clear();
			Time.frames = 0;
			Time.scaledTime = 0;
			Time.unscaledTimeValue = 0;
			Time.realTime = 0;
			Time.delta = 0;
			Time.timeScale = 1f;
			Input.pressed.Clear();
			Input.thisFrame.Clear();
			PlayerPrefs.Unload();
		}

		/// <summary>Runs a callback; an exception is reported instead of thrown.</summary>
		public static void Call(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				ReportException(e);
			}
		}

		// ---- for the stand-ins ----

		internal static void ReportException(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			if (ExceptionReported != null)
				ExceptionReported(e);
			else
				Console.Error.WriteLine("EXCEPTION " + e);
		}

		internal static void Say(string message)
		{
			if (Report != null)
				Report(message);
			else
				Console.Error.WriteLine(message);
		}

		internal static void RequestScene(string name)
		{
			pendingScene = name;
		}

		static void BuildScene(string name)
		{
			foreach (var root in Roots)
			{
				if (!root.dontDestroyOnLoad)
					DestroyNow(root);
			}
			ActiveSceneName = name;
			deferDepth++;
			try
			{
				if (SceneBuilder != null)
					SceneBuilder(name);
			}
			catch (Exception e)
			{
				ReportException(e);
			}
			finally
			{
				EndDefer();
			}
		}

		/// <summary>After a scene build or an Instantiate: wire the null fields of the new behaviours, then Awake them in creation order.</summary>
		static void EndDefer()
		{
			if (deferDepth > 1)
			{
				deferDepth--;
				return;
			}
			for (int i = 0; i < pendingAwake.Count; i++)
			{
				var mb = pendingAwake[i];
				if (!mb.destroyed)
					Call(() => Wire(mb));
			}
			var list = pendingAwake;
			pendingAwake = new List<MonoBehaviour>();
			deferDepth = 0;
			foreach (var mb in list)
			{
				if (!mb.destroyed && mb.gameObject.activeInHierarchy)
					Awaken(mb);
			}
		}

		internal static void ObjectCreated(GameObject go)
		{
			if (!go.isAsset)
				objects.Add(go);
		}

		internal static void ComponentAdded(Component c)
		{
			if (c.gameObject.isAsset)
				return;
			components.Add(c);
			var mb = c as MonoBehaviour;
			if (mb == null)
				return;
			if (deferDepth > 0)
			{
				pendingAwake.Add(mb);
				return;
			}
			Wire(mb);
			if (!mb.destroyed && mb.gameObject.activeInHierarchy)
				Awaken(mb);
		}

		/// <summary>What a scene file would hold: each null public Component/GameObject field (and null element of a
		/// non-null array of them) of a game script gets a blank child named after the field.</summary>
		static void Wire(MonoBehaviour mb)
		{
			if (mb.GetType().Assembly == typeof(EngineHost).Assembly)
				return;
			foreach (var field in mb.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
					continue;
				var type = field.FieldType;
				if (type.IsArray)
				{
					var elementType = type.GetElementType();
					var array = field.GetValue(mb) as Array;
					if (array == null || !Wirable(elementType))
						continue;
					for (int i = 0; i < array.Length; i++)
					{
						if (array.GetValue(i) as Object == null)
							array.SetValue(Blank(mb.gameObject, field.Name + "[" + i + "]", elementType), i);
					}
				}
				else if (Wirable(type) && field.GetValue(mb) as Object == null)
				{
					field.SetValue(mb, Blank(mb.gameObject, field.Name, type));
				}
			}
		}

		static bool Wirable(Type type)
		{
			return type == typeof(GameObject) || GameObject.CanAdd(type);
		}

		static Object Blank(GameObject parent, string name, Type type)
		{
			// A script's field of a script type already on this object or above it is left null, so
			// that a field of the script's own type does not make blank children without end.
			if (typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly != typeof(EngineHost).Assembly)
			{
				for (var t = parent.transform; t != null; t = t.parentTransform)
				{
					if (t.gameObject.FindComponent(type) != null)
						return null;
				}
			}
			var child = parent.transform.children.FirstOrDefault(t => t.name == name) ?? parent.transform.NewChild(name);
			return type == typeof(GameObject) ? (Object)child.gameObject : child.gameObject.GetComponent(type);
		}

		static void Awaken(MonoBehaviour mb)
		{
			if (mb.awoken || mb.destroyed)
				return;
			mb.awoken = true;
			CallMessage(mb, "Awake");
		}

		/// <summary>Activation awakes what never woke; deactivation stops the coroutines below.</summary>
		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			if (go.isAsset || go.activeInHierarchy == wasActive)
				return;
			if (go.activeInHierarchy)
			{
				if (deferDepth > 0)
					return;
				foreach (var mb in components.OfType<MonoBehaviour>().ToList())
				{
					if (!mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy)
						Awaken(mb);
				}
			}
			else
			{
				foreach (var co in coroutines)
				{
					if (!co.owner.gameObject.activeInHierarchy)
						co.finished = true;
				}
			}
		}

		internal static IEnumerable<T> LiveObjects<T>() where T : Object
		{
			if (typeof(T) == typeof(GameObject))
				return objects.Where(g => !g.destroyed && g.activeInHierarchy).Cast<T>().ToList();
			return components.Where(c => !c.destroyed && c is T && c.gameObject.activeInHierarchy).Cast<T>().ToList();
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			return components.OfType<MonoBehaviour>().Where(mb => mb.awoken && !mb.destroyed).ToList();
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (var mb in components.OfType<MonoBehaviour>().ToList())
				{
					if (!mb.awoken || mb.started || mb.destroyed || !mb.isActiveAndEnabled)
						continue;
					mb.started = true;
					any = true;
					var routine = CallMessage(mb, "Start") as IEnumerator;
					if (routine != null)
						StartCoroutine(mb, routine, null);
				}
				if (!any)
					return;
			}
		}

		// ---- lifecycle messages by name ----

		/// <summary>The method of that name and parameter count, any access, on the type or a base below MonoBehaviour.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			string key = type.AssemblyQualifiedName + ":" + name + ":" + parameters;
			MethodInfo found;
			if (methods.TryGetValue(key, out found))
				return found;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition);
				if (found != null)
					break;
			}
			methods[key] = found;
			return found;
		}

		static object CallMessage(MonoBehaviour mb, string name, params object[] args)
		{
			var method = FindMethod(mb.GetType(), name, args.Length);
			if (method == null)
				return null;
			try
			{
				return method.Invoke(mb, args);
			}
			catch (Exception e)
			{
				ReportException(e);
				return null;
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				throw new ArgumentNullException("routine");
			if (owner.destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(Func<Coroutine, bool> match)
		{
			foreach (var co in coroutines)
			{
				if (match(co))
					co.finished = true;
			}
		}

		/// <summary>Runs the coroutine to its next yield; a nested IEnumerator runs inside it.</summary>
		static void Step(Coroutine co)
		{
			while (!co.finished)
			{
				var top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					co.finished = true;
					ReportException(e);
					return;
				}
				if (co.finished)
					return;
				if (co.owner.destroyed)
				{
					co.finished = true;
					return;
				}
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
						co.finished = true;
					continue;
				}
				var yielded = top.Current;
				if (yielded is IEnumerator)
				{
					co.stack.Push((IEnumerator)yielded);
					continue;
				}
				co.waitingFor = yielded;
				co.waitFrame = Time.frames;
				var wait = yielded as WaitForSeconds;
				if (wait != null)
					co.waitUntil = Time.scaledTime + wait.seconds;
				return;
			}
		}

		static bool Ready(Coroutine co)
		{
			if (Time.frames <= co.waitFrame)
				return false;
			if (co.waitingFor is WaitForSeconds)
				return Time.scaledTime + 1e-6 >= co.waitUntil;
			if (co.waitingFor is WWW)
				return ((WWW)co.waitingFor).isDone;
			if (co.waitingFor is Coroutine)
				return ((Coroutine)co.waitingFor).finished;
			return true;
		}

		static void RunCoroutines()
		{
			foreach (var co in coroutines.ToList())
			{
				if (co.finished)
					continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
				{
					co.finished = true;
					continue;
				}
				if (Ready(co))
					Step(co);
			}
			coroutines.RemoveAll(c => c.finished);
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string name, float delay)
		{
			invokes.Add(new PendingInvoke { Owner = owner, Name = name, Due = Time.scaledTime + delay });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string name)
		{
			invokes.RemoveAll(i => i.Owner == owner && (name == null || i.Name == name));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string name)
		{
			return invokes.Any(i => i.Owner == owner && i.Name == name);
		}

		static void RunInvokes()
		{
			var due = invokes.Where(i => i.Due <= Time.scaledTime + 1e-6).OrderBy(i => i.Due).ToList();
			foreach (var invoke in due)
			{
				if (!invokes.Remove(invoke) || invoke.Owner.destroyed)
					continue;
				var method = FindMethod(invoke.Owner.GetType(), invoke.Name, 0);
				if (method == null)
					Debug.LogError("Trying to Invoke method: " + invoke.Owner.GetType().Name + "." + invoke.Name + " couldn't be called.");
				else
					CallMessage(invoke.Owner, invoke.Name);
			}
		}

		// ---- Instantiate and Destroy ----

		internal static GameObject BuildAsset(Func<GameObject> factory)
		{
			bool was = BuildingAsset;
			BuildingAsset = true;
			GameObject prefab;
			try
			{
				prefab = factory();
			}
			finally
			{
				BuildingAsset = was;
			}
			prefab.prefabFactory = factory;
			return prefab;
		}

		/// <summary>A prefab is made again by its factory; another object is copied as blank objects with the same components.
		/// Fields are wired and Awake runs before it returns.</summary>
		internal static Object Instantiate(Object original)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var source = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (source == null)
				throw new NotSupportedException("Instantiate of " + original.GetType().Name);
			GameObject clone;
			bool asset = BuildingAsset;
			BuildingAsset = false;
			deferDepth++;
			try
			{
				clone = source.prefabFactory != null ? source.prefabFactory() : CopyBlank(source);
				clone.name = source.name + "(Clone)";
			}
			finally
			{
				BuildingAsset = asset;
				EndDefer();
			}
			return original is GameObject ? (Object)clone : clone.GetComponent(original.GetType());
		}

		static GameObject CopyBlank(GameObject source)
		{
			var copy = new GameObject(source.name);
			var from = source.rectTransform;
			var to = copy.rectTransform;
			to.anchorMin = from.anchorMin;
			to.anchorMax = from.anchorMax;
			to.anchoredPosition = from.anchoredPosition;
			to.sizeDelta = from.sizeDelta;
			to.pivot = from.pivot;
			to.localScale = from.localScale;
			foreach (var c in source.components)
			{
				if (!(c is Transform) && !c.destroyed)
					copy.AddComponent(c.GetType());
			}
			foreach (var child in from.children)
				CopyBlank(child.gameObject).transform.SetParent(to, false);
			copy.activeSelfFlag = source.activeSelfFlag;
			return copy;
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj != null && !destroyQueue.Contains(obj))
				destroyQueue.Add(obj);
		}

		static void FlushDestroys()
		{
			while (destroyQueue.Count > 0)
			{
				var list = destroyQueue.ToList();
				destroyQueue.Clear();
				foreach (var obj in list)
					DestroyNow(obj);
			}
		}

		/// <summary>A GameObject goes with its children (OnDestroy on each behaviour that woke); a component goes alone.</summary>
		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			var go = obj as GameObject;
			if (go != null)
			{
				var subtree = new List<GameObject>();
				Collect(go, subtree);
				foreach (var g in subtree)
				{
					foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
					{
						if (mb.awoken && !mb.destroyed)
							CallMessage(mb, "OnDestroy");
					}
				}
				if (go.destroyed)
					return;
				var parent = go.transform.parentTransform;
				if (parent != null)
					parent.children.Remove(go.transform);
				go.transform.parentTransform = null;
				foreach (var g in subtree)
				{
					g.destroyed = true;
					foreach (var c in g.components)
						c.destroyed = true;
				}
				objects.RemoveAll(o => o.destroyed);
				components.RemoveAll(c => c.destroyed);
				return;
			}
			if (obj is Transform)
			{
				Debug.LogWarning("Destroying a Transform is not permitted; destroy the GameObject instead.");
				return;
			}
			var component = obj as Component;
			if (component != null)
			{
				var mb = component as MonoBehaviour;
				if (mb != null && mb.awoken)
					CallMessage(mb, "OnDestroy");
				component.destroyed = true;
				component.gameObject.components.Remove(component);
				components.Remove(component);
				return;
			}
			obj.destroyed = true;
		}

		static void Collect(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (var child in go.transform.children)
				Collect(child.gameObject, into);
		}
	}
}
