/*
 * Answers whether weapons and upgrade branches are allowed on mobile, builds localized labels, and
 * shows a short overlay notice. As written, every check passes: RestrictionsApply is false and the
 * category overload returns true, so IsAllowed is true for any non-null weapon, and
 * MarkDescription returns the description unchanged. The notice is a single canvas that is reused
 * while it exists; each Show replaces its text and restarts a 2.5 s timer.
 */
using UnityEngine;
using UnityEngine.UI;

public static class MobileWeaponAccess {
    /// <summary>
    /// True only for the first level (index 0) when it has the base-destroyed leave animation.
    /// </summary>
    public static bool IsOpeningStoryPlanet(LevelDataSO planet) => planet && planet.levelIndex == 0 &&
        planet.leavePlanetWithBaseDestroyedStoryAnimation;
    /// <summary>
    /// Also requires a GameManager, a state other than Title, and no active training range.
    /// </summary>
    public static bool IsOpeningStoryBattle => GameManager.instance && IsOpeningStoryPlanet(GameManager.instance.currentPlanetDataSO) &&
        GameManager.instance.thisGameState != GameManager.GameState.Title && !TrainingRange.IsActive;
    // Access restrictions are permanently lifted; advanced weapons remain playable on mobile too.
    public static bool RestrictionsApply => false;

    public static bool IsAllowed(WeaponDataSO weapon) => weapon && IsAllowed(weapon.thisBulletType, RestrictionsApply);
    public static bool IsAllowed(Bullet.BulletType category, bool mobile) => true;
    /// <summary>
    /// A null branch is false, non-weapon branches are allowed, and weapon branches defer to their
    /// current weapon.
    /// </summary>
    public static bool IsAllowed(UpgradeBranchDataSO branch) => branch && (branch.thisUpgradeBranchType != UpgradeBranchType.Weapon ||
                                                                 IsAllowed(branch.currentWeaponDataSO));

    /// <summary>
    /// Uses the localized key when a LocalizationManager exists; otherwise a built-in fallback
    /// string.
    /// </summary>
    public static string Notice => LocalizationManager.Instance
        ? LocalizationManager.Instance.Get("mobileWeaponLimit") : "Mobile: bullet / energy / mechanical weapons only";
    public static string UnavailableLabel => LocalizationManager.Instance
        ? LocalizationManager.Instance.Get("mobileWeaponUnavailableLabel") : "手机版不可用";

    public static string MarkDescription(WeaponDataSO weapon, string description) {
        // Only a non-null, disallowed weapon gets the highlighted prefix.
        if (!weapon || IsAllowed(weapon)) return description;
        return $"<color=#FFC75C><b>【{UnavailableLabel}】</b></color>\n{description}";
    }

    public static void NotifyUnavailable(Font font = null) {
        string text = LocalizationManager.Instance ? LocalizationManager.Instance.Get("mobileWeaponUnavailable") : "该武器手机版不可用";
        MobileWeaponUnavailableNotice.Show(text, font);
    }
}

public sealed class MobileWeaponUnavailableNotice : MonoBehaviour {
    private static MobileWeaponUnavailableNotice active;
    private Text label;
    private float expires;

    public static void Show(string message, Font font) {
        // With no font given, it borrows the font of any Text in the scene, which may still leave
        // it null.
        if (!font) {
            var existing = Object.FindObjectOfType<Text>();
            if (existing) font = existing.font;
        }
        // The canvas and its children are built once; later calls only update text, font and
        // expiry.
        if (!active) {
            var host = new GameObject("Mobile weapon unavailable notice",
                                      typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
            var canvas = host.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The high sort order draws it above overlay canvases with lower orders.
            canvas.sortingOrder = 32760;
            var scaler = host.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Matching fully on height scales the layout by screen height.
            scaler.matchWidthOrHeight = 1f;
            active = host.AddComponent<MobileWeaponUnavailableNotice>();
            var panel = new GameObject("Message", typeof(RectTransform), typeof(Image));
            panel.transform.SetParent(host.transform, false);
            panel.GetComponent<RectTransform>().sizeDelta = new Vector2(760f, 110f);
            var image = panel.GetComponent<Image>();
            image.color = new Color(0.02f, 0.04f, 0.06f, 0.96f);
            // Neither the panel nor the text intercepts clicks or touches.
            image.raycastTarget = false;
            var textObject = new GameObject("Text", typeof(RectTransform), typeof(Text));
            textObject.transform.SetParent(panel.transform, false);
            active.label = textObject.GetComponent<Text>();
            var rect = active.label.rectTransform;
            rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(24f, 12f); rect.offsetMax = new Vector2(-24f, -12f);
            active.label.alignment = TextAnchor.MiddleCenter;
            active.label.color = new Color(1f, 0.8f, 0.35f);
            active.label.fontSize = 32;
            // Long messages shrink to fit the panel, down to 18 pt.
            active.label.resizeTextForBestFit = true;
            active.label.resizeTextMinSize = 18;
            active.label.resizeTextMaxSize = 32;
            active.label.raycastTarget = false;
        }
        active.label.font = font;
        active.label.text = message;
        // Unscaled time lets the notice expire even when timeScale is 0.
        active.expires = Time.unscaledTime + 2.5f;
    }

    private void Update() { if (Time.unscaledTime >= expires) Destroy(gameObject); }
    /// <summary>
    /// Clearing the static makes the next Show build a new notice.
    /// </summary>
    private void OnDestroy() { if (active == this) active = null; }
}
