/*
 * Shows a small banner above a weapon upgrade mark with the damage that weapon type dealt this
 * wave and its share of all weapon damage. Bind attaches the component or reuses it, builds the
 * banner once, and draws it right away. After that, Update redraws it about every 0.15 seconds of
 * unscaled time. Refresh sums damageThisWave over WeaponManager's list and counts negative values
 * as zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeDamageReadout : MonoBehaviour
{
    UpgradePageMark owner;
    Text label;
    Image fill;
    float nextRefresh;

    /// <summary>
    /// Bind can be called more than once: marks without a Weapon branch are skipped, an existing
    /// component is reused with its owner replaced, and the UI is built only while label is unset.
    /// </summary>
    public static void Bind(UpgradePageMark mark)
    {
        if (!mark.currentUpgradeBranchDataSO || mark.currentUpgradeBranchDataSO.thisUpgradeBranchType != UpgradeBranchType.Weapon) return;
        var readout = mark.GetComponent<UpgradeDamageReadout>();
        if (!readout) readout = mark.gameObject.AddComponent<UpgradeDamageReadout>();
        readout.owner = mark;
        if (readout.label) return;
        // The banner stretches across the mark's top edge, sits 5 units above it, is 12 units
        // narrower than the mark and 26 tall, and ignoreLayout keeps a parent layout group from
        // placing it.
        var root = new GameObject("Wave damage", typeof(RectTransform), typeof(LayoutElement), typeof(Image));
        var rootRect = (RectTransform)root.transform;
        rootRect.SetParent(mark.transform, false);
        rootRect.anchorMin = new Vector2(0, 1);
        rootRect.anchorMax = Vector2.one;
        rootRect.pivot = new Vector2(0.5f, 0);
        rootRect.anchoredPosition = new Vector2(0, 5);
        rootRect.sizeDelta = new Vector2(-12, 26);
        root.GetComponent<LayoutElement>().ignoreLayout = true;
        var image = root.GetComponent<Image>();
        image.color = new Color(0.04f, 0.1f, 0.14f, 0.9f);
        image.raycastTarget = false;
        var textObject = new GameObject("Damage amount and share", typeof(RectTransform), typeof(Text));
        var textRect = (RectTransform)textObject.transform;
        textRect.SetParent(rootRect, false);
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = new Vector2(4, 3);
        textRect.offsetMax = new Vector2(-4, 0);
        readout.label = textObject.GetComponent<Text>();
        readout.label.font = mark.nameText.font;
        readout.label.fontSize = 18;
        readout.label.resizeTextForBestFit = true;
        readout.label.resizeTextMinSize = 12;
        readout.label.resizeTextMaxSize = 18;
        readout.label.alignment = TextAnchor.MiddleCenter;
        readout.label.color = Color.white;
        readout.label.raycastTarget = false;
        var fillObject = new GameObject("Damage share", typeof(RectTransform), typeof(Image));
        var fillRect = (RectTransform)fillObject.transform;
        fillRect.SetParent(rootRect, false);
        fillRect.anchorMin = Vector2.zero;
        // Both anchors start at the left edge, so the bar has zero width until Refresh sets
        // anchorMax.x to the share, and sizeDelta gives it a 3-unit height along the bottom.
        fillRect.anchorMax = new Vector2(0, 0);
        fillRect.pivot = Vector2.zero;
        fillRect.anchoredPosition = Vector2.zero;
        fillRect.sizeDelta = new Vector2(0, 3);
        readout.fill = fillObject.GetComponent<Image>();
        readout.fill.color = new Color(0.28f, 0.88f, 0.78f);
        readout.fill.raycastTarget = false;
        readout.Refresh();
    }

    void Update()
    {
        // Unscaled time keeps the refresh running even when Time.timeScale is zero.
        if (Time.unscaledTime < nextRefresh) return;
        nextRefresh = Time.unscaledTime + 0.15f;
        Refresh();
    }

    void Refresh()
    {
        if (!owner || !label || !WeaponManager.instance) return;
        double own = 0, total = 0;
        foreach (var weapon in WeaponManager.instance.weaponsList)
        {
            if (!weapon) continue;
            double damage = Math.Max(0, weapon.damageThisWave);
            total += damage;
            // Weapons of the same type all add to own.
            if (weapon.currentWeaponType == owner.currentUpgradeBranchDataSO.thisWeaponType) own += damage;
        }
        // For example, 300 own of 1200 total gives 0.25, which shows as 25% and a bar a quarter of
        // the width. With no damage yet, share is 0 instead of dividing by zero.
        float share = total > 0 ? (float)(own / total) : 0;
        label.text = LocalizationManager.Instance.Get("damage") + " " + GameEngine.bigNumToString(own) + " · " + Mathf.RoundToInt(share * 100) + "%";
        fill.rectTransform.anchorMax = new Vector2(share, 0);
    }
}
