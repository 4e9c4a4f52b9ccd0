/*
 * Draws an airdrop light curtain as one dynamic mesh of four quads: a base column fading upward,
 * plus three short bands sweeping downward. Initialize must run before Draw. It adds the filter
 * and renderer and sets fixed triangle indices. Each Draw call then rewrites vertex positions and
 * colours. OnDestroy frees the mesh.
 */
using UnityEngine;

public sealed class AirdropCurtainVisual : MonoBehaviour
{
    private Mesh mesh;
    /// <summary>
    /// The buffer holds four quads of four corners each and is reused on every Draw call.
    /// </summary>
    private readonly Vector3[] vertices = new Vector3[16];
    private readonly Color[] colors = new Color[16];

    public void Initialize(Material material)
    {
        mesh = new Mesh { name = "Airdrop light curtain" };
        mesh.MarkDynamic();
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        var renderer = gameObject.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        renderer.sortingOrder = 29;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;

        var indices = new int[24];
        // Each quad is split into two triangles, (v, v+1, v+2) and (v, v+2, v+3), giving 24
        // indices.
        for (var i = 0; i < 4; ++i)
        {
            var v = i * 4;
            var t = i * 6;
            indices[t] = v;
            indices[t + 1] = v + 1;
            indices[t + 2] = v + 2;
            indices[t + 3] = v;
            indices[t + 4] = v + 2;
            indices[t + 5] = v + 3;
        }
        // Vertices are assigned before triangles so every index is in range.
        mesh.vertices = vertices;
        mesh.triangles = indices;
    }

    public void Draw(float x, float halfWidth, float bottom, float top, Color tint)
    {
        Quad(0, x - halfWidth, x + halfWidth, bottom, top, tint, .14f, .035f);
        var speed = 0.55f;
        for (var i = 0; i < 3; ++i)
        {
            // Phase offsets of 1/3 spread the bands evenly. At speed 0.55, one top-to-bottom pass
            // takes about 1.8 s.
            var traveler = Mathf.Repeat(Time.unscaledTime * speed + i / 3f, 1f);
            var y = Mathf.Lerp(top, bottom, traveler);
            // A band's alpha is 0 at both ends of its pass and peaks at 0.28 halfway. Each band is
            // 0.45 tall, clipped at the top.
            var alpha = Mathf.Sin(traveler * Mathf.PI) * .28f;
            Quad(i + 1, x - halfWidth, x + halfWidth, y, Mathf.Min(top, y + .45f),
                tint, alpha, 0f);
        }

        mesh.vertices = vertices;
        mesh.colors = colors;
        // Bounds are recomputed because the vertices move, so culling sees the current extent.
        mesh.RecalculateBounds();
    }

    private void Quad(int index, float left, float right, float bottom, float top, Color tint,
        float lowerAlpha, float upperAlpha)
    {
        var v = index * 4;
        vertices[v] = new Vector3(left, bottom, 0f);
        vertices[v + 1] = new Vector3(left, top, 0f);
        vertices[v + 2] = new Vector3(right, top, 0f);
        vertices[v + 3] = new Vector3(right, bottom, 0f);
        tint.a = lowerAlpha;
        // Bottom corners take lowerAlpha and top corners take upperAlpha, so the colour fades
        // vertically.
        colors[v] = colors[v + 3] = tint;
        tint.a = upperAlpha;
        colors[v + 1] = colors[v + 2] = tint;
    }

    private void OnDestroy()
    {
        // The mesh was created in code, so it is destroyed explicitly along with the component.
        if (mesh) Destroy(mesh);
    }
}
