/*
 * Always returns a new AndroidAppodealClient as the IAppodealAdsClient, whatever the platform.
 */
namespace AppodealAds.Unity
{
    using System.Diagnostics.CodeAnalysis;
    using UnityEngine;
    using Common;
    using AppodealAds.Unity.Android;

    internal class AppodealAdsClientFactory
    {
        internal static IAppodealAdsClient GetAppodealAdsClient()
        {
            return new AndroidAppodealClient();
        }

        
    }

   
}
