/*
 * Debug picker that shows every RelicDataSO in Resources in two titled sections, newer relics
 * first. Each section is its own fixed-column grid, sized from the template GridLayoutGroup on the
 * prefab's parent. Start hides the template, SpawnContainers sorts and splits the assets, and
 * AddSection builds each label and grid while moving a shared y cursor down. That cursor finally
 * sets the content height. Choosing a container adds its relic through RelicManager and destroys
 * the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugAddRelicPanel : MonoBehaviour
{
    public RelicChooseContainer relicChooseContainerPrefab;
    public List<RelicChooseContainer> containerList;
    public bool trainingMode;
    public System.Action closed;

    private void Start()
    {
        relicChooseContainerPrefab.gameObject.SetActive(false);
        SpawnContainers();
    }

    private void SpawnContainers()
    {
        RelicDataSO[] allData = Resources.LoadAll<RelicDataSO>("RelicDataSOs");
        // Sorts by the leading number in the asset name and breaks ties by ordinal name, so
        // numbered assets come before unnumbered ones.
        Array.Sort(allData, (a, b) =>
        {
            int byNumber = AssetNumber(a).CompareTo(AssetNumber(b));
            return byNumber == 0 ? string.CompareOrdinal(a.name, b.name) : byNumber;
        });
        List<RelicDataSO> originalRelics = new List<RelicDataSO>();
        List<RelicDataSO> recentRelics = new List<RelicDataSO>();
        foreach (RelicDataSO data in allData)
        {
            (IsRecentRelic(data) ? recentRelics : originalRelics).Add(data);
        }

        RectTransform contentRect = (RectTransform)relicChooseContainerPrefab.transform.parent;
        GridLayoutGroup template = contentRect.GetComponent<GridLayoutGroup>();
        // The template grid is switched off and only read for padding, spacing and cell size; the
        // sections below it are positioned by hand.
        template.enabled = false;
        // Fits n cells and n-1 gaps by adding one spacing to the usable width. With width 1000,
        // horizontal padding 40, spacing 20 and cell 150, (1000-40+20)/170 floors to 5 columns. At
        // least one column is kept.
        int columns = Mathf.Max(1, Mathf.FloorToInt((contentRect.rect.width - template.padding.horizontal + template.spacing.x) / (template.cellSize.x + template.spacing.x)));
        containerList = new List<RelicChooseContainer>();
        bool chinese = LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
        float y = template.padding.top;
        AddSection(chinese ? "新增遗物" : "New relics", recentRelics, contentRect, template, columns, ref y);
        AddSection(chinese ? "旧遗物" : "Original relics", originalRelics, contentRect, template, columns, ref y);
        RectTransform scrollRect = (RectTransform)contentRect.parent;
        float contentHeight = y + template.padding.bottom;
        // The parent and the re-anchored, top-pivoted content both take the final height, so the
        // content starts at the top edge.
        scrollRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
        contentRect.anchorMax = contentRect.anchorMin = new Vector2(0.5f, 1f);
        contentRect.pivot = new Vector2(0.5f, 1f);
        contentRect.anchoredPosition = Vector2.zero;
        contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
        Canvas.ForceUpdateCanvases();
        ScrollRect scroll = GetComponentInChildren<ScrollRect>();
        // The canvases are updated first so that a position of 1 shows the top of the first
        // section.
        if (scroll) scroll.verticalNormalizedPosition = 1f;
    }

    private static int AssetNumber(RelicDataSO data)
    {
        int separator = data.name.IndexOf(' ');
        // "12 Name" gives 12. A name with no space, a leading space or a non-numeric prefix gives
        // int.MaxValue and sorts last.
        return separator > 0 && int.TryParse(data.name.Substring(0, separator), out int number) ? number : int.MaxValue;
    }

    private static bool IsRecentRelic(RelicDataSO data)
    {
        return data.name.StartsWith("Expansion ", StringComparison.Ordinal)
            || data.name.StartsWith("Special ", StringComparison.Ordinal)
            || data.name.StartsWith("Utility ", StringComparison.Ordinal)
            || data.relicName == "collectorsBadge"
            || data.relicName == "resonanceCore"
            || data.relicName == "echoCasket"
            || data.relicName == "antiquityAmplifier";
    }

    private void AddSection(string title, List<RelicDataSO> relics, RectTransform parent, GridLayoutGroup template, int columns, ref float y)
    {
        GameObject labelObject = new GameObject(title, typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
        labelObject.layer = parent.gameObject.layer;
        Text label = labelObject.GetComponent<Text>();
        label.font = relicChooseContainerPrefab.nameText.font;
        label.fontSize = 26;
        label.fontStyle = FontStyle.Bold;
        label.alignment = TextAnchor.MiddleLeft;
        label.color = new Color(0.95f, 0.83f, 0.5f);
        label.raycastTarget = false;
        label.text = title + "  (" + relics.Count + ")";
        PositionSection(label.rectTransform, parent, template.padding.left, y, parent.rect.width - template.padding.horizontal, 48f);
        // The label is 48 tall, but the cursor moves 60, which leaves a 12 gap above the grid.
        y += 60f;

        GameObject gridObject = new GameObject(title + " Grid", typeof(RectTransform), typeof(GridLayoutGroup));
        gridObject.layer = parent.gameObject.layer;
        int rows = Mathf.CeilToInt((float)relics.Count / columns);
        // 12 relics in 5 columns make 3 rows, so the height is three cell heights plus two
        // vertical spacings. An empty list gives height 0.
        float gridHeight = rows * template.cellSize.y + Mathf.Max(0, rows - 1) * template.spacing.y;
        RectTransform grid = (RectTransform)gridObject.transform;
        PositionSection(grid, parent, template.padding.left, y, parent.rect.width - template.padding.horizontal, gridHeight);
        GridLayoutGroup group = gridObject.GetComponent<GridLayoutGroup>();
        group.cellSize = template.cellSize;
        group.spacing = template.spacing;
        group.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        group.constraintCount = columns;

        foreach (RelicDataSO data in relics)
        {
            RelicChooseContainer instance = Instantiate(relicChooseContainerPrefab, grid);
            instance.debugAddRelicPanel = this;
            instance.SetRelicDataSO(data);
            // Clones copy the template, which Start made inactive, so each one is activated only
            // after its panel reference and data are set.
            instance.gameObject.SetActive(true);
            containerList.Add(instance);
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(grid);
        // The cursor moves past the grid plus a 32 gap before the next section.
        y += gridHeight + 32f;
    }

    private static void PositionSection(RectTransform rect, RectTransform parent, float x, float y, float width, float height)
    {
        rect.SetParent(parent, false);
        rect.anchorMax = rect.anchorMin = new Vector2(0f, 1f);
        rect.pivot = new Vector2(0f, 1f);
        rect.anchoredPosition = new Vector2(x, -y);
        rect.sizeDelta = new Vector2(width, height);
    }

    public void ChooseContainer(RelicChooseContainer container)
    {
        RelicManager.instance.AddRelicDataSO(container.currentRelicDataSO, !trainingMode);
        Destroy(gameObject);
    }

    public void CloseButtonClick()
    {
        Destroy(gameObject);
        if (!trainingMode) GameManager.instance.EventOver();
    }

    private void OnDestroy()
    {
        // Runs on any destruction, so listeners hear about a pick as well as a close.
        closed?.Invoke();
    }
}
