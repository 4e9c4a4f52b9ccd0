/*
 * Runs a modal picker on the game canvas that pauses the game until the player recycles one item
 * or skips. Open builds the full-screen overlay and stores it as the single current picker. Build
 * lists weapons or relic stacks as buttons, each paired with its removal action. Choose records
 * the decision around the removal, raises the run's damage or ore bonus count, closes the picker,
 * and ends the event either directly or through the completion notice. Skip records a skip and
 * ends the event. The done flag lets only the first click in a picker take effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Endless-mode recycling: after every tenth wave the player may give up a weapon (+100% damage
/// this run), five waves later a relic stack (+100% ore this run). Skipping is always allowed.
/// </summary>
public class EndlessRecycleUI : MonoBehaviour
{
    static EndlessRecycleUI current;
    bool weapon, done;
    readonly List<string> names = new List<string>();

    /// <summary>
    /// Uses Unity's object check, so it turns false once the picker is destroyed.
    /// </summary>
    public static bool IsOpen => current;
    /// <summary>The open picker, which auto play waits on before skipping it.</summary>
    public static UnityEngine.Object AutoOwner => current;
    /// <summary>
    /// Weapon waves are 10, 20, 30 and so on, and relic waves are 15, 25, 35 and so on. Wave 5 is
    /// neither.
    /// </summary>
    public static bool IsWeaponWave(int wave) => wave >= 10 && wave % 10 == 0;
    public static bool IsRelicWave(int wave) => wave >= 15 && wave % 10 == 5;
    static string L(string zh, string en) => LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW ? zh : en;

    public static void Open(bool weapon)
    {
        // Only one picker can be open at a time; a second Open is ignored.
        if (current) return;
        // Without a game canvas the event ends straight away and the game is not paused.
        if (!GameCanvas.instance) { GameManager.instance.EventOver(); return; }
        GameManager.instance.GamePause();
        GameObject go = new GameObject("Endless recycling", typeof(RectTransform), typeof(Image), typeof(EndlessRecycleUI));
        RectTransform root = (RectTransform)go.transform;
        root.SetParent(GameCanvas.instance.transform, false);
        root.anchorMin = Vector2.zero; root.anchorMax = Vector2.one; root.offsetMin = root.offsetMax = Vector2.zero;
        // Placed last among its siblings so it draws over the rest of the game canvas.
        root.SetAsLastSibling();
        go.GetComponent<Image>().color = new Color(0.005f, 0.012f, 0.026f, 0.88f);
        current = go.GetComponent<EndlessRecycleUI>();
        current.weapon = weapon;
        current.Build(Box(root, "Recycling surface", Vector2.zero, new Vector2(920, 640), ReportUITheme.Surface).rectTransform);
    }

    void Build(RectTransform surface)
    {
        Box(surface, "Accent", new Vector2(0, 318), new Vector2(920, 4), ReportUITheme.Accent);
        Label(surface, weapon ? L("武器回收", "WEAPON RECYCLING") : L("遗物回收", "RELIC RECYCLING"), new Vector2(0, 268), new Vector2(840, 56), 34, ReportUITheme.Ink);
        Label(surface, weapon ? L("选择一把武器拆解：本局伤害 +100%", "Scrap one weapon: +100% damage this run")
                              : L("选择一件遗物消耗一层：本局矿石获取 +100%", "Consume one relic stack: +100% ore collection this run"),
              new Vector2(0, 214), new Vector2(840, 40), 24, ReportUITheme.Muted);
        var options = new List<KeyValuePair<string, Action>>();
        // The list is filled only when more than one weapon is owned, so the last weapon can never
        // be scrapped. Iterating over a copy lets each closure capture its own weapon.
        if (weapon && WeaponManager.instance && WeaponManager.instance.weaponsList.Count > 1)
            foreach (WeaponBase w in WeaponManager.instance.weaponsList.ToArray())
                if (w) options.Add(new KeyValuePair<string, Action>(LocalizationManager.Instance.Get(GameEngine.FirstCharacterLow(w.currentWeaponType.ToString())),
                    () => WeaponManager.instance.DestroyWeaponPermanently(w)));
        if (!weapon && RelicManager.instance)
            foreach (RelicWithCount r in RelicManager.instance.relicWithCountList.ToArray())
                if (r != null && r.relicDataSO && r.relicDataSOCount > 0)
                {
                    RelicDataSO data = r.relicDataSO;
                    // Removes one stack and refreshes the owned relics only when the removal
                    // succeeded.
                    options.Add(new KeyValuePair<string, Action>(LocalizationManager.Instance.Get(data.relicName) + (r.relicDataSOCount > 1 ? " ×" + r.relicDataSOCount : ""),
                        () => { if (RelicManager.instance.RemoveOwnedRelic(data)) RelicManager.instance.RefreshOwnedRelics(); }));
                }
        // Four columns of seven rows; a longer list shows its first 28 entries.
        for (int i = 0; i < options.Count && i < 28; i++)
        {
            var option = options[i];
            // Only the buttons actually shown go into names, which is passed as the offered set
            // when a decision is recorded.
            names.Add(option.Key);
            // For example, i = 5 lands in column 1, row 1: x = -330 + 220 = -110 and y = 150 - 60
            // = 90. Option is a per-iteration local, so each button keeps its own entry.
            MakeButton(surface, option.Key, new Vector2(-330 + i % 4 * 220, 150 - i / 4 * 60), new Vector2(204, 52), () => Choose(option.Key, option.Value));
        }
        if (options.Count == 0)
            Label(surface, weapon ? L("至少保留一把武器，无法回收", "You need to keep at least one weapon.") : L("没有可回收的遗物", "No relics to recycle."),
                  new Vector2(0, 60), new Vector2(840, 50), 24, ReportUITheme.Muted);
        MakeButton(surface, L("跳过回收", "SKIP RECYCLING"), new Vector2(0, -270), new Vector2(340, 64), Skip);
    }

    void Choose(string item, Action remove)
    {
        // Blocks a second click on another button before the picker is gone.
        if (done) return; done = true;
        // The decision is opened before the removal and closed after the bonus is raised, so it
        // brackets the whole change.
        var decision = EndlessRunExport.BeginDecision(weapon ? "weapon_recycle" : "relic_recycle", item, names);
        remove();
        TempDataManager temp = TempDataManager.instance;
        // The pre-increment returns the new total, so the first recycle of a kind reports 1.
        int bonus = weapon ? ++temp.recycleDamageBonus : ++temp.recycleOreBonus;
        EndlessRunExport.CompleteDecision(decision);
        Close();
        // The completion notice ends the event; if another overlay blocks it, the event ends now.
        if (WaveReportFlow.ModalOpen) GameManager.instance.EventOver();
        else WaveReportFlow.RecyclingNotice(weapon, GameManager.instance.EventOver, item, bonus);
    }

    void Skip()
    {
        if (done) return; done = true;
        EndlessRunExport.CompleteDecision(EndlessRunExport.BeginDecision(weapon ? "weapon_recycle_skip" : "relic_recycle_skip", "skip", names));
        Close();
        GameManager.instance.EventOver();
    }

    public static void AutoSkip() { if (current) current.Skip(); }

    /// <summary>
    /// Hidden at once because Destroy takes effect only at the end of the frame. Clearing current
    /// lets IsOpen and a new Open see the picker as closed right away.
    /// </summary>
    void Close() { if (current == this) current = null; gameObject.SetActive(false); Destroy(gameObject); }
    /// <summary>
    /// Also clears the slot when the picker is destroyed by any other path.
    /// </summary>
    void OnDestroy() { if (current == this) current = null; }

    static Image Box(Transform parent, string name, Vector2 position, Vector2 size, Color color)
    {
        GameObject g = new GameObject(name, typeof(RectTransform), typeof(Image));
        RectTransform r = (RectTransform)g.transform; r.SetParent(parent, false); r.anchoredPosition = position; r.sizeDelta = size;
        Image image = g.GetComponent<Image>(); image.color = color; return image;
    }

    static Text Label(Transform parent, string value, Vector2 position, Vector2 size, int fontSize, Color color)
    {
        GameObject g = new GameObject("Label", typeof(RectTransform), typeof(Text));
        RectTransform r = (RectTransform)g.transform; r.SetParent(parent, false); r.anchoredPosition = position; r.sizeDelta = size;
        Text t = g.GetComponent<Text>(); t.font = GameManager.instance.titleCanvas.versionText.font; t.text = value; t.fontSize = fontSize;
        // Long captions shrink to fit, down to size 14.
        t.resizeTextForBestFit = true; t.resizeTextMinSize = 14; t.resizeTextMaxSize = fontSize;
        t.color = color; t.alignment = TextAnchor.MiddleCenter; t.raycastTarget = false; return t;
    }

    static void MakeButton(Transform parent, string caption, Vector2 position, Vector2 size, Action action)
    {
        Image image = Box(parent, caption, position, size, ReportUITheme.ButtonFill);
        Button button = image.gameObject.AddComponent<Button>(); button.targetGraphic = image;
        // Wrapped in a lambda because onClick takes a UnityAction, not an Action.
        button.onClick.AddListener(() => action());
        image.gameObject.AddComponent<ReportButtonFeedback>();
        Label(image.transform, caption, Vector2.zero, size - new Vector2(16, 8), 22, ReportUITheme.Ink);
    }
}
