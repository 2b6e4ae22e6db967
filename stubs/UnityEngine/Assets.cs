// Stand-in for the Unity engine: Texture2D (PNG size from the bytes, PNG encoding), ScreenCapture, Sprite, Animator and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5
	}

	/// <summary>Holds a size (and the PNG it was loaded from), not pixels.</summary>
	public class Texture2D : Object
	{
		int w;
		int h;
		byte[] png;

		public Texture2D(int width, int height)
		{
			w = width;
			h = height;
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
		{
		}

		public int width
		{
			get { return w; }
		}

		public int height
		{
			get { return h; }
		}

		/// <summary>Takes the size from the PNG header; false (size kept) when the bytes are not a PNG.</summary>
		public bool LoadImage(byte[] data)
		{
			int pw, ph;
			if (!ReadPngSize(data, out pw, out ph))
				return false;
			w = pw;
			h = ph;
			png = (byte[])data.Clone();
			return true;
		}

		internal static bool ReadPngSize(byte[] data, out int width, out int height)
		{
			width = height = 0;
			byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
			if (data == null || data.Length < 24)
				return false;
			for (int i = 0; i < 8; i++)
			{
				if (data[i] != signature[i])
					return false;
			}
			if (Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
				return false;
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return width > 0 && height > 0;
		}

		/// <summary>The PNG it was loaded from, else a blank (transparent) RGBA PNG of its size.</summary>
		public byte[] EncodeToPNG()
		{
			return png != null ? (byte[])png.Clone() : BlankPng(w, h);
		}

		static byte[] BlankPng(int width, int height)
		{
			var raw = new byte[(width * 4 + 1) * height];   // filter byte 0 and zero pixels on each row
			byte[] compressed;
			using (var ms = new MemoryStream())
			{
				using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
					z.Write(raw, 0, raw.Length);
				compressed = ms.ToArray();
			}
			var ihdr = new byte[13];
			WriteInt(ihdr, 0, width);
			WriteInt(ihdr, 4, height);
			ihdr[8] = 8;    // bit depth
			ihdr[9] = 6;    // RGBA
			using (var png = new MemoryStream())
			{
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				WriteChunk(png, "IHDR", ihdr);
				WriteChunk(png, "IDAT", compressed);
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		static void WriteInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			WriteInt(head, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			var crc = new byte[4];
			WriteInt(crc, 0, (int)Crc(head, 4, 4, data));
			s.Write(crc, 0, 4);
		}

		static uint Crc(byte[] head, int offset, int count, byte[] data)
		{
			uint c = 0xFFFFFFFF;
			for (int i = 0; i < count + data.Length; i++)
			{
				byte b = i < count ? head[offset + i] : data[i - count];
				c ^= b;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			return c ^ 0xFFFFFFFF;
		}
	}

	public static class ScreenCapture
	{
		/// <summary>A blank texture of the screen's size.</summary>
		public static Texture2D CaptureScreenshotAsTexture()
		{
			return new Texture2D(Screen.width, Screen.height) { name = "Screenshot" };
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		/// <summary>The sprite takes the texture's name.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? string.Empty : texture.name };
		}
	}

	public class Animator : Behaviour
	{
		/// <summary>The state last played (null before any).</summary>
		public string CurrentState { get; private set; }

		public void Play(string stateName)
		{
			CurrentState = stateName;
		}
	}

	/// <summary>Registered prefabs (EngineHost.RegisterPrefab), else a blank placeholder named by the path.</summary>
	public static class Resources
	{
		internal static readonly Dictionary<string, Func<GameObject>> factories = new Dictionary<string, Func<GameObject>>();
		internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static string Normalize(string path)
		{
			return path.Replace('\\', '/');
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		static Object Load(string path, Type type)
		{
			// As on a phone, a Resources path takes forward slashes only: a backslash path finds nothing.
			if (path.Contains('\\'))
				return null;
			if (type == typeof(Sprite) || type == typeof(Texture2D))
			{
				string key = type.Name + ":" + path;
				Object asset;
				if (!loaded.TryGetValue(key, out asset))
				{
					var tex = new Texture2D(128, 128) { name = path };
					asset = type == typeof(Texture2D) ? (Object)tex : Sprite.Create(tex, new Rect(0, 0, 128, 128), Vector2.zero);
					loaded[key] = asset;
				}
				return asset;
			}
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
				return null;
			var prefab = LoadPrefab(path, type);
			return type == typeof(GameObject) ? (Object)prefab : prefab.GetComponent(type);
		}

		static GameObject LoadPrefab(string path, Type type)
		{
			Object cached;
			if (loaded.TryGetValue("prefab:" + path, out cached))
				return (GameObject)cached;
			Func<GameObject> factory;
			if (!factories.TryGetValue(path, out factory))
			{
				string prefabName = path.Substring(path.LastIndexOf('/') + 1);
				factory = () =>
				{
					var go = new GameObject(prefabName);
					if (GameObject.CanAdd(type) && !typeof(Transform).IsAssignableFrom(type))
						go.AddComponent(type);
					return go;
				};
			}
			var prefab = EngineHost.BuildAsset(factory);
			loaded["prefab:" + path] = prefab;
			return prefab;
		}
	}
}
