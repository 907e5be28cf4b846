/*
 * On every enable, plays EasyTweenStart's open/close animation, then calls ChangeSetState(false)
 * if AlwaysOpen is set.
 */
using UnityEngine;


public class ActivateOnEnable : MonoBehaviour {

    public EasyTween EasyTweenStart;
    public bool AlwaysOpen;



    private void OnEnable() {
        EasyTweenStart.OpenCloseObjectAnimation();
        if (AlwaysOpen) EasyTweenStart.ChangeSetState(false);
    }
}
