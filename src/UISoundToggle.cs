/*
 * Keeps the sound and music toggles in line with the saved SoundOn and MusicOn flags, where a
 * toggle that is on means muted. OnEnable reads both flags, defaulting to on, sets the toggles
 * without firing their listeners and shows or hides SoundGO and MusicGO. ToggleSound and
 * ToggleMusic save the new state and bring the other toggles of their group into line.
 */
using UnityEngine;
using UnityEngine.UI;


public class UISoundToggle : MonoBehaviour {

    public GameObject MusicGO;
    public GameObject SoundGO;

    public Toggle[] SoundToggles;
    public Toggle[] MusicToggles;


    private void OnEnable() {
        bool soundOn = PlayerPrefs.GetInt("SoundOn", 1) == 1;
        bool musicOn = PlayerPrefs.GetInt("MusicOn", 1) == 1;

        foreach (Toggle t in SoundToggles) {
            // Listeners are swapped out so setting isOn does not call ToggleSound and overwrite
            // the preference.
            Toggle.ToggleEvent te = t.onValueChanged;
            t.onValueChanged = new Toggle.ToggleEvent();
            // Inverted: SoundOn stored as 1 leaves the toggle off.
            t.isOn = !soundOn;
            t.onValueChanged = te;
        }
        foreach (Toggle t in MusicToggles) {
            Toggle.ToggleEvent te = t.onValueChanged;
            t.onValueChanged = new Toggle.ToggleEvent();
            t.isOn = !musicOn;
            t.onValueChanged = te;
        }
        toggleSound(soundOn);
        toggleMusic(musicOn);
    }

    public void ToggleSound(bool value) {
        // A toggle turned on (value true) hides SoundGO and stores 0, meaning muted.
        toggleSound(!value);
        PlayerPrefs.SetInt("SoundOn", ((value) ? 0 : 1));
        foreach (Toggle t in SoundToggles) {
            // Only toggles that differ are set, leaving the one that raised the event alone.
            if (t.isOn != value) {
                Toggle.ToggleEvent te = t.onValueChanged;
                t.onValueChanged = new Toggle.ToggleEvent();
                t.isOn = value;
                t.onValueChanged = te;
            }
        }
    }

    private void toggleSound(bool value) {
        SoundGO.SetActive(value);
    }

    public void ToggleMusic(bool value) {
        // Same inverted mapping as ToggleSound, applied to MusicGO and MusicOn.
        toggleMusic(!value);
        PlayerPrefs.SetInt("MusicOn", ((value) ? 0 : 1));
        foreach (Toggle t in MusicToggles) {
            if (t.isOn != value) {
                Toggle.ToggleEvent te = t.onValueChanged;
                t.onValueChanged = new Toggle.ToggleEvent();
                t.isOn = value;
                t.onValueChanged = te;
            }
        }
    }

    private void toggleMusic(bool value) {
        MusicGO.SetActive(value);
    }
}
