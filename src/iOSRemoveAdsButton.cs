/*
 * Exposes a UISettings field, RemoveAdsWindow, and a public OpenRemoveAds method.
 */
using UnityEngine;


public class iOSRemoveAdsButton : MonoBehaviour {

	public UISettings RemoveAdsWindow;

	public void OpenRemoveAds() {

	}
}
