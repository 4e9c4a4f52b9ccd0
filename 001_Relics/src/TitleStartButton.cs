using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The main menu's start action drawn as a chamfered metal plate. Presentation
/// only: clicks stay with the Button and its callbacks.
///
/// The plate is a dark rim chamfer, a warm metal body inset 4 px with a gradient
/// from bottom to top, a highlight on the upper half clipped to the body, a top
/// ridge and bottom bevel, three dark grip lines on the left and three pulsing
/// chevrons on the right. A slanted glint sweeps across now and then. Hover adds a
/// glow, brightens the plate and grows the button slightly; a press darkens the
/// plate and shrinks the button.
/// </summary>
[DisallowMultipleComponent]
public sealed class TitleStartButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// Swaps the button's stock look for this plate: the Image background goes
	/// transparent (kept as the hit area), the Button transition is turned off, the
	/// caption is made bold, best-fit, shadowed and outlined, and the plate is
	/// placed behind the caption. Does nothing if the button is already dressed.
	/// </summary>
	public static void Attach(Button button, Text caption)
	{
		// One TitleStartButton per button; a repeat call would otherwise add a second plate.
		if (button.GetComponent<TitleStartButton>())
			return; // already dressed

		// Alpha 0 hides the stock background but keeps the Image as the raycast hit area.
		button.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
		// With the transition off, hover and press visuals come only from this component.
		button.transition = Selectable.Transition.None;

		caption.fontStyle = FontStyle.Bold;
		caption.rectTransform.anchorMin = Vector2.zero;
		caption.rectTransform.anchorMax = Vector2.one;
		// A 70 px margin left and right keeps the caption clear of the grip lines and chevrons.
		caption.rectTransform.offsetMin = new Vector2(70f, 12f);
		caption.rectTransform.offsetMax = new Vector2(-70f, -12f);
		caption.resizeTextForBestFit = true;
		caption.resizeTextMinSize = 18;
		// Best fit may only shrink the text: the upper size is at least 42 and never below the
		// original font size.
		caption.resizeTextMaxSize = Mathf.Max(caption.fontSize, 42);
		caption.fontSize = caption.resizeTextMaxSize;
		if (!caption.GetComponent<Shadow>())
		{
			Shadow shadow = caption.gameObject.AddComponent<Shadow>();
			shadow.effectColor = new Color(0.25f, 0.09f, 0f, 0.75f);
			shadow.effectDistance = new Vector2(0f, -3f);
		}
		if (!caption.GetComponent<Outline>())
		{
			Outline line = caption.gameObject.AddComponent<Outline>();
			line.effectColor = new Color(0.35f, 0.13f, 0.01f, 0.45f);
			line.effectDistance = new Vector2(1.5f, -1.5f);
		}

		GameObject plate = new GameObject("Title start plate",
			typeof(RectTransform), typeof(CanvasRenderer), typeof(TitleStartPlate));
		RectTransform rt = (RectTransform)plate.transform;
		rt.SetParent(button.transform, false);
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.offsetMin = rt.offsetMax = Vector2.zero;
		rt.SetAsFirstSibling(); // behind the caption

		TitleStartButton attached = button.gameObject.AddComponent<TitleStartButton>();
		attached.button = button;
		attached.caption = caption;
		attached.plate = plate.GetComponent<TitleStartPlate>();
		// The plate ignores raycasts so pointer events reach the Button and this component.
		attached.plate.raycastTarget = false;
	}

	private Button button;
	private Text caption;
	private TitleStartPlate plate;
	private bool hover, pressed;
	private float emphasis, press;

	private void Update()
	{
		if (!button || !plate) return;

		bool active = button.IsInteractable();
		// Frame-rate independent smoothing: at 60 fps a step of 1 - e^(-14/60) is about 0.21.
		// Unscaled time keeps the animation running while the game is paused.
		float follow = 1f - Mathf.Exp(-14f * Time.unscaledDeltaTime);
		emphasis = Mathf.Lerp(emphasis, active && hover ? 1f : 0f, follow);
		press = Mathf.Lerp(press, active && pressed ? 1f : 0f, 1f - Mathf.Exp(-30f * Time.unscaledDeltaTime));

		// Hover grows the button slightly; a press shrinks it.
		transform.localScale = Vector3.one * (1f + emphasis * 0.035f - press * 0.05f);

		plate.ready = active;
		plate.hover = emphasis;
		plate.press = press;
		plate.time = Time.unscaledTime;
		// The mesh is rebuilt every frame because the glint and chevrons depend on time.
		plate.SetVerticesDirty();
		caption.color = active ? Color.Lerp(Color.white, new Color(1f, 0.97f, 0.86f), emphasis)
			: new Color(0.62f, 0.64f, 0.66f);
	}

	public void OnPointerEnter(PointerEventData e) { hover = true; }
	/// <summary>
	/// Leaving the button also releases the press, so a drag off it does not stay pressed.
	/// </summary>
	public void OnPointerExit(PointerEventData e) { hover = pressed = false; }
	public void OnPointerDown(PointerEventData e) { if (e.button == PointerEventData.InputButton.Left) pressed = true; }
	public void OnPointerUp(PointerEventData e) { pressed = false; }

	private void OnDisable()
	{
		// Reset so the button does not reappear stuck scaled or highlighted after being
		// re-enabled.
		hover = pressed = false;
		emphasis = press = 0f;
		transform.localScale = Vector3.one;
	}
}

