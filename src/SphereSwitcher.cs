/*
 * Switches the puzzle among three sphere variants and keeps at most one active, recording it in
 * CurrentSphereType and CurrentSphere, which the later methods read. Each switch tries to restore
 * a saved game through SaveLoadController, resets the animator, statistics and win sound, and uses
 * PlayerPrefs flags to decide on scrambling, ads and tutorials. The public entry points save or
 * discard the current game before switching. ResetCurrentSphere restarts the active sphere in
 * place, while Continue and ReturnToMenu leave it. Losing application focus mid-game pauses play.
 */
using UnityEngine;

public class SphereSwitcher : MonoBehaviour
{
	internal SphereType CurrentSphereType;
	internal Sphere CurrentSphere;

	public bool Scramble = true;

	public Sphere Sphere8Colors;
	public Sphere Sphere4Colors;
	public Sphere Sphere2Colors;
	public Tutorial Tutorial4Colors;
	public Tutorial Tutorial2Colors;

	public GameObject[] HideWhileScrambling;

	public GameAnimator GameAnimator;
	public CameraBehaviour CameraBehaviour;
	public PauseController PauseController;
	public SaveLoadController SaveLoadController;
	public UIProModeToggle UIProModeToggle;
	public UIMainMenu UIMainMenu;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null after this component is destroyed and
	/// holds only the most recently awakened instance.
	/// </summary>
	public static SphereSwitcher Instance;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	public enum SphereType
	{
		None,
		TwoColors,
		FourColors,
		EightColors
	}

	public void SwitchToType(SphereType type)
	{
		switch (type)
		{
			case SphereType.TwoColors:
				switchTo2Colors();
				UIProModeToggle.HideProMode();
				break;
			case SphereType.FourColors:
				switchTo4Colors();
				UIProModeToggle.HideProMode();
				break;
			case SphereType.EightColors:
				switchTo8Colors();
				UIProModeToggle.ShowProMode();
				break;
		}

		// Scrambles only when Load found no save for the new type and Scramble is set, so a
		// restored game keeps its state.
		bool scramble = !SaveLoadController.Load(CurrentSphereType) && Scramble;
		GameAnimator.Reset(scramble);

		StatisticsController.I.Reset();
		WinSound.IStop();

		// Enum value minus one maps two, four and eight colours to 0, 1 and 2.
		PauseController.UpdateButton((int)type - 1);

		// Needs at least two entries. Both stay hidden while scrambling and outside the
		// eight-colour sphere, and the second also needs the ProModeOn pref to equal 1.
		HideWhileScrambling[0].SetActive(!scramble && type == SphereType.EightColors);
		HideWhileScrambling[1].SetActive(!scramble && type == SphereType.EightColors &&
			PlayerPrefs.GetInt("ProModeOn", 0) == 1);

		ShowVideoAd();
		ShowBanner();

		if (type == SphereType.EightColors)
		{
			StatisticsController.I.SendNewPlayer();
		}

		if (Tutorial.CurrentTutorial != null)
		{
			Tutorial.CurrentTutorial.Stop();
		}

		// Tutorial flags are keyed by type minus one, so two colours reads Tutorial0 and four
		// colours reads Tutorial1. A flag of 0 means the tutorial still plays.
		bool tutorial = CurrentSphereType != SphereType.EightColors &&
			PlayerPrefs.GetInt("Tutorial" + ((int)CurrentSphereType - 1), 0) == 0;
		if (tutorial)
		{
			if (CurrentSphereType == SphereType.FourColors)
			{
				Tutorial4Colors.Play();
			}
			else
			{
				Tutorial2Colors.Play();
			}
		}
	}

	public void HideAllSpheres()
	{
		Sphere8Colors.gameObject.SetActive(false);
		Sphere4Colors.gameObject.SetActive(false);
		Sphere2Colors.gameObject.SetActive(false);

		CurrentSphereType = SphereType.None;
		CurrentSphere = null;
	}

	void switchTo2Colors()
	{
		// Hiding every sphere first ensures only this one ends up active. It is reset before being
		// shown.
		HideAllSpheres();

		GameAnimator.Sphere = Sphere2Colors;
		Sphere2Colors.Reset();
		CameraBehaviour.Reset();

		CurrentSphereType = SphereType.TwoColors;
		CurrentSphere = Sphere2Colors;

		Sphere2Colors.gameObject.SetActive(true);
	}

