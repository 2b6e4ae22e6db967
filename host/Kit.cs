// Host helpers: what the editor does when a scene or prefab is made (objects, children, components,
// inspector values), and the look-ups the commands use. No game logic.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static class Kit
	{
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

		/// <summary>A new root object.</summary>
		public static GameObject Root(string name, bool active = true)
		{
			var go = new GameObject(name);
			if (!active)
				go.SetActive(false);
			return go;
		}

		/// <summary>The child at a "/"-separated path under parent, made where missing; active: false hides the last one.</summary>
		public static GameObject Child(GameObject parent, string path, bool active = true)
		{
			var current = parent;
			foreach (var name in path.Split('/'))
			{
				var next = FindChild(current, name);
				if (next == null)
				{
					next = new GameObject(name);
					next.transform.SetParent(current.transform, false);
				}
				current = next;
			}
			if (!active && current.activeSelf)
				current.SetActive(false);
			return current;
		}

		public static GameObject FindChild(GameObject parent, string name)
		{
			var t = parent.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				var c = t.GetChild(i).gameObject;
				if (c.name == name)
					return c;
			}
			return null;
		}

		public static RectTransform R(GameObject go)
		{
			return (RectTransform)go.transform;
		}

		public static RectTransform R(GameObject parent, string path, bool active = true)
		{
			return R(Child(parent, path, active));
		}

		/// <summary>The components an object holds, without adding any (GetComponent adds a blank one here).</summary>
		public static Component[] Components(GameObject go)
		{
			return go.GetComponents<Component>();
		}

		public static T Find<T>(GameObject go) where T : Component
		{
			return Components(go).OfType<T>().FirstOrDefault();
		}

		/// <summary>The component of type T on go, added if it has none.</summary>
		public static T Add<T>(GameObject go) where T : Component
		{
			return Find<T>(go) ?? go.AddComponent<T>();
		}

		/// <summary>A component by type name (for the game's internal classes).</summary>
		public static Component Add(GameObject go, string typeName)
		{
			var type = TypeByName(typeName);
			if (type == null)
				throw new InvalidOperationException("no component type " + typeName);
			return Components(go).FirstOrDefault(c => type.IsInstanceOfType(c)) ?? go.AddComponent(type);
		}

		/// <summary>Sets a field or property, public or not: an inspector value.</summary>
		public static void Set(object target, string member, object value)
		{
			var type = target.GetType();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (var t = type; t != null; t = t.BaseType)
			{
				var f = t.GetField(member, flags | BindingFlags.DeclaredOnly);
				if (f != null)
				{
					f.SetValue(target, value);
					return;
				}
				var p = t.GetProperty(member, flags | BindingFlags.DeclaredOnly);
				if (p != null && p.GetSetMethod(true) != null)
				{
					p.SetValue(target, value);
					return;
				}
			}
			throw new MissingMemberException(type.Name, member);
		}

		/// <summary>Calls a method found by reflection, letting its own exception through (not the reflection wrapper).</summary>
		public static object Invoke(MethodInfo method, object target, params object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		/// <summary>A type of the game or the stand-ins by its name or full name.</summary>
		public static Type TypeByName(string name)
		{
			Type found;
			if (typeCache.TryGetValue(name, out found))
				return found;
			foreach (var asm in Assemblies())
			{
				Type[] types;
				try
				{
					types = asm.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				found = types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t)) ?? types.FirstOrDefault(t => t.Name == name);
				if (found != null)
					break;
			}
			if (found != null)
				typeCache[name] = found;
			return found;
		}

		static IEnumerable<Assembly> Assemblies()
		{
			// the game's scripts first, then the stand-ins, then anything else loaded
			var game = typeof(GameManager).Assembly;
			var stubs = typeof(GameObject).Assembly;
			yield return game;
			if (stubs != game)
				yield return stubs;
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
				if (a != game && a != stubs && !a.IsDynamic)
					yield return a;
		}

		/// <summary>Every object of the scene, roots first, depth first.</summary>
		public static IEnumerable<GameObject> All()
		{
			foreach (var root in EngineHost.Roots.ToList())
				foreach (var go in Walk(root))
					yield return go;
		}

		static IEnumerable<GameObject> Walk(GameObject go)
		{
			if (go == null)
				yield break;
			yield return go;
			var t = go.transform;
			for (int i = 0; i < t.childCount; i++)
				foreach (var c in Walk(t.GetChild(i).gameObject))
					yield return c;
		}

		/// <summary>The live component of that type: on an active object first, else any.</summary>
		public static Component Live(Type type)
		{
			Component fallback = null;
			foreach (var go in All())
			{
				var c = Components(go).FirstOrDefault(x => type.IsInstanceOfType(x));
				if (c == null)
					continue;
				if (go.activeInHierarchy)
					return c;
				if (fallback == null)
					fallback = c;
			}
			return fallback;
		}

		/// <summary>The path FindPath takes back: names, or "#N" where a sibling shares the name.</summary>
		public static string PathOf(GameObject go)
		{
			var parts = new List<string>();
			var t = go.transform;
			while (t != null)
			{
				var parent = t.parent;
				string part = t.gameObject.name;
				if (parent != null)
				{
					int index = -1, same = 0;
					for (int i = 0; i < parent.childCount; i++)
					{
						var c = parent.GetChild(i);
						if (c == t)
							index = i;
						if (c.gameObject.name == part)
							same++;
					}
					if (same > 1 || part.Contains("/") || part.StartsWith("#"))
						part = "#" + index;
				}
				parts.Add(part);
				t = parent;
			}
			parts.Reverse();
			return string.Join("/", parts);
		}

		/// <summary>Turns a command's word into a value of the type a parameter or field wants.</summary>
		public static object Convert(string text, Type type)
		{
			var culture = CultureInfo.InvariantCulture;
			if (type == typeof(string))
				return text;
			if (Nullable.GetUnderlyingType(type) != null)
				return string.Equals(text, "null", StringComparison.OrdinalIgnoreCase) ? null : Convert(text, Nullable.GetUnderlyingType(type));
			if (type == typeof(int))
				return int.Parse(text, culture);
			if (type == typeof(long))
				return long.Parse(text, culture);
			if (type == typeof(float))
				return float.Parse(text, culture);
			if (type == typeof(double))
				return double.Parse(text, culture);
			if (type == typeof(bool))
				return ParseBool(text);
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type == typeof(DateTime))
				return DateTime.Parse(text, culture);
			if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
			{
				if (string.Equals(text, "null", StringComparison.OrdinalIgnoreCase))
					return null;
				var go = EngineHost.FindPath(text);
				if (go == null)
					throw new ArgumentException("no object at " + text);
				if (type == typeof(GameObject))
					return go;
				if (type == typeof(RectTransform) || type == typeof(Transform))
					return go.transform;
				var comp = Components(go).FirstOrDefault(c => type.IsInstanceOfType(c));
				if (comp == null)
					throw new ArgumentException("no " + type.Name + " at " + text);
				return comp;
			}
			throw new ArgumentException("can't read a " + type.Name + " from the command line");
		}

		public static bool ParseBool(string text)
		{
			switch (text.ToLowerInvariant())
			{
				case "true":
				case "on":
				case "yes":
				case "1":
					return true;
				case "false":
				case "off":
				case "no":
				case "0":
					return false;
			}
			throw new FormatException("not true/false: " + text);
		}

		/// <summary>One line for a value read back: a scene object by its path, a list by its items.</summary>
		public static string Show(object value)
		{
			if (value == null)
				return "null";
			var uo = value as UnityEngine.Object;
			if ((object)uo != null && uo == null)
				return "null (destroyed)";
			var go = value as GameObject;
			if (go != null)
				return PathOf(go);
			var comp = value as Component;
			if (comp != null)
				return comp.GetType().Name + " at " + PathOf(comp.gameObject);
			if ((object)uo != null)
				return uo.GetType().Name + " " + uo.name;
			if (value is string)
				return (string)value;
			if (value is float)
				return ((float)value).ToString(CultureInfo.InvariantCulture);
			if (value is double)
				return ((double)value).ToString(CultureInfo.InvariantCulture);
			var list = value as System.Collections.IEnumerable;
			if (list != null)
			{
				var items = new List<string>();
				foreach (var item in list)
					items.Add(Show(item));
				return "[" + string.Join(", ", items) + "]";
			}
			var type = value.GetType();
			if (type.IsClass && type.Assembly == typeof(GameManager).Assembly)
			{
				var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public).Select(f => f.Name + "=" + Show(f.GetValue(value)));
				var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null).Select(p => p.Name + "=" + SafeShow(p, value));
				return "{" + string.Join(", ", fields.Concat(props)) + "}";
			}
			return System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		static string SafeShow(PropertyInfo p, object target)
		{
			try
			{
				return Show(p.GetValue(target));
			}
			catch (Exception)
			{
				return "?";
			}
		}
	}
}