/// <summary>
/// The metal body and its details; see TitleStartButton.
/// </summary>
public sealed class TitleStartPlate : MaskableGraphic
{
	private static readonly Color Rim = new Color(0.06f, 0.09f, 0.12f, 1f);
	private static readonly Color Top = new Color(1f, 0.66f, 0.18f, 1f);
	private static readonly Color Bottom = new Color(0.8f, 0.34f, 0.04f, 1f);
	private static readonly Color Glow = new Color(1f, 0.86f, 0.45f, 1f);

	public bool ready = true;
	public float hover, press, time;

	protected override void OnPopulateMesh(VertexHelper mesh)
	{
		mesh.Clear();
		Rect full = rectTransform.rect;
		// Example: at 60 px height the cut is 13.2 px; from about 109 px up it stays at 24.
		float cut = Mathf.Min(24f, full.height * 0.22f); // corner cut, at most 24 px
		Color a = Top, b = Bottom;
		if (!ready) { a = new Color(0.36f, 0.38f, 0.4f); b = new Color(0.22f, 0.24f, 0.26f); }
		else
		{
			// Hover adds a small brightening.
			a = Color.Lerp(a, new Color(1f, 0.78f, 0.34f), hover * 0.6f);
			b = Color.Lerp(b, new Color(0.9f, 0.44f, 0.08f), hover * 0.5f);
			a = Color.Lerp(a, b, press * 0.6f); // pressing darkens the top toward the bottom colour
		}

		// Outside in: a warm glow (hover only, three layers up to 12 px out),
		// the dark rim chamfer, then the metal body inset 4 px with a bright top and dark bottom.
		if (ready && hover > 0.01f)
			for (int i = 3; i >= 1; i--)
			{
				Color halo = Glow;
				// Alpha falls with distance: at full hover the layers are 0.10, 0.05 and about
				// 0.033, from inner to outer.
				halo.a = hover * 0.10f / i;
				Chamfer(mesh, Grow(full, i * 4), cut + i * 2, halo, halo);
			}

		Chamfer(mesh, full, cut, Rim, Rim);

		Rect body = Grow(full, -4f);
		// The body's cut is 2 px smaller than the rim's, which keeps a visible rim band along the
		// chamfers.
		Chamfer(mesh, body, cut - 2f, b, a);

		// A bright highlight on the upper half of the metal body. It is clipped to
		// the body outline so the chamfered corners stay clean.
		Rect band = new Rect(body.xMin, body.center.y, body.width, body.height * 0.5f);
		Color lit = new Color(1f, 1f, 1f, 0f);
		Color hilite = new Color(1f, 1f, 1f, ready ? 0.16f : 0.06f);
		ChamferClip(mesh, body, cut - 2f, band, lit, hilite);

		Color ridge = new Color(1f, 0.93f, 0.7f, ready ? 0.85f : 0.25f);
		Quad(mesh, new Rect(body.xMin + cut, body.yMax - 3f, body.width - cut - 3f, 2f), ridge);
		Color bevel = new Color(0.30f, 0.10f, 0f, ready ? 0.45f : 0.3f);
		Quad(mesh, new Rect(body.xMin + 3f, body.yMin + 1f, body.width - cut - 3f, 3f), bevel);

		if (!ready) return; // a disabled plate has no glint or animated details

		// A slanted glint crosses the body, then pauses, about every five seconds.
		float sweep = Mathf.Repeat(time * 0.33f, 1.6f);
		if (sweep < 1f)
		{
			// Starting and ending 80 px outside the body lets the glint enter and leave fully,
			// since Slant clamps it at the cuts.
			float x = Mathf.Lerp(body.xMin - 80f, body.xMax + 80f, sweep);
			float lean = body.height * 0.45f;
			for (int i = 0; i < 2; i++)
			{
				float w = i == 0 ? 34 : 10;
				float x0 = i == 0 ? 0 : 46;
				Color c = new Color(1f, 1f, 1f, i == 0 ? .20f : .14f);
				Slant(mesh, body, x + x0, w, lean, c, cut);
			}
		}

		// Three dark grip lines near the left end.
		Color grip = new Color(0.32f, 0.12f, 0f, 0.55f);
		float midY = body.center.y, gripHeight = Mathf.Min(34f, body.height * .38f);
		for (int i = 0; i < 3; i++)
			Quad(mesh, new Rect(body.xMin + 22f + i * 8, midY - gripHeight * .5f, 3f, gripHeight), grip);

		// Three chevrons near the right end pulse in turn; hover speeds up the pulse.
		float tick = 3.2f + hover * 3f;
		float tickS = Mathf.Min(13f, body.height * .14f);
		for (int i = 0; i < 3; i++)
		{
			// Each chevron lags the previous one by 1.1 radians, so the pulse appears to run along
			// them.
			float p = Mathf.Clamp01(.5f + .5f * Mathf.Sin(time * tick - i * 1.1f));
			Color c = Color.Lerp(new Color(.35f, .13f, 0, .45f), new Color(1f, .98f, .9f, 1f), p);
			float ox = body.xMax - 58f + i * 15;
			Chevron(mesh, new Vector2(ox, midY), tickS, 3.2f, c);
		}
	}

