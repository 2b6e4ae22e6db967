// Stand-in for the Unity engine: GameObject, Component and Behaviour; a missing component is added blank, as a scene file would hold it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly RectTransform rectTransform;
		internal bool activeSelfFlag = true;
		internal bool isAsset;
		internal bool dontDestroyOnLoad;
		internal Func<GameObject> prefabFactory;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			isAsset = EngineHost.BuildingAsset;
			rectTransform = new RectTransform();
			rectTransform.owner = this;
			components.Add(rectTransform);
			EngineHost.ObjectCreated(this);
		}

		public Transform transform
		{
			get { return rectTransform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return activeSelfFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				return activeSelfFlag && (rectTransform.parentTransform == null || rectTransform.parentTransform.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfFlag)
				return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			EngineHost.ActiveChanged(this, was);
		}

		internal Component FindComponent(Type type)
		{
			foreach (var c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		internal static bool CanAdd(Type type)
		{
			return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface;
		}

		/// <summary>The component of that type; when there is none, a blank one is added (null for an interface or abstract type).</summary>
		public Component GetComponent(Type type)
		{
			var c = FindComponent(type);
			if (c == null && CanAdd(type))
				c = AddComponent(type);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		/// <summary>The components of that type on this object (none added).</summary>
		public T[] GetComponents<T>()
		{
			var found = new List<T>();
			foreach (var c in components)
			{
				if (!c.destroyed && c is T)
					found.Add((T)(object)c);
			}
			return found.ToArray();
		}

		/// <summary>Searches this object and its active descendants; when none holds one, a blank one is added here.</summary>
		public T GetComponentInChildren<T>()
		{
			var found = rectTransform.FindInChildren(typeof(T));
			if (found == null && CanAdd(typeof(T)))
				found = AddComponent(typeof(T));
			return (T)(object)found;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
				return rectTransform;
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(componentType, true);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException;
			}
			c.owner = this;
			components.Add(c);
			EngineHost.ComponentAdded(c);
			return c;
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		public override string name
		{
			get { return owner.name; }
			set { owner.name = value; }
		}

		public Component GetComponent(Type type)
		{
			return owner.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return owner.GetComponentInChildren<T>();
		}
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;

		/// <summary>A disabled behaviour gets no Start or Update; its coroutines go on, as in Unity.</summary>
		public bool enabled
		{
			get { return enabledFlag; }
			set { enabledFlag = value; }
		}

		public bool isActiveAndEnabled
		{
			get { return enabledFlag && owner.activeInHierarchy; }
		}
	}
}
