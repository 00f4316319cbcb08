/*
 * Holds two clips; Awake stores the component in the static Instance.
 */
using UnityEngine;

public class SoundBase : MonoBehaviour {

	public static SoundBase Instance;

	public AudioClip click;
	public AudioClip coins;

	void Awake () {
		Instance = this;
	}
}
