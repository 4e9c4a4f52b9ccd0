using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Commander experience for an endless run, settled once per run (keyed by its run id) on the
/// result screen from the ore collected during the run.
/// </summary>
public static class EndlessCommanderSettlement
{
    /// <summary>An endless run whose reward is not yet in the save's ledger.</summary>
    public static bool Eligible
    {
        get
        {
            GameManager game = GameManager.instance; TempDataManager temp = TempDataManager.instance;
            return game && game.currentPlanetDataSO && game.currentPlanetDataSO.endlessLevel && temp &&
                   !string.IsNullOrEmpty(temp.endlessCommanderRunId) && GameFileManager.instance &&
                   !GameFileManager.instance.currentGameFile.endlessCommanderRewardRuns.Contains(temp.endlessCommanderRunId);
        }
    }

    public static void Open()
    {
        if (!Eligible || !CommanderLevelManager.instance) return;
        TempDataManager temp = TempDataManager.instance;
        double ore = temp.endlessCommanderOreCollected;
        // A quarter of the run-start level cost per tenfold of ore (10 000 ore = one level's
        // worth), at most three levels' worth.
        int cost = Mathf.Max(1, temp.endlessCommanderBaseCost);
        int points = Mathf.Min(cost * 3, (int)(cost * 0.25 * System.Math.Log10(1 + System.Math.Max(0, ore))));
        var ledger = GameFileManager.instance.currentGameFile.endlessCommanderRewardRuns;
        ledger.Add(temp.endlessCommanderRunId);
        // Only recent runs need guarding; older ids are dropped to keep the save small.
        if (ledger.Count > 20) ledger.RemoveAt(0);
        GameFileManager.instance.SaveGameFile();
        CommanderLevelManager.instance.AddSettlementExperience(points);

        Component panel = Object.FindObjectOfType<GameOverPanel>();
        if (!panel) panel = Object.FindObjectOfType<GameWinPanel>();
        if (!panel) return;
        GameObject go = new GameObject("Endless commander settlement", typeof(RectTransform), typeof(Text));
        RectTransform rect = (RectTransform)go.transform;
        rect.SetParent(panel.transform, false);
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
        rect.anchoredPosition = new Vector2(0, 170); rect.sizeDelta = new Vector2(900, 44);
        Text text = go.GetComponent<Text>();
        text.font = GameManager.instance.titleCanvas.versionText.font; text.fontSize = 28;
        text.alignment = TextAnchor.MiddleCenter; text.color = ReportUITheme.Accent; text.raycastTarget = false;
        bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        text.text = (zh ? "指挥官经验 +" : "COMMANDER XP +") + points +
                    (zh ? "（本局采集矿石 " : "  (ore collected: ") + ore.ToString("N0") + (zh ? "）" : ")");
    }
}
