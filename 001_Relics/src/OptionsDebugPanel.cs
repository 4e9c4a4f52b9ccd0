/*
 * Debug options panel that builds one toggle row for each public bool field on DebugManager. Start
 * first replaces the panel's own grid with a scroll view built in code: a scroll rect, a masked
 * viewport and a two-column content grid. It moves the row template into that grid.
 * SpawnContainers then clones the template beside itself, so the clones only land in the scrolling
 * grid if ConfigureLayout runs first.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class OptionsDebugPanel : MonoBehaviour
{
    public DebugToggleContainer debugToggleContainerPrefab;
    public List<DebugToggleContainer> debugToggleContainerList;
    private ScrollRect optionsScroll;

    private void Start()
    {
        ConfigureLayout();
        SpawnContainers();
    }

    public void ConfigureLayout()
    {
        transform.localScale = Vector3.one;
        // Returns once the scroll view exists, so later calls only reset the scale. Without a
        // template there is nothing to reparent.
        if (optionsScroll || !debugToggleContainerPrefab) return;

        RectTransform panel = (RectTransform)transform;
        panel.localScale = Vector3.one;
        GridLayoutGroup legacyLayout = GetComponent<GridLayoutGroup>();
        // The panel's old layout components are disabled so they stop arranging the new scroll
        // object as a child cell.
        if (legacyLayout) legacyLayout.enabled = false;
        ContentSizeFitter legacyFitter = GetComponent<ContentSizeFitter>();
        if (legacyFitter) legacyFitter.enabled = false;

        GameObject scrollObject = new GameObject("Testing options scroll", typeof(RectTransform), typeof(ScrollRect));
        RectTransform scrollRect = (RectTransform)scrollObject.transform;
        scrollRect.SetParent(panel, false);
        scrollRect.anchorMin = Vector2.zero;
        scrollRect.anchorMax = Vector2.one;
        scrollRect.offsetMin = scrollRect.offsetMax = Vector2.zero;
        optionsScroll = scrollObject.GetComponent<ScrollRect>();
        optionsScroll.horizontal = false;
        optionsScroll.movementType = ScrollRect.MovementType.Clamped;
        optionsScroll.scrollSensitivity = 45f;
        optionsScroll.decelerationRate = 0.09f;

        GameObject viewportObject = new GameObject("Testing viewport", typeof(RectTransform), typeof(Image), typeof(RectMask2D));
        RectTransform viewport = (RectTransform)viewportObject.transform;
        viewport.SetParent(scrollRect, false);
        viewport.anchorMin = Vector2.zero;
        viewport.anchorMax = Vector2.one;
        viewport.offsetMin = Vector2.zero;
        // Leaves a 28 strip free on the right; RectMask2D clips rows to the viewport.
        viewport.offsetMax = new Vector2(-28f, 0f);
        viewportObject.GetComponent<Image>().color = new Color(0.021f, 0.04f, 0.061f, 0.35f);

        GameObject contentObject = new GameObject("Testing rows", typeof(RectTransform), typeof(GridLayoutGroup), typeof(ContentSizeFitter));
        RectTransform content = (RectTransform)contentObject.transform;
        content.SetParent(viewport, false);
        content.anchorMin = new Vector2(0f, 1f);
        content.anchorMax = Vector2.one;
        content.pivot = new Vector2(0.5f, 1f);
        // Top-anchored and stretched across the width. ContentSizeFitter sets the height from the
        // grid, so the scroll range follows the row count.
        content.sizeDelta = Vector2.zero;
        GridLayoutGroup grid = contentObject.GetComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(470f, 64f);
        grid.spacing = new Vector2(20f, 14f);
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        // Two 470 columns with a 20 gap and 12 padding on each side need a width of 984.
        grid.constraintCount = 2;
        grid.childAlignment = TextAnchor.UpperCenter;
        grid.padding = new RectOffset(12, 12, 16, 16);
        contentObject.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        debugToggleContainerPrefab.transform.SetParent(content, false);
        foreach (DebugToggleContainer container in debugToggleContainerList)
        {
            if (container) container.transform.SetParent(content, false);
        }

        optionsScroll.viewport = viewport;
        optionsScroll.content = content;
        ReportLogScrollbar.Attach(optionsScroll);
    }

    public void SpawnContainers()
    {
        foreach (DebugToggleContainer item in debugToggleContainerList)
        {
            if (item)
            {
                // Deactivated first because Destroy only takes effect at the end of the frame, and
                // until then an active row would still be laid out.
                item.gameObject.SetActive(false);
                Destroy(item.gameObject);
            }
        }
        debugToggleContainerList = new List<DebugToggleContainer>();
        // Each public bool field becomes a row whose debugContent is the field name. The row uses
        // that name as its DebugManager key and as the suffix of its localization key.
        foreach (FieldInfo info in DebugManager.instance.GetType().GetFields())
        {
            if (info.FieldType == typeof(bool))
            {
                DebugToggleContainer newContainer = Instantiate(debugToggleContainerPrefab, debugToggleContainerPrefab.transform.parent);
                newContainer.gameObject.SetActive(true);
                newContainer.debugContent = info.Name;
                debugToggleContainerList.Add(newContainer);
            }
        }
        debugToggleContainerPrefab.gameObject.SetActive(false);
    }
}
