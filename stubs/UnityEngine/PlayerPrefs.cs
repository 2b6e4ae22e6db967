// Stand-in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.json in EngineHost.DataPath and saved on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
		}

		static Store store;
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(EngineHost.DataPath, "PlayerPrefs.json"); }
		}

		static Store Data
		{
			get
			{
				if (store == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					store = File.Exists(loadedFrom)
						? JsonSerializer.Deserialize<Store>(File.ReadAllText(loadedFrom)) ?? new Store()
						: new Store();
				}
				return store;
			}
		}

		/// <summary>Forget the cache; the next read loads the file again (EngineHost.Reset).</summary>
		internal static void Unload()
		{
			store = null;
		}

		static void Remove(string key)
		{
			Data.Strings.Remove(key);
			Data.Ints.Remove(key);
			Data.Floats.Remove(key);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string value;
			return Data.Strings.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Remove(key);
			Data.Strings[key] = value ?? string.Empty;
			Save();
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			int value;
			return Data.Ints.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Remove(key);
			Data.Ints[key] = value;
			Save();
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			float value;
			return Data.Floats.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Remove(key);
			Data.Floats[key] = value;
			Save();
		}

		public static bool HasKey(string key)
		{
			return Data.Strings.ContainsKey(key) || Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Remove(key);
			Save();
		}

		public static void DeleteAll()
		{
			store = new Store();
			loadedFrom = FilePath;
			Save();
		}

		/// <summary>
		/// Every setter and DeleteKey call this, so each change rewrites the whole file at once;
		/// Unity keeps changes in memory and writes them only on Save or when the application
		/// quits.
		/// </summary>
		public static void Save()
		{
			Directory.CreateDirectory(EngineHost.DataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
		}
	}
}
