/*
 * Shows the panel by activating it, and hides it by playing each tween's animation, then
 * deactivating once the longest duration has passed.
 */
using UnityEngine;
using DG.Tweening;

public class UISettings : MonoBehaviour {
	public EasyTween[] Tweens;

	public void Open(){
		gameObject.SetActive (true);

	}

	public void Close(){
		float LongestAnim = 0;
		foreach(EasyTween tween in Tweens){
			float Duration = tween.GetAnimationDuration();
			if(Duration > LongestAnim){
				LongestAnim = Duration;
			}
			tween.OpenCloseObjectAnimation();
		}
		// The true argument makes the delay ignore Time.timeScale, so the panel still deactivates
		// when timeScale is zero.
		DOVirtual.DelayedCall (LongestAnim, close, true);
	}

	void close(){
		gameObject.SetActive (false);
	}
}
