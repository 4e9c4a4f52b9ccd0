/*
 * Adds five "hide effect" toggles and their headings to an OptionsPanel's graphics tab and lays
 * them out. Configure does two jobs: on the first call it builds and caches the component, and on
 * every call it repositions the controls and refreshes texts and toggle states from the current
 * options file. Each toggle change writes its option, applies VisualPreferences, saves, then calls
 * Configure again so dependent states stay in step.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public sealed class VisualOptionsPanel : MonoBehaviour
{
    /// <summary>
    /// Stored in option order (0 ore collection, 1 mining critical text, 2 weapon trajectories, 3
    /// damage numbers, 4 mining gold flight), which differs from the on-screen order.
    /// </summary>
    private readonly Toggle[] switches = new Toggle[5];
    /// <summary>
    /// Chinese text is used when there is no LocalizationManager, as well as for zh and zhTW.
    /// </summary>
    private static bool Zh => !LocalizationManager.Instance || LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
    private static string L(string zh, string en) => Zh ? zh : en;
    private OptionsPanel owner;
    private Font font;
    private Text collectionHeading;
    private Text combatHeading;
    private Text hint;
    private Text resolutionHeading;

    public static void Configure(OptionsPanel owner)
    {
        // Widgets are created only when the component is missing, so repeated calls reuse them.
        var panel = owner.GetComponent<VisualOptionsPanel>();
        if (!panel)
        {
            panel = owner.gameObject.AddComponent<VisualOptionsPanel>();
            panel.owner = owner;
            // Uses the font of the fullscreen toggle's text, searching inactive children too.
            panel.font = owner.fullScreenToggle.GetComponentInChildren<Text>(true).font;
            panel.collectionHeading = panel.Label(owner.graphicsPanel.transform, Vector2.zero, new Vector2(480,40), 26);
            panel.combatHeading = panel.Label(owner.graphicsPanel.transform, Vector2.zero, new Vector2(480,40), 26);
            panel.resolutionHeading = panel.Label(owner.graphicsPanel.transform, new Vector2(250,205), new Vector2(480,30), 20);
            panel.hint = panel.Label(owner.graphicsPanel.transform, new Vector2(0,-218), new Vector2(980,40), 19);
            panel.switches[0] = panel.Switch(value => GameFileManager.instance.currentOptionsFile.hideOreCollectionEffects = value);
            panel.switches[1] = panel.Switch(value => GameFileManager.instance.currentOptionsFile.hideMiningCriticalText = value);
            panel.switches[2] = panel.Switch(value => GameFileManager.instance.currentOptionsFile.hideWeaponTrajectories = value);
            panel.switches[3] = panel.Switch(value => GameFileManager.instance.currentOptionsFile.hideDamageNumbers = value);
            panel.switches[4] = panel.Switch(value => GameFileManager.instance.currentOptionsFile.hideMiningGoldFlight = value);
        }

        // On mobile the resolution controls are hidden, and the headings move up to y = 165
        // instead of 65.
        bool mobile = MobilePlanetAccess.IsMobile;
        owner.resolutionDropDown.gameObject.SetActive(!mobile);
        owner.fullScreenToggle.gameObject.SetActive(!mobile);
        panel.resolutionHeading.gameObject.SetActive(!mobile);
        ((RectTransform)owner.fullScreenToggle.transform).anchoredPosition = new Vector2(-250,153);
        ((RectTransform)owner.resolutionDropDown.transform).anchoredPosition = new Vector2(250,153);
        // An existing toggle with this name is hidden; switch 4 covers the same setting.
        var oldMiningGoldToggle = owner.graphicsPanel.transform.Find("Mining gold flight toggle");
        if (oldMiningGoldToggle) oldMiningGoldToggle.gameObject.SetActive(false);
        float y = mobile ? 165 : 65;
        panel.collectionHeading.rectTransform.anchoredPosition = new Vector2(-250,y);
        panel.combatHeading.rectTransform.anchoredPosition = new Vector2(250,y);
        panel.collectionHeading.text = L("采集显示", "COLLECTION");
        panel.combatHeading.text = L("战斗显示", "COMBAT");
        panel.collectionHeading.color = panel.combatHeading.color = new Color(.45f,.9f,1f);
        panel.resolutionHeading.text = L("屏幕分辨率", "SCREEN RESOLUTION");
        panel.hint.text = L("勾选表示隐藏对应效果，不影响资源收益和伤害计算。", "Check to hide an effect. Resource rewards and damage are unaffected.");
        panel.hint.color = new Color(.65f,.75f,.8f);
        // Rows start 65 below the headings and are 78 apart. On desktop: headings at 65; left
        // column 0, 4, 1 at 0, −78, −156; right column 2, 3 at 0, −78.
        y -= 65;
        panel.Position(0, -250, y);
        panel.Position(4, -250, y - 78);
        panel.Position(1, -250, y - 156);
        panel.Position(2, 250, y);
        panel.Position(3, 250, y - 78);
        var file = GameFileManager.instance.currentOptionsFile;
        panel.Refresh(0, L("隐藏矿物收集动画", "Hide all resource collection animations"), file.hideOreCollectionEffects);
        panel.Refresh(4, L("仅隐藏采矿金币飞行动画", "Hide mining gold flight only"), file.hideMiningGoldFlight);
        panel.Refresh(1, L("隐藏采矿暴击文字（十字镐）", "Hide mining critical text (Cross Pickaxe)"), file.hideMiningCriticalText);
        panel.Refresh(2, L("隐藏攻击特效（含武器弹道）", "Hide attack effects and projectiles"), file.hideWeaponTrajectories);
        panel.Refresh(3, L("隐藏伤害数字（含暴击）", "Hide damage numbers and critical hits"), file.hideDamageNumbers);
        // The gold-flight-only switch is locked while all collection animations are hidden.
        panel.switches[4].interactable = !file.hideOreCollectionEffects;
    }

    private void Position(int index, float x, float y)
    {
        ((RectTransform)switches[index].transform).anchoredPosition = new Vector2(x,y);
    }
    /// <summary>
    /// SetIsOnWithoutNotify keeps a refresh from firing onValueChanged, which would save and call
    /// Configure again. The checkmark's visibility is set by hand to match.
    /// </summary>
    private void Refresh(int index, string caption, bool hidden)
    {
        var toggle = switches[index];
        toggle.GetComponentInChildren<Text>(true).text = caption;
        toggle.SetIsOnWithoutNotify(hidden);
        toggle.graphic.gameObject.SetActive(hidden);
    }
    /// <summary>
    /// Centred label with best-fit text between 16 and the given size.
    /// </summary>
    private Text Label(Transform parent, Vector2 position, Vector2 size, int fontSize)
    {
        var go = new GameObject("Label", typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        var rect = (RectTransform)go.transform;
        rect.anchoredPosition = position; rect.sizeDelta = size;
        var text = go.GetComponent<Text>(); text.font = font; text.fontSize = fontSize;
        text.resizeTextForBestFit = true; text.resizeTextMinSize = 16; text.resizeTextMaxSize = fontSize;
        text.color = Color.white; text.alignment = TextAnchor.MiddleCenter; text.raycastTarget = false;
        return text;
    }

    /// <summary>
    /// Builds a 480×64 row holding a checkbox, its check mark and a caption. The row's own Image is
    /// the toggle's click target.
    /// </summary>
    private Toggle Switch(System.Action<bool> save)
    {
        var row = Box(owner.graphicsPanel.transform, "Hide visual option", new Color(.05f,.12f,.17f,1));
        row.sizeDelta = new Vector2(480,64);
        var box = Box(row, "Checkbox", new Color(.15f,.28f,.32f,1)); box.anchoredPosition = new Vector2(-208,0); box.sizeDelta = new Vector2(36,36);
        var mark = Box(box, "Checked", new Color(.3f,1,.7f,1)); mark.sizeDelta = new Vector2(22,22);
        var label = Label(row, new Vector2(24,0), new Vector2(384,56), 24); label.alignment = TextAnchor.MiddleLeft;
        var toggle = row.gameObject.AddComponent<Toggle>();
        toggle.targetGraphic = row.GetComponent<Image>(); toggle.graphic = mark.GetComponent<Image>();
        // Order matters: store the value, apply it, persist it, then re-run Configure to refresh
        // dependent state such as switch 4's interactable flag.
        toggle.onValueChanged.AddListener(value => { mark.gameObject.SetActive(value); save(value); VisualPreferences.Apply(); owner.SaveOptions(); Configure(owner); });
        return toggle;
    }
    private RectTransform Box(Transform parent, string name, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent,false); go.GetComponent<Image>().color = color; return (RectTransform)go.transform;
    }
}
