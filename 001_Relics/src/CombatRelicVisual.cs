/*
 * Draws short procedural effects for combat relic procs. Play spawns an object with its own
 * dynamic mesh and Sprites/Default material, and each frame RenderAt rebuilds that mesh as
 * coloured triangles for the chosen style. The shapes come from Line and Ring, which both reduce
 * to Triangle appending to shared vertex, colour and index lists. A static list caps live effects
 * at 48, and each one destroys itself after 1.5 seconds for Treasure or 0.65 seconds otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class CombatRelicVisual : MonoBehaviour
{
    public enum Style { DoubleStrike, Headshot, IronNail, Treasure }
    /// <summary>
    /// Live effects in creation order, oldest first; OnDestroy removes entries and Play prunes
    /// destroyed ones.
    /// </summary>
    private static readonly List<CombatRelicVisual> live = new List<CombatRelicVisual>();
    private readonly List<Vector3> vertices = new List<Vector3>(1800);
    private readonly List<Color> colors = new List<Color>(1800);
    private readonly List<int> indices = new List<int>(1800);
    private Mesh mesh; private Material material; private Style style; private float age;

    public static void Play(Vector3 position, Style style)
    {
        live.RemoveAll(v => !v);
        // At 48 live effects the oldest is deactivated at once and destroyed, so adding the new
        // one brings the count back to 48.
        if (live.Count >= 48) { var old = live[0]; live.RemoveAt(0); if (old) { old.gameObject.SetActive(false); Destroy(old.gameObject); } }
        var root = new GameObject("Relic proc " + style, typeof(MeshFilter), typeof(MeshRenderer)) { transform = { position = position } }.AddComponent<CombatRelicVisual>();
        // AddComponent has already run Awake, so the mesh exists and can be filled at age 0 before
        // the first Update.
        root.style = style; live.Add(root); root.RenderAt(0f);
    }

    private void Awake()
    {
        mesh = new Mesh { name = "Relic proc mesh" }; mesh.MarkDynamic();
        material = new Material(Shader.Find("Sprites/Default"));
        GetComponent<MeshFilter>().sharedMesh = mesh;
        var renderer = GetComponent<MeshRenderer>(); renderer.sharedMaterial = material; renderer.sortingOrder = 56;
    }

    private void Update() { age += Time.deltaTime; RenderAt(age); if (age > (style == Style.Treasure ? 1.5f : .65f)) Destroy(gameObject); }

    public void RenderAt(float seconds)
    {
        // life maps age onto 0..1 of the style's lifetime. For example, 0.325 s of a 0.65 s effect
        // gives life 0.5 and fade 0.5, which scales alpha and several widths.
        float life = Mathf.Clamp01(seconds / (style == Style.Treasure ? 1.5f : .65f)); float fade = 1f - life;
        vertices.Clear(); colors.Clear(); indices.Clear();
        if (style == Style.DoubleStrike)
            for (int i = 0; i < 2; i++)
            {
                // The second strike starts 0.14 of the lifetime later and fades in over the first
                // tenth; at life 0.3 its growth factor is (0.3-0.14)*3 = 0.48.
                float delayed = Mathf.Clamp01((life - i * .14f) * 3f); float alpha = fade * (i == 0 ? 1f : Mathf.Clamp01(life * 10f));
                Vector2 origin = new Vector2((i - .5f) * .4f, 0f); Color color = i == 0 ? new Color(.3f,.85f,1f,alpha) : new Color(.85f,.6f,1f,alpha);
                Line(origin + new Vector2(-.35f,-.55f), origin + new Vector2(.4f,.6f) * Mathf.Lerp(.4f,1f,delayed), .12f * fade, color);
                Line(origin + new Vector2(-.35f,-.55f), origin + new Vector2(.4f,.6f) * Mathf.Lerp(.4f,1f,delayed), .035f * fade, new Color(1,1,1,alpha));
            }
        else if (style == Style.Headshot)
        {
            float radius = .28f + life * .38f; Color red = new Color(1f,.2f,.16f,fade);
            Ring(Vector2.zero, radius, .035f, red);
            // Four tick marks at 90-degree steps cross the growing ring.
            for (int i=0;i<4;i++){ float a=i*Mathf.PI*.5f; Vector2 d=new Vector2(Mathf.Cos(a),Mathf.Sin(a)); Line(d*(radius-.12f), d*(radius+.16f), .055f, red); }
            Line(new Vector2(-.2f,-.2f),new Vector2(.2f,.2f),.07f,new Color(1,.9f,.65f,fade)); Line(new Vector2(-.2f,.2f),new Vector2(.2f,-.2f),.07f,new Color(1,.9f,.65f,fade));
        }
        else if (style == Style.IronNail)
        {
            // The nail drops from 0.65 units above its rest point during the first fifth of its
            // life.
            float drop = (1f - Mathf.Clamp01(life*5f))*.65f; Vector2 start=new Vector2(0f,drop-.25f), point=start+new Vector2(.25f,.85f);
            Line(start,point,.105f*fade,new Color(.65f,.85f,1f,fade)); Line(point+new Vector2(-.17f,.05f),point+new Vector2(.17f,-.05f),.105f*fade,new Color(1,1,1,fade));
            Ring(start,.15f+life*.7f,.045f*fade,new Color(1f,.6f,.2f,fade));
            for(int i=0;i<8;i++){ float a=i*Mathf.PI/4f; Vector2 d=new Vector2(Mathf.Cos(a),Mathf.Sin(a)); Line(start+d*(.12f+life*.4f),start+d*(.3f+life*.6f),.035f*fade,new Color(1,.78f,.25f,fade)); }
        }
        else
        {
            Color gold=new Color(1f,.8f,.2f,fade);
            Triangle(new Vector2(-.25f,0),new Vector2(.25f,0),new Vector2(.75f,2.8f),new Color(1,.75f,.15f,fade*.2f));
            Triangle(new Vector2(-.25f,0),new Vector2(.75f,2.8f),new Vector2(-.75f,2.8f),new Color(1,.75f,.15f,fade*.2f));
            Ring(Vector2.zero,.25f+life*.8f,.04f,gold);
            // Seven sparkle crosses rise with life and are spread sideways by sin(i*2.4)*0.6.
            for(int i=0;i<7;i++){ Vector2 start=new Vector2(Mathf.Sin(i*2.4f)*.6f,.4f+i*.2f+life*.8f); Line(start-Vector2.up*.08f,start+Vector2.up*.08f,.035f,gold); Line(start-Vector2.right*.08f,start+Vector2.right*.08f,.035f,gold); }
        }
        // Mesh.Clear drops the previous triangles before the new, possibly smaller, vertex list is
        // set.
        mesh.Clear(); mesh.SetVertices(vertices); mesh.SetColors(colors); mesh.SetTriangles(indices,0); mesh.RecalculateBounds();
    }

    private void Triangle(Vector2 a, Vector2 b, Vector2 c, Color color)
    { int start = vertices.Count; vertices.Add(a); vertices.Add(b); vertices.Add(c); colors.Add(color); colors.Add(color); colors.Add(color); indices.Add(start); indices.Add(start+1); indices.Add(start+2); }

    /// <summary>
    /// Each segment is a quad of two triangles, offset by half the width along the normal from a to
    /// b.
    /// </summary>
    private void Line(Vector2 a, Vector2 b, float width, Color c)
    { var d=(b-a).normalized; var n=new Vector2(-d.y,d.x)*width*.5f; Triangle(a-n,a+n,b+n,c); Triangle(a-n,b+n,b-n,c); }

    /// <summary>
    /// 48 segments of 7.5 degrees each approximate the circle, giving 96 triangles per ring.
    /// </summary>
    private void Ring(Vector2 p, float radius, float width, Color c)
    { for(int i=0;i<48;i++){ float a=i*Mathf.PI/24,next=(i+1)*Mathf.PI/24; Line(p+new Vector2(Mathf.Cos(a),Mathf.Sin(a))*radius,p+new Vector2(Mathf.Cos(next),Mathf.Sin(next))*radius,width,c);} }

    /// <summary>
    /// The mesh and material are created per instance in Awake, so they are destroyed here along
    /// with the entry in live.
    /// </summary>
    private void OnDestroy(){ live.Remove(this); if(mesh) Destroy(mesh); if(material) Destroy(material); }
}
