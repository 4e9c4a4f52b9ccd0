/*
 * Shows a label near the top of the game canvas with the recycling damage and ore bonuses as
 * percentages. It appears while an endless planet is loaded outside the title state and either
 * bonus is above zero, and is hidden otherwise. The label is built on first need. Its text is
 * rewritten only when a bonus changes: in Chinese for either Chinese language, in English
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Shows the endless run's recycling bonuses under the wave timer once one is earned.</summary>
public class RecyclingBonusHUD : MonoBehaviour
{
    Text label;
    /// <summary>
    /// -1 means no text has been written yet, so the first frame the label is shown always writes
    /// it.
    /// </summary>
    int shownDamage = -1, shownOre = -1;

    void Update()
    {
        GameManager game = GameManager.instance; TempDataManager temp = TempDataManager.instance;
        bool show = game && temp && GameCanvas.instance && game.currentPlanetDataSO && game.currentPlanetDataSO.endlessLevel &&
                    game.thisGameState != GameManager.GameState.Title && (temp.recycleDamageBonus > 0 || temp.recycleOreBonus > 0);
        if (label) label.gameObject.SetActive(show);
        if (!show) return;
        if (!label) Build();
        // The text is rebuilt only when a bonus changes.
        if (shownDamage == temp.recycleDamageBonus && shownOre == temp.recycleOreBonus) return;
        shownDamage = temp.recycleDamageBonus; shownOre = temp.recycleOreBonus;
        bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        // The bonus counts are multiplied by 100, so a bonus of 2 reads as +200%.
        label.text = (zh ? "回收加成  伤害 +" : "RECYCLING  DMG +") + shownDamage * 100 + (zh ? "%  矿石 +" : "%  ORE +") + shownOre * 100 + "%";
    }

    void Build()
    {
        shownDamage = shownOre = -1;
        GameObject go = new GameObject("Recycling bonus", typeof(RectTransform), typeof(Text));
        RectTransform rect = (RectTransform)go.transform;
        rect.SetParent(GameCanvas.instance.transform, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 1f);
        rect.anchoredPosition = new Vector2(0, -118); rect.sizeDelta = new Vector2(520, 32);
        label = go.GetComponent<Text>();
        label.font = GameManager.instance.titleCanvas.versionText.font; label.fontSize = 22;
        label.alignment = TextAnchor.MiddleCenter; label.color = ReportUITheme.Accent; label.raycastTarget = false;
    }
}
