/*
 * Stores and restores the current sphere's state as JSON in PlayerPrefs, with one key per sphere
 * type. Save runs on quit or loss of focus. It skips assembled or animating spheres, and lower
 * levels whose tutorial flag is still 0. Load prefers the built-in tutorial state for a level
 * whose tutorial is unfinished, otherwise the saved string. It returns false when nothing is found
 * or restoring throws.
 */
using UnityEngine;
using System;

public class SaveLoadController : MonoBehaviour {
    public SphereSwitcher SphereSwitcher;

    public void Save()
    {
        var sphereType = SphereSwitcher.CurrentSphereType;
        var sphere = SphereSwitcher.CurrentSphere;
        if (sphereType != SphereSwitcher.SphereType.None && sphere != null)
        {
            if (sphere.SphereGotAssembled() || sphere.Animating)
            {
                return;
            }

            // Uses the same Tutorial key, the type value minus one, that GameAnimator sets when a
            // level is won.
            if (sphereType != SphereSwitcher.SphereType.EightColors && PlayerPrefs.GetInt("Tutorial" + ((int)sphereType - 1), 0) == 0)
            {
                return;
            }
            PlayerPrefs.SetString("SavedSphere" + (int)sphereType, JsonUtility.ToJson(sphere.Save()));
        }
    }

    public void ResetSave()
    {
        var sphereType = SphereSwitcher.CurrentSphereType;
        if (sphereType != SphereSwitcher.SphereType.None )
        {
            // Load treats the empty string as no save.
            PlayerPrefs.SetString("SavedSphere" + (int)sphereType, string.Empty);
        }
    }

    public bool Load(SphereSwitcher.SphereType sphereType)
    {
        // State is always applied to CurrentSphere, so only the selected type can be loaded.
        if (sphereType == SphereSwitcher.SphereType.None || sphereType != SphereSwitcher.CurrentSphereType)
        {
            return false;
        }
        var json = string.Empty;
        if (sphereType != SphereSwitcher.SphereType.EightColors && PlayerPrefs.GetInt("Tutorial" + ((int) sphereType - 1), 0) == 0)
        {
			// Any type other than TwoColors here takes Sphere4Colors' tutorial state.
			json = (sphereType == SphereSwitcher.SphereType.TwoColors ?  SphereSwitcher.Sphere2Colors : SphereSwitcher.Sphere4Colors).TutorialState;
        }

        // An empty tutorial state falls back to the saved string.
        if (json == string.Empty)
        {
            json = PlayerPrefs.GetString("SavedSphere" + (int)sphereType, string.Empty);
        }
        if (json == string.Empty)
        {
            return false;
        }

        try
        {
            var state = JsonUtility.FromJson<SphereState>(json);
            SphereSwitcher.CurrentSphere.Load(state);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return false;
        }
    }

    private void OnApplicationQuit()
    {
        Save();
    }

    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            Save();
        }
    }

}
