/*
 * Swaps a departure button's labels for a limit notice while a planet is restricted and puts them
 * back afterwards. Apply is the entry point. It adds the component to the button on first
 * restricted use and snapshots the labels and interactable state on entering the restricted state.
 * It restores that snapshot on leaving it, and showing records which state the button is in.
 */
using UnityEngine;
using UnityEngine.UI;

// 能力受限时把“出发”换成结果说明。能力没限制则不创建任何东西。
public class MobilePlanetDepartureNotice : MonoBehaviour
{
    Button button;
    Text notice;
    Text[] labels;
    bool[] labelStates;
    bool showing;
    bool previousInteractable;

    public static void Apply(Button button, Font font, bool restricted)
    {
        var component = button.GetComponent<MobilePlanetDepartureNotice>();
        // An unrestricted button without the component is left untouched.
        if (!component && !restricted) return;
        if (!component)
        {
            component = button.gameObject.AddComponent<MobilePlanetDepartureNotice>();
            component.button = button;
        }

        if (restricted)
        {
            // 只在刚进入受限状态时记录原始显示状态。
            // 刷新选中项时这些旧标签可能已经被关闭，重新读取会把显示状态记录清零。
            if (!component.showing)
            {
                component.previousInteractable = button.interactable;
                var labels = new System.Collections.Generic.List<Text>();
                // On first entry notice is still null, so every Text child is captured. Later
                // entries skip the notice itself.
                foreach (var label in button.GetComponentsInChildren<Text>(true))
                    if (label != component.notice) labels.Add(label);
                component.labels = labels.ToArray();
                component.labelStates = new bool[component.labels.Length];
                for (int i = 0; i < component.labels.Length; i++)
                    component.labelStates[i] = component.labels[i].enabled;
            }
            if (!component.notice)
            {
                // Created once as a child stretched over the button, inset 12 by 8 from its edges.
                // It is ignored by layout, best-fits between sizes 14 and 24, and is not a raycast
                // target.
                var go = new GameObject("Zenvevex mobile planet notice",
                    typeof(RectTransform), typeof(Text), typeof(LayoutElement));
                go.transform.SetParent(button.transform, false);
                go.GetComponent<LayoutElement>().ignoreLayout = true;
                component.notice = go.GetComponent<Text>();
                component.notice.font = font;
                var rt = component.notice.rectTransform;
                rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
                rt.offsetMin = new Vector2(12, 8); rt.offsetMax = new Vector2(-12, -8);
                component.notice.alignment = TextAnchor.MiddleCenter;
                component.notice.fontStyle = FontStyle.Bold;
                component.notice.resizeTextForBestFit = true;
                component.notice.resizeTextMinSize = 14; component.notice.resizeTextMaxSize = 24;
                component.notice.color = new Color(1f, 0.8f, 0.35f);
                component.notice.raycastTarget = false;
            }

            foreach (var label in component.labels)
                if (label && label != component.notice) label.enabled = false;
            component.notice.text = MobilePlanetAccess.Limit;
            component.notice.gameObject.SetActive(true);
            // As the last sibling the notice draws on top of the hidden labels. The button stays
            // disabled while the notice shows.
            component.notice.transform.SetAsLastSibling();
            button.interactable = false;
        }
        else if (component.showing)
        {
            // 恢复原始标签显示状态。
            for (int i = 0; i < component.labels.Length; i++)
                if (component.labels[i] && component.labels[i] != component.notice)
                    component.labels[i].enabled = component.labelStates[i];
            component.notice.gameObject.SetActive(false);
            button.interactable = component.previousInteractable;
        }
        // Recorded last so the next call knows whether there is a snapshot to restore.
        component.showing = restricted;
    }
}
