// Starts the game as example/ does, as a fresh app on files of the test's own, and drives it with
// the start's typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using InitScriptName;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior (DisableTestParallelization = true)]

sealed class App
{
	readonly string dir = Directory.CreateTempSubdirectory ().FullName;
	public readonly StringWriter Log = new StringWriter ();

	public App (Action<JsonObject> graph = null)
	{
		Reset ();
		Environment.SetEnvironmentVariable ("PLAYERPREFS_FILE", Path.Combine (dir, "prefs.json"));
		Environment.SetEnvironmentVariable ("PLAYFAB_ACCOUNTS_FILE", Path.Combine (dir, "accounts.json"));
		Environment.SetEnvironmentVariable ("FB_GRAPH_FILE", Path.Combine (dir, "graph.json"));
		Graph (graph);
		Console.SetOut (Log);
	}

	public string AccountsFile { get { return Path.Combine (dir, "accounts.json"); } }

	// The sample graph from stubs/, changed by edit.
	public App Graph (Action<JsonObject> edit)
	{
		JsonObject graph = JsonNode.Parse (File.ReadAllText (Path.Combine (AppContext.BaseDirectory, "graph.json"))).AsObject ();
		edit?.Invoke (graph);
		File.WriteAllText (Path.Combine (dir, "graph.json"), graph.ToJsonString ());
		return this;
	}

	public App Start (string scene = "Lobby")
	{
		Program.Start (scene);
		return this;
	}

	public App Do (params string[] commands)
	{
		foreach (string command in commands)
			Program.Run (command);
		return this;
	}

	public App Quit ()
	{
		Engine.Quit ();
		Reset ();
		return this;
	}

	// The logged-in PlayFab player's data, or null when no one is logged in there.
	public static Dictionary<string, string> PlayFabData ()
	{
		Dictionary<string, string> data = null;
		PlayFabClientAPI.GetUserData (new GetUserDataRequest (), result => data = result.Data.ToDictionary (p => p.Key, p => p.Value.Value), error => { });
		return data;
	}

	public static string[] Texts (string list)
	{
		return GameObject.Find (list).GetComponentsInChildren<Text> ().Select (t => t.text).ToArray ();
	}

	public static string[] Pictures (string list)
	{
		return GameObject.Find (list).GetComponentsInChildren<Image> ().Where (i => i.sprite != null).Select (i => i.sprite.texture.name).ToArray ();
	}

	// As a new process would: every static field of the game and of the stand-ins back to its default,
	// which is each one's first value.
	static void Reset ()
	{
		foreach (Type type in typeof (InitScript).Assembly.GetTypes ().Concat (typeof (Engine).Assembly.GetTypes ())) {
			FieldInfo[] fields = type.GetFields (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where (f => !f.IsLiteral && !f.IsInitOnly).ToArray ();
			if (type.IsGenericTypeDefinition || type.Name.Contains ('<') || fields.Length == 0)
				continue;
			foreach (FieldInfo field in fields)
				field.SetValue (null, null);
		}
	}
}
