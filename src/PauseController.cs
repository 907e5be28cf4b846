/*
 * Runs the pause menu: it freezes game time, shows tweened panels and picks which level to switch
 * to when the player chooses one. Pause sets the static Paused flag and time scale 0. Unpause
 * plays the panels closed, and a delayed call tagged "ClosePause" restores time only after the
 * longest animation. Level buttons set preselectedLevel, and TryPlayLevel either plays it or opens
 * a confirmation pop-up whose answer comes back through Play or ConfirmRestart.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using VoxelBusters.NativePlugins;

public class PauseController : MonoBehaviour {

    public static bool Paused = false;

    public MonoBehaviour CameraEffect;
    public SphereSwitcher SphereSwitcher;
    public UISettings SkipPopUp;
    public UISettings RestartPopUp;
    public UISettings SwitchPopUp;
    public EasyTween[] Tweens;

    public UnityEngine.UI.Image[] LevelButtonBGs;
    public UnityEngine.UI.Image[] LevelButtonSprites;
    public UnityEngine.UI.Button[] LevelButtons;

    /// <summary>
    /// Mirrors the value UIMainMenu last passed to UpdateButtonSprites.
    /// </summary>
    private int unlockedLevel;
    private int preselectedLevel;
    private bool restarting;
    private bool unpausing;

    public void PlayLevel1() {
        preselectedLevel = 0;
        TryPlayLevel();
    }

    public void PlayLevel2() {
        preselectedLevel = 1;
        TryPlayLevel();
    }

    public void PlayLevel3() {
        preselectedLevel = 2;
        TryPlayLevel();
    }

    /// <summary>
    /// type is the current sphere's level index, its sphere type minus one. An assembled sphere
    /// plays at once. A locked level asks to skip unless the current level is the third. A sphere
    /// mid-animation switches at once. An unfinished tutorial on the first two levels asks to
    /// restart. Otherwise it asks to switch.
    /// </summary>
    private void TryPlayLevel() {
        if (SphereSwitcher.CurrentSphere.SphereGotAssembled()) {
            Play();
            return;
        }
        int type = (int) SphereSwitcher.CurrentSphereType - 1;
        if (unlockedLevel < preselectedLevel && type != 2) {
            SkipPopUp.Open();
            return;
        }
        if (SphereSwitcher.CurrentSphere.Animating) {
            Play();
        } else if (type < 2 && PlayerPrefs.GetInt("Tutorial" + type, 0) == 0) {
            RestartPopUp.Open();
        } else {
            SwitchPopUp.Open();
        }
    }

    /// <summary>
    /// Ignored unless paused and not yet unpausing, so repeated confirmations switch only once.
    /// </summary>
    public void Play() {
        if (!Paused || unpausing)
            return;
        Unpause();
        switch (preselectedLevel) {
            case 0:
                SphereSwitcher.SwitchTo2Colors();
                break;
            case 1:
                SphereSwitcher.SwitchTo4Colors();
                break;
            case 2:
                SphereSwitcher.SwitchTo8Colors();
                break;
        }
    }

    /// <summary>
    /// Levels up to unlockedLevel are drawn normally and the rest half-transparent grey. With 1,
    /// indices 0 and 1 are white and 2 is grey. Three sprites are expected.
    /// </summary>
    public void UpdateButtonSprites(int unlockedLevel) {
        this.unlockedLevel = unlockedLevel;
        for (int i = 0; i <= unlockedLevel; i++) {
            LevelButtonSprites[i].color = Color.white;
        }
        for (int i = unlockedLevel + 1; i < 3; i++) {
            LevelButtonSprites[i].color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        }
    }

    /// <summary>
    /// The current level's button is disabled and tinted yellow, and all others are enabled and
    /// white.
    /// </summary>
    public void UpdateButton(int currentLevel) {
        for (int i = 0; i < LevelButtons.Length; i++) {
            LevelButtons[i].enabled = (i != currentLevel);
            LevelButtonBGs[i].color = (i != currentLevel) ? Color.white : Color.yellow;
        }
    }

    public void Restart() {
        restarting = true;
        RestartPopUp.Open();
    }

    /// <summary>
    /// When the restart pop-up was opened by TryPlayLevel instead of Restart, restarting is false,
    /// so confirming switches to the preselected level.
    /// </summary>
    public void ConfirmRestart() {
        if (restarting) {
            Unpause();
            SphereSwitcher.ResetCurrentSphere();
            restarting = false;
        } else {
            Play();
        }
    }

    public void CancelRestart() {
        restarting = false;
    }

    public void Pause() {
        Paused = true;
        unpausing = false;
        Time.timeScale = 0;
        gameObject.SetActive(true);
        CameraEffect.enabled = true;
        if (SphereSwitcher.CurrentSphere != null)
            SphereSwitcher.CurrentSphere.OnPause();
        SphereSwitcher.CameraBehaviour.OnPause();
        // Stops an unpause that is still running or waiting to close, so it cannot hide the menu
        // that was just reopened.
        StopCoroutine("unpause");
        DOTween.Kill("ClosePause");
        foreach (EasyTween t in Tweens) {
            if (!t.IsObjectOpened())
                t.OpenCloseObjectAnimation();
        }
    }

    public void Unpause() {
        unpausing = true;
        StopCoroutine("unpause");
        StartCoroutine("unpause");
    }

    /// <summary>
    /// Waits one frame, then toggles every tween closed and schedules close after the longest
    /// duration.
    /// </summary>
    private IEnumerator unpause() {
        yield return null;
        CameraEffect.enabled = false;
        float duration = 0;
        foreach (EasyTween t in Tweens) {
            float d = t.GetAnimationDuration();
            if (d > duration)
                duration = d;
            t.OpenCloseObjectAnimation();
        }
        DOVirtual.DelayedCall(duration, close).SetId("ClosePause");
    }

    private void close() {
        gameObject.SetActive(false);
        Paused = false;
        Time.timeScale = 1;
    }
}
