/*
 * On confirmation, calls OnResponse and then HideBanner on Ads.I.
 */
using UnityEngine;


public class UIRemoveAdsButton : MonoBehaviour {
    
    public void OnRemoveAdsConfirmed() {
        Ads.I.OnResponse();
        Ads.I.HideBanner();
    }
}
