using UnityEngine;
using AppodealAds.Unity;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

/// <summary>
/// Shows and hides the ads through the ad client, and makes room for the banner in the UI. Once the
/// player has confirmed removing ads, none show.
/// </summary>
public class Ads : MonoBehaviour {

    public static Ads I;

    private IAppodealAdsClient client;

    private bool AdsRemoved {
        get { return PlayerPrefs.GetInt("AdsRemoved", 0) == 1; }
    }

    private void Awake() {
        I = this;
        client = AppodealAdsClientFactory.GetAppodealAdsClient();
    }

    public void ShowBanner() {
        if (AdsRemoved)
            return;
        client.show(Appodeal.BANNER_BOTTOM);
        UIBannerOffset.OnBannerShown();
    }

    public void HideBanner() {
        client.hide(Appodeal.BANNER_BOTTOM);
        UIBannerOffset.OnBannerHidden();
    }

    public void ShowVideo() {
        if (!AdsRemoved)
            client.show(Appodeal.INTERSTITIAL);
    }

    public void OnResponse() {
        PlayerPrefs.SetInt("AdsRemoved", 1);
    }
}
