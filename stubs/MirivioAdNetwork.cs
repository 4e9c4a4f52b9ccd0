// Stand-in for the ad network behind the Mirivio bridge (IMirivioPlatformBridge): fills every load at once, plays a video instantly.
using System;
using System.Collections.Generic;

namespace Mirivio.Ad
{
    public sealed class MirivioAdNetwork : IMirivioPlatformBridge
    {
        // Set by a test's own call: while not null, every load fails with this error.
        public static MirivioError FailLoads;
        readonly IMirivioRewardAdInteractionListener listener;
        readonly HashSet<MirivioPlatformAdHandle> live = new HashSet<MirivioPlatformAdHandle>();
        MirivioAdNetwork(IMirivioRewardAdInteractionListener listener) { this.listener = listener; }

        // The SDK's platform pick: this build has one network, the stand-in, reporting to the given listener.
        internal static IMirivioPlatformBridge Create(IMirivioRewardAdInteractionListener listener) => new MirivioAdNetwork(listener);

        public void Initialize(MirivioPlatformInitOptions options, Action<MirivioInitResult> onSuccess, Action<MirivioError> onFailure) => onSuccess(new MirivioInitResult());

        void Load(Action<MirivioPlatformAdHandle> onSuccess, Action<MirivioError> onFailure)
        {
            if (FailLoads != null) { onFailure(FailLoads); return; }
            var handle = new MirivioPlatformAdHandle(); live.Add(handle); onSuccess(handle);
        }

        public void LoadRewardVideoAd(MirivioAdRequest request, Action<MirivioPlatformAdHandle> onSuccess, Action<MirivioError> onFailure) => Load(onSuccess, onFailure);
        public void LoadInterstitialAd(MirivioAdRequest request, Action<MirivioPlatformAdHandle> onSuccess, Action<MirivioError> onFailure) => Load(onSuccess, onFailure);
        public void LoadBannerAd(MirivioAdRequest request, Action<MirivioPlatformAdHandle> onSuccess, Action<MirivioError> onFailure) => Load(onSuccess, onFailure);
        public void LoadSplashAd(MirivioAdRequest request, Action<MirivioPlatformAdHandle> onSuccess, Action<MirivioError> onFailure) => Load(onSuccess, onFailure);

        public bool ShowRewardVideoAd(MirivioPlatformAdHandle handle)
        {
            // A shown video is spent; the viewer watches it to the end.
            if (!live.Remove(handle)) return false;
            listener.OnAdShow();
            listener.OnRewardVerify(new MirivioRewardVerificationEventArgs());
            listener.OnAdClose();
            return true;
        }

        public bool ShowInterstitialAd(MirivioPlatformAdHandle handle) => live.Remove(handle);
        public bool ShowBannerAd(MirivioPlatformAdHandle handle, MirivioAdShowOptions options) => live.Contains(handle);
        public bool ShowSplashAd(MirivioPlatformAdHandle handle, MirivioAdShowOptions options) => live.Remove(handle);
        public void DestroyAd(MirivioPlatformAdHandle handle) => live.Remove(handle);
        public bool IsAdValid(MirivioPlatformAdHandle handle) => handle != null && live.Contains(handle);
        public void RequestPermissionIfNeeded() { }
        public string GetSdkVersion() => "stand-in 1.0";
    }
}
