// Stand-in for the Unity engine's UI and events (UnityEngine.UI, UnityEngine.Events), with only the
// members that this project calls.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	/// <summary>
	/// Events call their listeners in the order added, over a copy so a listener can add more; the
	/// UI classes only hold values and draw nothing.
	/// </summary>
	public delegate void UnityAction ();

	public delegate void UnityAction<T0> (T0 arg0);

	public abstract class UnityEventBase
	{
	}

	public class UnityEvent : UnityEventBase
	{
		List<UnityAction> listeners = new List<UnityAction> ();

		public void AddListener (UnityAction call)
		{
			listeners.Add (call);
		}

		public void Invoke ()
		{
			foreach (UnityAction call in listeners.ToArray ())
				call ();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		List<UnityAction<T0>> listeners = new List<UnityAction<T0>> ();

		public void AddListener (UnityAction<T0> call)
		{
			listeners.Add (call);
		}

		public void Invoke (T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToArray ())
				call (arg0);
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text;
	}

	public class Image : MonoBehaviour
	{
		public Sprite sprite;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent ();
	}

	public class Toggle : Selectable
	{
		bool on;

		public UnityEvent<bool> onValueChanged = new UnityEvent<bool> ();

		// A new value calls the listeners with it.
		public bool isOn {
			get { return on; }
			set {
				if (value == on)
					return;
				on = value;
				onValueChanged.Invoke (value);
			}
		}
	}
}