	void switchTo4Colors()
	{
		HideAllSpheres();

		GameAnimator.Sphere = Sphere4Colors;
		Sphere4Colors.Reset();
		CameraBehaviour.Reset();

		CurrentSphereType = SphereType.FourColors;
		CurrentSphere = Sphere4Colors;

		Sphere4Colors.gameObject.SetActive(true);
	}

	void switchTo8Colors()
	{
		HideAllSpheres();

		GameAnimator.Sphere = Sphere8Colors;
		Sphere8Colors.Reset();
		CameraBehaviour.Reset();

		CurrentSphereType = SphereType.EightColors;
		CurrentSphere = Sphere8Colors;

		Sphere8Colors.gameObject.SetActive(true);
	}

	public void SaveAndSwitchToType(SphereType type)
	{
		// None is ignored, so nothing is saved without a target to switch to.
		if (type == SphereType.None) return;

		SaveLoadController.Save();
		SwitchToType(type);
	}

	public void ClearAndSwitchToType(SphereType type)
	{
		if (type == SphereType.None) return;

		SaveLoadController.ResetSave();
		SwitchToType(type);
	}

	public void SwitchTo8Colors()
	{
		SaveAndSwitchToType(SphereType.EightColors);
	}

	public void SwitchTo4Colors()
	{
		SaveAndSwitchToType(SphereType.FourColors);
	}

	public void SwitchTo2Colors()
	{
		SaveAndSwitchToType(SphereType.TwoColors);
	}

	public void ResetCurrentSphere()
	{
		// Read before the reset. When a tutorial will play, the sphere is restarted without
		// scrambling.
		bool tutorial = CurrentSphereType != SphereType.EightColors &&
			PlayerPrefs.GetInt("Tutorial" + ((int)CurrentSphereType - 1), 0) == 0;
		foreach (var go in HideWhileScrambling)
		{
			go.SetActive(false);
		}

		CurrentSphere.Reset();
		CameraBehaviour.Reset();
		GameAnimator.Reset(Scramble && !tutorial);
		WinSound.IStop();
		SaveLoadController.ResetSave();
		StatisticsController.I.Reset();
		ShowVideoAd();

		if (Tutorial.CurrentTutorial != null)
		{
			Tutorial.CurrentTutorial.Stop();
		}

		if (tutorial)
		{
			SaveLoadController.Load(CurrentSphereType);
			if (CurrentSphereType == SphereType.FourColors)
			{
				Tutorial4Colors.Play();
			}
			else
			{
				Tutorial2Colors.Play();
			}
		}
	}

	public void Continue()
	{
		// From two colours, a Regular0 pref of 1 goes back to the menu, and otherwise play moves
		// on to four colours without saving. Every other type returns to the menu.
		if (CurrentSphereType == SphereType.TwoColors)
		{
			if (PlayerPrefs.GetInt("Regular0", 0) == 1)
			{
				ReturnToMenu();
			}
			else
			{
				SwitchToType(SphereType.FourColors);
			}
		}
		else
		{
			ReturnToMenu();
		}
	}

	public void RetryInProMode()
	{
		UIProModeToggle.ToggleProMode(true);
		ResetCurrentSphere();
	}

	void ReturnToMenu()
	{
		StatisticsController.I.CancelDisplay();
		WinSound.IStop();
		HideAllSpheres();
		UIMainMenu.ReturnToMenu();
		Ads.I.HideBanner();
	}

	void ShowVideoAd()
	{
		// A video plays for eight colours, or for a smaller sphere whose tutorial flag is 1.
		// ShowBanner uses the same test but hides the banner otherwise.
		if (CurrentSphereType == SphereType.EightColors || PlayerPrefs.GetInt("Tutorial" +
			((int)CurrentSphereType - 1), 0) == 1)
		{
			Ads.I.ShowVideo();
		}
	}

	void ShowBanner()
	{
		if (CurrentSphereType == SphereType.EightColors || PlayerPrefs.GetInt("Tutorial" +
			((int)CurrentSphereType - 1), 0) == 1)
		{
			Ads.I.ShowBanner();
		}
		else
		{
			Ads.I.HideBanner();
		}
	}

	public void SimulateWin()
	{
		CurrentSphere.SimulateWin();
	}

	void OnApplicationFocus(bool focus)
	{
		// Pauses only when focus is lost during a live game that is not already paused and has
		// neither statistics nor help open.
		if (!focus && CurrentSphereType != SphereType.None && !PauseController.Paused &&
			!GameAnimator.StatisticsShown && !UIHelpButton.HelpActive)
		{
			PauseController.Pause();
		}
	}
}
