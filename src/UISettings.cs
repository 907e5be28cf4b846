using UnityEngine;
using DG.Tweening;

public class UISettings : MonoBehaviour {
	public EasyTween[] Tweens;

	public UISettings() {
	}

	public void Open(){
		gameObject.SetActive (true);

	}

	public void Close(){
		float LongestAnim = 0;
		foreach(EasyTween E in Tweens){
			float Duration = E.GetAnimationDuration();
			if(Duration > LongestAnim){
				LongestAnim = Duration;
			}
			E.OpenCloseObjectAnimation();
		}
		// Unscaled time, so hiding still happens when paused; with no tweens the delay is zero.
		DOVirtual.DelayedCall (LongestAnim, close, true);
	}

	void close(){
		gameObject.SetActive (false);
	}
}
