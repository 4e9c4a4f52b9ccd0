/*
 * Stacks UI buttons that share a parent into a vertical column centred on the parent's right edge,
 * sorted by an integer order. Register adds this component to the parent the first time it is
 * needed and inserts each button once into two parallel lists. LateUpdate drops destroyed buttons,
 * then lays out the active ones every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class ActiveRelicButtonLayout : MonoBehaviour
{
    private readonly List<RectTransform> buttons = new List<RectTransform>();
    private readonly List<int> orders = new List<int>();

    public static void Register(RectTransform button, int order)
    {
        var parent = button.parent;
        var layout = parent.GetComponent<ActiveRelicButtonLayout>();
        if (!layout) layout = parent.gameObject.AddComponent<ActiveRelicButtonLayout>();
        if (layout.buttons.Contains(button)) return;
        // The insertion index comes after every entry whose order is less than or equal to the new
        // one, so buttons with equal orders keep their registration order.
        var i = 0;
        while (i < layout.orders.Count && layout.orders[i] <= order) ++i;
        layout.buttons.Insert(i, button);
        layout.orders.Insert(i, order);
    }

    private void LateUpdate()
    {
        var total = 0f;
        var active = 0;
        // The loop runs in reverse so RemoveAt does not shift entries that are still to be
        // visited, and both lists are trimmed together so they stay aligned.
        for (var i = buttons.Count - 1; i >= 0; --i)
        {
            var button = buttons[i];
            if (!button) { buttons.RemoveAt(i); orders.RemoveAt(i); continue; }
            if (!button.gameObject.activeInHierarchy) continue;
            total += button.rect.height;
            ++active;
        }

        if (active == 0) return;
        // For example, two active buttons 60 high give 60+60+12 = 132. So y starts at 66, the
        // first button is centred at 36 and the second at -36.
        total += (active - 1) * 12f;
        var y = total * 0.5f;
        foreach (var button in buttons)
        {
            if (!button.gameObject.activeInHierarchy) continue;
            button.anchorMin = button.anchorMax = new Vector2(1f, 0.5f);
            button.pivot = new Vector2(1f, 0.5f);
            button.anchoredPosition = new Vector2(-24f, y - button.rect.height * 0.5f);
            y -= button.rect.height + 12f;
        }
    }
}
