/*
 * Turns the end of each wave into run statistics and on-screen notices, and also hosts the
 * wave-time event overlays: supply drops, retrofit drops and recycling notices. Counters feed a
 * shared static ledger through Gold, Damage, BaseDamage and Kill. Report closes the wave, freezes
 * a copy of the ledger and the relic rows, stores a closure that can rebuild the full report page,
 * shows a short non-pausing banner and then resumes play. Each modal card is built in code by
 * Open, which claims the static active slot that the public entry points check first; Label and
 * Button then fill the card, and the button handler releases the slot before running the caller's
 * action. Supply and retrofit drops first play a pod descent in world space on unscaled time and
 * then click their own button.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WaveReportFlow : MonoBehaviour
{
    /// <summary>
    /// active is the modal overlay currently open and banner the current wave-cleared notice;
    /// OnDestroy clears either one when its object goes away.
    /// </summary>
    static WaveReportFlow active, banner;
    /// <summary>
    /// Running ledger for the whole run, shared by every instance; the counters add into the
    /// current wave until Report calls Finish and then Continue.
    /// </summary>
    static readonly WaveReportStats stats = new WaveReportStats();
    /// <summary>
    /// Frozen copy of the ledger taken when the wave was reported, kept on the report panel so the
    /// base damage history lists exactly those waves.
    /// </summary>
    WaveReportStats reportStats;
    /// <summary>
    /// Rebuilds the last reported wave's page from its frozen values; replaced on every Report and
    /// cleared by ResetRun.
    /// </summary>
    static Action latestReport;
    /// <summary>
    /// Unscaled seconds the banner has been shown, clamped to BannerDuration.
    /// </summary>
    float bannerElapsed;
    /// <summary>
    /// Most recent button made by Button on this instance; DeliverSupply clicks it from code and
    /// AutoConfirmButton exposes it.
    /// </summary>
    Button autoConfirmButton;
    Font font;
    Sequence motion;
    /// <summary>
    /// Set on the first accepted click so the button's action cannot run twice on the same overlay.
    /// </summary>
    bool accepted;
    /// <summary>
    /// The card, or for the banner its root, that Label and Button parent their objects to.
    /// </summary>
    RectTransform surface;
    /// <summary>
    /// True for the report page; it moves the button lower and makes it taller to suit the 1020 by
    /// 920 card.
    /// </summary>
    bool reportLayout;

    /// <summary>
    /// Unity objects convert to false once destroyed, so this also reads false after the overlay
    /// object is gone.
    /// </summary>
    public static bool ModalOpen { get { return active; } }
    /// <summary>
    /// True only while a weapon or relic supply card is up; retrofit drops and recycling notices
    /// leave supplyAction false.
    /// </summary>
    public static bool SupplyAwaitingOpen { get { return active && active.supplyAction; } }
    public static bool HasLatestReport { get { return latestReport != null; } }
    public static void OpenLatestReport()
    {
        // Refuses while another overlay is up, without a game manager, while the game is paused or
        // on the title screen.
        if (active || !GameManager.instance || GameManager.instance.paused || GameManager.instance.thisGameState == GameManager.GameState.Title) return;
        if (latestReport != null) latestReport();
    }
    public const float BannerDuration = 1.2f; // Keep this notice out of the way of the next wave's combat.
    /// <summary>
    /// Null when no overlay is open.
    /// </summary>
    public static Button AutoConfirmButton { get { return active ? active.autoConfirmButton : null; } }
    /// <summary>
    /// Clamps at zero so callers never get a negative wave number from the ledger.
    /// </summary>
    public static int LastCompletedWave { get { return Mathf.Max(0, stats.LastWave); } }
    public static WaveReportStats.SavedState CaptureStatistics() { return stats.CaptureState(); }
    /// <summary>
    /// Restores only the shared ledger; the banner and the stored report closure are left as they
    /// are.
    /// </summary>
    public static void RestoreStatistics(WaveReportStats.SavedState saved) { stats.RestoreState(saved); }
    /// <summary>
    /// Clears the per-run state held here and in the export and telemetry helpers; the banner is
    /// destroyed first so a notice cannot outlive the run.
    /// </summary>
    public static void ResetRun() {
        if (banner) Destroy(banner.gameObject);
        banner = null;
        latestReport = null;
        stats.Reset();
        EndlessRunExport.ResetRun();
        RelicWaveTelemetry.ResetRun();
    }
    public static void RecordRunEnd(string outcome) {
        GameManager game = GameManager.instance;
        // Only endless levels are exported; every other level returns before touching the export.
        if (!game || !game.currentPlanetDataSO.endlessLevel) return;
        // A wave that is under way but not yet reported is written with its running totals, in the
        // same gold, damage, kills, base damage order that Report uses, and with a streak of zero.
        if (game.waveIndex > stats.LastWave && game.fightning) {
            EndlessRunExport.FinishWave(game.waveIndex, new double[] { stats.Gold, stats.Damage, stats.Kills, stats.BaseDamage }, 0, outcome);
        }
        EndlessRunExport.EndRun(outcome);
    }
    /// <summary>
    /// Each of these counters adds into the current wave of the shared ledger.
    /// </summary>
    public static void Gold(int amount) { stats.AddGold(amount); }
    public static void Damage(float amount) { stats.AddDamage(amount); }
    public static void BaseDamage(float amount) {
        // Base damage taken outside a fight is not counted. This report measures combat pressure only.
        if (GameManager.instance && GameManager.instance.fightning) stats.AddBaseDamage(amount);
    }
    public static void Kill() { stats.AddKill(); }
    /// <summary>
    /// Picks the Chinese text for simplified or traditional Chinese and the English text for every
    /// other language, falling back to English when no localization manager exists.
    /// </summary>
    static string L(string zh, string en)
    {
        Lang l = LocalizationManager.Instance ? LocalizationManager.Instance.CurrentLang : Lang.en;
        return (l == Lang.zh || l == Lang.zhTW) ? zh : en;
    }

    /// <summary>
    /// Closes the given wave and hands control back through resume; the order of the steps below is
    /// what makes the stored snapshot hold exactly this wave.
    /// </summary>
    public static void Report(int wave, Action resume)
    {
        // While another overlay is open this returns at once and leaves the ledger as it is.
        if (active) return;
        // Finish yields the four per-wave values in gold, damage, kills, base damage order, or
        // null, in which case the method stops here.
        double[] values = stats.Finish(wave);
        if (values == null) return;
        EndlessRunExport.FinishWave(wave, values, stats.NoDamageStreak, "cleared");
        // Auto play's threat check reads this wave's fresh damage, not the whole cumulative run.
        RunAutoPlay.recentDamageFraction = TheBase.instance ? (float)values[3] / Mathf.Max(1f, TheBase.instance.lifeMax) : 0f;
        RelicWaveTelemetry.EndWave();
        // The copy is taken before Continue, so later waves cannot change what the stored report
        // shows.
        WaveReportStats report = new WaveReportStats();
        report.RestoreState(stats.CaptureState());
        // Relic rows are captured at the same moment, so the details button shows the relics as
        // they were when this wave ended.
        List<RelicReportDetails.Row> relics = RelicReportDetails.Capture();
        // The closure keeps wave, values, report and relics, so OpenLatestReport can rebuild the
        // page later with identical numbers.
        latestReport = delegate { ShowReport(wave, values, report, relics); };
        stats.Continue(); // Historical records are preserved; the next wave starts fresh.
        // Telemetry for the next wave starts only after the ledger has moved on to it.
        RelicWaveTelemetry.BeginWave();
        ShowClearBanner(wave, values, report, relics);
        // resume runs last, after the report has been stored and the banner built.
        resume();
    }

    // A deliberately unobtrusive, non-pausing notice. It does not suppress combat, commands, or upgrades.
    static void ShowClearBanner(int wave, double[] values, WaveReportStats snapshot, List<RelicReportDetails.Row> relics)
    {
        // An earlier banner is destroyed first, so banner tracks at most one notice.
        if (banner) Destroy(banner.gameObject);
        // Without a game canvas nothing is shown, but the report stays reachable through
        // latestReport.
        if (!GameCanvas.instance) return;
        GameObject obj = new GameObject("Wave cleared notice", typeof(RectTransform), typeof(CanvasGroup), typeof(WaveReportFlow));
        RectTransform rt = (RectTransform)obj.transform;
        rt.SetParent(GameCanvas.instance.transform, false);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        // Starts 100 units left of centre and slides in to x = 0 during the first 0.16 s.
        rt.anchoredPosition = new Vector2(-100f, 140f);
        rt.sizeDelta = new Vector2(620f, 100f);
        // Shrinks only on narrow canvases: a 690-wide canvas gives 690 / 920 = 0.75, while 920 or
        // wider stays at 1.
        rt.localScale = Vector3.one * Mathf.Min(1f, ((RectTransform)GameCanvas.instance.transform).rect.width / 920f);
        GameObject back = new GameObject("Clear banner background", typeof(RectTransform), typeof(Image));
        RectTransform bgRt = (RectTransform)back.transform;
        bgRt.SetParent(rt, false);
        bgRt.anchorMin = Vector2.zero; bgRt.anchorMax = Vector2.one;
        bgRt.offsetMin = bgRt.offsetMax = Vector2.zero;
        Image bgImage = back.GetComponent<Image>();
        bgImage.color = new Color(0.035f, 0.075f, 0.12f, 1f);
        bgImage.raycastTarget = false;
        RelicRarityOutline.Create(rt, new Color(0.28f, 0.88f, 1f));
        // The component added with the object becomes the banner; its Update drives the animation
        // and removes it.
        banner = obj.GetComponent<WaveReportFlow>();
        banner.surface = rt;
        // Borrows the upgrade panel's name font when one is available, otherwise Unity's built-in
        // legacy font.
        banner.font = UpgradePanel.instance && UpgradePanel.instance.pageMarkPrefab ? UpgradePanel.instance.pageMarkPrefab.nameText.font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        banner.Label(L("第 ", "WAVE ") + wave + L(" 波战斗结束", " CLEARED"), Vector2.zero, new Vector2(580f, 80f), 34, Color.white);
        banner.bannerElapsed = 0f;
        CanvasGroup group = obj.GetComponent<CanvasGroup>();
        group.alpha = 0f;
        group.blocksRaycasts = false; // It does not pause, so the player may continue.
        // Built paused and not auto-killed, so Update can scrub it with Goto every frame; the link
        // kills it along with the banner object.
        banner.motion = DG.Tweening.DOTween.Sequence().SetUpdate(true).SetLink(obj).SetAutoKill(false).Pause();
        banner.motion.Append(rt.DOAnchorPosX(0f, 0.16f).SetEase(Ease.OutCubic));
        banner.motion.Join(group.DOFade(1f, 0.12f));
        // The parts add up to BannerDuration: 0.16 s slide-in, then a 0.92 s hold, then a 0.12 s
        // fade-out make 1.2 s, so Update's end time matches the end of the fade.
        banner.motion.AppendInterval(BannerDuration - 0.28f);
        banner.motion.Append(group.DOFade(0f, 0.12f));
        // The exit slide moves to 60 units right of centre and is joined with the fade so both
        // finish together.
        banner.motion.Join(rt.DOAnchorPosX(60f, 0.12f).SetEase(Ease.InCubic));
    }

    // The visibility sequence is paused, so drive fade/slide progress explicitly from real frames.
    void Update()
    {
        // Modal overlays use this same component, so only the current banner instance does any
        // work here.
        if (banner != this) return;
        // Leave together with the run when the game is gone or back at the menu.
        if (!GameManager.instance || GameManager.instance.thisGameState == GameManager.GameState.Title)
        {
            if (banner == this) banner = null;
            // SetActive(false) hides it this frame, since Destroy only takes effect at the end of
            // the frame.
            gameObject.SetActive(false); Destroy(gameObject); return;
        }

        // Unscaled time keeps the notice at 1.2 real seconds whatever Time.timeScale is.
        AdvanceBanner(Time.unscaledDeltaTime);
        if (bannerElapsed < BannerDuration) return;
        if (banner == this) banner = null;
        gameObject.SetActive(false); Destroy(gameObject);
    }

    void AdvanceBanner(float delta)
    {
        // Negative deltas are ignored and the total is capped at BannerDuration, so Goto never
        // runs past the end of the sequence.
        bannerElapsed = Mathf.Min(BannerDuration, bannerElapsed + Mathf.Max(0f, delta));
        // Goto with andPlay false moves the tween to that time and leaves it paused.
        if (motion != null) motion.Goto(bannerElapsed, false);
    }


    // A read-only wave ledger and history surface. Closing it has the same consequence
    // as the player's next upgrade/dialogue/command flow: combat resumes.
    static void ShowReport(int wave, double[] values, WaveReportStats snapshot, List<RelicReportDetails.Row> relics)
    {
        // Previous is null when there is no earlier wave; each LAST WAVE cell then shows a dash
        // and CHANGE shows the no-data text.
        double[] previous = snapshot.Previous;
        // Open pauses the game; the CLOSE button at the end is what unpauses it.
        WaveReportFlow panel = Open(L("第 ", "WAVE ") + wave + L(" 波 · 战斗统计", " · REPORT"), true);
        if (!panel) return;
        // Kept for ShowBaseDamageHistory, which reads the same frozen history.
        panel.reportStats = snapshot;

        // Row order matches the values array: gold, damage, kills, base HP lost.
        string[] names = { L("收集金币", "GOLD COLLECTED"), L("造成伤害", "DAMAGE DEALT"), L("击杀怪物", "MONSTERS DEFEATED"), L("基地受伤", "BASE HP LOST") };
        panel.Label(L("本波", "THIS WAVE"), new Vector2(100, 275), new Vector2(200, 35), 23, Color.white);
        panel.Label(L("上波", "LAST WAVE"), new Vector2(-110, 275), new Vector2(200, 35), 23, Color.gray);
        panel.Label(L("变化", "CHANGE"), new Vector2(330, 275), new Vector2(240, 35), 23, Color.white);
        for (int i = 0; i < 4; i++) {
            // Rows sit 55 units apart, at y = 230, 175, 120 and 65.
            float y = 230f - i * 55f;
            panel.Label(names[i], new Vector2(-335, y), new Vector2(220, 34), 22, Color.white);
            // Base damage at index 3 is a plain number with up to two decimals; the other metrics
            // go through the game's big-number formatter.
            panel.Label(i == 3 ? values[i].ToString("0.##") : GameEngine.bigNumToString(values[i]), new Vector2(100, y), new Vector2(190, 48), 34, new Color(.35f, .9f, 1));
            panel.Label(previous == null ? "—" : i == 3 ? previous[i].ToString("0.##") : GameEngine.bigNumToString(previous[i]), new Vector2(-110, y), new Vector2(190, 48), 30, new Color(.65f, .72f, .8f));
            string change = L("暂无上波数据", "NO PREVIOUS WAVE");
            Color tone = new Color(.65f, .72f, .8f);
            if (previous != null) {
                double delta = values[i] - previous[i];
                string sign = delta > 0 ? "+" : delta < 0 ? "−" : "";
                // Adds a percent only when the last value was positive: 200 then 250 reads +50
                // (+50%); a rise from 0 reads NEW, and 0 to 0 adds nothing.
                string percent = previous[i] > 0 ? " (" + sign + (Math.Abs(delta) / previous[i] * 100).ToString("0.#") + "%)" : (delta > 0 ? L(" · 新增", " · NEW") : "");
                // The magnitude is always shown as an absolute value, and the sign string alone
                // carries the direction.
                change = L("较上波 ", "VS LAST ") + sign + (i == 3 ? Math.Abs(delta).ToString("0.##") : GameEngine.bigNumToString(Math.Abs(delta))) + percent;
                // For base damage, a decrease is an improvement. The others follow normal growth semantics.
                tone = delta == 0 ? tone : ((i == 3 ? delta < 0 : delta > 0) ? new Color(.3f, 1, .65f) : new Color(1, .48f, .42f));
            }
            panel.Label(change, new Vector2(330, y), new Vector2(270, 54), 25, tone);
        }

        panel.Label(L("本局全部波次趋势 · 各图独立纵轴", "RUN HISTORY · INDEPENDENT Y SCALES"), new Vector2(0, -10), new Vector2(850, 40), 24, Color.white);
        Color[] metricTint = { new Color(1f,.78f,.25f), new Color(.3f,.8f,1), new Color(.4f,1,.65f), new Color(1,.48f,.42f) };
        for (int metric = 0; metric < 4; metric++) {
            // Centres the four graphs at x = -352.5, -117.5, 117.5 and 352.5.
            float x = (metric - 1.5f) * 235f;
            double scale = 1;
            // Each graph's axis tops out at that metric's largest wave in the run, never below 1,
            // so an all-zero metric still draws against 0 to 1.
            foreach (double[] sample in snapshot.History) scale = Math.Max(scale, sample[metric]);
            panel.Label(names[metric] + " · 0–" + GameEngine.bigNumToString(scale), new Vector2(x, -60), new Vector2(225, 40), 20, metricTint[metric]);
            GameObject obj = new GameObject("Wave history", typeof(RectTransform), typeof(CanvasRenderer), typeof(WaveHistoryGraph));
            RectTransform graph = (RectTransform)obj.transform; graph.SetParent(panel.surface, false);
            graph.anchoredPosition = new Vector2(x, -168); graph.sizeDelta = new Vector2(215, 145);
            // The chart reads the frozen snapshot's history and draws the metric picked by index.
            WaveHistoryGraph chart = obj.GetComponent<WaveHistoryGraph>(); chart.samples = snapshot.History; chart.metric = metric;
            chart.color = metricTint[metric]; chart.raycastTarget = false;
            // Labels the horizontal axis with the first recorded wave on the left and the current
            // wave on the right.
            panel.Label(snapshot.Waves[0] + "                                      " + wave, new Vector2(x, -259), new Vector2(220, 28), 18, Color.gray);
        }

        string streak = L("连续无伤：", "DAMAGE-FREE STREAK: ") + snapshot.NoDamageStreak + L(" 波", " WAVES");
        // The pressure hint appears only on endless levels after five or more waves in a row with
        // no base damage.
        bool suggest = GameManager.instance.currentPlanetDataSO.endlessLevel && snapshot.NoDamageStreak >= 5;
        if (suggest) streak += L(" · 怪物压力不足，建议上调", " · LOW PRESSURE — CONSIDER INCREASING DIFFICULTY");
        panel.Label(streak, new Vector2(0, -298), new Vector2(940, 36), 22, suggest ? new Color(1, .66f, .3f) : new Color(.65f, .72f, .8f));

        // Relic ledger for the current run.
        GameObject ledgerButton = new GameObject("Relic details button", typeof(RectTransform), typeof(Image), typeof(Button));
        RectTransform ledgerRect = (RectTransform)ledgerButton.transform;
        ledgerRect.SetParent(panel.surface, false);
        ledgerRect.anchoredPosition = new Vector2(-180f, -340f);
        ledgerRect.sizeDelta = new Vector2(340f, 38f);
        Image ledgerImage = ledgerButton.GetComponent<Image>();
        ledgerImage.color = new Color(.08f,.22f,.29f,1);
        Button ledger = ledgerButton.GetComponent<Button>();
        ledger.targetGraphic = ledgerImage;
        // Opens the relic rows captured when this wave was reported.
        ledger.onClick.AddListener(delegate { RelicReportDetails.Open(panel.surface, panel.font, relics); });
        panel.Label(L("遗物明细", "RELIC DETAILS"), new Vector2(-180f, -340f), new Vector2(330f, 36f), 22, Color.white);

        // Base damage deserves a longhand, per-wave view because it is the run's hard stop.
        GameObject historyButton = new GameObject("Base damage history button", typeof(RectTransform), typeof(Image), typeof(Button));
        RectTransform historyRect = (RectTransform)historyButton.transform;
        historyRect.SetParent(panel.surface, false);
        historyRect.anchoredPosition = new Vector2(180f, -340f);
        historyRect.sizeDelta = new Vector2(340f, 38f);
        Image historyImage = historyButton.GetComponent<Image>();
        historyImage.color = new Color(.2f, .12f, .12f, 1);
        Button history = historyButton.GetComponent<Button>();
        history.targetGraphic = historyImage;
        // Opens the per-wave list as an overlay inside this card.
        history.onClick.AddListener(panel.ShowBaseDamageHistory);
        panel.Label(L("逐波受伤记录", "BASE DAMAGE HISTORY"), new Vector2(180f, -340f), new Vector2(330f, 36f), 22, Color.white);
        EndlessRunExport.AddButton(panel.surface, panel.font, new Vector2(330f, -400f), new Vector2(260f, 64f));

        // The handler made by Button destroys the panel first and then unpauses the game.
        panel.Button(L("关闭", "CLOSE"), delegate { if (GameManager.instance) GameManager.instance.GameUnPause(); });
    }

    /// <summary>
    /// Builds a scrollable list of base damage per wave over the report card, from reportStats.
    /// </summary>
    void ShowBaseDamageHistory()
    {
        // Find searches direct children by name, so a second click while the list is open does
        // nothing.
        if (surface.Find("Base damage history")) return;
        GameObject overlay = new GameObject("Base damage history", typeof(RectTransform), typeof(Image));
        RectTransform root = (RectTransform)overlay.transform;
        root.SetParent(surface, false);
        root.anchorMin = Vector2.zero; root.anchorMax = Vector2.one;
        root.offsetMin = root.offsetMax = Vector2.zero;
        // The Image keeps its default raycast target, so while the list is up, clicks do not reach
        // the report buttons underneath.
        overlay.GetComponent<Image>().color = new Color(.025f,.055f,.085f,1);

        GameObject titleObject = new GameObject("Heading", typeof(RectTransform), typeof(Text));
        RectTransform titleRect = (RectTransform)titleObject.transform;
        titleRect.SetParent(root, false);
        titleRect.anchoredPosition = new Vector2(0, 380); titleRect.sizeDelta = new Vector2(880, 70);
        Text title = titleObject.GetComponent<Text>(); title.font = font; title.fontSize = 28;
        title.alignment = TextAnchor.MiddleCenter; title.text = L("逐波基地受伤 · 护盾与减伤结算后的生命损失", "BASE HP LOST PER WAVE · AFTER SHIELDS AND MITIGATION");
        title.color = Color.white; title.raycastTarget = false;

        GameObject scrollObject = new GameObject("Scroll", typeof(RectTransform), typeof(Image), typeof(RectMask2D), typeof(ScrollRect));
        RectTransform scroll = (RectTransform)scrollObject.transform;
        scroll.SetParent(root, false); scroll.sizeDelta = new Vector2(900, 650); scroll.anchoredPosition = new Vector2(0, 10);
        scrollObject.GetComponent<Image>().color = new Color(.04f,.09f,.13f,1);
        GameObject contentObject = new GameObject("Rows", typeof(RectTransform));
        RectTransform content = (RectTransform)contentObject.transform;
        content.SetParent(scroll, false);
        content.anchorMin = new Vector2(0, 1); content.anchorMax = Vector2.one; content.pivot = new Vector2(.5f,1);
        // Rows are 42 units tall: 20 waves need 840 and scroll, while 10 waves need 420 and the
        // content is padded to the 650-unit viewport.
        content.sizeDelta = new Vector2(0, Mathf.Max(650, reportStats.History.Count * 42));
        ScrollRect sizedScroll = scrollObject.GetComponent<ScrollRect>();
        sizedScroll.viewport = scroll; sizedScroll.content = content; sizedScroll.horizontal = false;
        sizedScroll.movementType = ScrollRect.MovementType.Clamped; sizedScroll.scrollSensitivity = 35;
        // This streak is recounted from the history rows and is separate from the ledger's
        // NoDamageStreak.
        int streak = 0;
        for (int i = 0; i < reportStats.History.Count; i++) {
            // A fresh run and a new batch of surviving history are separate timelines. Do not
            // make non-adjacent renumbered waves inherit an artificial perfect streak.
            if (i > 0 && reportStats.Waves[i] != reportStats.Waves[i - 1] + 1) streak = 0;
            // Any loss resets it to 0, otherwise it grows: waves 1, 2 and 3 losing 0, 0 and 5 HP
            // show streaks of 1, 2 and 0.
            double value = reportStats.History[i][3]; streak = value > 0 ? 0 : streak + 1;
            GameObject row = new GameObject("Wave " + reportStats.Waves[i], typeof(RectTransform), typeof(Text));
            RectTransform rt = (RectTransform)row.transform;
            rt.SetParent(content, false);
            rt.anchorMin = new Vector2(0, 1); rt.anchorMax = Vector2.one; rt.pivot = new Vector2(.5f,1);
            // Stacks the rows downward from the top edge of the content.
            rt.anchoredPosition = new Vector2(0, -i * 42); rt.sizeDelta = new Vector2(-30, 42);
            Text text = row.GetComponent<Text>(); text.font = font; text.fontSize = 23; text.alignment = TextAnchor.MiddleLeft;
            text.raycastTarget = false;
            text.color = value > 0 ? new Color(1,.55f,.45f) : new Color(.5f,.9f,.82f);
            text.text = L("第 ", "WAVE ") + reportStats.Waves[i] + L(" 波    受伤 ", "    HP LOST ") + value.ToString("0.##") + L("    连续无伤 ", "    DAMAGE-FREE STREAK ") + streak;
            if (streak >= 5) text.text += L("    [连续5波以上无伤]", "    [5+ DAMAGE-FREE WAVES]");
        }
        // Start at the top of the list.
        sizedScroll.verticalNormalizedPosition = 1f;

        GameObject closeObject = new GameObject("Close", typeof(RectTransform), typeof(Image), typeof(Button));
        RectTransform closeRect = (RectTransform)closeObject.transform;
        closeRect.SetParent(root, false); closeRect.anchoredPosition = new Vector2(0, -385); closeRect.sizeDelta = new Vector2(340, 64);
        Image closeImage = closeObject.GetComponent<Image>(); closeImage.color = new Color(.06f,.42f,.54f);
        Button close = closeObject.GetComponent<Button>(); close.targetGraphic = closeImage;
        // Closing removes only this overlay; the report card and its paused game stay.
        close.onClick.AddListener(() => Destroy(overlay));
        GameObject captionObject = new GameObject("Caption", typeof(RectTransform), typeof(Text));
        RectTransform captionRect = (RectTransform)captionObject.transform;
        captionRect.SetParent(closeRect, false);
        captionRect.anchorMin = Vector2.zero; captionRect.anchorMax = Vector2.one;
        captionRect.offsetMin = captionRect.offsetMax = Vector2.zero;
        Text caption = captionObject.GetComponent<Text>();
        caption.font = font; caption.fontSize = 28; caption.color = Color.white;
        caption.alignment = TextAnchor.MiddleCenter; caption.text = L("关闭", "CLOSE"); caption.raycastTarget = false;
    }

    /// <summary>
    /// supplyAction marks a weapon or relic supply card, which changes how Button sizes and colours
    /// its button; weaponSupply picks the weapon colours.
    /// </summary>
    bool supplyAction, weaponSupply;
    /// <summary>
    /// Root of the world-space pod and dust objects, destroyed in OnDestroy together with the
    /// overlay.
    /// </summary>
    GameObject deliveryRoot;
    /// <summary>
    /// Set by RetrofitSupply before the delivery starts; it makes the backdrop catch input and
    /// swaps in the retrofit crate and colour.
    /// </summary>
    bool retrofitDelivery;
    /// <summary>
    /// One-unit white sprite made per delivery for parts that do not get the circle sprite;
    /// OnDestroy releases it.
    /// </summary>
    Sprite deliverySquare;

    // Non-blocking by design: the game keeps running while the delivery lands.
    public static void Supply(bool weapon, Action openSelection) {
        if (active) return;
        WaveReportFlow panel = Open(weapon ? L("武器补给", "WEAPON SUPPLY") : L("遗物补给", "RELIC SUPPLY"), false, false);
        // With no canvas the delivery is skipped and the selection opens at once, paused just as
        // the button would have left it.
        if (!panel) { GameManager.instance.GamePause(); openSelection(); return; }
        panel.StyleSupplyCard(weapon);
        // These flags must be set before Button is called, because Button reads them to choose its
        // size and colours.
        panel.supplyAction = true; panel.weaponSupply = weapon;
        // The action pauses first, so the selection screen opens over a stopped game.
        panel.Button(weapon ? L("接受武器", "ACCEPT WEAPON") : L("接受补给", "ACCEPT SUPPLY"), delegate { GameManager.instance.GamePause(); openSelection(); });
        // StartCoroutine runs DeliverSupply up to its first yield right here, so the card is
        // hidden in this same frame.
        GameManager.instance.GameUnPause(); panel.StartCoroutine(panel.DeliverSupply(weapon));
    }

    /// <summary>
    /// Replaces the standard card look with a transparent background, a drawn frame and a crate
    /// illustration.
    /// </summary>
    void StyleSupplyCard(bool weapon) {
        Color accent = SupplyCrateGraphic.Accent(weapon);
        surface.GetComponent<Image>().color = Color.clear;
        foreach (RelicRarityOutline outline in surface.GetComponentsInChildren<RelicRarityOutline>()) outline.enabled = false;
        // Only the border frame is replaced below.
        GameObject rim = new GameObject("Supply armour rim", typeof(RectTransform), typeof(SupplyCardFrame));
        RectTransform rimRect = (RectTransform)rim.transform;
        rimRect.SetParent(surface, false); rimRect.anchorMin = Vector2.zero; rimRect.anchorMax = Vector2.one;
        rimRect.offsetMin = rimRect.offsetMax = Vector2.zero;
        // The first sibling renders first, so the frame sits behind the heading, labels and
        // button.
        rim.transform.SetAsFirstSibling();
        SupplyCardFrame frame = rim.GetComponent<SupplyCardFrame>(); frame.accent = accent; frame.raycastTarget = false;
        GameObject crate = new GameObject("Supply crate illustration", typeof(RectTransform), typeof(SupplyCrateGraphic));
        RectTransform crateRect = (RectTransform)crate.transform;
        crateRect.SetParent(surface, false); crateRect.anchoredPosition = new Vector2(0, 38); crateRect.sizeDelta = new Vector2(300, 250);
        SupplyCrateGraphic graphic = crate.GetComponent<SupplyCrateGraphic>(); graphic.weapon = weapon; graphic.raycastTarget = false;
        Label(L("补给已送达", "DELIVERY COMPLETE"), new Vector2(0,169), new Vector2(660,35), 20, accent);
        Label(L("点击接受，查看本次补给", "ACCEPT TO REVEAL YOUR SUPPLY"), new Vector2(0,-119), new Vector2(720,48), 25, new Color(.82f,.91f,.9f));
    }

    // The retrofit delivery arrives separately from weapons/relics; its button opens the retrofit choice.
    public static void RetrofitSupply(Action openSelection) {
        if (active) return;
        GameManager.instance.GamePause();
        WaveReportFlow panel = Open(BaseRetrofitCatalog.Text("retrofit_inbound", "基地改造空投", "BASE RETROFIT DELIVERY"), false, true);
        if (!panel) { openSelection(); return; }
        // Set before StartCoroutine because the coroutine reads this flag before its first yield.
        panel.retrofitDelivery = true;
        panel.Button(BaseRetrofitCatalog.Text("retrofit_reveal", "查看改造方案", "REVEAL RETROFITS"), openSelection);
        // Passes true for weapon, so the retrofit pod takes the left-hand landing side.
        panel.StartCoroutine(panel.DeliverSupply(true));
    }

    System.Collections.IEnumerator DeliverSupply(bool weapon) {
        // Without a main camera or base there is nothing to animate, so the button is clicked at
        // once and its action runs.
        if (!Camera.main || !TheBase.instance) { autoConfirmButton.onClick.Invoke(); yield break; }
        // Stops Open's scale and fade tween so it cannot fight the manual alpha and scale set
        // below.
        if (motion != null) motion.Kill(false);
        // Open left the card at fit × 0.92, so dividing by 0.92 recovers fit, the size the card
        // reaches at the end of the reveal.
        CanvasGroup group = surface.GetComponent<CanvasGroup>(); group.alpha = 0; group.interactable = group.blocksRaycasts = false; autoConfirmButton.interactable = false; float cardScale = surface.localScale.x / .92f;
        // For weapon and relic drops the faint backdrop does not catch clicks, so the battlefield
        // stays playable; a retrofit drop blocks input.
        Image backdrop = GetComponent<Image>(); backdrop.raycastTarget = retrofitDelivery; backdrop.color = new Color(0,.025f,.05f,.12f);
        Color accent = SupplyCrateGraphic.Accent(weapon);
        if (retrofitDelivery) accent = new Color(.65f,.48f,1);
        // Pixels per unit equal the texture width, so the sprite is exactly one world unit square.
        deliverySquare = Sprite.Create(Texture2D.whiteTexture, new Rect(0,0,Texture2D.whiteTexture.width,Texture2D.whiteTexture.height), new Vector2(.5f,.5f), Texture2D.whiteTexture.width);
        deliveryRoot = new GameObject(weapon ? "Weapon supply delivery" : "Relic supply delivery");
        Transform pod = new GameObject("Supply pod").transform; pod.SetParent(deliveryRoot.transform, false);
        Camera cam = Camera.main;
        // Weapons land 2.2 units left of the base and relics 2.2 units right.
        Vector3 landing = TheBase.instance.transform.position + Vector3.right * (weapon ? -2.2f : 2.2f); landing.z = 0;
        Vector3 sample = cam.WorldToViewportPoint(landing);
        // Clamping in viewport space keeps the landing on screen: between 18 and 82 percent across
        // and between 15 and 55 percent up.
        sample.x = Mathf.Clamp(sample.x, .18f, .82f); sample.y = Mathf.Clamp(sample.y, .15f, .55f);
        landing = cam.ViewportToWorldPoint(sample); landing.z = 0;
        // The pod starts above the top edge at 1.25 of the viewport height, above the landing
        // point, and then 2 units further out on the same side.
        sample.y = 1.25f;
        Vector3 start = cam.ViewportToWorldPoint(sample); start.z = 0; start.x += weapon ? -2 : 2;
        SpriteRenderer lid = null;
        GameObject statusObject;
        {
            SupplyCrateWorld crateWorld = retrofitDelivery ? SupplyCrateWorld.CreateRetrofit(pod) : SupplyCrateWorld.Create(pod, weapon);
            SpriteRenderer flame = DeliveryPart(pod, "Retro flame", new Vector2(0,-.42f), new Vector2(.6f,1.2f), new Color(accent.r,accent.g,accent.b,.75f), 22, true);
            SpriteRenderer flameCore = DeliveryPart(pod, "Flame core", new Vector2(0,-.22f), new Vector2(.25f,.7f), new Color(1,1,.85f,.9f), 23, true);
            SpriteRenderer shadow = DeliveryPart(deliveryRoot.transform, "Landing shadow", landing, new Vector2(1.7f,.22f), new Color(0,0,0,.25f), 20, true);
            SpriteRenderer[] dust = new SpriteRenderer[14];
            for (int i = 0; i < dust.Length; i++) dust[i] = DeliveryPart(deliveryRoot.transform, "Landing dust", landing, Vector2.one * .1f, Color.clear, 28, true);
            statusObject = new GameObject("Delivery status", typeof(RectTransform), typeof(Text));
            RectTransform statusRect = (RectTransform)statusObject.transform;
            statusRect.SetParent(transform, false); statusRect.anchorMin = statusRect.anchorMax = new Vector2(.5f,.16f); statusRect.sizeDelta = new Vector2(720,64);
            Text status = statusObject.GetComponent<Text>(); status.font = font; status.fontSize = 30; status.alignment = TextAnchor.MiddleCenter; status.color = accent; status.raycastTarget = false;
            status.text = weapon ? L("武器补给正在降落", "WEAPON SUPPLY INBOUND") : L("遗物补给正在降落", "RELIC SUPPLY INBOUND");
            if (retrofitDelivery) status.text = BaseRetrofitCatalog.Text("retrofit_inbound", "基地改造空投", "BASE RETROFIT DELIVERY");
            // The descent runs on unscaled time, so it keeps its pace whatever the game speed.
            for (float elapsed = 0; elapsed < 2.12f; elapsed += Time.unscaledDeltaTime) {
                // The descent lasts 1.35 s on an ease-out curve: at 0.675 s t is 0.5 and arc is
                // 0.75, so the pod has covered three quarters of the way.
                float t = Mathf.Clamp01(elapsed / 1.35f), arc = 1f - Mathf.Pow(1f - t, 2f);
                pod.position = Vector3.Lerp(start, landing, arc);
                // A 12 degree tilt, leaning by side, straightens to 0 by touchdown.
                pod.rotation = Quaternion.Euler(0,0,(weapon ? 12 : -12) * (1 - arc));
                flame.enabled = flameCore.enabled = elapsed < 1.35f;
                if (elapsed < 1.35f) {
                    // The flame flickers between 0.75 and 1.05 of its height.
                    float pulse = .9f + Mathf.Sin(elapsed * 65f) * .15f;
                    DeliverySize(flame, new Vector2(.6f,1.2f * pulse));
                    DeliverySize(flameCore, new Vector2(.25f,.7f * pulse));
                }
                float impact = Mathf.Max(0, elapsed - 1.35f);
                if (elapsed >= 1.35f) {
                    // Touchdown squash: x starts 9 percent wide and y 12 percent short, and both
                    // decay back to 1 with exp(-10 × impact).
                    pod.localScale = new Vector3(1 + .09f*Mathf.Exp(-impact*10), 1 - .12f*Mathf.Exp(-impact*10), 1);
                    if (lid) lid.transform.localPosition = new Vector3(0, 1.27f + Mathf.SmoothStep(0,.3f,impact*3), 0);
                    // SmoothStep clamps its input, so the crate finishes opening a third of a
                    // second after landing.
                    if (crateWorld) crateWorld.SetOpening(Mathf.SmoothStep(0,1,impact * 3f));
                }
                // The dust plume starts 0.18 s before touchdown, at 1.17 s, and finishes at 2.07
                // s.
                float plume = Mathf.Clamp01((elapsed - 1.35f + .18f) / .9f);
                for (int i = 0; i < dust.Length; i++) {
                    float side = i % 2 == 0 ? -1 : 1;
                    // Puffs alternate sides and each pair spreads 0.22 further; height and alpha
                    // follow sin(plume × π), rising and then falling back to zero.
                    dust[i].transform.position = landing + new Vector3(side * plume * (1.2f + (i / 2) * .22f), .05f + Mathf.Sin(plume * Mathf.PI) * (.15f + (i % 3) * .14f), 0);
                    DeliverySize(dust[i], new Vector2(.22f + plume * .7f, .12f + plume * .4f));
                    dust[i].color = new Color(.73f,.69f,.58f,Mathf.Sin(plume * Mathf.PI) * .38f);
                }
                shadow.color = new Color(0,0,0,arc*.3f);
                // The last 0.27 s reveal the card: its scale grows from 0.94 to 1 of cardScale and
                // the backdrop darkens from 0.12 to the usual 0.83 alpha while the status text
                // fades.
                float reveal = Mathf.Clamp01((elapsed - 1.85f) / (2.12f - 1.85f));
                // The card stays invisible for the whole loop and is shown only once the loop
                // ends.
                group.alpha = 0;
                surface.localScale = Vector3.one * cardScale * Mathf.Lerp(.94f,1,reveal);
                backdrop.color = new Color(0,.025f,.05f,Mathf.Lerp(.12f,.83f,reveal));
                status.color = new Color(accent.r,accent.g,accent.b,1 - reveal);
                yield return null;
            }
        }
        Destroy(statusObject);
        // Restores the card and input in full before the automatic confirm.
        group.alpha = 1; group.interactable = group.blocksRaycasts = true; surface.localScale = Vector3.one * cardScale;
        autoConfirmButton.interactable = true; backdrop.raycastTarget = true;
        // Invoking onClick runs the same handler a tap would: it destroys this overlay, whose
        // OnDestroy later removes the pod, and then runs the caller's selection action.
        autoConfirmButton.onClick.Invoke();
    }

    /// <summary>
    /// Makes one world-space sprite part; round parts use the shared circle sprite when the sprite
    /// manager has one, otherwise the one-unit square, which must already exist.
    /// </summary>
    SpriteRenderer DeliveryPart(Transform parent, string name, Vector3 position, Vector2 size, Color color, int order, bool round = false)
    {
        GameObject obj = new GameObject(name); obj.transform.SetParent(parent, false); obj.transform.localPosition = position;
        SpriteRenderer sprite = obj.AddComponent<SpriteRenderer>();
        sprite.sprite = round && SpriteManager.instance && SpriteManager.instance.circleBgSprite ? SpriteManager.instance.circleBgSprite : deliverySquare;
        sprite.color = color; sprite.sortingOrder = order;
        DeliverySize(sprite, size); return sprite;
    }

    /// <summary>
    /// Scales the transform so the sprite's bounds measure size in local units; the 0.001 floor
    /// avoids dividing by zero on an empty sprite.
    /// </summary>
    static void DeliverySize(SpriteRenderer sprite, Vector2 size) {
        Vector3 bounds = sprite.sprite.bounds.size;
        sprite.transform.localScale = new Vector3(size.x / Mathf.Max(.001f, bounds.x), size.y / Mathf.Max(.001f, bounds.y), 1);
    }

    /// <summary>
    /// Passing a recycled item switches from the arrival notice to the completion summary.
    /// </summary>
    public static void RecyclingNotice(bool weapon, Action next, string recycledItem = null, int bonus = 0) {
        if (active) return; bool complete = recycledItem != null;
        WaveReportFlow panel = Open(complete ? L("回收完成", "RECYCLING COMPLETE") : L("回收事件已到达", "RECYCLING HAS ARRIVED"));
        // Without a canvas the notice is skipped and next runs straight away.
        if (!panel) { next(); return; }
        string type = weapon ? L("武器回收", "WEAPON RECYCLING") : L("遗物回收", "RELIC RECYCLING");
        panel.Label(type, new Vector2(0,55), new Vector2(720,70), 40, new Color(.35f,.9f,1));
        string gift = weapon ? L("本局伤害 +100%", "+100% DAMAGE THIS RUN") : L("本局矿石获取 +100%", "+100% ORE COLLECTION THIS RUN");
        // bonus is shown times 100, so a bonus of 2 reads +200%.
        string body = complete
            ? L("已回收：", "Recycled: ") + recycledItem + "\n" + gift + "\n" + L("累计回收加成：+", "Total recycling bonus: +") + (bonus * 100) + "%"
            : (weapon ? L("移除一把已有武器，换取", "Remove an owned weapon for") : L("消耗一件已有遗物，换取", "Consume one owned relic stack for")) + "\n" + gift
                + "\n" + L("确认后选择物件，也可跳过回收", "Confirm to choose an item. Recycling is optional.");
        panel.Label(body, new Vector2(0,-65), new Vector2(760,160), 26, Color.white);
        panel.Button(complete ? L("确认", "CONFIRM") : L("确认到达", "ACKNOWLEDGE"), next);
    }

    /// <summary>
    /// Shared builder for every modal card: returns null when there is no game canvas, in which
    /// case the game is not paused; otherwise it returns the new panel with its heading in place.
    /// </summary>
    static WaveReportFlow Open(string heading, bool report = false, bool pause = true) {
        if (!GameCanvas.instance) return null;
        if (pause) GameManager.instance.GamePause();
        GameObject obj = new GameObject("Wave event overlay", typeof(RectTransform), typeof(Image), typeof(WaveReportFlow));
        RectTransform root = (RectTransform)obj.transform;
        root.SetParent(GameCanvas.instance.transform, false);
        root.anchorMin = Vector2.zero; root.anchorMax = Vector2.one;
        root.offsetMin = root.offsetMax = Vector2.zero;
        // The full-screen dim Image is a raycast target by default, so it stops input from
        // reaching the game below unless a caller turns that off.
        obj.GetComponent<Image>().color = new Color(0f, 0.025f, 0.05f, .83f);
        // Claims the modal slot; Open does not check it, so each public entry point checks active
        // before calling here.
        active = obj.GetComponent<WaveReportFlow>();
        active.font = UpgradePanel.instance && UpgradePanel.instance.pageMarkPrefab ? UpgradePanel.instance.pageMarkPrefab.nameText.font : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        GameObject card = new GameObject("Event card", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
        active.surface = (RectTransform)card.transform;
        active.surface.SetParent(root, false);
        active.reportLayout = report;
        active.surface.sizeDelta = report ? new Vector2(1020, 920) : new Vector2(860, 600);
        card.GetComponent<Image>().color = new Color(.035f,.075f,.12f,1);
        RelicRarityOutline.Create(active.surface, new Color(.28f,.88f,1f));
        // Sizing the parent as a whole guarantees every descendant fits at small sizes.
        Canvas.ForceUpdateCanvases();
        // ForceUpdateCanvases makes root.rect reflect the canvas now; for example, a 1280 × 720
        // canvas with the report card gives min(1, 1280/1080, 720/980) = 0.735.
        float fit = Mathf.Min(1, root.rect.width / (active.surface.sizeDelta.x + 60), root.rect.height / (active.surface.sizeDelta.y + 60));
        // The card starts at 92 percent of fit, and the tween below grows it to fit with a small
        // OutBack overshoot while it fades in.
        active.surface.localScale = Vector3.one * fit * .92f;
        CanvasGroup group = card.GetComponent<CanvasGroup>();
        group.alpha = 0;
        // Unscaled update lets the intro play while the game is paused; the link kills the tween
        // with the overlay.
        active.motion = DG.Tweening.DOTween.Sequence().SetUpdate(true).SetLink(obj);
        active.motion.Append(active.surface.DOScale(fit, .3f).SetEase(Ease.OutBack)).Join(group.DOFade(1, .18f));
        active.Label(heading, new Vector2(0, report ? 400 : 225), new Vector2(780, 70), 34, Color.white);
        return active;
    }

    /// <summary>
    /// Best fit only shrinks text, from fontSize down to 16, so long translations stay inside their
    /// box.
    /// </summary>
    Text Label(string value, Vector2 pos, Vector2 size, int fontSize, Color tint) {
        GameObject obj = new GameObject("Label", typeof(RectTransform), typeof(Text));
        RectTransform rt = (RectTransform)obj.transform; rt.SetParent(surface, false);
        rt.anchoredPosition = pos; rt.sizeDelta = size;
        Text text = obj.GetComponent<Text>();
        text.font = font; text.text = value; text.fontSize = fontSize;
        text.resizeTextForBestFit = true; text.resizeTextMinSize = 16; text.resizeTextMaxSize = fontSize;
        text.color = tint; text.alignment = TextAnchor.MiddleCenter; text.raycastTarget = false;
        return text;
    }

    /// <summary>
    /// Adds the confirm button; each call replaces autoConfirmButton, and the handler closes the
    /// overlay before running action.
    /// </summary>
    void Button(string caption, Action action) {
        GameObject obj = new GameObject("Accept", typeof(RectTransform), typeof(Image), typeof(Button));
        RectTransform rt = (RectTransform)obj.transform; rt.SetParent(surface, false);
        rt.anchoredPosition = new Vector2(0, reportLayout ? -400 : -240); rt.sizeDelta = new Vector2(340,64);
        if (reportLayout) rt.sizeDelta = new Vector2(340,76);
        // Mobile gets larger targets: 520 × 104 on event cards and 340 × 80 on the report.
        if (MobilePlanetAccess.IsMobile) { rt.sizeDelta = reportLayout ? new Vector2(340,80) : new Vector2(520,104); rt.anchoredPosition = new Vector2(0, reportLayout ? -410 : -228); }
        Image image = obj.GetComponent<Image>(); image.color = new Color(.06f,.42f,.54f);
        Button button = obj.GetComponent<Button>(); button.targetGraphic = image;
        autoConfirmButton = button;
        // The overlay is a transparent input area too. Give supply decisions a reserved
        // target rather than the report page's full-width flow button.
        if (supplyAction && !MobilePlanetAccess.IsMobile) { rt.sizeDelta = new Vector2(440,80); rt.anchoredPosition = new Vector2(0,-228); }
        // Built on the card, then moved into the button and centred; the 32 × 8 inset keeps the
        // text off the edges.
        Text label = Label(caption, rt.anchoredPosition, rt.sizeDelta - new Vector2(32, 8), MobilePlanetAccess.IsMobile ? 34 : 28, Color.white);
        label.transform.SetParent(rt, false);
        label.rectTransform.anchoredPosition = Vector2.zero;
        if (supplyAction) {
            label.fontStyle = FontStyle.Bold;
            Color accent = weaponSupply ? new Color(1,.72f,.25f) : new Color(.25f,.94f,1);
            image.color = weaponSupply ? new Color(.3f,.15f,.035f) : new Color(.025f,.26f,.32f);
            SupplyAcceptFeedback.Attach(button, label, accent);
        } else if (reportLayout) {
            // The report button dismisses a full-screen statistics page.
            SupplyAcceptFeedback.AttachPrimary(button, label, false);
        }
        // Both checks stop a second activation, such as a tap arriving after the automatic confirm
        // has already run.
        button.onClick.AddListener(delegate {
            if (accepted || !button.interactable) return;
            accepted = true; button.interactable = false;
            // Supply and report confirmations play the click sound.
            if (supplyAction || reportLayout) { if (AudioManager.instance) AudioManager.instance.PlayClip("click3"); }
            // Releasing the slot before action lets that action open the next overlay, since every
            // entry point returns early while active is set.
            active = null;
            // Destroy only takes effect at the end of the frame, so the rest of this handler still
            // runs.
            gameObject.SetActive(false); Destroy(gameObject);
            // Capture the decision after the player accepts it but before the game code runs.
            EndlessRunExport.Decision decision = EndlessRunExport.BeginDecision("event_confirm", caption, null);
            action();
            EndlessRunExport.CompleteDecision(decision);
        });
    }

    /// <summary>
    /// Whichever way this object is destroyed, it releases the static slots it holds and the world
    /// objects and sprite made for a delivery.
    /// </summary>
    void OnDestroy() {
        if (motion != null) motion.Kill(false);
        if (deliveryRoot) Destroy(deliveryRoot);
        if (deliverySquare) Destroy(deliverySquare);
        if (active == this) active = null;
        if (banner == this) banner = null;
    }
}
