/*
 * Draws a range as a faint circle or box fill with a brighter outline, or as a ground-clipped mesh
 * fan for the base. Displayers from NewDamageRangeDisplayer fade their outline and are destroyed
 * after 0.3 s. Displayers from Attach persist, are reused by child name, and follow their parent
 * each LateUpdate. The outline and base mesh are built on first use and reused afterwards.
 */
using UnityEngine;

/// <summary>
/// Temporarily highlights a projectile's resolved damage boundary.
/// </summary>
public class DamageRangeDisplayer : MonoBehaviour {
    #region Properties

    public SpriteRenderer circleSpriteRenderer;
    public SpriteRenderer boxSpriteRenderer;

    /// <summary>
    /// Only Attach sets persistent, which turns off the fade and self-destruction and turns on
    /// following.
    /// </summary>
    bool persistent;
    LineRenderer outline;

    float started;
    Transform followTarget;
    Vector3 followOffset;
    /// <summary>
    /// Created by the first ShowBaseCircle and destroyed in OnDestroy, since a mesh made in code is
    /// not freed along with its object.
    /// </summary>
    Mesh baseFill;

    #endregion

    #region Methods

    void Start() {
        started = Time.time;
        // Attach sets persistent right after instantiation, before Unity calls Start, so attached
        // displayers skip this timed destroy.
        if (!persistent) {
            Destroy(gameObject, 0.3f);
        }
    }

    public void ShowCircle(float radius) {
        circleSpriteRenderer.gameObject.SetActive(true);
        circleSpriteRenderer.transform.localScale = Vector3.one * radius * 2f;
        circleSpriteRenderer.color = new Color(0.3f, 0.8f, 0.88f, 0.045f);
        boxSpriteRenderer.gameObject.SetActive(false);

        // The outline is a 48-point polygon around the local origin, and the LineRenderer loop
        // closes it.
        Vector3[] points = new Vector3[48];
        for (int index = 0; index < points.Length; index++) {
            float angle = index * Mathf.PI * 2f / points.Length;
            points[index] = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
        }
        DrawOutline(points, circleSpriteRenderer);
    }

    public void ShowBox(Vector2 size) {
        boxSpriteRenderer.gameObject.SetActive(true);
        boxSpriteRenderer.transform.localScale = size;
        boxSpriteRenderer.color = new Color(0.3f, 0.8f, 0.88f, 0.045f);
        circleSpriteRenderer.gameObject.SetActive(false);
        // The corners are half-extents: a 4 by 2 box runs from (-2,-1) to (2,1).
        DrawOutline(new[] {
            new Vector3(-size.x, -size.y) * 0.5f,
            new Vector3(-size.x, size.y) * 0.5f,
            new Vector3(size.x, size.y) * 0.5f,
            new Vector3(size.x, -size.y) * 0.5f
        }, boxSpriteRenderer);
    }

    public void ShowBaseCircle(float radius, Color? fillColor = null) {
        circleSpriteRenderer.gameObject.SetActive(false);
        boxSpriteRenderer.gameObject.SetActive(false);
        if (!baseFill) {
            var fill = new GameObject("Grounded base range", typeof(MeshFilter), typeof(MeshRenderer));
            fill.transform.SetParent(transform, false);
            baseFill = new Mesh { name = "Grounded base range" };
            fill.GetComponent<MeshFilter>().sharedMesh = baseFill;
            var renderer = fill.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = circleSpriteRenderer.sharedMaterial;
            renderer.sortingLayerID = circleSpriteRenderer.sortingLayerID;
            renderer.sortingOrder = circleSpriteRenderer.sortingOrder;
        }
        const int segments = 96;
        var vertices = new Vector3[segments];
        var fillVertices = new Vector3[segments + 1];
        var colors = new Color[segments + 1];
        var triangles = new int[segments * 3];
        // Points are clipped in world space and then converted to local space, so the circle
        // flattens where it would dip below the base's ground.
        fillVertices[0] = transform.InverseTransformPoint(BaseGroundVfx.Clip(transform.position));
        for (int index = 0; index < segments; index++) {
            float angle = index * Mathf.PI * 2f / segments;
            vertices[index] = transform.InverseTransformPoint(BaseGroundVfx.Clip(transform.position + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * radius));
            fillVertices[index + 1] = vertices[index];
            triangles[index * 3] = 0;
            triangles[index * 3 + 1] = index + 1;
            // Each triangle fans from the centre to rim i and rim i+1, and the modulo wraps the
            // last one. With 96 segments, triangle 95 uses vertices 0, 96 and 1.
            triangles[index * 3 + 2] = (index + 1) % segments + 1;
        }
        for (int index = 0; index < colors.Length; index++) {
            colors[index] = fillColor ?? new Color(0.3f, 0.8f, 0.88f, 0.045f);
        }
        baseFill.Clear();
        baseFill.vertices = fillVertices;
        baseFill.colors = colors;
        baseFill.triangles = triangles;
        baseFill.RecalculateBounds();
        DrawOutline(vertices, circleSpriteRenderer);
    }

