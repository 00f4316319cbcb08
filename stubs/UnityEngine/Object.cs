// Stand-in for the Unity engine (UnityEngine): objects, components, the hierarchy and coroutines,
// with only the members that this project calls. No rendering, physics, input or asset loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the hierarchy in plain lists: a new GameObject joins the engine's roots,
	/// Transform.Attach moves it between the roots and a parent's children, and changes of activity
	/// go through Engine.Refresh, which sends Awake, OnEnable and OnDisable.
	/// </summary>
	public class Object
	{
		public virtual string name { get; set; }

		// A copy of the object with its children and components, at the root, named original + "(Clone)".
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = Copy ((GameObject)original, null);
			copy.name = original.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			Engine.Refresh (copy);
			return copy;
		}

		static GameObject Copy (GameObject original, Transform parent)
		{
			GameObject copy = new GameObject (original.name) { live = false, active = original.activeSelf };
			foreach (Component component in original.components.Where (c => !(c is Transform)))
				copy.components.Add (component.CloneFor (copy));
			foreach (Transform child in original.transform)
				Copy (child.gameObject, copy.transform);
			if (parent != null)
				copy.transform.Attach (parent);
			return copy;
		}

		// Takes effect at the end of the frame.
		public static void Destroy (Object obj)
		{
			// Only GameObjects are accepted: a component fails this cast, whereas Unity's Destroy
			// removes just that component.
			Engine.doomed.Add ((GameObject)obj);
		}

		public override string ToString ()
		{
			return name;
		}
	}

	public class GameObject : Object
	{
		internal bool active = true;
		internal bool live = !Engine.loading, destroyed;
		internal List<Component> components = new List<Component> ();

		public GameObject (string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add (transform);
			Engine.roots.Add (this);
		}

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy {
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive (bool value)
		{
			active = value;
			Engine.Refresh (this);
		}

		public T AddComponent<T> () where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add (component);
			if (live && component is MonoBehaviour behaviour)
				Engine.Enable (behaviour);
			return component;
		}

		public T GetComponent<T> ()
		{
			return components.OfType<T> ().FirstOrDefault ();
		}

		// The object first, then its children depth-first, active ones only.
		public T[] GetComponentsInChildren<T> ()
		{
			return Engine.Tree (this).Where (g => g.activeInHierarchy).SelectMany (g => g.components.OfType<T> ()).ToArray ();
		}

		public T GetComponentInChildren<T> ()
		{
			return GetComponentsInChildren<T> ().FirstOrDefault ();
		}

		// Any depth, active objects only.
		public static GameObject Find (string name)
		{
			return Engine.roots.ToArray ().SelectMany (Engine.Tree).FirstOrDefault (g => g.activeInHierarchy && g.name == name);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T> ()
		{
			return gameObject.GetComponent<T> ();
		}

		// Field values are copied; each copy gets event objects of its own.
		internal Component CloneFor (GameObject owner)
		{
			Component copy = (Component)MemberwiseClone ();
			copy.gameObject = owner;
			for (Type type = GetType (); type != null; type = type.BaseType)
				foreach (FieldInfo field in type.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (field.GetValue (copy) is UnityEventBase unityEvent)
						field.SetValue (copy, Activator.CreateInstance (unityEvent.GetType ()));
			if (copy is MonoBehaviour behaviour)
				behaviour.awoken = behaviour.started = false;
			return copy;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal List<Transform> children = new List<Transform> ();
		public Transform parent { get; private set; }
		public Vector3 position;
		public Quaternion rotation;

		public void SetParent (Transform parent, bool worldPositionStays)
		{
			// worldPositionStays is ignored and position is one plain field, so nothing is
			// recalculated, unlike Unity, which keeps the world position when it is true.
			Attach (parent);
			Engine.Refresh (gameObject);
		}

		internal void Attach (Transform newParent)
		{
			if (parent != null)
				parent.children.Remove (this);
			else
				Engine.roots.Remove (gameObject);
			parent = newParent;
			if (parent != null)
				parent.children.Add (this);
			else
				Engine.roots.Add (gameObject);
		}

		// Direct children only, inactive ones too.
		public Transform Find (string name)
		{
			// Matches the whole name only, while Unity's Transform.Find also follows paths split
			// by '/'.
			return children.FirstOrDefault (c => c.name == name);
		}

		public IEnumerator GetEnumerator ()
		{
			return children.ToArray ().GetEnumerator ();
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken, started;

		public static void print (object message)
		{
			Debug.Log (message);
		}

		public Coroutine StartCoroutine (string methodName)
		{
			return StartCoroutine ((IEnumerator)Engine.Send (this, methodName));
		}

		// Runs at once to its first yield, then resumes on later frames.
		public Coroutine StartCoroutine (IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add (coroutine);
			coroutine.Step ();
			return coroutine;
		}
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		long frame;
		double since;

		internal bool Ready {
			get {
				return frame < Engine.frames && (!(routine.Current is WaitForSeconds wait) || Engine.now >= since + wait.seconds);
			}
		}

		internal void Step ()
		{
			bool more = false;
			Engine.Call (() => more = routine.MoveNext ());
			frame = Engine.frames;
			since = Engine.now;
			if (!more)
				Engine.coroutines.Remove (this);
		}
	}
}
