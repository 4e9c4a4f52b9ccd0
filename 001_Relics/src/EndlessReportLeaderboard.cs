/*
 * Puts a Steam global top five and the player's own rank next to the endless-mode end-of-run
 * statistics. AttachToSettlement wraps the statistics panel in a scaled container, and Create adds
 * this component, builds its labels and starts Refresh. Refresh chains two reads: global page zero
 * fills the five rows, and only after it succeeds, an around-user read fills the personal line.
 * ScoreUploaded events during a load only set refreshPending, and a successful chain reruns
 * Refresh at its end. A revision token, also bumped on disable, stops stale callbacks from
 * writing.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public sealed class EndlessReportLeaderboard : MonoBehaviour
{
    private Font font;
    private Text status;
    private Text personal;
    private readonly Text[] names = new Text[5];
    private readonly Text[] scores = new Text[5];
    private int revision;
    /// <summary>
    /// loading is true from Refresh until the second read finishes or Fail runs; refreshPending
    /// records an upload that arrived during that window.
    /// </summary>
    private bool loading, refreshPending;
    private bool Zh { get { return LocalizationManager.Instance.CurrentLang == Lang.zh
        || LocalizationManager.Instance.CurrentLang == Lang.zhTW; } }

    public static void AttachToSettlement(LevelStatisticsPanel statistics)
    {
        GameManager manager = GameManager.instance;
        if (!manager || !manager.currentPlanetDataSO || !manager.currentPlanetDataSO.endlessLevel) return;
        RectTransform parent = statistics.transform.parent as RectTransform;
        // Stops a second attach if the panel is already wrapped or a wrapper already sits beside
        // it.
        if (!parent || parent.name == "Final results with leaderboard" || parent.Find("Final results with leaderboard")) return;

        GameObject container = new GameObject("Final results with leaderboard", typeof(RectTransform));
        RectTransform c = (RectTransform)container.transform;
        c.SetParent(parent, false);
        c.sizeDelta = new Vector2(1980f, 920f);
        RectTransform report = (RectTransform)statistics.transform;
        report.SetParent(c, false);
        // Centred pivot and anchors with a 260 offset to the right leave room for the summary,
        // which Create places at x = -740.
        report.pivot = report.anchorMin = report.anchorMax = new Vector2(0.5f, 0.5f);
        report.anchoredPosition = new Vector2(260f, 0f);
        report.localScale = Vector3.one;

        // Forces a layout pass so parent.rect holds current sizes before the scale is measured.
        Canvas.ForceUpdateCanvases();
        // For a 1920 × 1080 parent: 1920 / 2040 ≈ 0.94 and (1080 − 360) / 920 ≈ 0.78, so the scale
        // is 0.78; it never exceeds 1, and Max(1, …) keeps the height term positive on very short
        // parents.
        float scale = Mathf.Min(1f, parent.rect.width / (c.sizeDelta.x + 60f), Mathf.Max(1f, parent.rect.height - 360f) / c.sizeDelta.y);
        c.localScale = Vector3.one * scale;
        Create(c, statistics.dataText.font, WaveReportFlow.LastCompletedWave);
    }

    private static void Create(Transform parent, Font font, int wave)
    {
        GameObject o = new GameObject("Wave leaderboard summary", typeof(RectTransform), typeof(Image), typeof(EndlessReportLeaderboard));
        RectTransform r = (RectTransform)o.transform;
        r.SetParent(parent, false);
        r.anchoredPosition = new Vector2(-740f, 0f);
        r.sizeDelta = new Vector2(480f, 920f);
        o.GetComponent<Image>().color = new Color(0.025f, 0.065f, 0.1f, 1f);
        RelicRarityOutline.Create(r, new Color(1f, 0.77f, 0.3f));
        EndlessReportLeaderboard view = o.GetComponent<EndlessReportLeaderboard>();
        view.font = font;
        // Build must run first because Refresh writes to the status, personal, names and scores
        // labels it creates.
        view.Build(wave);
        view.Refresh();
    }

    private void OnEnable() { EndlessLeaderboard.ScoreUploaded += OnUploaded; }
    /// <summary>
    /// Bumping revision makes callbacks still in flight return early; unsubscribing stops further
    /// upload refreshes.
    /// </summary>
    private void OnDisable() { revision++; EndlessLeaderboard.ScoreUploaded -= OnUploaded; }

    private void OnUploaded()
    {
        // Deferred so an upload during a load does not start a second overlapping chain.
        if (loading) { refreshPending = true; return; }
        Refresh();
    }

    private void Build(int wave)
    {
        Label(Zh ? "无尽波次排行榜" : "WAVE LEADERBOARD", 0f, 399f, 438f, 52f, 28, new Color(1f, 0.85f, 0.45f));
        Label("STEAM  /  " + (Zh ? "全球前五" : "GLOBAL TOP 5"), 0f, 343f, 430f, 36f, 20, Color.gray);
        Label((Zh ? "本局已完成 " : "THIS RUN: ") + wave + (Zh ? " 波" : " WAVES"), 0f, 280f, 432f, 60f, 27, new Color(0.4f, 1f, 0.85f));
        status = Label("", 0f, 216f, 426f, 58f, 20, Color.gray);
        for (int i = 0; i < 5; i++)
        {
            float y = 140f - i * 68f;
            // Rank numbers are fixed labels 1 to 5, with the first in gold.
            Label("#" + (i + 1), -189f, y, 52f, 48f, 23, i == 0 ? new Color(1f, 0.85f, 0.45f) : Color.gray);
            names[i] = Label("—", -24f, y, 258f, 48f, 22, Color.white);
            names[i].alignment = TextAnchor.MiddleLeft;
            names[i].supportRichText = false;
            scores[i] = Label("", 159f, y, 102f, 48f, 25, new Color(0.4f, 0.9f, 1f));
        }
        Label(Zh ? "我的全球排名 / 最佳波次" : "MY GLOBAL RANK / BEST WAVE", 0f, -228f, 434f, 40f, 21, Color.gray);
        personal = Label("—", 0f, -280f, 432f, 55f, 25, new Color(0.4f, 1f, 0.85f));

        GameObject button = new GameObject("Refresh leaderboard", typeof(RectTransform), typeof(Image), typeof(Button));
        RectTransform r = (RectTransform)button.transform;
        // The caption added later is a separate sibling at the same position; it ignores raycasts,
        // so clicks reach this button.
        r.SetParent(transform, false);
        r.anchoredPosition = new Vector2(0f, -355f);
        r.sizeDelta = new Vector2(388f, 54f);
        button.GetComponent<Image>().color = new Color(0.08f, 0.3f, 0.36f, 1f);
        Button b = button.GetComponent<Button>();
        b.targetGraphic = button.GetComponent<Image>();
        b.onClick.AddListener(Refresh);
        Label(Zh ? "刷新排行榜" : "REFRESH LEADERBOARD", 0f, -355f, 380f, 50f, 23, Color.white);
        Label(Zh ? "以 Steam 已同步的最高完成波次为准" : "Highest completed wave synced to Steam", 0f, -418f, 430f, 44f, 18, Color.gray);
    }

    private void Refresh()
    {
        int request = ++revision;
        loading = true;
        // Cleared because this refresh already covers any upload it had been waiting for.
        refreshPending = false;
        status.text = Zh ? "正在加载 Steam 排行榜…" : "Loading Steam leaderboard…";
        personal.text = "—";
        for (int i = 0; i < 5; i++) { names[i].text = "—"; scores[i].text = ""; }
        EndlessLeaderboard.Read(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0,
            delegate (List<EndlessLeaderboard.Row> result, string error)
        {
            if (this == null || !isActiveAndEnabled || request != revision) return;
            if (error != null) { Fail(error); return; }
            status.text = result.Count == 0 ? (Zh ? "暂无排名记录" : "No entries yet") : (Zh ? "玩家                         完成波次" : "PLAYER                     WAVES");
            // Min caps writes at the five rows even when Steam returns more entries.
            for (int i = 0; i < Mathf.Min(5, result.Count); i++)
            {
                EndlessLeaderboard.Row row = result[i];
                string safe = (row.name ?? "").Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');
                // Names are cut to 14 characters plus "…" to fit the narrow column.
                names[i].text = safe.Length > 14 ? safe.Substring(0, 14) + "…" : safe;
                names[i].color = row.self ? new Color(0.4f, 1f, 0.85f) : Color.white;
                scores[i].text = row.waves.ToString();
            }
            // Reuses the same request token, so a newer Refresh or a disable also voids this
            // nested read.
            EndlessLeaderboard.Read(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0,
                delegate (List<EndlessLeaderboard.Row> nearby, string nearbyError)
            {
                if (this == null || !isActiveAndEnabled || request != revision) return;
                if (nearbyError != null) { Fail(nearbyError); return; }
                // Default text, replaced by the row marked self if the around-user result holds
                // one.
                personal.text = Zh ? "尚未上榜" : "NOT RANKED YET";
                foreach (EndlessLeaderboard.Row row in nearby)
                    if (row.self) personal.text = "#" + row.rank + "   ·   " + row.waves + (Zh ? " 波" : " WAVES");
                loading = false;
                // Reruns once for an upload that came in while this load was running.
                if (refreshPending) Refresh();
            });
        });
    }

    /// <summary>
    /// Also drops a pending refresh, so an upload during a failed load waits for a manual refresh.
    /// </summary>
    private void Fail(string error)
    {
        loading = false;
        refreshPending = false;
        status.text = error == "offline" ? (Zh ? "Steam 未连接，可继续游戏" : "Steam offline. You can continue.")
            : (Zh ? "加载失败，请刷新重试" : "Unable to load. Please refresh.");
        personal.text = "—";
    }

    private Text Label(string value, float x, float y, float width, float height, int size, Color color)
    {
        GameObject o = new GameObject("Label", typeof(RectTransform), typeof(Text));
        RectTransform r = (RectTransform)o.transform;
        r.SetParent(transform, false); r.anchoredPosition = new Vector2(x, y); r.sizeDelta = new Vector2(width, height);
        Text t = o.GetComponent<Text>(); t.font = font; t.fontSize = size; t.text = value;
        t.color = color; t.alignment = TextAnchor.MiddleCenter; t.raycastTarget = false;
        return t;
    }
}