    void OnDestroy()
    {
        if (baseFill)
        {
            Destroy(baseFill);
        }
    }

    void DrawOutline(Vector3[] points, SpriteRenderer source) {
        // Built once, sharing the source sprite's material and sorting layer, one order higher so
        // it draws over the fill.
        if (!outline) {
            outline = new GameObject("Damage boundary", typeof(LineRenderer)).GetComponent<LineRenderer>();
            outline.transform.SetParent(transform, false);
            outline.sharedMaterial = source.sharedMaterial;
            outline.useWorldSpace = false;
            outline.loop = true;
            outline.widthMultiplier = 0.025f;
            outline.sortingLayerID = source.sortingLayerID;
            outline.sortingOrder = source.sortingOrder + 1;
        }
        outline.startColor = outline.endColor = new Color(0.3f, 0.8f, 0.88f, 0.48f);
        outline.positionCount = points.Length;
        outline.SetPositions(points);
    }

    void Update() {
        if (persistent || !outline) {
            return;
        }
        // Alpha falls linearly from 1 to 0 over 0.3 s, matching the destroy delay; 0.15 s after
        // Start it is 0.5.
        float alpha = Mathf.Clamp01(1f - (Time.time - started) / 0.3f);
        outline.startColor = outline.endColor = new Color(0.3f, 0.8f, 0.88f, 0.48f * alpha);
    }

    void LateUpdate() {
        if (!persistent || !followTarget) {
            return;
        }
        // It copies the parent's pose plus the rotated offset and inverts the parent's scale so
        // the shape keeps its world size. The 0.001 floor avoids dividing by zero.
        transform.position = followTarget.position + followTarget.rotation * followOffset;
        transform.rotation = followTarget.rotation;
        var parentScale = followTarget.lossyScale;
        transform.localScale = new Vector3(1f / Mathf.Max(0.001f, Mathf.Abs(parentScale.x)),
            1f / Mathf.Max(0.001f, Mathf.Abs(parentScale.y)), 1f);
    }

    public static DamageRangeDisplayer Attach(Transform parent, string name, Vector3 localCenter) {
        // Reusing a child with the same name means repeated calls update one displayer instead of
        // stacking new ones.
        var existing = parent.Find(name);
        var display = existing ? existing.GetComponent<DamageRangeDisplayer>() : null;
        if (!display) {
            display = NewDamageRangeDisplayer(parent.position);
            display.name = name;
            display.persistent = true;
            display.transform.SetParent(parent, false);
        }
        display.transform.localPosition = localCenter;
        display.transform.localRotation = Quaternion.identity;
        display.transform.localScale = Vector3.one;
        display.followTarget = parent;
        display.followOffset = localCenter;
        // Places the displayer at once instead of waiting for the next frame.
        display.LateUpdate();
        return display;
    }

    public static DamageRangeDisplayer NewDamageRangeDisplayer(Vector3 pos) {
        var displayer = Instantiate(Resources.Load<DamageRangeDisplayer>("Prefab/effect/damageRangeDisplayer"));
        displayer.transform.position = pos;
        return displayer;
    }
    #endregion
}
