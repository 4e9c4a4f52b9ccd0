/*
 * Draws an animated electric ball as one mesh that is rebuilt on every frame. Each LateUpdate
 * takes the radius from a parent BulletBallLightning, if Awake found one. RenderAt then clears the
 * vertex, color and index lists, adds glow discs, tilted elliptical bands, forked bolts, orbiting
 * sparks and a center stroke through the shared path buffer and the Add/Tri helpers, and uploads
 * the result. Time is counted from the last enable, and Pulse marks a moment on that clock for a
 * brief brightness kick.
 */
using System.Collections.Generic;
using UnityEngine;
[DefaultExecutionOrder(115)]
public sealed class BallLightningVfx : MonoBehaviour
{
    static readonly Color Blue = new Color(.055f, .22f, 1), Cyan = new Color(.12f, .72f, 1), White = new Color(.8f, .96f, 1);
    readonly List<Vector3> vertices = new List<Vector3>(2400);
    readonly List<Color> colors = new List<Color>(2400);
    readonly List<int> indices = new List<int>(9000);
    readonly Vector3[] path = new Vector3[49];
    Mesh mesh; Material material; BulletBallLightning owner;
    /// <summary>
    /// born is the Time.time of the last enable, and pulseAt is measured from it; pulseAt starts at
    /// -100 so no pulse shows until Pulse is called.
    /// </summary>
    float born, pulseAt = -100;
    public float Radius = 1;
    void OnEnable() { born = Time.time; pulseAt = -100; }
    void Awake() { owner = GetComponentInParent<BulletBallLightning>(); }
    public void Pulse() { pulseAt = Time.time - born; }
    void LateUpdate()
    {
        if (owner) Radius = owner.radius;
        RenderAt(Time.time - born);
    }
    void EnsureMesh()
    {
        if (mesh) return;
        mesh = new Mesh { name = "Ball lightning electric shell" };
        mesh.MarkDynamic();
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        material = new Material(Resources.Load<Shader>("TeslaArc")) { name = "Ball lightning glow" };
        MeshRenderer r = gameObject.AddComponent<MeshRenderer>();
        VisualPreferences.TrackWeapon(r); r.sharedMaterial = material; r.sortingOrder = 9;
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false;
        r.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off; r.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
    }
    public void RenderAt(float time)
    {
        EnsureMesh();
        vertices.Clear(); colors.Clear(); indices.Clear();
        // Size never drops below 0.1. The pulse decays as exp(-19·elapsed): it is 1 at the pulse
        // moment, about 0.15 a tenth of a second later, and forced to 0 before the pulse moment.
        float size = Mathf.Max(.1f, Radius); float pulse = Mathf.Exp(-Mathf.Max(0, time - pulseAt) * 19) * (time >= pulseAt ? 1 : 0);
        // breathe swings between 0.955 and 1.045, plus up to 0.1 during a pulse; with Radius 1 the
        // filament radius is about 0.59.
        float breathe = 1 + .045f * Mathf.Sin(time * 11) + pulse * .1f, filament = size * .59f * breathe;
        // Noise seeds change 26 times per second, so the jitter flickers in steps rather than on
        // every rendered frame.
        int frame = Mathf.FloorToInt(time * 26);
        Disc(Vector3.zero, size * 1.08f, Blue, .18f); Disc(Vector3.zero, filament * 1.22f, Blue, .46f);
        Disc(Vector3.zero, filament * .8f, Cyan, .36f); Disc(Vector3.zero, filament * .37f, Cyan, .95f); Disc(Vector3.zero, filament * .16f, White, 1);
        // Alternating translucent plates settle into the familiar crossed tube.
        int bands = Application.isMobilePlatform ? 3 : 4;
        for (int band = 0; band < bands; band++)
        {
            float tilt = band * 1.17f + time * (band % 2 == 0 ? .65f : -.48f), aspect = .25f + .58f * Mathf.Abs(Mathf.Sin(time * .62f + band * 1.7f));
            for (int i = 0; i <= 48; i++)
            {
                // Point 48 repeats point 0 one full turn later, and seeding with i % 48 gives both
                // the same jitter, so each band closes without a gap.
                float angle = i / 48f * Mathf.PI * 2, offset = 1 + Noise(frame * 131 + band * 733 + (i % 48) * 37) * .065f;
                Vector3 p = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle) * aspect, 0) * filament * offset;
                // Rotates the ellipse point by tilt in the XY plane, after aspect, which runs from
                // 0.25 to 0.83, has flattened it.
                path[i] = new Vector3(p.x * Mathf.Cos(tilt) - p.y * Mathf.Sin(tilt), p.x * Mathf.Sin(tilt) + p.y * Mathf.Cos(tilt), 0);
            }
            Stroke(49, size * .052f, Blue, .4f); Stroke(49, size * .019f, Cyan, .82f); Stroke(49, size * .006f, White, .9f);
        }
        // Curved inner bolts plus sparse narrow outer feelers: electric, not a pompom cage.
        int bolts = Application.isMobilePlatform ? 5 : 7;
        for (int b = 0; b < bolts; b++)
        {
            float angle = b * 2.39996f + time * .4f + Noise((frame / 3 * 59 + b)) * .45f; Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
            Vector3 side = new Vector3(-dir.y, dir.x, 0); float reach = size * (.75f + .24f * (Noise(frame * 41 + b) * .5f + .5f));
            for (int i = 0; i < 9; i++)
            {
                // The sideways jitter is scaled by sin(u·π), so the first and last points stay on
                // the straight line from 0.6·filament out to reach.
                float u = i / 8f; path[i] = dir * Mathf.Lerp(filament * .6f, reach, u) + side * Noise(frame * 127 + b * 173 + i * 23) * size * .12f * Mathf.Sin(u * Mathf.PI);
            }
            Stroke(9, size * .035f, Blue, .4f, true); Stroke(9, size * .009f, Cyan, .95f, true);
            Vector3 tip = path[8]; Disc(tip, size * .032f, White, .8f);
            // path[4], the bolt's midpoint, is read before the loop below overwrites path[0..4]
            // with a five-point side branch that starts there.
            Vector3 origin = path[4];
            for (int i = 0; i < 5; i++) path[i] = origin + dir * (i * size * .04f) + side * (i * size * .043f + Noise(frame * 31 + b * 7 + i) * size * .023f);
            Stroke(5, size * .006f, Cyan, .75f, true);
        }
        for (int s = 0; s < 10; s++)
        {
            float angle = s * 2.39996f - time * (1 + s * .07f), radius = filament * (1.08f + .35f * Mathf.Sin(s * 5.7f + time));
            Disc(new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * radius, size * .017f, White, .85f);
        }
        path[0] = Vector3.left * filament * .58f; path[1] = Vector3.zero; path[2] = Vector3.right * filament * .58f;
        Stroke(3, size * .016f, Cyan, .7f);
        // Clearing first stops the old triangles from indexing past the new vertex count while the
        // lists are set.
        mesh.Clear(); mesh.SetVertices(vertices); mesh.SetColors(colors); mesh.SetTriangles(indices, 0); mesh.RecalculateBounds();
    }
    static float Noise(int seed)
    {
        // Integer hash of the seed: the low 16 bits divided by 32767.5 give a value from 0 to 2,
        // and subtracting 1 maps it to -1..1.
        unchecked { uint n = (uint)seed; n = (n ^ (n >> 16)) * 0x7feb352dU; n = (n ^ (n >> 15)) * 0x846ca68bU; return ((n ^ (n >> 16)) & 65535) / 32767.5f - 1; }
    }
    void Stroke(int count, float width, Color color, float alpha, bool taper = false)
    {
        // Builds a ribbon along the first count entries of path: three vertices per point (a
        // transparent edge, an opaque center, a transparent edge) and four triangles joining each
        // point to the previous one.
        int root = vertices.Count;
        for (int i = 0; i < count; i++)
        {
            Vector3 direction = path[Mathf.Min(i + 1, count - 1)] - path[Mathf.Max(0, i - 1)];
            Vector3 side = new Vector3(-direction.y, direction.x, 0).normalized;
            // With taper the center alpha falls linearly and the last point keeps 1/count of it,
            // for example 1/9 on a bolt.
            float fade = taper ? 1 - (float)i / count : 1;
            Add(path[i] - side * width, color, 0); Add(path[i], color, alpha * fade); Add(path[i] + side * width, color, 0);
            if (i == 0) continue;
            int n = root + (i - 1) * 3, m = n + 3;
            Tri(n, m, n + 1); Tri(n + 1, m, m + 1); Tri(n + 1, m + 1, n + 2); Tri(n + 2, m + 1, m + 2);
        }
    }
    void Disc(Vector3 center, float radius, Color color, float alpha)
    {
        // Triangle fan made of one full-alpha center vertex and 25 zero-alpha rim vertices, with
        // the last rim vertex repeating the first to close the circle.
        int root = vertices.Count; Add(center, color, alpha);
        for (int i = 0; i <= 24; i++)
        {
            float angle = i * Mathf.PI / 12; Add(center + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * radius, color, 0);
            if (i > 0) Tri(root, root + i, root + i + 1);
        }
    }
    void Add(Vector3 p, Color c, float alpha) { vertices.Add(p); c.a = alpha; colors.Add(c); }
    void Tri(int a, int b, int c) { indices.Add(a); indices.Add(b); indices.Add(c); }
    void OnDisable() { if (mesh) mesh.Clear(); }
    /// <summary>
    /// Destroy only works in play mode, so edit-mode teardown uses DestroyImmediate on the mesh and
    /// material this component created.
    /// </summary>
    void OnDestroy() { if (mesh) { if (Application.isPlaying) Destroy(mesh); else DestroyImmediate(mesh); } if (material) { if (Application.isPlaying) Destroy(material); else DestroyImmediate(material); } }
}
