/*
 * Places a popup in the top-right area of its root canvas, to the left of any active
 * SpaceOreScroll panels on that canvas. It also provides a fade-in for report panels and a drawn
 * border frame for them. LibraryClosePosition repositions every LateUpdate under a late execution
 * order and rescans for scrolls every half second. ReportPanelEntrance fades a CanvasGroup in.
 * ReportPanelFrame.Attach adds a child graphic whose border and accent colors take their alpha
 * from the parent Image.
 */
using UnityEngine;
using UnityEngine.UI;

[DefaultExecutionOrder(10000)]
public class LibraryClosePosition : MonoBehaviour
{
	private readonly Vector3[] corners = new Vector3[4];
	private RectTransform canvasRect;
	/// <summary>
	/// Starts empty so the first Place call scans at once; while the scan finds nothing, it repeats
	/// every frame.
	/// </summary>
	private SpaceOreScroll[] inventories = new SpaceOreScroll[0];
	private float nextScan;

	private void OnEnable()
	{
		Place();
	}

	private void LateUpdate()
	{
		Place();
	}

	private void Place()
	{
		if (!canvasRect)
		{
			var c = GetComponentInParent<Canvas>();
			if (!c) return;
			canvasRect = c.rootCanvas.transform as RectTransform;
		}
		if (!canvasRect) return;
		if (Time.unscaledTime >= nextScan || inventories.Length == 0)
		{
			inventories = FindObjectsOfType<SpaceOreScroll>();
			nextScan = Time.unscaledTime + .5f;
		}
		var rt = (RectTransform)transform;
		rt.GetWorldCorners(corners);
		// The extents are the largest distance from the pivot to any corner in canvas space, so
		// pivot placement below keeps the whole rect clear of the target edges.
		float extentX = 0, extentY = 0;
		var canvasCenter = canvasRect.InverseTransformPoint(transform.position);
		for (int i = 0; i < 4; i++)
		{
			var p = canvasRect.InverseTransformPoint(corners[i]);
			extentX = Mathf.Max(extentX, Mathf.Abs(p.x - canvasCenter.x));
			extentY = Mathf.Max(extentY, Mathf.Abs(p.y - canvasCenter.y));
		}
		// The default right edge is 252 units in from the canvas right, and any active scroll
		// further left lowers it. Example: with xMax 960, no scrolls and extentX 100, targetLeft
		// is 708 and the pivot lands at x 584.
		float targetLeft = canvasRect.rect.xMax - 252;
		for (int i = 0; i < inventories.Length; i++)
		{
			var ore = inventories[i];
			if (!ore || !ore.isActiveAndEnabled) continue;
			var oreCanvas = ore.GetComponentInParent<Canvas>();
			// Only scrolls under the same root canvas count, because their corners are converted
			// into this canvas's space.
			if (!oreCanvas || oreCanvas.rootCanvas.transform != canvasRect) continue;
			((RectTransform)ore.transform).GetWorldCorners(corners);
			float left = float.PositiveInfinity;
			for (int j = 0; j < 4; j++) left = Mathf.Min(left, canvasRect.InverseTransformPoint(corners[j]).x);
			targetLeft = Mathf.Min(targetLeft, left);
		}
		transform.position = canvasRect.TransformPoint(new Vector3(targetLeft - 24 - extentX, canvasRect.rect.yMax - 22 - extentY, 0));
	}
}

public class ReportPanelEntrance : MonoBehaviour
{
	private CanvasGroup group;
	private float started;

	private void OnEnable()
	{
		if (!Application.isPlaying) return;
		group = GetComponent<CanvasGroup>();
		if (!group) group = gameObject.AddComponent<CanvasGroup>();
		started = Time.unscaledTime;
		group.alpha = 0;
	}

	private void Update()
	{
		if (!group) return;
		// Eases out over 0.18 seconds with a cubic curve; at t 0.5 the alpha is 0.875.
		float t = Mathf.Clamp01((Time.unscaledTime - started) / .18f);
		group.alpha = 1 - Mathf.Pow(1 - t, 3);
	}

	private void OnDisable()
	{
		// Leaves the panel fully visible if it is disabled partway through the fade.
		if (group) group.alpha = 1;
	}
}

public class ReportPanelFrame : MaskableGraphic
{
	[SerializeField]
	private Image background;

	private float backgroundAlpha = -1;

	public static void Attach(RectTransform parent)
	{
		// A child with this name already existing makes the call a no-op, so repeated calls add
		// one frame.
		if (parent.Find("Report theme frame")) return;
		var go = new GameObject("Report theme frame", typeof(RectTransform), typeof(CanvasRenderer), typeof(LayoutElement), typeof(ReportPanelFrame));
		var rt = (RectTransform)go.transform;
		rt.SetParent(parent, false);
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.offsetMin = rt.offsetMax = Vector2.zero;
		go.GetComponent<LayoutElement>().ignoreLayout = true;
		var graphic = go.GetComponent<ReportPanelFrame>();
		graphic.raycastTarget = false;
		graphic.background = parent.GetComponent<Image>();
		// Making it the first sibling draws it beneath the panel's other children.
		rt.SetAsFirstSibling();
	}

	private void LateUpdate()
	{
		float alpha = background && background.enabled ? background.color.a : 0;
		// The mesh is rebuilt only when the alpha changes; the initial -1 forces the first
		// rebuild.
		if (Mathf.Approximately(backgroundAlpha, alpha)) return;
		backgroundAlpha = alpha;
		SetVerticesDirty();
	}

	protected override void OnPopulateMesh(VertexHelper mesh)
	{
		mesh.Clear();
		var r = rectTransform.rect;
		float alpha = background && background.enabled ? background.color.a : 0;
		var line = ReportUITheme.Border;
		line.a = alpha;
		var accent = ReportUITheme.Accent;
		accent.a = alpha;
		Quad(mesh, new Rect(r.xMin, r.yMin, r.width, 1), line);
		Quad(mesh, new Rect(r.xMin, r.yMin, 1, r.height), line);
		Quad(mesh, new Rect(r.xMax - 1, r.yMin, 1, r.height), line);
		Quad(mesh, new Rect(r.xMin, r.yMax - 1, r.width, 1), line);
		// A strip 2 units high and at most 104 wide, one unit inside the top-left border.
		Quad(mesh, new Rect(r.xMin + 1, r.yMax - 3, Mathf.Min(104, r.width - 2), 2), accent);
	}

	private static void Quad(VertexHelper mesh, Rect rect, Color color)
	{
		// Skips empty rects, such as the accent strip on a frame 2 or fewer units wide.
		if (rect.width <= 0 || rect.height <= 0) return;
		int v = mesh.currentVertCount;
		mesh.AddVert(new Vector2(rect.xMin, rect.yMin), color, Vector2.zero);
		mesh.AddVert(new Vector2(rect.xMin, rect.yMax), color, Vector2.zero);
		mesh.AddVert(new Vector2(rect.xMax, rect.yMax), color, Vector2.zero);
		mesh.AddVert(new Vector2(rect.xMax, rect.yMin), color, Vector2.zero);
		mesh.AddTriangle(v, v + 1, v + 2);
		mesh.AddTriangle(v, v + 2, v + 3);
	}
}
