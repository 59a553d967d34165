// Stand-in for Unity's PlayerPrefs and WWW: preferences kept in a JSON file, downloads read from a local folder that replaces the server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Setting: the file the preferences are kept in (environment DIGFENDER_PLAYERPREFS, default PlayerPrefs.json here).
		public static string FilePath = Environment.GetEnvironmentVariable("DIGFENDER_PLAYERPREFS") ?? "PlayerPrefs.json";

		static Dictionary<string, string> values;
		static string loadedFrom;

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
				}
				return values;
			}
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value.ToString();
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out string v) ? v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}

	public class WWW : IDisposable
	{
		// Setting: the folder that stands in for the news and code server (environment DIGFENDER_SERVER, default stubs/server).
		public static string ServerRoot = Environment.GetEnvironmentVariable("DIGFENDER_SERVER") ?? FindServerFolder();

		public readonly string url;
		public string text { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public bool isDone { get { return true; } }

		public WWW(string url)
		{
			this.url = url;
			Uri uri = new Uri(url);
			string file = Path.Combine(ServerRoot, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
			if (File.Exists(file))
			{
				bytes = File.ReadAllBytes(file);
				text = File.ReadAllText(file);
			}
			else
			{
				error = "404 Not Found: " + url;
				text = "";
			}
		}

		// Images are not here: a blank texture.
		public Texture2D texture
		{
			get { return new Texture2D(2, 2) { name = url }; }
		}

		public void Dispose()
		{
		}

		static string FindServerFolder()
		{
			foreach (string start in new[] { Environment.CurrentDirectory, AppContext.BaseDirectory })
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string candidate = Path.Combine(d.FullName, "stubs", "server");
					if (Directory.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return Path.Combine("stubs", "server");
		}
	}
}
