// Stand-in for the Appodeal ad SDK (the ad service): the Android client prints what it shows or hides.
using UnityEngine;

namespace AppodealAds.Unity.Api {
    public class Appodeal {
        public const int INTERSTITIAL = 3;
        public const int BANNER_BOTTOM = 8;
    }
}

namespace AppodealAds.Unity.Common {
    public interface IAppodealAdsClient {
        bool show(int adTypes);
        void hide(int adTypes);
    }
}

namespace AppodealAds.Unity.Android {
    using AppodealAds.Unity.Api;
    using AppodealAds.Unity.Common;

    public class AndroidAppodealClient : IAppodealAdsClient {
        public bool show(int adTypes) {
            if ((adTypes & Appodeal.BANNER_BOTTOM) != 0)
                Debug.Log("Ad shown: banner");
            if ((adTypes & Appodeal.INTERSTITIAL) != 0)
                Debug.Log("Ad shown: video");
            // Always true here; the real client's result reports whether an ad was actually shown,
            // and is false when none was loaded.
            return true;
        }

        public void hide(int adTypes) {
            if ((adTypes & Appodeal.BANNER_BOTTOM) != 0)
                Debug.Log("Ad hidden: banner");
        }
    }
}
