/*
 * Lays out an end-of-run screen inside the device safe area, refreshing the layout every frame.
 * Attach finds or adds the component on the owning panel, picks the confirm button by its
 * persistent click wiring and a heading by name, moves both directly under the panel, and fits
 * once. FitToScreen, called again from every LateUpdate, intersects the panel rect with
 * Screen.safeArea and passes the result to Fit. Fit sizes the button and the heading by a shared
 * scale and shrinks the report so it fits between them.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps an end-of-run screen legible: the report is scaled uniformly into the
/// device safe area and centred there, the heading sits along the top edge and
/// the confirm button along the bottom edge, in front of the other graphics.
/// The confirm button keeps the click behaviour wired in each scene.
/// </summary>
[DefaultExecutionOrder(11000)]
public class SettlementLayout : MonoBehaviour {
    private RectTransform root;
    private RectTransform heading;
    private LevelStatisticsPanel statistics;
    private Button confirm;

    public Button ConfirmButton {
        get { return confirm; }
    }

    public static SettlementLayout Attach(MonoBehaviour owner, LevelStatisticsPanel report = null) {
        var layout = owner.GetComponent<SettlementLayout>();
        if (!layout) {
            layout = owner.gameObject.AddComponent<SettlementLayout>();
        }

        // The owner must sit on a RectTransform; passing a null report leaves any earlier report
        // in place.
        layout.root = (RectTransform)owner.transform;
        if (report) {
            layout.statistics = report;
        }

        foreach (var button in owner.GetComponentsInChildren<Button>(true)) {
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++) {
                // Only listeners that target the owner itself count; if several buttons match, the
                // last one found wins.
                if (button.onClick.GetPersistentTarget(i) != owner) {
                    continue;
                }
                string method = button.onClick.GetPersistentMethodName(i);
                if (method == "ConfirmButtonClick" || method == "RestartButtonClick") {
                    layout.confirm = button;
                }
            }
        }

        if (layout.confirm) {
            layout.confirm.transform.SetParent(layout.root, false);
            var escape = layout.confirm.GetComponent<LayoutElement>();
            if (!escape) {
                escape = layout.confirm.gameObject.AddComponent<LayoutElement>();
            }
            // Keeps layout groups from moving the button after it has been placed by anchors.
            escape.ignoreLayout = true;
            MenuButtonTrim.Attach(layout.confirm, true);
        }

        if (!layout.heading) {
            foreach (var text in owner.GetComponentsInChildren<Text>(true)) {
                if (text.name == "titleText" || text.name == "title") {
                    // Titles inside the statistics panel belong to the report and are skipped; the
                    // first other match is used.
                    if (text.GetComponentInParent<LevelStatisticsPanel>()) {
                        continue;
                    }

                    layout.heading = text.rectTransform;
                    layout.heading.SetParent(layout.root, false);
                    break;
                }
            }
        }

        layout.FitToScreen();
        return layout;
    }

    private void LateUpdate() {
        FitToScreen();
    }

    public void FitToScreen() {
        if (!root) {
            return;
        }

        Rect safe = root.rect;
        var canvas = GetComponentInParent<Canvas>();
        if (Application.isPlaying && canvas && Screen.width > 0 && Screen.height > 0) {
            // Overlay canvases need a null camera for the screen-to-local conversion.
            Camera camera = canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null
                : canvas.rootCanvas.worldCamera;
            Vector2 min;
            Vector2 max;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(root, Screen.safeArea.min, camera, out min) &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(root, Screen.safeArea.max, camera, out max)) {
                // The safe area is intersected with the panel rect, so notches shrink the area but
                // it never grows past the panel.
                safe = Rect.MinMaxRect(Mathf.Max(safe.xMin, min.x), Mathf.Max(safe.yMin, min.y),
                    Mathf.Min(safe.xMax, max.x), Mathf.Min(safe.yMax, max.y));
            }
        }

        Fit(safe);
    }

    public void Fit(Rect safe) {
        if (!root || safe.width <= 0 || safe.height <= 0) {
            return;
        }

        // The scale drops below 1 only on small safe areas: 1200 by 500 gives 500 / 600, about
        // 0.83.
        float scale = Mathf.Min(1f, safe.height / 600f,
            safe.width / 600f);

        if (confirm) {
            PlaceByAnchors((RectTransform)confirm.transform,
                new Vector2(safe.center.x, safe.yMin + 60f * scale),
                new Vector2(Mathf.Min(440f, safe.width - 48f), 72f * scale));
            confirm.transform.SetAsLastSibling();
        }
        if (heading) {
            PlaceByAnchors(heading, new Vector2(safe.center.x, safe.yMax - 50f * scale),
                new Vector2(Mathf.Min(1000f, safe.width - 48f), 64f * scale));
        }

        if (!statistics) {
            return;
        }

        var board = (RectTransform)statistics.transform;
        // When the report sits inside the leaderboard group, that whole group is scaled instead.
        if (board.parent != root && board.parent.name == "Final results with leaderboard") {
            board = (RectTransform)board.parent;
        }

        float bottom = safe.yMin + 122f * scale;
        float top = safe.yMax - 100f * scale;
        Vector2 size = board.rect.size;
        // For example, an 800 by 600 safe area at scale 1 leaves 378 units between bottom and top,
        // so a 700 by 500 board gets min(1, 752 / 700, 378 / 500), which is 0.756.
        float boardScale = Mathf.Min(1f, (safe.width - 48f) / Mathf.Max(1f, size.x),
            (top - bottom) / Mathf.Max(1f, size.y));
        board.anchorMin = board.anchorMax = board.pivot = new Vector2(0.5f, 0.5f);
        board.localScale = Vector3.one * Mathf.Max(0.01f, boardScale);
        board.localPosition = new Vector3(safe.center.x, (top + bottom) * .5f, 0);
    }

    private static void PlaceByAnchors(RectTransform rect, Vector2 center, Vector2 size) {
        // Collapsing the anchors to the centre makes sizeDelta the actual size and localPosition
        // the centre point.
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
        rect.localScale = Vector3.one;
        rect.localPosition = center;
        rect.sizeDelta = size;
    }
}