	private static Rect Grow(Rect r, float d) { return new Rect(r.xMin - d, r.yMin - d, r.width + d * 2, r.height + d * 2); }

	// Eight corners clockwise from the top-left; the top-left and bottom-right
	// corners take the full cut, the other two a quarter of it.
	private static Vector2[] PlateOutline(Rect r, float cut)
	{
		// A quarter cut on the other two corners; for example a 24 px cut gives 6 px there.
		float d = cut * 0.25f;
		return new[]
		{
			new Vector2(r.xMin + cut, r.yMax), new Vector2(r.xMax - d, r.yMax),
			new Vector2(r.xMax, r.yMax - d), new Vector2(r.xMax, r.yMin + cut),
			new Vector2(r.xMax - cut, r.yMin), new Vector2(r.xMin + d, r.yMin),
			new Vector2(r.xMin, r.yMin + d), new Vector2(r.xMin, r.yMax - cut),
		};
	}

	// A chamfered octagon filled as a fan around its centre. Its vertical
	// gradient spans its own rect.
	private static void Chamfer(VertexHelper mesh, Rect r, float cut, Color bottom, Color top)
	{
		Vector2[] outline = PlateOutline(r, cut);
		// The base index is read before adding, so the indices stay valid when several shapes
		// share one mesh.
		int fan = mesh.currentVertCount;
		mesh.AddVert(r.center, Color.Lerp(bottom, top, 0.5f), Vector2.zero);
		foreach (Vector2 p in outline)
			mesh.AddVert(p, Color.Lerp(bottom, top, Mathf.InverseLerp(r.yMin, r.yMax, p.y)), Vector2.zero);
		for (int i = 0; i < outline.Length; i++)
			mesh.AddTriangle(fan, fan + 1 + i, fan + 1 + (i + 1) % outline.Length);
	}

	// Sutherland-Hodgman clip of the chamfer outline to a horizontal band;
	// the gradient spans the band.
	private static void ChamferClip(VertexHelper mesh, Rect r, float cut, Rect band, Color bottom, Color top)
	{
		List<Vector2> poly = new List<Vector2>(PlateOutline(r, cut));
		poly = ClipY(poly, band.yMin, true);
		poly = ClipY(poly, band.yMax, false);
		// If the band misses the outline there is nothing to fill.
		if (poly.Count < 3) return;
		int fan = mesh.currentVertCount;
		foreach (Vector2 p in poly)
			mesh.AddVert(p, Color.Lerp(bottom, top, Mathf.InverseLerp(band.yMin, band.yMax, p.y)), Vector2.zero);
		// A triangle fan from the first vertex; this is valid because clipping a convex outline
		// leaves it convex.
		for (int i = 1; i < poly.Count - 1; i++)
			mesh.AddTriangle(fan, fan + i, fan + i + 1);
	}

