/*
 * Shifts UI elements up by Offset while a banner is shown and back when it is hidden. Every live
 * instance is kept in a static list that the static show and hide methods walk. Awake applies the
 * last known state, so elements created later match the others.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIBannerOffset : MonoBehaviour {

    public float Offset;

    private bool applied;
    /// <summary>
    /// Each instance leaves the static list when it is destroyed.
    /// </summary>
    private static List<UIBannerOffset> list = new List<UIBannerOffset>();
    private static bool bannerShown;

    private void Awake() {
        list.Add(this);
        OnBannerShown(bannerShown);
    }

    private void OnDestroy() {
        list.Remove(this);
    }

    /// <summary>
    /// applied tracks whether the shift is in effect, so repeated calls with the same state do
    /// nothing. With Offset 50, showing adds 50 to y and hiding subtracts it. A tweened element
    /// gets its target moved, and its current position only if it is open. A closed one reaches the
    /// new spot when it opens.
    /// </summary>
    private void OnBannerShown(bool shown) {
        if (applied != shown) {
            Vector3 offset = Vector3.up * Offset * (applied ? -1 : 1);
            RectTransform rectTransform = GetComponent<RectTransform>();
            EasyTween tween = GetComponent<EasyTween>();
            if (tween != null) {
                Vector3 from, to;
                tween.GetAnimationPosition(out from, out to);
                to += offset;
                tween.SetAnimationPosition(from, to);
                if (tween.IsObjectOpened() && rectTransform != null) {
                    rectTransform.localPosition += offset;
                }
            } else if (rectTransform != null) {
                rectTransform.localPosition += offset;
            }  
            applied = !applied;
        }
    }

    public static void OnBannerShown() {
        bannerShown = true;
        foreach (UIBannerOffset bannerOffset in list) {
            bannerOffset.OnBannerShown(true);
        }
    }
    
    public static void OnBannerHidden() {
        bannerShown = false;
        foreach (UIBannerOffset bannerOffset in list) {
            bannerOffset.OnBannerShown(false);
        }
    }
}
