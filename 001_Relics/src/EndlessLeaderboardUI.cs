/*
 * Adds a wave-leaderboard button to the title screen's level choose panel, and a full-screen modal
 * that pages through Steam leaderboard results. Update creates the button once the panel exists
 * and shows it only while the current planet is an endless level. It also closes the modal when
 * that stops holding or Escape is pressed. Open builds the modal on first use and resets it to
 * global page one. The tab, page and refresh buttons all change scope or page and call Refresh.
 * Each Refresh bumps revision, and a Read callback writes rows only if revision still equals the
 * value it captured.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public sealed class EndlessLeaderboardUI : MonoBehaviour
{
    private Button entry;
    private Button previous;
    private Button next;
    private GameObject modal;
    private Text title;
    private Text status;
    private Text pageLabel;
    private Text entryLabel;
    /// <summary>
    /// Ten reused display rows; the Next button is enabled only when a page fills exactly ten of
    /// them.
    /// </summary>
    private readonly Text[] rows = new Text[10];
    private readonly Button[] tabs = new Button[3];
    /// <summary>
    /// 0 = global, 1 = friends, 2 = around the user; Refresh maps this to the Steam request kind.
    /// </summary>
    private int scope;
    /// <summary>
    /// Zero-based page index, displayed as page + 1.
    /// </summary>
    private int page;
    /// <summary>
    /// Request token: every Refresh and Close increments it, so only the newest Read callback may
    /// touch the UI.
    /// </summary>
    private int revision;

    /// <summary>
    /// Borrows the title canvas version text's font, so labels need GameManager.instance and its
    /// title canvas to exist.
    /// </summary>
    private Font Font { get { return GameManager.instance.titleCanvas.versionText.font; } }
    private bool Zh
    {
        get
        {
            return LocalizationManager.Instance.CurrentLang == Lang.zh
                || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        }
    }

    private void Update()
    {
        GameManager manager = GameManager.instance;
        // Unity's bool conversion also treats destroyed objects as missing, so nothing is built
        // until the panel really exists.
        if (!manager || !manager.titleCanvas || !manager.titleCanvas.levelChoosePanel) return;

        if (!entry)
        {
            entry = MakeButton(manager.titleCanvas.levelChoosePanel.transform,
                "Wave leaderboard", new Vector2(38f, -145f), new Vector2(390f, 110f), Open);
            RectTransform rect = (RectTransform)entry.transform;
            // Top-left pivot and anchors make (38, -145) an offset from the panel's top-left
            // corner.
            rect.pivot = new Vector2(0f, 1f);
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            entry.GetComponent<Image>().color = new Color(0.12f, 0.32f, 0.38f, 1f);
            RelicRarityOutline.Create(rect, new Color(1f, 0.77f, 0.3f));
            entryLabel = entry.GetComponentInChildren<Text>(true);
            entryLabel.fontSize = 28; entryLabel.fontStyle = FontStyle.Bold;
            entryLabel.color = new Color(1f, 0.87f, 0.52f);
        }
        bool visible = manager.currentPlanetDataSO && manager.currentPlanetDataSO.endlessLevel;
        entry.gameObject.SetActive(visible);
        // Set every frame so a language change shows without rebuilding the button.
        entryLabel.text = Zh ? "无尽波次排行榜\n<size=19>STEAM · 全球 / 好友排名</size>"
            : "WAVE LEADERBOARD\n<size=19>STEAM · GLOBAL / FRIENDS</size>";
        // Closes the modal when the endless level is deselected or the level panel is hidden
        // behind it.
        if (modal && modal.activeSelf && (!visible || !manager.titleCanvas.levelChoosePanel.gameObject.activeInHierarchy))
            Close();
        if (modal && modal.activeSelf && Input.GetKeyDown(KeyCode.Escape)) Close();
    }

    private void Open()
    {
        if (!modal) Build();
        modal.SetActive(true);
        // Moving it to the last sibling draws it above the other title canvas children.
        modal.transform.SetAsLastSibling();
        scope = 0;
        page = 0;
        Refresh();
    }

    private void Close()
    {
        revision++;          // ignores any pending Steam result
        if (modal) modal.SetActive(false);
    }

    private void Build()
    {
        // Stretched over the whole canvas with zero offsets; the near-opaque Image also catches
        // clicks meant for what lies beneath.
        modal = new GameObject("Endless leaderboard", typeof(RectTransform), typeof(Image));
        RectTransform root = (RectTransform)modal.transform;
        root.SetParent(GameManager.instance.titleCanvas.transform, false);
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.offsetMin = root.offsetMax = Vector2.zero;
        modal.GetComponent<Image>().color = new Color(0f, 0.015f, 0.03f, 0.96f);

        GameObject boardObject = new GameObject("Board", typeof(RectTransform), typeof(Image));
        RectTransform board = (RectTransform)boardObject.transform;
        board.SetParent(root, false);
        board.sizeDelta = new Vector2(920f, 710f);
        boardObject.GetComponent<Image>().color = new Color(0.025f, 0.07f, 0.11f, 1f);

        title = Label(board, "Title", new Vector2(0f, 304f), new Vector2(780f, 50f), 30);
        Button close = MakeButton(board, "Close", new Vector2(405f, 305f), new Vector2(60f, 46f), Close);
        close.GetComponentInChildren<Text>().text = "×";

        for (int i = 0; i < tabs.Length; i++)
        {
            // The for loop shares one i across iterations, so without this copy every tab would
            // see i = 3 after the loop ends.
            int selection = i;
            // Tabs sit at x = -270, 0 and 270.
            tabs[i] = MakeButton(board, "Scope", new Vector2(-270f + i * 270f, 238f),
                new Vector2(240f, 46f), delegate { scope = selection; page = 0; Refresh(); });
        }
        status = Label(board, "Status", new Vector2(0f, 181f), new Vector2(850f, 48f), 19);
        for (int i = 0; i < rows.Length; i++)
        {
            // Rows step down 38 units from y = 126, so row 9 lands at -216; rich text is off so
            // tags in player names show as typed.
            rows[i] = Label(board, "Rank " + i, new Vector2(0f, 126f - i * 38f), new Vector2(820f, 36f), 21);
            rows[i].alignment = TextAnchor.MiddleLeft;
            rows[i].supportRichText = false;
        }
        previous = MakeButton(board, "Previous", new Vector2(-270f, -275f), new Vector2(200f, 44f),
            delegate { page--; Refresh(); });
        next = MakeButton(board, "Next", new Vector2(270f, -275f), new Vector2(200f, 44f),
            delegate { page++; Refresh(); });
        // The object name "Refresh" is what Refresh later finds through the "Board/Refresh" path
        // to relabel it.
        MakeButton(board, "Refresh", new Vector2(0f, -275f), new Vector2(200f, 44f), Refresh);
        pageLabel = Label(board, "Page", new Vector2(0f, -324f), new Vector2(820f, 35f), 17);
    }

    private void Refresh()
    {
        // Captured by the callback below and compared with revision when the Steam result arrives.
        int request = ++revision;
        title.text = Zh ? "无尽模式 · 波次排行榜" : "ENDLESS · WAVE LEADERBOARD";
        string[] labels = Zh ? new[] { "全球", "好友", "我的附近" } : new[] { "GLOBAL", "FRIENDS", "NEAR ME" };
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i].GetComponentInChildren<Text>().text = labels[i];
            // Disabling the active tab marks it as selected and stops redundant reloads.
            tabs[i].interactable = i != scope;
        }
        previous.GetComponentInChildren<Text>().text = Zh ? "上一页" : "PREVIOUS";
        next.GetComponentInChildren<Text>().text = Zh ? "下一页" : "NEXT";
        modal.transform.Find("Board/Refresh").GetComponentInChildren<Text>().text = Zh ? "刷新" : "REFRESH";
        // Paging is only offered for global and friends; the around-user view has no Previous, and
        // no Next further down.
        previous.interactable = page > 0 && scope != 2;
        // Stays off until a full page arrives, which blocks paging while a load is in flight.
        next.interactable = false;
        foreach (Text row in rows) row.text = "";
        status.text = Zh ? "正在从 Steam 加载…" : "Loading from Steam…";
        pageLabel.text = (Zh ? "最高完成波次 · 仅保留个人最佳成绩" : "Highest completed wave · Personal best") + (scope != 2 ? ((Zh ? " · 第 " : " · Page ") + (page + 1)) : "");

        ELeaderboardDataRequest request_kind = scope == 0 ? ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal
            : scope == 1 ? ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends
            : ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser;

        EndlessLeaderboard.Read(request_kind, page, delegate (List<EndlessLeaderboard.Row> result, string error)
        {
            // `this == null` uses Unity's check for a destroyed component; stale, closed or
            // destroyed views drop the result.
            if (this == null || !modal || !modal.activeSelf || request != revision) return;
            if (error != null)
            {
                // Only the error string "offline" gets its own message; any other error asks the
                // player to refresh.
                status.text = error == "offline" ? (Zh ? "Steam 未连接，请登录 Steam 后刷新。"
                    : "Steam is offline. Sign in and refresh.") : (Zh ? "排行榜加载失败，请点击刷新重试。"
                    : "Unable to load leaderboard. Please refresh.");
                return;
            }
            status.text = result.Count == 0 ? (Zh ? "暂无排名记录" : "No entries yet")
                : (Zh ? "全球名次                  玩家                                      完成波次"
                : "GLOBAL RANK             PLAYER                                   WAVES CLEARED");
            for (int i = 0; i < result.Count; i++)
            {
                EndlessLeaderboard.Row row = result[i];
                // Line breaks and tabs become spaces so a name stays on one row; a 30-character
                // name shows its first 24 characters plus "…".
                string safeName = (row.name ?? "").Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');
                if (safeName.Length > 24) safeName = safeName.Substring(0, 24) + "…";
                string suffix = row.self ? (Zh ? "（我）" : " (me)") : "";
                rows[i].text = "#" + row.rank + "     " + safeName + suffix + "     —     " + row.waves
                    + (Zh ? " 波" : " waves");
                // Rows are reused between pages, so non-self rows must be set back to white.
                rows[i].color = row.self ? new Color(0.4f, 1f, 0.85f) : Color.white;
            }
            next.interactable = scope != 2 && result.Count == 10;
        });
    }

    /// <summary>
    /// Text labels ignore raycasts so they never swallow clicks aimed at the buttons they cover.
    /// </summary>
    private Text Label(Transform parent, string name, Vector2 position, Vector2 size, int fontSize)
    {
        GameObject o = new GameObject(name, typeof(RectTransform), typeof(Text));
        RectTransform r = (RectTransform)o.transform;
        r.SetParent(parent, false);
        r.anchoredPosition = position;
        r.sizeDelta = size;
        Text t = o.GetComponent<Text>();
        t.font = Font; t.fontSize = fontSize; t.color = Color.white;
        t.alignment = TextAnchor.MiddleCenter; t.raycastTarget = false;
        return t;
    }

    private Button MakeButton(Transform parent, string name, Vector2 position, Vector2 size, UnityAction action)
    {
        // ignoreLayout keeps a layout group on the level panel from moving or resizing the button.
        GameObject o = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(LayoutElement));
        RectTransform r = (RectTransform)o.transform;
        r.SetParent(parent, false);
        r.anchoredPosition = position;
        r.sizeDelta = size;
        o.GetComponent<LayoutElement>().ignoreLayout = true;
        o.GetComponent<Image>().color = new Color(0.06f, 0.28f, 0.34f, 1f);
        Button b = o.GetComponent<Button>();
        b.targetGraphic = o.GetComponent<Image>();
        b.onClick.AddListener(action);
        // The caption fills the button; callers reach it through GetComponentInChildren<Text>.
        Label(r, "Caption", Vector2.zero, size, 22);
        o.AddComponent<SpaceButtonFeedback>();
        return b;
    }
}
