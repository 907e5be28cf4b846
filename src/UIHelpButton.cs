/*
 * Shows an animated help screen while freezing the game, and shows its button only while the
 * current sphere is not animating. ShowHelp sets time scale 0, opens the help tweens, drops the
 * help sphere of the current type into place and hides the real sphere after the longest tween.
 * HideHelp undoes these steps and restores time after the closing tweens. Each cancels the other's
 * pending delayed call by id.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class UIHelpButton : MonoBehaviour {

    public static bool HelpActive = false;

    public EasyTween HelpButtonTween;
    public GameObject Help;
    public GameObject[] HelpSpheres;

    private EasyTween[] helpTweens;

    private bool CanHelp {
        get {
            return !SphereSwitcher.Instance.CurrentSphere.Animating;
        }
    }

    private void Start() {
        helpTweens = Help.GetComponentsInChildren<EasyTween>(true);
    }

    public void ShowHelp() {
        if (!CanHelp)
            return;
        HelpActive = true;
        Time.timeScale = 0;
        if (SphereSwitcher.Instance.CurrentSphere != null)
            SphereSwitcher.Instance.CurrentSphere.OnPause();
        SphereSwitcher.Instance.CameraBehaviour.OnPause();
        Help.SetActive(true);
        // Cancels a pending hideHelp from an earlier close, so it cannot restore time while help
        // is open.
        DOTween.Kill("HideHelp");
        float duration = 0;
        foreach (EasyTween t in helpTweens) {
            float d = t.GetAnimationDuration();
            if (d > duration)
                duration = d;
            if (!t.IsObjectOpened())
                t.OpenCloseObjectAnimation();
        }
        StartCoroutine("showHelp", duration);
        DOVirtual.DelayedCall(duration, hideSphere).SetId("HideSphere");
    }

    /// <summary>
    /// Uses real time because time scale is 0. The help sphere starts at y 7.1 and falls 7.1 per
    /// shortened duration. A duration of 1.1 gives 1 second of fall, and the sphere is activated
    /// after about 0.74 seconds. The index is sphere type minus one.
    /// </summary>
    private IEnumerator showHelp(float duration) {
        duration /= 1.1f;
        HelpSpheres[(int) SphereSwitcher.Instance.CurrentSphereType - 1].transform.localPosition = new Vector3(0, 7.1f, 0);
        float time = Time.realtimeSinceStartup;
        float startTime = time;
        float toggleTime = duration / 1.35f;
        bool toggled = false;
        while (HelpSpheres[(int) SphereSwitcher.Instance.CurrentSphereType - 1].transform.localPosition.y > 0) {
            yield return null;
            float deltaTime = Time.realtimeSinceStartup - time;
            time = Time.realtimeSinceStartup;
            if (!toggled && time > startTime + toggleTime) {
                HelpSpheres[(int) SphereSwitcher.Instance.CurrentSphereType - 1].SetActive(true);
                toggled = true;
            }
            HelpSpheres[(int) SphereSwitcher.Instance.CurrentSphereType - 1].transform.localPosition -= new Vector3(0, 7.1f * deltaTime / duration);
        }
        // The loop stops at or below zero, so the position is set exactly to zero.
        HelpSpheres[(int) SphereSwitcher.Instance.CurrentSphereType - 1].transform.localPosition = Vector3.zero;
    }
    
    private void hideSphere() {
        SphereSwitcher.Instance.CurrentSphere.gameObject.SetActive(false);
    }

    public void HideHelp() {
        foreach (GameObject go in HelpSpheres) {
            go.SetActive(false);
        }
        SphereSwitcher.Instance.CurrentSphere.gameObject.SetActive(true);
        // Stopping the drop and the HideSphere call keeps a quick close from hiding the sphere
        // that was just re-enabled.
        StopCoroutine("showHelp");
        DOTween.Kill("HideSphere");
        float duration = 0;
        foreach (EasyTween t in helpTweens) {
            float d = t.GetAnimationDuration();
            if (d > duration)
                duration = d;
            t.OpenCloseObjectAnimation();
        }
        DOVirtual.DelayedCall(duration, hideHelp).SetId("HideHelp");
    }

    private void hideHelp() {
        HelpActive = false;
        Time.timeScale = 1;
        Help.SetActive(false);
    }

    private void Update() {
        bool isOpened = HelpButtonTween.IsObjectOpened();
        if (isOpened && !CanHelp || !isOpened && CanHelp) {
            HelpButtonTween.OpenCloseObjectAnimation();
        }
    }
}
