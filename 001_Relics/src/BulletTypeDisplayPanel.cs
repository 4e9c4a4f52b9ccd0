/*
 * Turns this panel into a left-hand filter column for the parent WeaponPanel's weapon list. Build
 * hides the old per-type containers, restyles the panel, narrows the weapon ScrollRect and creates
 * one "all" button plus one button per entry in types. Each button's callback stores a selection
 * index and calls Refresh. Refresh counts weapons per bullet type, shows only the weapons that
 * match the selection, and relabels every button with its count, colour and selected state.
 * WeaponPanel calls Refresh after it redraws its containers, so the counts follow the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BulletTypeDisplayPanel : MonoBehaviour
{
    public BulletTypeDisplayContainer bulletTypeDisplayContainerPrefab;
    public List<BulletTypeDisplayContainer> bulletTypeDisplayContainerList;

    WeaponPanel owner;
    ScrollRect scroll;
    readonly List<CatalogFilterButton> filters = new List<CatalogFilterButton>();
    /// <summary>
    /// types and colors are parallel arrays: colors[i] tints the filter for types[i], and filter
    /// button i+1 maps to types[i].
    /// </summary>
    readonly Bullet.BulletType[] types =
    {
        Bullet.BulletType.Bullet, Bullet.BulletType.Energy, Bullet.BulletType.Mechanical,
        Bullet.BulletType.BioChamical, Bullet.BulletType.Explosive
    };
    readonly Color[] colors =
    {
        new Color(1f, 0.73f, 0.25f), new Color(0.2f, 0.8f, 1f), new Color(0.65f, 0.72f, 0.85f),
        new Color(0.35f, 0.95f, 0.5f), new Color(1f, 0.35f, 0.16f)
    };
    /// <summary>
    /// -1 means no filter, so every weapon is shown; any other value is an index into types.
    /// </summary>
    int selection = -1;

    /// <summary>
    /// Chinese text is used when no LocalizationManager exists.
    /// </summary>
    bool Chinese => !LocalizationManager.Instance ||
        LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;

    void Start()
    {
        Build();
        Refresh();
    }

    void OnEnable()
    {
        // Refreshes only once Build has created the buttons; the first pass comes from Start.
        if (filters.Count > 0) Refresh();
    }

    void Build()
    {
        // Build has already run once the buttons exist, so it returns instead of adding a second
        // set.
        if (filters.Count > 0) return;
        owner = GetComponentInParent<WeaponPanel>();
        // Without a WeaponPanel ancestor no buttons are built, and Refresh then does nothing.
        if (!owner) return;
        bulletTypeDisplayContainerPrefab.gameObject.SetActive(false);
        foreach (var item in GetComponentsInChildren<BulletTypeDisplayContainer>(true)) item.gameObject.SetActive(false);
        var layout = GetComponent<LayoutGroup>();
        // Disabling the layout group keeps it from overriding the manual size and the absolute
        // button positions set below.
        if (layout) layout.enabled = false;

        var rect = (RectTransform)transform;
        rect.anchorMin = rect.anchorMax = new Vector2(0, .5f);
        rect.pivot = new Vector2(0, .5f);
        rect.anchoredPosition = new Vector2(12, 0);
        rect.sizeDelta = new Vector2(218, 560);
        var background = GetComponent<Image>();
        if (!background) background = gameObject.AddComponent<Image>();
        background.enabled = true;
        background.color = new Color(.025f, .065f, .10f, .96f);

        // The scroll view is found through the weapon prefab. Its horizontal offsets leave 254
        // units on the left for this 218-wide column placed at x 12, and 210 units on the right.
        scroll = owner.containerPrefab.GetComponentInParent<ScrollRect>(true);
        if (scroll)
        {
            var scrollRect = (RectTransform)scroll.transform;
            scrollRect.anchorMin = new Vector2(0, scrollRect.anchorMin.y);
            scrollRect.anchorMax = new Vector2(1, scrollRect.anchorMax.y);
            scrollRect.offsetMin = new Vector2(254, scrollRect.offsetMin.y);
            scrollRect.offsetMax = new Vector2(-210, scrollRect.offsetMax.y);
        }

        // Starts at -1 so the first button is "all". The y value 225 - (i+1)*90 stacks six buttons
        // from 225 down to -225; for example, i = 4 gives 225 - 450 = -225.
        for (int i = -1; i < types.Length; ++i)
        {
            // The loop variable is copied so each lambda captures its own index.
            int index = i;
            filters.Add(new CatalogFilterButton(transform, bulletTypeDisplayContainerPrefab.contentText.font,
                new Vector2(0, 225 - (i + 1) * 90), () =>
            {
                selection = index;
                Refresh();
                // Forces a layout pass so the scroll reset below applies to the already filtered
                // content.
                Canvas.ForceUpdateCanvases();
                if (scroll)
                {
                    // Drop the previous filter's inertia before showing the new set.
                    scroll.StopMovement();
                    scroll.verticalNormalizedPosition = 1;
                }
            }));
        }
    }

    public void Refresh()
    {
        if (filters.Count == 0 || !owner || owner.containerList == null) return;
        // counts[0] holds the total and counts[i+1] the count for types[i], in the same order as
        // the filter buttons.
        int[] counts = new int[6];
        foreach (var container in owner.containerList)
        {
            if (!container || !container.weaponDataSO) continue;
            Bullet.BulletType type = container.weaponDataSO.thisBulletType;
            ++counts[0];
            // A type that is not listed in types counts toward the total but toward no button.
            for (int i = 0; i < types.Length; ++i) if (types[i] == type) ++counts[i + 1];
            // Visibility is set in the same pass as counting, so the counts always cover all
            // weapons whatever filter is active.
            container.gameObject.SetActive(selection < 0 || type == types[selection]);
        }

        for (int i = 0; i < filters.Count; ++i)
        {
            string label = i == 0 ? (Chinese ? "全部" : "All")
                : LocalizationManager.Instance.Get(GameEngine.FirstCharacterLow(types[i - 1].ToString()) + "Type");
            // Button i is marked selected when selection equals i - 1, so button 0 is highlighted
            // when selection is -1.
            filters[i].Refresh(label, counts[i], i == 0 ? Color.white : colors[i - 1], selection == i - 1, Chinese);
        }
        // Hiding and showing weapons changes what the content layout must arrange, so the content
        // is marked for a rebuild.
        if (scroll && scroll.content) LayoutRebuilder.MarkLayoutForRebuild(scroll.content);
    }
}