	private static List<Vector2> ClipY(List<Vector2> poly, float y, bool keepAbove)
	{
		List<Vector2> o = new List<Vector2>();
		for (int i = 0; i < poly.Count; i++)
		{
			Vector2 a = poly[i], b = poly[(i + 1) % poly.Count];
			// Points exactly on the line count as inside, so shared edges are not dropped.
			bool ia = keepAbove ? a.y >= y : a.y <= y, ib = keepAbove ? b.y >= y : b.y <= y;
			if (ia) o.Add(a);
			// An intersection is added only where the edge crosses the line, so b.y - a.y is never
			// zero here.
			if (ia != ib) o.Add(Vector2.Lerp(a, b, (y - a.y) / (b.y - a.y)));
		}
		return o;
	}

	// A slanted quad spanning the inner body height, clamped horizontally between the cuts.
	private static void Slant(VertexHelper mesh, Rect r, float x, float w, float lean, Color color, float cutX)
	{
		float x0 = r.xMin + cutX, x1 = r.xMax - cutX;
		float y0 = r.yMin + 5, y1 = r.yMax - 5;
		float xA = Mathf.Clamp(x - lean, x0, x1), xB = Mathf.Clamp(x - lean + w, x0, x1);
		float xC = Mathf.Clamp(x + lean, x0, x1), xD = Mathf.Clamp(x + lean + w, x0, x1);
		// Skipped when both ends are squeezed to nothing against the clamp, which avoids
		// degenerate quads.
		if (xB - xA < .5f && xD - xC < .5f) return;
		int start = mesh.currentVertCount;
		mesh.AddVert(new Vector2(xA, y0), color, Vector2.zero);
		mesh.AddVert(new Vector2(xC, y1), color, Vector2.zero);
		mesh.AddVert(new Vector2(xD, y1), color, Vector2.zero);
		mesh.AddVert(new Vector2(xB, y0), color, Vector2.zero);
		mesh.AddTriangle(start, start + 1, start + 2);
		mesh.AddTriangle(start, start + 2, start + 3);
	}

	// A right-pointing chevron: two quads meeting at the tip. Both arms share a
	// stroke offset derived from t.
	private static void Chevron(VertexHelper mesh, Vector2 c, float s, float t, Color color)
	{
		Vector2 tip = c + new Vector2(s * .55f, 0), lo = c + new Vector2(-s * .45f, s), li = c + new Vector2(-s * .45f + t * 1.6f, s);
		// upper arm
		int a = mesh.currentVertCount;
		mesh.AddVert(lo, color, Vector2.zero);
		mesh.AddVert(li, color, Vector2.zero);
		mesh.AddVert(tip + new Vector2(t * 1.6f, 0), color, Vector2.zero);
		mesh.AddVert(tip, color, Vector2.zero);
		mesh.AddTriangle(a, a + 1, a + 2);
		mesh.AddTriangle(a, a + 2, a + 3);
		// lower arm
		a = mesh.currentVertCount;
		mesh.AddVert(tip, color, Vector2.zero);
		mesh.AddVert(tip + new Vector2(t * 1.6f, 0), color, Vector2.zero);
		mesh.AddVert(c + new Vector2(-s * .45f + t * 1.6f, -s), color, Vector2.zero);
		mesh.AddVert(c + new Vector2(-s * .45f, -s), color, Vector2.zero);
		mesh.AddTriangle(a, a + 1, a + 2);
		mesh.AddTriangle(a, a + 2, a + 3);
	}

	private static void Quad(VertexHelper mesh, Rect r, Color color)
	{
		if (r.width <= 0 || r.height <= 0) return;
		int start = mesh.currentVertCount;
		mesh.AddVert(new Vector2(r.xMin, r.yMin), color, Vector2.zero);
		mesh.AddVert(new Vector2(r.xMin, r.yMax), color, Vector2.zero);
		mesh.AddVert(new Vector2(r.xMax, r.yMax), color, Vector2.zero);
		mesh.AddVert(new Vector2(r.xMax, r.yMin), color, Vector2.zero);
		mesh.AddTriangle(start, start + 1, start + 2);
		mesh.AddTriangle(start, start + 2, start + 3);
	}
}
