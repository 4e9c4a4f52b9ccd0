/*
 * Lays out lab upgrade nodes as a radial tree and draws the prerequisite links between them. Build
 * attaches the layout to the panel's tree root once, and Initialize gathers the non-banned nodes,
 * links each node to its rootContainer and moves them under a new centred content object with the
 * route graphic behind them. Refresh gives each subtree an angular sector and each depth a radius,
 * then either snaps the nodes into place or lets LateUpdate ease them toward their destinations.
 * HandleInput pans and zooms the content, and LabTechTreeRoutes rebuilds its mesh from the nodes'
 * current positions whenever its vertices are marked dirty.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class LabTechTreeLayout : MonoBehaviour {
    public readonly List<LabUpgradeContainer> nodes = new List<LabUpgradeContainer>();
    private readonly List<LabUpgradeContainer> roots = new List<LabUpgradeContainer>();
    /// <summary>
    /// Maps every collected node to its direct children, in the name order of nodes, which fixes
    /// the order of sibling sectors.
    /// </summary>
    private readonly Dictionary<LabUpgradeContainer, List<LabUpgradeContainer>> children = new Dictionary<LabUpgradeContainer, List<LabUpgradeContainer>>();
    /// <summary>
    /// Target local positions from the last Refresh; nodes without an entry are not laid out.
    /// </summary>
    private readonly Dictionary<LabUpgradeContainer, Vector2> destinations = new Dictionary<LabUpgradeContainer, Vector2>();
    /// <summary>
    /// Nodes that had a destination in the last Refresh, used to spot newly revealed nodes so they
    /// can grow out from their parent.
    /// </summary>
    private readonly HashSet<LabUpgradeContainer> visible = new HashSet<LabUpgradeContainer>();
    public LabPanel panel;
    public RectTransform viewport;
    public RectTransform content;
    private LabTechTreeRoutes routes;
    private bool moving, dragging;
    private Vector2 lastMouse;
    /// <summary>
    /// The node open in the buy panel during a Refresh; the whole layout is shifted so this node
    /// keeps its position.
    /// </summary>
    private LabUpgradeContainer anchor;
    private Vector2 anchorBefore;

    public static LabTechTreeLayout Build(LabPanel panel) {
        LabTechTreeLayout layout = panel.upgradeTreeRoot.GetComponent<LabTechTreeLayout>();
        // An existing component is returned as is, so Initialize runs only for the first call on a
        // given tree root.
        if (layout) return layout;
        layout = panel.upgradeTreeRoot.AddComponent<LabTechTreeLayout>();
        layout.panel = panel;
        layout.Initialize();
        return layout;
    }

    private void Initialize() {
        viewport = (RectTransform)transform;
        // Only active nodes with data that is not banned are collected; a node whose rootContainer
        // was not collected becomes a root.
        foreach (LabUpgradeContainer node in GetComponentsInChildren<LabUpgradeContainer>(false)) {
            if (node.labUpgradeDataSO && !node.labUpgradeDataSO.ban) nodes.Add(node);
        }
        // Ordinal sort by data name keeps sector assignment stable between runs, whatever the
        // hierarchy order is.
        nodes.Sort((a, b) => String.CompareOrdinal(a.labUpgradeDataSO.name, b.labUpgradeDataSO.name));
        foreach (LabUpgradeContainer node in nodes) children[node] = new List<LabUpgradeContainer>();
        foreach (LabUpgradeContainer node in nodes) {
            if (node.rootContainer && children.ContainsKey(node.rootContainer)) children[node.rootContainer].Add(node);
            else roots.Add(node);
        }
        // The current children are recorded before content is created, so the new content object
        // is not among the transforms hidden further down.
        List<Transform> obsolete = new List<Transform>();
        foreach (Transform child in transform) obsolete.Add(child);
        ScrollRect scroll = GetComponent<ScrollRect>();
        // Scrolling is turned off because HandleInput pans content itself.
        if (scroll) scroll.enabled = false;
        content = new GameObject("Structured research tree", typeof(RectTransform)).GetComponent<RectTransform>();
        content.SetParent(viewport, false);
        content.anchorMin = content.anchorMax = new Vector2(0.5f, 0.5f);
        content.sizeDelta = Vector2.zero;
        foreach (LabUpgradeContainer node in nodes) {
            node.transform.SetParent(content, false);
            RectTransform rect = (RectTransform)node.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            // Each node's own link line is hidden because LabTechTreeRoutes draws the links
            // instead.
            if (node.rootLine) node.rootLine.gameObject.SetActive(false);
        }
        foreach (Transform child in obsolete) child.gameObject.SetActive(false);
        viewport.localScale = Vector3.one;
        viewport.anchorMin = Vector2.zero;
        viewport.anchorMax = Vector2.one;
        viewport.pivot = new Vector2(0.5f, 0.5f);
        // The viewport stretches over its parent with margins of 30 left, 88 bottom, 270 right and
        // 104 top.
        viewport.offsetMin = new Vector2(30f, 88f);
        viewport.offsetMax = new Vector2(-270f, -104f);
        Image background = GetComponent<Image>();
        if (!background) background = gameObject.AddComponent<Image>();
        background.sprite = null;
        background.color = new Color(0.018f, 0.032f, 0.046f, 0.94f);
        background.raycastTarget = true;
        // RectMask2D clips nodes and routes that are panned outside the viewport.
        if (!GetComponent<RectMask2D>()) gameObject.AddComponent<RectMask2D>();
        GameObject routeObject = new GameObject("Prerequisite routes", typeof(RectTransform), typeof(CanvasRenderer), typeof(LabTechTreeRoutes));
        routeObject.transform.SetParent(content, false);
        // First sibling under content, so routes render behind the nodes.
        routeObject.transform.SetAsFirstSibling();
        routes = routeObject.GetComponent<LabTechTreeRoutes>();
        routes.graph = this;
        routes.raycastTarget = false;
        routes.rectTransform.sizeDelta = new Vector2(20000f, 20000f);
        // The first layout snaps into place, then the zoom is set to 0.78 and the first root is
        // centred.
        Refresh(false);
        panel.panelSize = 0.78f;
        content.localScale = Vector3.one * panel.panelSize;
        if (roots.Count > 0) Focus(roots[0]);
    }

    private void OnDisable() { dragging = false; }

    /// <summary>
    /// When animate is false, nodes jump to their destinations; otherwise LateUpdate eases them
    /// there, and nodes that were hidden start 35% of the way from their parent.
    /// </summary>
    public void Refresh(bool animate = true) {
        if (!content) return;
        anchor = panel.buyPanel && panel.buyPanel.gameObject.activeInHierarchy
            ? panel.buyPanel.currentContainer
            : null;
        if (anchor) anchorBefore = anchor.transform.localPosition;
        destinations.Clear();
        Dictionary<LabUpgradeContainer, float> angles = new Dictionary<LabUpgradeContainer, float>();
        Dictionary<LabUpgradeContainer, int> depths = new Dictionary<LabUpgradeContainer, int>();
        Dictionary<int, List<LabUpgradeContainer>> rings = new Dictionary<int, List<LabUpgradeContainer>>();
        // A single root sits at depth 0, in the centre; several roots start at depth 1 and split
        // the circle, so 3 roots get centres at 90, 210 and 330 degrees with 120-degree spans.
        for (int i = 0; i < roots.Count; i++)
            AssignSector(roots[i], roots.Count == 1 ? 0 : 1, 90f + i * 360f / roots.Count, 360f / roots.Count, angles, depths, rings);
        float radius = 0f;
        // Rings from this depth outward are packed evenly instead of keeping their sector angles.
        int outerStart = roots.Count == 1 ? 3 : 4;
        // Snapshot of the sector angles, so the later offset of a node after packing can be
        // measured against it.
        Dictionary<LabUpgradeContainer, float> rawAngles = new Dictionary<LabUpgradeContainer, float>(angles);
        // Depth 0 is visited even when empty, as with several roots, and the loop stops at the
        // first depth with no ring.
        for (int depth = 0; rings.ContainsKey(depth) || depth == 0; depth++) {
            if (!rings.ContainsKey(depth)) continue;
            List<LabUpgradeContainer> ring = rings[depth];
            if (depth >= outerStart) {
                // An outer node first moves by the same angle its parent moved when the parent's
                // ring was packed, so subtrees stay next to their parents.
                foreach (LabUpgradeContainer go in ring)
                    if (go.rootContainer && angles.ContainsKey(go.rootContainer))
                        angles[go] = Mathf.Repeat(angles[go] +
                            angles[go.rootContainer] - rawAngles[go.rootContainer], 360f);
            }
            ring.Sort((a, b) => angles[a].CompareTo(angles[b]));
            if (depth > 0) {
                // Each ring sits at least 340 units outside the previous one.
                radius += 340f;
                if (ring.Count > 1 && depth < outerStart) {
                    float minimumGap = 360f;
                    for (int i = 0; i < ring.Count; i++) minimumGap =
                        Mathf.Min(minimumGap, Mathf.Repeat(angles[ring[(i + 1) % ring.Count]] - angles[ring[i]], 360f));
                    // Inner rings widen until the closest neighbours are 310 apart along the chord
                    // 2r·sin(gap/2); a 30-degree gap needs r = 310/(2·sin 15°) ≈ 599. The 0.01
                    // floor keeps two nodes at the same angle from dividing by zero.
                    radius = Mathf.Max(radius, 310f / (2f * Mathf.Sin(Mathf.Max(0.01f, minimumGap) * Mathf.Deg2Rad * 0.5f)));
                }
            }
            if (depth >= outerStart && ring.Count > 1) {
                // Radius at which count nodes spaced evenly would be exactly 310 apart; 12 nodes
                // give 310/(2·sin 15°) ≈ 599. The extra unit keeps the argument of Asin in
                // PackOuterRing below 1.
                float outerRadius = 310f / (2f * Mathf.Sin(Mathf.PI / ring.Count));
                radius = Mathf.Max(radius, outerRadius + 1f);
                PackOuterRing(ring, angles, radius);
            }
            foreach (LabUpgradeContainer go in ring) {
                float rad = angles[go] * Mathf.Deg2Rad;
                // An angle of 90 degrees places a node straight above the centre.
                destinations[go] = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * radius;
            }
        }
        if (anchor && destinations.ContainsKey(anchor)) {
            Vector2 pan = anchorBefore - destinations[anchor];
            var keys = new List<LabUpgradeContainer>(destinations.Keys);
            foreach (LabUpgradeContainer go in keys) destinations[go] += pan;
        }
        foreach (LabUpgradeContainer go in nodes) {
            if (go.rootLine) go.rootLine.gameObject.SetActive(false);
            // Hidden children and their subtrees get no destination and are dropped from visible.
            if (!destinations.ContainsKey(go)) { visible.Remove(go); continue; }
            if (!animate)
                go.transform.localPosition = destinations[go];
            else if (!visible.Contains(go))
                go.transform.localPosition = go.rootContainer
                    ? Vector3.Lerp(go.rootContainer.transform.localPosition, destinations[go], 0.35f)
                    : (Vector3)destinations[go];
            visible.Add(go);
        }
        moving = animate;
        // Routes are rebuilt at once so the links match the new layout even before LateUpdate
        // runs.
        routes.SetVerticesDirty();
    }

    /// <summary>
    /// Spreads a sorted ring so that neighbours sit at least the 310-unit chord apart, then shifts
    /// the ring back by the average displacement. Unwrapping starts at the node after the largest
    /// gap, so the seam falls in the emptiest space. Example: raw angles 0 and 5 with 20-degree
    /// spacing pack to 0 and 20; the mean shift of −7.5 gives 352.5 and 12.5.
    /// </summary>
    private static void PackOuterRing(List<LabUpgradeContainer> ring, Dictionary<LabUpgradeContainer, float> angles, float radius) {
        int count = ring.Count;
        int anchor = 0; float largestGap = -1f;
        for (int i = 0; i < count; i++) {
            float gap = Mathf.Repeat(angles[ring[(i + 1) % count]] - angles[ring[i]], 360f);
            if (gap > largestGap) { largestGap = gap; anchor = (i + 1) % count; }
        }

        // Angle that subtends a 310-unit chord at this radius.
        float spacingDegrees = (float)(2d * Math.Asin(Math.Min(1d,
            310d / (2f * radius)))) * Mathf.Rad2Deg;
        float[] rawAngles = new float[count];
        float[] packed = new float[count];
        float parent = angles[ring[anchor]];
        float candidateShift = 0f;
        for (int offset = 0; offset < count; offset++) {
            rawAngles[offset] = parent +
                Mathf.Repeat(angles[ring[(anchor + offset) % count]] - parent, 360f);
            packed[offset] = offset == 0 ? rawAngles[offset]
                : Mathf.Max(rawAngles[offset], packed[offset - 1] + spacingDegrees);
            // Each node is capped so the remaining nodes still fit before the first node plus 360,
            // which keeps the last node from wrapping past the first.
            packed[offset] = Mathf.Min(packed[offset],
                parent + 360f - (count - offset) * spacingDegrees);
            candidateShift += rawAngles[offset] - packed[offset];
        }
        candidateShift /= count;
        for (int offset = 0; offset < count; offset++)
            angles[ring[(anchor + offset) % count]] =
                Mathf.Repeat(packed[offset] + candidateShift, 360f);
    }

    private void AssignSector(LabUpgradeContainer node, int depth, float angle, float span, Dictionary<LabUpgradeContainer, float> angles, Dictionary<LabUpgradeContainer, int> depths, Dictionary<int, List<LabUpgradeContainer>> rings) {
        // A node already placed is skipped, so a node reached twice keeps its first position and
        // recursion cannot loop.
        if (depths.ContainsKey(node)) return;
        depths[node] = depth; angles[node] = Mathf.Repeat(angle, 360f);
        if (!rings.ContainsKey(depth)) rings[depth] = new List<LabUpgradeContainer>();
        rings[depth].Add(node);
        List<LabUpgradeContainer> visibleChildren = children[node].FindAll(child => !child.hide);
        float start = angle - span * 0.5f;
        foreach (LabUpgradeContainer child in visibleChildren) {
            // Every visible child gets an equal slice centred in it; a 120-degree span at 90
            // degrees with two children puts them at 60 and 120 with 60 degrees each.
            float childSpan = span / visibleChildren.Count;
            AssignSector(child, depth + 1, start + childSpan * 0.5f, childSpan, angles, depths, rings);
            start += childSpan;
        }
    }

    private void LateUpdate() {
        if (!routes) return;
        if (moving) {
            bool any = false;
            foreach (KeyValuePair<LabUpgradeContainer, Vector2> pair in destinations) {
                // Exponential smoothing on unscaled time, so the easing speed does not depend on
                // frame rate and still runs while the game is paused.
                Vector2 next = Vector2.Lerp(pair.Key.transform.localPosition, pair.Value, 1f - Mathf.Exp(-14f * Time.unscaledDeltaTime));
                // Snaps once within about 0.45 units, so moving turns false after all nodes
                // arrive.
                if ((next - pair.Value).sqrMagnitude < 0.2f) next = pair.Value; else any = true;
                pair.Key.transform.localPosition = next;
            }
            moving = any;
        }
        // Rebuilt every frame because the hover highlight and the moving dash change even when no
        // node moves.
        routes.SetVerticesDirty();
    }

    public void Focus(LabUpgradeContainer target) {
        while (target && target.hide) target = target.rootContainer;
        if (!target) return;
        // Moves content so the target's scaled position lands on the viewport centre.
        content.anchoredPosition = -target.transform.localPosition * panel.panelSize;
        panel.HideUpgradeBuyPanel();
    }

    public void SetZoom(float value) {
        panel.panelSize = Mathf.Clamp(value, 0.12f, 1.6f);
        content.localScale = Vector3.one * panel.panelSize;
    }

    public void CancelDrag() { dragging = false; }

    public void HandleInput() {
        Canvas canvas = GetComponentInParent<Canvas>();
        // Screen-space overlay canvases need a null camera for the RectTransformUtility calls.
        Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        bool inside = RectTransformUtility.RectangleContainsScreenPoint(viewport, Input.mousePosition, camera);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(viewport, Input.mousePosition, camera, out Vector2 local);
        // A drag starts only when either button is pressed inside the viewport, and it ends once
        // both buttons are released.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) { dragging = inside; lastMouse = local; }
        if (dragging && (Input.GetMouseButton(0) || Input.GetMouseButton(1))) {
            content.anchoredPosition += local - lastMouse;
            lastMouse = local;
        } else dragging = false;
        float wheel = inside ? Input.GetAxisRaw("Mouse ScrollWheel") : 0f;
        if (Mathf.Abs(wheel) > 0.001f) {
            // The content point under the cursor is kept fixed while zooming; a wheel step of 0.1
            // scales by e^0.2 ≈ 1.22.
            Vector2 focus = (local - content.anchoredPosition) / panel.panelSize;
            SetZoom(panel.panelSize * Mathf.Exp(wheel * 2f));
            content.anchoredPosition = local - focus * panel.panelSize;
        }
        if (inside && Input.touchCount == 2) {
            Touch first = Input.GetTouch(0), second = Input.GetTouch(1);
            float previous = Vector2.Distance(first.position - first.deltaPosition, second.position - second.deltaPosition);
            // Pinch zoom uses the ratio of the current to the previous finger distance; distances
            // of 1 or less are ignored to avoid dividing by near zero.
            if (previous > 1f) SetZoom(panel.panelSize * Vector2.Distance(first.position, second.position) / previous);
        }
    }
}

[RequireComponent(typeof(CanvasRenderer))]
public class LabTechTreeRoutes : MaskableGraphic {
    public LabTechTreeLayout graph;
    private readonly Vector2[] path = new Vector2[4];

    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();
        if (!graph) return;
        LabUpgradeContainer hovered = null;
        Canvas canvas = graph.GetComponentInParent<Canvas>();
        Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        // Hover is tested only inside the viewport, and the first shown node under the mouse wins.
        if (RectTransformUtility.RectangleContainsScreenPoint(graph.viewport, Input.mousePosition, camera))
            foreach (LabUpgradeContainer candidate in graph.nodes)
                if (!candidate.hide && candidate.isActiveAndEnabled &&
                    RectTransformUtility.RectangleContainsScreenPoint((RectTransform)candidate.transform,
                        Input.mousePosition, camera)) { hovered = candidate; break; }
        foreach (LabUpgradeContainer node in graph.nodes) {
            LabUpgradeContainer parent = node.rootContainer;
            if (!parent || parent.hide || node.hide || !node.isActiveAndEnabled) continue;
            // Ends are taken from world positions, so links follow nodes that are still easing.
            Vector2 start = graph.content.InverseTransformPoint(parent.transform.position);
            Vector2 end = graph.content.InverseTransformPoint(node.transform.position);
            Vector2 direction = (end - start).normalized;
            // Ends are pulled back by roughly half a card, more for endless research, so lines
            // stop outside the cards.
            start += direction * (parent.IsEndlessResearch ? 140f : 88f);
            end -= direction * (node.IsEndlessResearch ? 144f : 90f);
            path[0] = start;
            path[1] = Vector2.Lerp(start, end, 1f / 3f);
            path[2] = Vector2.Lerp(start, end, 2f / 3f);
            path[3] = end;
            bool focused = false;
            LabUpgradeContainer focus = hovered;
            // The link is focused when its child is the hovered node or one of its ancestors,
            // which lights the whole chain leading to it; the count bound stops a rootContainer
            // loop.
            for (int safety = 0; focus && safety < graph.nodes.Count; safety++, focus = focus.rootContainer)
                if (focus == node) focused = true;
            Color route = node.oreWithCountPriceList.Count > 0
                ? node.oreWithCountPriceList[0].oreDataSO.oreColor : Color.cyan;
            Color color = node.sellOut ? LabUpgradeFeedback.CompletedColor(node)
                : node.moneyEnough ? Color.Lerp(route, Color.white, 0.35f)
                : Color.Lerp(route, new Color(0.13f, 0.17f, 0.2f), 0.7f);
            if (focused) color = Color.Lerp(color, Color.white, 0.55f);
            for (int i = 0; i < 3; i++) {
                Color glow = color;
                glow.a = focused ? 0.2f : 0.09f;
                // Every segment is drawn twice: a wide translucent glow, then a narrow solid core.
                Line(vh, path[i], path[i + 1], focused ? 10f : 7f, glow);
                Line(vh, path[i], path[i + 1], focused ? 3.5f : 2.4f, color);
            }
            Arrow(vh, end, direction, color, focused ? 11f : 9f);
            if (!node.sellOut && node.moneyEnough) {
                float total = 0f;
                for (int i = 0; i < 3; i++) total += Vector2.Distance(path[i], path[i + 1]);
                // Affordable, unfinished links get a dash that moves 90 units per second and wraps
                // at the path length; the floor of 1 avoids a zero modulus.
                float traveled = Mathf.Repeat(Time.unscaledTime * 90f, Mathf.Max(1f, total));
                for (int i = 0; i < 3; i++) {
                    float length = Vector2.Distance(path[i], path[i + 1]);
                    if (traveled <= length && length > 0.001f) {
                        Vector2 p = Vector2.Lerp(path[i], path[i + 1], traveled / length);
                        Vector2 n = (path[i + 1] - path[i]).normalized;
                        Line(vh, p - n * 7f, p + n * 7f, 4f, Color.Lerp(color, Color.white, 0.6f));
                        break;
                    }
                    traveled -= length;
                }
            }
        }
    }

    private static void Arrow(VertexHelper vh, Vector2 tip, Vector2 direction, Color tint, float size) {
        // The arrowhead is two strokes from points one size behind the tip, offset sideways by
        // 0.65 of size.
        Vector2 side = new Vector2(-direction.y, direction.x) * size * 0.65f;
        Line(vh, tip - direction * size + side, tip, 3f, tint);
        Line(vh, tip - direction * size - side, tip, 3f, tint);
    }

    private static void Line(VertexHelper vh, Vector2 a, Vector2 b, float width, Color color) {
        Vector2 delta = b - a;
        // Near-zero segments are skipped because their normal cannot be normalised.
        if (delta.sqrMagnitude < 0.001f) return;
        Vector2 normal = new Vector2(-delta.y, delta.x).normalized * width * 0.5f;
        int i = vh.currentVertCount;
        vh.AddVert(a - normal, color, Vector2.zero);
        vh.AddVert(a + normal, color, Vector2.zero);
        vh.AddVert(b + normal, color, Vector2.zero);
        vh.AddVert(b - normal, color, Vector2.zero);
        // The four corners form a quad from two triangles that share the a−normal and b+normal
        // diagonal.
        vh.AddTriangle(i, i + 1, i + 2);
        vh.AddTriangle(i, i + 2, i + 3);
    }
}
