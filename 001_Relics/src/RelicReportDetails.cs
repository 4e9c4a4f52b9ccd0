/*
 * Builds a scrollable dialog that lists each owned relic with its trigger statistics for the
 * current wave and the whole run. Capture reads the relic manager's owned relics and pairs each
 * with two RelicWaveTelemetry.Read results. Open lays out the dialog, with one striped row per
 * valid entry inside a masked scroll viewport, and adds a Back button that destroys it. Open uses
 * the rows passed to it or, when given none, calls Capture at that moment. Box and Text are layout
 * helpers shared by every element.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Outpost4.Relics;

/// <summary>Scrollable dialog with per-relic wave and run statistics.</summary>
public static class RelicReportDetails {
    /// <summary>
    /// Both Chinese variants get the Chinese text; every other language gets English.
    /// </summary>
    static string L(string zh, string en) {
        return LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW
            ? zh : en;
    }

    public sealed class Row {
        public RelicDataSO data;
        public int count;
        /// <summary>
        /// Both entries come from RelicWaveTelemetry.Read, run with the second argument true, and
        /// are shown as wave / run pairs.
        /// </summary>
        public RelicWaveTelemetry.Entry wave, run;
    }

    /// <summary>Snapshot the trigger telemetry of every owned relic.</summary>
    public static List<Row> Capture() {
        List<Row> rows = new List<Row>();
        // With no relic manager the list is empty, and Open then shows its no-relics message.
        if (!RelicManager.instance) return rows;
        foreach (RelicWithCount info in RelicManager.instance.relicWithCountList) {
            if (info != null && info.relicDataSO && info.relicDataSOCount > 0)
                rows.Add(new Row { data = info.relicDataSO, count = info.relicDataSOCount, wave = RelicWaveTelemetry.Read(info.relicDataSO), run = RelicWaveTelemetry.Read(info.relicDataSO, true) });
        }
        return rows;
    }

    public static void Open(RectTransform parent, Font font, List<Row> rows = null) {
        // A child with this name means the dialog is already open, so a second call does nothing.
        if (parent.Find("Relic report details")) return;
        RectTransform root = Box(parent, "Relic report details", new Vector2(0, 20), new Vector2(980, 655));
        root.gameObject.AddComponent<Image>().color = new Color(.025f, .055f, .095f);
        Text(root, font, L("遗物明细 · 本波 / 本局累计", "RELIC DETAILS · WAVE / RUN"), new Vector2(0, 286), new Vector2(920, 45), 28);

        RectTransform viewport = Box(root, "Viewport", new Vector2(0, -5), new Vector2(935, 505));
        viewport.gameObject.AddComponent<Image>().color = new Color(.04f, .08f, .12f);
        // The Mask clips rows to the viewport while still drawing its background colour.
        viewport.gameObject.AddComponent<Mask>().showMaskGraphic = true;

        RectTransform content = Box(viewport, "Content", Vector2.zero, new Vector2(935, 0));
        // Anchor and pivot at the top so rows grow downward.
        content.anchorMin = content.anchorMax = new Vector2(.5f, 1);
        content.pivot = new Vector2(.5f, 1);
        ScrollRect scroll = viewport.gameObject.AddComponent<ScrollRect>();
        scroll.viewport = viewport;
        scroll.content = content;
        scroll.horizontal = false;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        scroll.scrollSensitivity = 35;

        int index = 0;
        // Invalid rows are skipped without advancing index, so positions and alternating stripes
        // stay contiguous.
        foreach (Row info in rows ?? Capture()) {
            if (info == null || !info.data || info.count <= 0) continue;
            RelicDataSO data = info.data;
            RelicWaveTelemetry.Entry wave = info.wave, run = info.run;
            // The first row's centre is at −48 (half of 88 plus a 4-unit gap), and each later row
            // is 94 lower. Example: index 2 gives −236.
            RectTransform row = Box(content, "Relic row", new Vector2(0, -48 - index * 94), new Vector2(915, 88));
            row.anchorMin = row.anchorMax = new Vector2(.5f, 1);
            row.gameObject.AddComponent<Image>().color = index % 2 == 0 ? new Color(.07f,.12f,.17f) : new Color(.04f,.09f,.14f);
            Image icon = Box(row, "Icon", new Vector2(-408, 0), new Vector2(48, 48)).gameObject.AddComponent<Image>();
            icon.sprite = data.relicIcon;
            icon.preserveAspect = true;
            icon.raycastTarget = false;
            Text(row, font, LocalizationManager.Instance.Get(data.relicName) + " ×" + info.count, new Vector2(-150, 24), new Vector2(440, 30), 22);
            // Relics with run rewards, and the two relic names listed here, show reward and
            // resource counts. Every other relic shows how many event conditions passed.
            string detail = (run.rewards > 0 || data.relicName == "goldenCasing" || data.relicName == "collector")
                ? L("奖励触发 ", "Rewards ") + wave.rewards + " / " + run.rewards + L(" 次   金币产出 +", "   Gold generated +") + wave.gold + " / " + run.gold + L("   矿石 +", "   Ore +") + wave.ore + " / " + run.ore
                : L("事件条件通过 ", "Event conditions passed ") + wave.responses + " / " + run.responses + L(" 次（持续属性加成不计次数）", " (passive stat refreshes excluded)");
            Text(row, font, detail, new Vector2(30, -19), new Vector2(790, 38), 19);
            index++;
        }
        // Height is at least the viewport's 505, so up to five rows (470) don't scroll. Seven rows
        // give 658 and scroll by 153.
        content.sizeDelta = new Vector2(935, Mathf.Max(505, index * 94));
        if (index == 0) Text(root, font, L("本局尚未获得遗物", "NO RELICS OWNED"), Vector2.zero, new Vector2(800, 50), 24);

        RectTransform backBox = Box(root, "Back", new Vector2(0, -298), new Vector2(320, 42));
        Image backImage = backBox.gameObject.AddComponent<Image>();
        backImage.color = new Color(.08f,.35f,.43f);
        Button back = backBox.gameObject.AddComponent<Button>();
        back.targetGraphic = backImage;
        // Destroying the root also removes the name that Open checks for, so the dialog can be
        // opened again.
        back.onClick.AddListener(() => Object.Destroy(root.gameObject));
        Text(backBox, font, L("返回波次统计", "BACK TO WAVE REPORT"), Vector2.zero, new Vector2(310, 40), 22);
    }

    /// <summary>
    /// Anchors keep their default of the parent's centre, so pos is measured from there unless the
    /// caller changes them.
    /// </summary>
    static RectTransform Box(Transform parent, string name, Vector2 pos, Vector2 size) {
        GameObject go = new GameObject(name, typeof(RectTransform));
        RectTransform rt = go.transform as RectTransform;
        rt.SetParent(parent, false);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        return rt;
    }
    /// <summary>
    /// Best fit shrinks text from fontSize down to 14 so long translations stay inside their boxes.
    /// </summary>
    static void Text(Transform parent, Font font, string value, Vector2 pos, Vector2 size, int fontSize) {
        Text text = Box(parent, "Text", pos, size).gameObject.AddComponent<Text>();
        text.font = font;
        text.text = value;
        text.fontSize = fontSize;
        text.color = Color.white;
        text.alignment = TextAnchor.MiddleCenter;
        text.raycastTarget = false;
        text.resizeTextForBestFit = true;
        text.resizeTextMinSize = 14;
        text.resizeTextMaxSize = fontSize;
    }
}
