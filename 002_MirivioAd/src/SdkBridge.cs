/*
 * Defines listener contracts for reward and splash ad events, and an internal contract for the
 * platform layer that loads, shows, checks and destroys ads. Load calls deliver a platform ad
 * handle or an error through callbacks, and the other ad methods take such a handle.
 */
using System;
using UnityEngine;

namespace Mirivio.Ad
{
    public interface IMirivioRewardAdInteractionListener
    {
        void OnAdShow();
        void OnAdClick();
        void OnAdClose();
        /// <summary>
        /// Only the reward listener has this extra callback; splash listeners get show, click and
        /// close events only.
        /// </summary>
        void OnRewardVerify(MirivioRewardVerificationEventArgs args);
    }

    public interface IMirivioSplashAdInteractionListener
    {
        void OnAdShow();
        void OnAdClick();
        void OnAdClose();
    }

    internal interface IMirivioPlatformBridge
    {
        /// <summary>
        /// Init and load methods return nothing and report their outcome through the success or
        /// failure callback.
        /// </summary>
        void Initialize(MirivioPlatformInitOptions options, Action<MirivioInitResult> onSuccess, Action<MirivioError> onFailure);

        void LoadRewardVideoAd(MirivioAdRequest request, Action<MirivioPlatformAdHandle> onSuccess, Action<MirivioError> onFailure);

        bool ShowRewardVideoAd(MirivioPlatformAdHandle handle);

        void LoadInterstitialAd(MirivioAdRequest request, Action<MirivioPlatformAdHandle> onSuccess, Action<MirivioError> onFailure);

        bool ShowInterstitialAd(MirivioPlatformAdHandle handle);

        void LoadBannerAd(MirivioAdRequest request, Action<MirivioPlatformAdHandle> onSuccess, Action<MirivioError> onFailure);

        /// <summary>
        /// Banner and splash showing take display options, while the reward and interstitial calls
        /// take the handle alone.
        /// </summary>
        bool ShowBannerAd(MirivioPlatformAdHandle handle, MirivioAdShowOptions options);

        void LoadSplashAd(MirivioAdRequest request, Action<MirivioPlatformAdHandle> onSuccess, Action<MirivioError> onFailure);

        bool ShowSplashAd(MirivioPlatformAdHandle handle, MirivioAdShowOptions options);

        void DestroyAd(MirivioPlatformAdHandle handle);

        bool IsAdValid(MirivioPlatformAdHandle handle);

        void RequestPermissionIfNeeded();

        string GetSdkVersion();
    }
}
