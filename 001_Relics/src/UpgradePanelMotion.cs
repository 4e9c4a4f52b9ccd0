/*
 * Shrinks a panel's contents by a factor between 0.7 and 1. Configure moves the existing children
 * once under a new full-size holder, and the holder is scaled. LateUpdate reapplies the scale and
 * offset whenever the panel's size changes.
 */
using UnityEngine;

public class UpgradePanelMotion : MonoBehaviour
{
    float scale = 1;
    RectTransform root;
    RectTransform content;
    Vector2 lastSize;

    public void Configure(float value)
    {
        scale = Mathf.Clamp(value, 0.7f, 1);
        root = transform as RectTransform;
        // At 0.999 or above the hierarchy is left alone. A later call with content already set
        // only stores the new scale, which takes effect at the next size change.
        if (!root || scale >= 0.999f || content) return;

        var originalChildren = new Transform[root.childCount];
        for (int i = 0; i < originalChildren.Length; i++) originalChildren[i] = root.GetChild(i);
        content = new GameObject("Compact upgrade content", typeof(RectTransform)).GetComponent<RectTransform>();
        content.SetParent(root, false);
        content.anchorMin = Vector2.zero;
        content.anchorMax = Vector2.one;
        content.pivot = root.pivot;
        content.offsetMin = content.offsetMax = Vector2.zero;
        foreach (var child in originalChildren) child.SetParent(content, false);
        ApplySize();
    }

    void LateUpdate()
    {
        if (root && content && root.rect.size != lastSize) ApplySize();
    }

    void ApplySize()
    {
        lastSize = root.rect.size;
        content.localScale = Vector3.one * scale;
        // With scale 0.8, height 500 and pivot.y 0.5, this moves the content 50 units down.
        content.anchoredPosition = new Vector2(0, -(1 - scale) * lastSize.y * root.pivot.y);
    }
}
