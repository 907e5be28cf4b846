/*
 * Shows the cancel button only while the current sphere can revert, toggling its tween on each
 * frame the state differs, and reverts the sphere when pressed.
 */
using UnityEngine;

public class UICancelButton : MonoBehaviour {

    public EasyTween Tween;

    private void Update() {
        bool canCancel = SphereSwitcher.Instance.CurrentSphere.CanRevert;
        bool isOpened = Tween.IsObjectOpened();
        if (isOpened && !canCancel || !isOpened && canCancel) {
            Tween.OpenCloseObjectAnimation();
        }
    }

    public void Cancel() {
        SphereSwitcher.Instance.CurrentSphere.Revert();
    }
    
}
