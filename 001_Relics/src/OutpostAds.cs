/*
 * Wraps a rewarded-video ad bridge in a lazily created singleton that runs one request at a time.
 * ShowRewarded stores the caller's callbacks and either plays a loaded ad or starts Preload. The
 * bridge is initialized once, before the first load. The load, failure and listener callbacks
 * finish the request through Closed. A failed load or initialization starts a ten-second pause
 * during which Preload does nothing.
 */
using System;
using Mirivio.Ad;
using UnityEngine;

// 激励视频封装：初始化、加载、检查并播放，奖励与关闭通过监听回报。
public sealed class OutpostAds : IMirivioRewardAdInteractionListener
{
    // The ad gift's switch; on in this build.
    public static readonly bool AdsEnabled = true;
    const string RewardSlot = "ore_gift"; const float RetryDelay = 10f;
    static OutpostAds instance;
    public static OutpostAds Instance => instance ??= new OutpostAds();
    /// <summary>
    /// False when the network returns no bridge; Preload then does nothing and ShowRewarded closes
    /// at once.
    /// </summary>
    public static bool IsSupported => Instance.bridge != null;

    readonly IMirivioPlatformBridge bridge;
    bool initialized, rewarded; float retryAt; MirivioPlatformAdHandle handle;
    Action onRewarded; Action<bool, string> onClosed;
    public bool IsLoading { get; private set; }
    public bool IsBusy { get; private set; }
    public string LastError { get; private set; }
    public string LastDiagnostic { get; private set; }
    public bool IsReady => handle != null && bridge.IsAdValid(handle);
    /// <summary>
    /// Whole seconds left in the pause after a failure, rounded up: retryAt 12.3 at time 5 gives 8,
    /// and it is zero once the pause has passed.
    /// </summary>
    public int RetryInSeconds => Mathf.Max(0, Mathf.CeilToInt(retryAt - Time.unscaledTime));

    OutpostAds() { bridge = MirivioAdNetwork.Create(this); }

    public void Preload()
    {
        if (bridge == null || IsLoading || IsReady || RetryInSeconds > 0) return;
        IsLoading = true;
        if (initialized) Load();
        else bridge.Initialize(new MirivioPlatformInitOptions(), _ => { initialized = true; Load(); }, Failed);
    }

    void Load() => bridge.LoadRewardVideoAd(new MirivioAdRequest { SlotId = RewardSlot }, h => {
        handle = h; IsLoading = false; LastError = LastDiagnostic = null;
        // A ShowRewarded call that arrived during loading has been waiting for this point and
        // plays now.
        if (IsBusy) Play();
    }, Failed);

    void Failed(MirivioError e)
    {
        IsLoading = false; retryAt = Time.unscaledTime + RetryDelay;
        LastError = "Ad error " + e.Code + ": " + e.Message;
        LastDiagnostic = "sdk " + bridge.GetSdkVersion() + ", slot " + RewardSlot + ", " + LastError;
        if (IsBusy) Closed(LastError);
    }

    // Plays the loaded video, or loads it first and plays once it arrives; onClosed always ends the call.
    public void ShowRewarded(Action onRewarded, Action<bool, string> onClosed)
    {
        // A request made while another runs is refused through its own onClosed, which leaves the
        // running request's callbacks in place.
        if (IsBusy || bridge == null) { onClosed?.Invoke(false, LastError); return; }
        IsBusy = true; rewarded = false; this.onRewarded = onRewarded; this.onClosed = onClosed;
        if (IsReady) Play();
        else if (!IsLoading && RetryInSeconds > 0) Closed(LastError);
        else Preload();
    }

    void Play()
    {
        if (bridge.IsAdValid(handle) && bridge.ShowRewardVideoAd(handle)) return;
        bridge.DestroyAd(handle); handle = null;
        Closed("The ad could not be shown.");
    }

    void Closed(string error)
    {
        // State is cleared before the callback runs, so the callback may start a new request.
        var done = onClosed; IsBusy = false; onRewarded = null; onClosed = null;
        done?.Invoke(rewarded, error);
    }

    void IMirivioRewardAdInteractionListener.OnAdShow() { }
    void IMirivioRewardAdInteractionListener.OnAdClick() { }
    void IMirivioRewardAdInteractionListener.OnRewardVerify(MirivioRewardVerificationEventArgs args)
    {
        // Only the first verification of a request pays out; verifications that arrive outside a
        // request are ignored.
        if (!IsBusy || rewarded) return;
        rewarded = true; onRewarded?.Invoke();
    }
    void IMirivioRewardAdInteractionListener.OnAdClose()
    {
        bridge.DestroyAd(handle); handle = null;
        if (IsBusy) Closed(null);
    }
}
