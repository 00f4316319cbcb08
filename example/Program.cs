// The start: does the engine's part. Starts on the Lobby (or the scene named as the first argument)
// and reads typed commands, one a line, until quit or the end of input.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public static void Main (string[] args)
	{
		Start (args.Length > 0 ? args [0] : "Lobby");
		string line;
		while ((line = Console.ReadLine ()) != null && Run (line)) {
		}
		Engine.Quit ();
	}

	public static void Start (string scene)
	{
		Scenes.Register ();
		Engine.LoadScene (scene);
		Engine.Frame ();
	}

	// Runs one command; a player's input is followed by a frame. False on quit.
	public static bool Run (string line)
	{
		string[] words = line.Trim ().Split (' ', 2);
		string name = words.Length > 1 ? words [1].Trim () : "";
		GameObject target = name == "" ? null : GameObject.Find (name);
		switch (words [0]) {
		case "":
			return true;
		case "quit":
			return false;
		case "show":
			foreach (GameObject root in Engine.Roots)
				Show (root, 0);
			return true;
		case "wait":
			if (float.TryParse (name, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
				Engine.Run (seconds);
			else
				Console.WriteLine ("wait takes a number of seconds");
			return true;
		case "load":
			Engine.LoadScene (name);
			break;
		case "pause":
		case "resume":
			Engine.Pause (words [0] == "pause");
			break;
		case "click":
			Button button = target == null ? null : target.GetComponent<Button> ();
			if (button == null || !button.interactable) {
				Console.WriteLine ("No active, interactable button named '" + name + "'");
				return true;
			}
			Engine.Call (button.onClick.Invoke);
			break;
		case "toggle":
			Toggle toggle = target == null ? null : target.GetComponentInChildren<Toggle> ();
			if (toggle == null) {
				Console.WriteLine ("No active toggle in '" + name + "'");
				return true;
			}
			Engine.Call (() => toggle.isOn = !toggle.isOn);
			break;
		default:
			Console.WriteLine ("Unknown command '" + words [0] + "': click, toggle, wait, load, pause, resume, show or quit");
			return true;
		}
		Engine.Frame ();
		return true;
	}

	// The active objects, indented, with each text, toggle, picture and button.
	static void Show (GameObject gameObject, int depth)
	{
		if (!gameObject.activeInHierarchy)
			return;
		string line = new string (' ', depth * 2) + gameObject.name;
		Text text = gameObject.GetComponent<Text> ();
		Image image = gameObject.GetComponent<Image> ();
		Toggle toggle = gameObject.GetComponent<Toggle> ();
		Button button = gameObject.GetComponent<Button> ();
		if (text != null)
			line += " \"" + text.text + "\"";
		if (image != null)
			line += " [picture " + (image.sprite == null || image.sprite.texture == null ? "none" : image.sprite.texture.name) + "]";
		if (toggle != null)
			line += toggle.isOn ? " [x]" : " [ ]";
		if (button != null)
			line += button.interactable ? " (button)" : " (button, off)";
		Console.WriteLine (line);
		foreach (Transform child in gameObject.transform)
			Show (child.gameObject, depth + 1);
	}
}
