// Stand-in for the Unity engine: Transform and RectTransform (every transform is a RectTransform); a child asked for by name or index is made blank on first use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localScale = Vector3.one;

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		/// <summary>
		/// worldPositionStays is ignored here, and localScale and the RectTransform values stay as
		/// they were; Unity, when it is true, changes the local values so that the world position,
		/// rotation and scale stay the same.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentTransform)
				return;
			for (var t = p; t != null; t = t.parentTransform)
			{
				if (t == this)
					throw new InvalidOperationException("A transform cannot be parented under itself or its children.");
			}
			bool was = gameObject.activeInHierarchy;
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = p;
			if (p != null)
				p.children.Add(this);
			EngineHost.ActiveChanged(gameObject, was);
		}

		/// <summary>The child at that index; missing children up to it are made blank.</summary>
		public Transform GetChild(int index)
		{
			if (index < 0)
				throw new IndexOutOfRangeException("Transform child out of bounds");
			// Unity throws for any index at or past childCount instead of adding blank children.
			while (children.Count <= index)
				NewChild("Child" + children.Count);
			return children[index];
		}

		/// <summary>The child at that "/"-separated path; missing links of the chain are made blank.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (var c in t.children)
				{
					if (c.name == part)
					{
						next = c;
						break;
					}
				}
				// Unity's Find gives null when a link of the path is missing, instead of making a
				// child.
				t = next ?? t.NewChild(part);
			}
			return t;
		}

		public Transform FindChild(string n)
		{
			return Find(n);
		}

		internal Transform NewChild(string childName)
		{
			bool asset = EngineHost.BuildingAsset;
			EngineHost.BuildingAsset = gameObject.isAsset;
			try
			{
				var go = new GameObject(childName);
				go.transform.SetParent(this, false);
				return go.transform;
			}
			finally
			{
				EngineHost.BuildingAsset = asset;
			}
		}

		internal Component FindInChildren(Type type)
		{
			if (!gameObject.activeInHierarchy)
				return null;
			var c = gameObject.FindComponent(type);
			if (c != null)
				return c;
			foreach (var child in children)
			{
				c = child.FindInChildren(type);
				if (c != null)
					return c;
			}
			return null;
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		internal RectTransform()
		{
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}

		/// <summary>The size from the anchors within the parent's rect (the screen for a root) plus sizeDelta, around the pivot.</summary>
		public Rect rect
		{
			get
			{
				Vector2 parentSize = parentTransform is RectTransform
					? ((RectTransform)parentTransform).rect.size
					: new Vector2(Screen.width, Screen.height);
				Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, parentSize);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
	}
}
