/*
 * Writes smoothed frame time and frame rate each frame to the Text on this object.
 */
using UnityEngine;
using UnityEngine.UI;


public class FPSDisplay : MonoBehaviour {

	private float deltaTime;
	private Text _txt;

	void Awake() {
		_txt = GetComponent<Text>();
	}

	void Update() {
		// Moves the average a tenth of the way toward the latest frame time, so single spikes
		// barely show.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;

		_txt.text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
	}
}
