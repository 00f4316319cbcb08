// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): logging, time, saved
// preferences, textures, sounds and downloads, with only the members that this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log (object message)
		{
			Console.WriteLine (message);
		}

		public static void LogError (object message)
		{
			Console.WriteLine ("ERROR: " + message);
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		static float? scale;

		public static float timeScale { get { return scale ?? 1; } set { scale = value; } }
	}

	public static class Application
	{
		public static int loadedLevel { get { return Engine.SceneIndex; } }
	}

	// Kept in the file that the PLAYERPREFS_FILE setting names, read at first use and written by Save.
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int> ();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float> ();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string> ();
		}

		static Store store;

		static string FilePath { get { return Environment.GetEnvironmentVariable ("PLAYERPREFS_FILE") ?? "PlayerPrefs.json"; } }

		static Store Data { get { return store ??= File.Exists (FilePath) ? JsonSerializer.Deserialize<Store> (File.ReadAllText (FilePath)) : new Store (); } }

		public static int GetInt (string key, int defaultValue = 0)
		{
			return Data.Ints.TryGetValue (key, out int value) ? value : defaultValue;
		}

		public static float GetFloat (string key, float defaultValue = 0)
		{
			return Data.Floats.TryGetValue (key, out float value) ? value : defaultValue;
		}

		public static string GetString (string key, string defaultValue = "")
		{
			return Data.Strings.TryGetValue (key, out string value) ? value : defaultValue;
		}

		public static void SetInt (string key, int value)
		{
			Data.Ints [key] = value;
		}

		public static void SetFloat (string key, float value)
		{
			Data.Floats [key] = value;
		}

		public static void SetString (string key, string value)
		{
			Data.Strings [key] = value;
		}

		public static void Save ()
		{
			File.WriteAllText (FilePath, JsonSerializer.Serialize (Data));
		}

		public static void DeleteAll ()
		{
			store = new Store ();
		}
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2 (float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x, y, z;
	}

	public struct Quaternion
	{
		public float x, y, z, w;
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect (float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public enum TextureFormat
	{
		DXT1,
	}

	// Blank: the stand-in draws nothing, so a picture is known by its size and name.
	public class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D (int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// format and mipChain are ignored.
		/// </summary>
		public Texture2D (int width, int height, TextureFormat format, bool mipChain) : this (width, height)
		{
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		/// <summary>
		/// Only the texture is kept; rect and pivot are dropped, while Unity keeps them in the
		/// sprite.
		/// </summary>
		public static Sprite Create (Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture };
		}
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Component
	{
		public float volume = 1;

		/// <summary>
		/// Only logs the clip: nothing plays and volume is never applied, unlike Unity.
		/// </summary>
		public void PlayOneShot (AudioClip clip)
		{
			Debug.Log ("PlayOneShot " + clip);
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	// There is no network here: a download is done at once and gives a blank picture named after its url.
	public class WWW : IDisposable
	{
		readonly string url;

		public WWW (string url)
		{
			this.url = url;
		}

		public bool isDone { get { return true; } }

		public Texture2D texture { get { return new Texture2D (64, 64) { name = url }; } }

		/// <summary>
		/// Only renames the texture and keeps its size as made, where Unity replaces its pixels and
		/// size with the downloaded image.
		/// </summary>
		public void LoadImageIntoTexture (Texture2D texture)
		{
			texture.name = url;
		}

		public void Dispose ()
		{
		}
	}

	public class WWWForm
	{
		internal Dictionary<string, string> fields = new Dictionary<string, string> ();

		public void AddField (string fieldName, string value)
		{
			fields [fieldName] = value;
		}

		public void AddField (string fieldName, int i)
		{
			AddField (fieldName, i.ToString ());
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene ()
		{
			return new Scene { name = Engine.SceneName };
		}
	}
}
