// Stand-in for the Unity engine: the driver, the stand-in's own and not Unity API. The start and the
// tests load scenes with it, run frames of game time, send OnApplicationPause and quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameTime = 1 / 16f;

		// A fresh app's state is every field's default: the lists are made at first use.
		static List<GameObject> rootList, doomedList;
		static List<Coroutine> coroutineList;
		static List<KeyValuePair<string, Action>> sceneList;
		internal static bool loading;
		internal static double now;
		internal static long frames;

		internal static List<GameObject> roots { get { return rootList ??= new List<GameObject> (); } }
		internal static List<GameObject> doomed { get { return doomedList ??= new List<GameObject> (); } }
		internal static List<Coroutine> coroutines { get { return coroutineList ??= new List<Coroutine> (); } }
		static List<KeyValuePair<string, Action>> scenes { get { return sceneList ??= new List<KeyValuePair<string, Action>> (); } }

		public static string SceneName { get; private set; }
		public static int SceneIndex { get; private set; }
		public static GameObject[] Roots { get { return roots.ToArray (); } }

		// Scenes take build indices in the order they are added.
		public static void AddScene (string name, Action build)
		{
			scenes.Add (new KeyValuePair<string, Action> (name, build));
		}

		// The current scene's objects end, then the new scene is built inactive and activated.
		public static void LoadScene (string name)
		{
			int index = scenes.FindIndex (s => s.Key == name);
			if (index < 0) {
				Debug.LogError ("Scene '" + name + "' is not in the build");
				return;
			}
			foreach (GameObject root in Roots)
				End (root);
			SceneIndex = index;
			SceneName = name;
			loading = true;
			try {
				scenes [index].Value ();
			} finally {
				loading = false;
			}
			foreach (GameObject root in Roots)
				Refresh (root);
		}

		// Runs frames until that much game time has passed.
		public static void Run (float seconds)
		{
			for (double end = now + seconds; now < end;)
				Frame ();
		}

		public static void Frame ()
		{
			frames++;
			now += FrameTime;
			Time.time = (float)now;
			foreach (MonoBehaviour behaviour in Behaviours ())
				if (!behaviour.started && behaviour.gameObject.live) {
					behaviour.started = true;
					Send (behaviour, "Start");
				}
			foreach (MonoBehaviour behaviour in Behaviours ())
				if (behaviour.gameObject.live)
					Send (behaviour, "Update");
			foreach (Coroutine coroutine in coroutines.ToArray ())
				if (coroutines.Contains (coroutine) && coroutine.Ready)
					coroutine.Step ();
			foreach (GameObject gameObject in doomed.ToArray ())
				End (gameObject);
			doomed.Clear ();
		}

		public static void Pause (bool paused)
		{
			foreach (MonoBehaviour behaviour in Behaviours ())
				Send (behaviour, "OnApplicationPause", paused);
		}

		public static void Quit ()
		{
			foreach (GameObject root in Roots)
				End (root);
			PlayerPrefs.Save ();
		}

		// Runs action once that much game time has passed, at once when none.
		internal static void After (float seconds, Action action)
		{
			if (seconds <= 0) {
				action ();
				return;
			}
			Coroutine coroutine = new Coroutine { routine = Later (seconds, action) };
			coroutines.Add (coroutine);
			coroutine.Step ();
		}

		static IEnumerator Later (float seconds, Action action)
		{
			yield return new WaitForSeconds (seconds);
			action ();
		}

		// Unity logs what a script throws and goes on.
		public static void Call (Action action)
		{
			try {
				action ();
			} catch (Exception e) {
				Debug.LogError (e.GetBaseException ());
			}
		}

		internal static IEnumerable<GameObject> Tree (GameObject gameObject)
		{
			yield return gameObject;
			foreach (Transform child in gameObject.transform)
				foreach (GameObject descendant in Tree (child.gameObject))
					yield return descendant;
		}

		static MonoBehaviour[] Behaviours ()
		{
			return Roots.SelectMany (Tree).Where (g => g.live).SelectMany (g => g.components.OfType<MonoBehaviour> ()).ToArray ();
		}

		// Unity calls its messages by name, private ones too.
		internal static object Send (MonoBehaviour behaviour, string method, params object[] args)
		{
			MethodInfo info = behaviour.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			object result = null;
			if (info != null)
				Call (() => result = info.Invoke (behaviour, args));
			return result;
		}

		internal static void Enable (MonoBehaviour behaviour)
		{
			if (!behaviour.awoken) {
				behaviour.awoken = true;
				Send (behaviour, "Awake");
			}
			Send (behaviour, "OnEnable");
		}

		// Sends Awake and OnEnable, or OnDisable, where an object's activeInHierarchy changed.
		internal static void Refresh (GameObject gameObject)
		{
			if (loading)
				return;
			bool active = gameObject.activeInHierarchy;
			if (active != gameObject.live) {
				gameObject.live = active;
				foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour> ().ToArray ())
					if (active)
						Enable (behaviour);
					else {
						Send (behaviour, "OnDisable");
						coroutines.RemoveAll (c => c.owner == behaviour);
					}
			}
			foreach (Transform child in gameObject.transform)
				Refresh (child.gameObject);
		}

		static void End (GameObject gameObject)
		{
			gameObject.destroyed = true;
			gameObject.transform.Attach (null);
			roots.Remove (gameObject);
			Refresh (gameObject);
			foreach (MonoBehaviour behaviour in Tree (gameObject).SelectMany (g => g.components.OfType<MonoBehaviour> ()).ToArray ())
				if (behaviour.awoken)
					Send (behaviour, "OnDestroy");
		}
	}
}
