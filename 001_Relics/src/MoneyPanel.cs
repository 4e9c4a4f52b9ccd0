/*
 * Shows gold and ore counts. At the title it reads the persistent ore list, and during play it
 * reads the run's temporary list. It can show every ore or only the cup ore. Rows are created
 * lazily per ore type, reused on later refreshes and kept sorted by ore index. The panel is
 * resized through a SpaceOreScroll component, which Start adds to AllOre panels, or else by
 * setting the background height.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoneyPanel : MonoBehaviour
{
    public enum ShowType { AllOre, JustCup }
    /// <summary>
    /// Set in Start once the template is hidden. Only after that does OnEnable refresh the panel.
    /// </summary>
    private bool initialized;
    public static MoneyPanel instance;

    public Text goldCountText;
    public Text diamondCountText;

    public OreCountContainer oreCountContainerPrefab;
    public List<OreCountContainer> oreCountContainerList = new List<OreCountContainer>();

    public Image panelImage;

    public ShowType thisShowType = ShowType.AllOre;

    private void OnEnable()
    {
        // Reassigned on every enable, so the static points at the most recently enabled panel.
        instance = this;
        // Skipped on first activation before Start has wired prefab references.
        if (initialized)
        {
            ShowPanel();
        }
    }

    void Start()
    {
        if (thisShowType == ShowType.AllOre
            && !GetComponent<SpaceOreScroll>())
        {
            gameObject.AddComponent<SpaceOreScroll>();
        }

        oreCountContainerPrefab.gameObject.SetActive(false);
        initialized = true;
        ShowPanel();
        UpdateSize();
    }

    public void ShowPanel()
    {
        if (goldCountText)
        {
            goldCountText.text = MoneyManager.instance.goldCount.ToString();
            // Outside the title, unpaid loan debt is appended in orange; gold 500 with debt 120
            // reads "500 (-120)".
            if (TempDataManager.instance
                && TempDataManager.instance.loanDebt > 0
                && GameManager.instance.thisGameState != GameManager.GameState.Title)
            {
                goldCountText.text += " <color=#FF9966>(-"
                    + TempDataManager.instance.loanDebt.ToString() + ")</color>";
            }
        }
        if (GameManager.instance.thisGameState == GameManager.GameState.Title)
        {
            ShowOreList(MoneyManager.instance.oreWithCountList);
        }
        else
        {
            ShowOreList(MoneyManager.instance.oreWithCountListTemp);
        }
    }

    private void ShowOreList(List<OreWithCount> oreWithCounts)
    {
        // During play an AllOre panel always gets a gold row, shown as 0 when gold is missing from
        // the list. If gold is also in the list, the loop below updates that same row with the
        // same count.
        if (thisShowType == ShowType.AllOre
            && GameManager.instance.thisGameState != GameManager.GameState.Title)
        {
            OreWithCount gold = oreWithCounts.Find(ore => ore.oreDataSO.thisOreType == OreDataSO.OreType.Gold);
            ShowOre(OreDataSO.OreType.Gold, gold != null ? gold.oreCount : 0);
        }

        foreach (var oreWithCount in oreWithCounts)
        {
            switch (thisShowType)
            {
                case ShowType.AllOre:
                    ShowOre(oreWithCount.oreDataSO.thisOreType, oreWithCount.oreCount);
                    break;
                case ShowType.JustCup:
                    if (oreWithCount.oreDataSO.thisOreType == OreDataSO.OreType.Cup)
                    {
                        ShowOre(oreWithCount.oreDataSO.thisOreType, oreWithCount.oreCount);
                    }
                    break;
            }
        }
        ResortOreContainers();
        UpdateSize();
    }

    /// <summary>
    /// Updates the first row of the same type and returns. Otherwise it creates a row, but not for
    /// counts of zero or below, except for gold on an AllOre panel during play. Existing rows are
    /// never removed, so a count that drops to zero is shown as 0.
    /// </summary>
    private void ShowOre(OreDataSO.OreType oreType, int count)
    {
        foreach (var container in oreCountContainerList)
        {
            if (container.oreDataSO.thisOreType == oreType)
            {
                container.ShowCount(count);
                return;
            }
        }
        bool isEndlessGoldPanel = thisShowType == ShowType.AllOre
            && GameManager.instance.thisGameState != GameManager.GameState.Title
            && oreType == OreDataSO.OreType.Gold;
        if (count <= 0 && !isEndlessGoldPanel)
        {
            return;
        }
        // New rows are parented to the panel itself, not to the template's parent.
        var pool = Instantiate(oreCountContainerPrefab, transform);
        pool.gameObject.SetActive(true);
        pool.SetOreDataSO(GetOreDataSOByType(oreType));
        pool.ShowCount(count);
        oreCountContainerList.Add(pool);
        UpdateSize();
    }

    public void ResortOreContainers()
    {
        // Sorting and then matching sibling indexes makes the layout order follow oreIndex,
        // whatever order the rows were created in.
        oreCountContainerList.Sort((a, b) => a.oreDataSO.oreIndex.CompareTo(b.oreDataSO.oreIndex));
        for (int i = 0; i < oreCountContainerList.Count; i++)
        {
            oreCountContainerList[i].transform.SetSiblingIndex(i);
        }
    }

    private OreDataSO GetOreDataSOByType(OreDataSO.OreType targetOreType)
    {
        // Loads every ore asset from Resources on each call and returns the first asset of the
        // requested type, or null if none matches.
        OreDataSO[] allAssets = Resources.LoadAll<OreDataSO>("OreDataSOs");
        foreach (OreDataSO asset in allAssets)
        {
            if (asset.thisOreType == targetOreType)
            {
                return asset;
            }
        }
        return null;
    }

    private void UpdateSize()
    {
        SpaceOreScroll scroll = GetComponent<SpaceOreScroll>();
        if (scroll)
        {
            scroll.Refresh();
            return;
        }
        // Without a scroll component, the background is 255 wide and 105 per row; three rows give
        // 255 by 315.
        panelImage.GetComponent<RectTransform>().sizeDelta = new Vector2(255, 105 * oreCountContainerList.Count);
    }

    public static MoneyPanel NewMoneyPanel()
    {
        // Loaded from Resources and instantiated without a parent, so the caller places it.
        MoneyPanel moneyPanel = Instantiate(Resources.Load<MoneyPanel>("Prefab/ui/moneyPanel"));
        return moneyPanel;
    }
}
