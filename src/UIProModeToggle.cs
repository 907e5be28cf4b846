/*
 * A change to any toggle goes through ToggleProMode, which saves the flag under ProModeOn, shows
 * or hides ProModeGO and sets the other toggles to match without firing their listeners. Start
 * does the same sync from the saved flag.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Mirrors the saved pro-mode flag on several toggles and keeps them greyed out until
/// LastAssembledType reaches EightColors.
/// </summary>
public class UIProModeToggle : MonoBehaviour {
	
	public GameObject ProModeGO;
	
	public Toggle[] Toggles;
	public Image[] ProModeToggleImages;


	void Start() {
		bool onoff = PlayerPrefs.GetInt("ProModeOn", 0) == 1;
		foreach (Toggle t in Toggles) {
			// The listeners are swapped out while isOn is set, so loading the saved value does not
			// call ToggleProMode or rewrite the preference; they are put back afterwards.
			Toggle.ToggleEvent te = t.onValueChanged;
			t.onValueChanged = new Toggle.ToggleEvent();
			t.isOn = onoff;
			t.onValueChanged = te;
		}
		toggleProMode(onoff);
		// Only locks here. Start never unlocks, so when the type has been reached the toggles keep
		// the interactable state set on them in the scene.
		if (PlayerPrefs.GetInt("LastAssembledType", 0) < (int)SphereSwitcher.SphereType.EightColors)
			HideProMode();
	}

	public void UnlockProMode() {
		foreach (Image proModeImage in ProModeToggleImages) {
			proModeImage.color = Color.white;
		}
		foreach (Toggle toggle in Toggles) {
			toggle.interactable = true;
		}
	}

	public void HideProMode() { // Makes the ProMode toggles unable to be toggled
		foreach (Image proModeImage in ProModeToggleImages) {
			// Same white at half alpha, so the toggles look disabled.
			proModeImage.color = new Color(1, 1, 1, 0.5f);
		}

		foreach (Toggle toggle in Toggles) {
			toggle.interactable = false;
		}
	}

	public void ShowProMode() {
		// Re-enables only on an exact match with EightColors, whereas UnlockProMode re-enables
		// without any check.
		if (PlayerPrefs.GetInt("LastAssembledType", 0) == (int)SphereSwitcher.SphereType.EightColors) {
			foreach (Image proModeImage in ProModeToggleImages) {
				proModeImage.color = Color.white;
			}
			foreach (Toggle toggle in Toggles) {
				toggle.interactable = true;
			}
		}
	}

	public void ToggleProMode(bool value) {
		Debug.Log(value);
		toggleProMode(value);
		PlayerPrefs.SetInt("ProModeOn", ((value) ? 1 : 0));

		foreach (Toggle t in Toggles) {
			// Only toggles that differ are set, so the toggle that raised the event is left alone.
			if (t.isOn != value) {
				Toggle.ToggleEvent te = t.onValueChanged;
				t.onValueChanged = new Toggle.ToggleEvent();
				t.isOn = value;
				t.onValueChanged = te;
			}
		}
	}

	private void toggleProMode(bool value) {
		Sphere sphere = SphereSwitcher.Instance.CurrentSphere;
		// While the current sphere is animating, ProModeGO keeps its state, but the flag has still
		// been saved by the caller.
		if (sphere == null || !sphere.Animating)
			ProModeGO.SetActive(value);
	}
}
