/*
 * Holds the check for whether a planet is restricted on the current platform, the localized limit
 * texts, and a pop-up notice for the choice screen.
 */
using UnityEngine;
using UnityEngine.UI;

// 移动端只限制可接受能力，不限制查看行星资料。
public static class MobilePlanetAccess
{
    // 移动端运行时判定
    public static bool IsMobile => Application.isMobilePlatform;

    public static bool IsRestricted(LevelDataSO planet)
    {
        // Passes the runtime mobile-platform flag to the two-argument overload.
        return IsRestricted(planet, IsMobile);
    }

    public static bool IsRestricted(LevelDataSO planet, bool mobile)
    {
        return false;
    }

    public static string Limit => LocalizationManager.Instance.Get("mobilePlanetLimit");
    public static string Preview => LocalizationManager.Instance.Get("mobilePlanetPreview");

    public static void Notify()
    {
        // Returns without showing anything when the effect canvas, its panel or localization is
        // not ready.
        if (!EffectCanvas.instance || !EffectCanvas.instance.effectPanel ||
            !LocalizationManager.Instance) return;
        EventTextEffect.NewEventTextEffect().ShowText(Limit);
    }
}
