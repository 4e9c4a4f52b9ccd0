/*
 * Draws relic effects around the base as one mesh that is rebuilt every frame on a separate
 * GameObject. The static entry points attach this component to TheBase.instance when it is
 * missing, mark it visible and set pulse values to 1. Each LateUpdate decays those pulses, checks
 * whether the base should show, and appends geometry for each owned relic through Arc, Line, Quad
 * and Triangle into shared lists. It then uploads those lists to the mesh. Triangle passes every
 * corner through BaseGroundVfx.ClipLocal, with the base position as origin.
 */
using System.Collections.Generic;
using Outpost4;
using Outpost4.Relics;
using UnityEngine;

public sealed class BaseRelicVisual : MonoBehaviour
{
    /// <summary>
    /// Outline of one sandbag as eight points around its centre. The four edges that start at
    /// indices 0 to 3 get the full body colour, and the remaining edges get a darker tint.
    /// </summary>
    private static readonly Vector2[] bagShape =
    {
        new Vector2(-.2f,.025f), new Vector2(-.15f,.12f), new Vector2(.14f,.13f), new Vector2(.2f,.055f),
        new Vector2(.19f,-.045f), new Vector2(.13f,-.08f), new Vector2(-.14f,-.075f), new Vector2(-.2f,-.025f),
    };
    private TheBase owner;
    private GameObject surface;
    private Mesh mesh;
    private Material material;
    /// <summary>
    /// Each pulse is set to 1 on an event and fades linearly to 0 in UpdateFx. previousShield and
    /// shieldPeak track how the shield value changes between frames.
    /// </summary>
    private float blockPulse, shieldPulse, previousShield, shieldPeak;
    private float sandPulse, titaniumPulse, solarPulse;
    private bool visible;
    private float wirePulse, unyieldingPulse;
    /// <summary>
    /// These lists are reused across frames, so rebuilding the mesh does not allocate new lists
    /// each time.
    /// </summary>
    private readonly List<Vector3> vertices = new List<Vector3>(4096);
    private readonly List<Color> colors = new List<Color>(4096);
    private readonly List<int> triangles = new List<int>(8192);

    /// <summary>
    /// Does nothing when there is no base. Otherwise it adds the component lazily, so even
    /// Refresh(false) leaves a component behind.
    /// </summary>
    public static void Refresh(bool show)
    {
        if (!TheBase.instance) return;
        var visual = TheBase.instance.GetComponent<BaseRelicVisual>();
        if (!visual) visual = TheBase.instance.gameObject.AddComponent<BaseRelicVisual>();
        visual.visible = show;
    }
    /// <summary>
    /// Refresh runs first so that the GetComponent call which follows finds the component.
    /// </summary>
    public static void Block() { Refresh(true); if (TheBase.instance) TheBase.instance.GetComponent<BaseRelicVisual>().blockPulse = 1f; }
    public static void ShieldCreated() { Refresh(true); if (TheBase.instance) TheBase.instance.GetComponent<BaseRelicVisual>().shieldPulse = 1f; }

    /// <summary>
    /// Keys match the relic names passed to Count. An unknown key only makes the visual visible.
    /// </summary>
    public static void Pulse(string key)
    {
        Refresh(true);
        if (!TheBase.instance) return;
        var instance = TheBase.instance.GetComponent<BaseRelicVisual>();
        if (key == "sandbags") instance.sandPulse = 1f;
        if (key == "titaniumAlloy") instance.titaniumPulse = 1f;
        if (key == "solarPanel") instance.solarPulse = 1f;
        if (key == "barbedWire") instance.wirePulse = 1f;
        if (key == "unyielding") instance.unyieldingPulse = 1f;
    }

    private void Awake()
    {
        owner = GetComponent<TheBase>();
        // The surface is created without a parent, so LateUpdate has to copy the base position
        // onto it each frame.
        surface = new GameObject("Base relic armor, net and shield", typeof(MeshFilter), typeof(MeshRenderer));
        mesh = new Mesh { name = "Base relic visual mesh" };
        // MarkDynamic suits this mesh because its contents are replaced every frame.
        mesh.MarkDynamic();
        // Sprites/Default draws with the vertex colours, so every colour comes from the colors
        // list.
        material = new Material(Shader.Find("Sprites/Default"));
        surface.GetComponent<MeshFilter>().sharedMesh = mesh;
        surface.GetComponent<MeshRenderer>().sharedMaterial = material;
    }

    /// <summary>
    /// Returns the owned stack count plus one when the copied relic has the same name. For example,
    /// two steelPlate plus a copied steelPlate gives 3. Returns 0 when there is no RelicManager.
    /// </summary>
    private int Count(string key)
    {
        if (!RelicManager.instance) return 0;
        RelicInstance copied = RelicManager.instance.CopiedRelic;
        return RelicManager.instance.GetRelicCount(key) + (copied != null && copied.Data.relicName == key ? 1 : 0);
    }

    /// <summary>
    /// Rates are per second from a start of 1. For example, blockPulse at 1.7 lasts about 0.59 s,
    /// while titanium and solar last 1 s.
    /// </summary>
    private float UpdateFx()
    {
        blockPulse = Mathf.MoveTowards(blockPulse, 0, Time.deltaTime * 1.7f);
        sandPulse = Mathf.MoveTowards(sandPulse, 0, Time.deltaTime * 2f);
        titaniumPulse = Mathf.MoveTowards(titaniumPulse, 0, Time.deltaTime);
        solarPulse = Mathf.MoveTowards(solarPulse, 0, Time.deltaTime);
        wirePulse = Mathf.MoveTowards(wirePulse, 0, Time.deltaTime * 1.8f);
        unyieldingPulse = Mathf.MoveTowards(unyieldingPulse, 0, Time.deltaTime * 1.2f);
        float shield = Mathf.Max(0, owner.shieldValue);
        // Any change in shield restarts the pulse. Because the decay on the line after runs in the
        // same frame, the pulse starts just below 1.
        if (!Mathf.Approximately(shield, previousShield)) shieldPulse = 1f;
        // The peak only moves on a rise. For example, after a rise to 40 and a drop to 10, the
        // ratio in LateUpdate is 10/40 = 0.25.
        if (shield > previousShield) shieldPeak = shield;
        previousShield = shield;
        shieldPulse = Mathf.MoveTowards(shieldPulse, 0, Time.deltaTime * 1.4f);
        return shield;
    }

    private void LateUpdate()
    {
        // The visual hides for a dead base, a missing or disabled base sprite, a missing
        // GameManager, or the Title state.
        bool show = visible && owner && owner.lifeCurrent > 0 && owner.baseSpriteRenderer &&
                    owner.baseSpriteRenderer.enabled && GameManager.instance &&
                    GameManager.instance.thisGameState != GameManager.GameState.Title;
        surface.SetActive(show);
        // Returning early skips UpdateFx, so pulses stop fading while the visual is hidden.
        if (!show) return;
        float shield = UpdateFx();
        vertices.Clear(); colors.Clear(); triangles.Clear();
        // These are baked in base-relative coordinates, so the cached mesh only needs the root transform.
        surface.transform.position = owner.transform.position;
        var renderer = surface.GetComponent<MeshRenderer>();
        // Uses the base sprite's layer and draws three orders above it.
        renderer.sortingLayerID = owner.baseSpriteRenderer.sortingLayerID;
        renderer.sortingOrder = owner.baseSpriteRenderer.sortingOrder + 3;
        Bounds bounds = owner.baseSpriteRenderer.bounds;
        // Sprite centre relative to the base origin, which is the coordinate space all vertices
        // use.
        Vector2 center = bounds.center - owner.transform.position;
        // Radii add 0.16 beyond the sprite extents, with minimums. For example, an x extent of 0.4
        // gives 0.56, which is raised to 0.65.
        float rx = Mathf.Max(.65f, bounds.extents.x + .16f), ry = Mathf.Max(.55f, bounds.extents.y + .16f);
        float time = Time.time;
        // Centred on the base origin rather than the sprite centre. The moving ring shrinks from
        // radius 3 to 1 about every 2.2 s (1/0.45). Its alpha follows a sine, so it peaks halfway.
        if (Count("shockwave") > 0)
        {
            var line = new Color(.25f,1,.65f,.65f);
            Arc(Vector2.zero,3,3,0,Mathf.PI*2,.045f,line,96);
            Arc(Vector2.zero,1,1,0,Mathf.PI*2,.035f,new Color(.35f,1,.7f,.5f),64);
            float t = Mathf.Repeat(time * .45f,1), r = Mathf.Lerp(3,1,t);
            Arc(Vector2.zero,r,r,0,Mathf.PI*2,.025f, new Color(.3f,1,.65f,Mathf.Sin(t*Mathf.PI)*.22f),72);
        }
        int steel = Count("steelPlate");
        if (steel > 0)
        {
            // Strength saturates with stacks: 1 gives about 0.20 and 5 gives about 0.67. The plate
            // count is 10 + 2n, capped at 32 from 11 stacks.
            float strength = 1 - Mathf.Exp(-steel * .22f);
            int plates = Mathf.Min(32, 10 + steel * 2);
            float h = .075f + 0.12f * strength;
            Arc(center, rx, ry, 0, Mathf.PI*2, .035f, new Color(.35f,.65f,.8f,.6f), 72);
            for (int i = 0; i < plates; i++)
            {
                // Each plate spans 78% of its angular slot, which leaves a gap before the next
                // one.
                float a = i * Mathf.PI * 2 / plates, b = a + Mathf.PI * 2 / plates * .78f;
                Arc(center, rx+.04f, ry+.04f, a, b, h, Color.Lerp(new Color(.42f,.55f,.65f,.8f), new Color(.8f,.92f,1,1), strength), 4);
                Arc(center, rx+.04f+h*.45f, ry+.04f+h*.45f, a, b, .018f, new Color(.85f,.95f,1,.85f), 4);
            }
            // The outer glow ring appears only from two stacks upward.
            if (steel > 1) Arc(center, rx+.18f, ry+.18f, 0, Mathf.PI*2, .025f + strength*.03f, new Color(.5f,.8f,1, strength*.7f), 72);
        }
        if (Count("shellSpikes") > 0)
        {
            Arc(center, rx+.22f, ry+.22f, 0, Mathf.PI*2, .065f, new Color(.48f,.35f,.4f,.9f), 64);
            for (int i = 0; i < 18; i++)
            {
                float a = i * Mathf.PI * 2 / 18, s = .085f;
                Vector2 point = Ellipse(center, rx+.22f, ry+.22f, a), tip = Ellipse(center, rx+.55f, ry+.55f, a);
                // Spike sides lie perpendicular to the angle's circle direction, giving a base
                // width of 0.17.
                Vector2 side = new Vector2(-Mathf.Sin(a), Mathf.Cos(a)) * s;
                Triangle(point-side, tip, point+side, new Color(.75f,.8f,.88f,.95f));
                Line(point-side, tip, .025f, new Color(1,.35f,.22f,.95f));
            }
        }
        // A blockPulse alone also draws the net, so Block shows it without the relic.
        if (Count("antiAirNet") > 0 || blockPulse > 0)
        {
            // The dome is anchored at the bottom of the ellipse and spans angles 0 to PI, which is
            // the upper half.
            Vector2 c = center + Vector2.down * ry;
            float end = rx * 1f + .8f, height = ry * 2 + .8f;
            var netColor = new Color(.65f,1,.3f,.23f + blockPulse*.65f);
            Arc(c,end,height,0,Mathf.PI,.045f+blockPulse*.07f,netColor,48);
            // Five spokes at 30-degree steps, plus three inner arcs at quarter fractions of the
            // radii.
            for (int i = 1; i < 6; i++) Line(c, Ellipse(c,end,height,i*Mathf.PI/6), .018f+blockPulse*.02f, netColor);
            for (int i = 1; i < 4; i++) Arc(c,end*i/4,height*i/4,0,Mathf.PI,.02f,netColor,40);
            // The flash ring grows outward by up to 0.65 as the pulse fades.
            if (blockPulse > 0) Arc(c,end+(1-blockPulse)*.65f,height+(1-blockPulse)*.65f,0,Mathf.PI,.07f*blockPulse,new Color(.85f,1,.5f,blockPulse),48);
        }
        if (shield > 0 || shieldPulse > 0)
        {
            // Once the shield is 0, brightness depends only on the pulse, which leaves a fading
            // shell.
            float ratio = shield > 0 ? Mathf.Clamp01(shield/Mathf.Max(shieldPeak,shield)) : 0;
            float intensity = shield > 0 ? .55f + ratio*.25f : shieldPulse*.6f;
            float hrx = rx+.48f, hry = ry+.48f;
            var glow = new Color(.2f,.75f,1,intensity);
            // A 72-triangle fan fills the inside of the shield ellipse.
            for (int i = 0; i < 72; i++)
                Triangle(center, Ellipse(center,hrx,hry,i*Mathf.PI*2/72), Ellipse(center,hrx,hry,(i+1)*Mathf.PI*2/72), new Color(.1f,.55f,1,.045f*ratio+.1f*shieldPulse));
            Arc(center,hrx,hry,0,Mathf.PI*2,.055f+.055f*shieldPulse,glow,72);
            // A 1.2-radian highlight arc that turns at one radian per second.
            Arc(center,hrx+.07f,hry+.07f,time,time+1.2f,.025f,new Color(.8f,1,1,intensity),20);
            if (shieldPulse > 0) Arc(center,hrx+(1-shieldPulse)*.35f,hry+(1-shieldPulse)*.35f,0,Mathf.PI*2,.035f,new Color(.65f,.95f,1,shieldPulse*.8f),72);
        }
        DrawStructures(center, rx, ry, time);
        // Clearing first lets the vertex count shrink without old triangle indices pointing past
        // the new vertices.
        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetColors(colors);
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateBounds();
    }

    private void DrawStructures(Vector2 center, float rx, float ry, float time)
    {
        // A height of 0 is the base origin, which acts as the ground line for every structure
        // below.
        float baseReferenceY = 0f;
        if (Count("barbedWire") > 0)
        {
            var wireColor = Color.Lerp(new Color(.55f,.65f,.7f,.9f), new Color(1,.95f,.6f), wirePulse);
            // Two fences, one on each side at rx + 0.45 from the origin.
            for (int side = -1; side <= 1; side += 2)
            {
                Vector2 anchor = new Vector2(side * (rx + .45f), baseReferenceY);
                for (int support = -1; support <= 1; support += 2)
                    Line(anchor + new Vector2(support * .48f, 0), anchor + new Vector2(support * .48f, .65f), .075f, new Color(.3f,.38f,.42f));
                for (int row = 0; row < 2; row++)
                {
                    Vector2 previous = anchor + new Vector2(-.48f, .22f + row * .25f);
                    // 24 segments of 0.04 cover x from -0.48 to 0.48. The sine repeats every six
                    // segments.
                    for (int segment = 1; segment <= 24; segment++)
                    {
                        float x = -.48f + segment * .04f;
                        Vector2 next = anchor + new Vector2(x, .22f + row * .25f + Mathf.Sin(segment * Mathf.PI / 3f) * .045f);
                        Line(previous, next, .025f + wirePulse * .02f, wireColor);
                        previous = next;
                    }
                    // Three X-shaped knots per row, at x values of -0.3, 0 and 0.3.
                    for (int spike = -1; spike <= 1; spike++)
                    {
                        Vector2 knot = anchor + new Vector2(spike * .30f, .22f + row * .25f);
                        Line(knot - new Vector2(.06f,.09f), knot + new Vector2(.06f,.09f), .025f, wireColor);
                        Line(knot - new Vector2(.06f,-.09f), knot + new Vector2(.06f,-.09f), .025f, wireColor);
                    }
                }
                if (wirePulse > 0)
                    Arc(anchor + Vector2.up * .30f, .6f + (1 - wirePulse) * .3f, .45f, 0, Mathf.PI * 2, .035f, new Color(1,.9f,.5f,wirePulse), 40);
            }
        }

        // && binds before ||, so this shows below half life (when lifeMax > 0) or while the pulse
        // lasts.
        if (Count("unyielding") > 0 && (owner.lifeMax > 0 && owner.lifeCurrent < owner.lifeMax * .5f || unyieldingPulse > 0))
        {
            var furnace = new Color(1,.42f,.12f,.35f + unyieldingPulse*.65f);
            Arc(center, rx + .32f, ry + .32f, 0, Mathf.PI*2, .055f + unyieldingPulse*.07f, furnace, 64);
            for (int i = 0; i < 5; i++)
            {
                // Arc centres start at 45 degrees and step by 90 degrees.
                float a = Mathf.PI*.25f + i*Mathf.PI*.5f;
                Arc(center, rx+.43f, ry+.43f, a-.2f, a+.2f, .11f, furnace, 8);
            }
        }

        if (Count("sandbags") > 0)
        {
            for (int layer = 0; layer < 2; layer++)
            {
                // The bottom layer has 7 bags at offsets -3 to 3 times 0.43. The top layer has 6
                // bags shifted half a step, so they sit over the gaps.
                for (int i = 0; i < (layer == 0 ? 7 : 6); i++)
                {
                    Vector2 p = new Vector2((i - (layer == 0 ? 3 : 2.5f)) * .43f, baseReferenceY + .1f + layer * .19f);
                    var body = Color.Lerp(new Color(.57f,.42f,.23f), new Color(1,.82f,.44f), sandPulse);
                    for (int point = 0; point < bagShape.Length; point++)
                    {
                        Vector2 a = p + bagShape[point], b = p + bagShape[(point + 1) % bagShape.Length];
                        // A fan from a point just above the bag centre to each outline edge.
                        Triangle(p + Vector2.up * .025f, a, b, point < 4 ? body : body * new Color(.78f,.78f,.78f,1));
                        Line(a, b, .018f, new Color(.32f,.24f,.14f));
                    }
                    Line(p + new Vector2(-.14f,.075f), p + new Vector2(.14f,.075f), .014f, new Color(.9f,.74f,.46f));
                    Line(p + new Vector2(-.14f,-.025f), p + new Vector2(.14f,-.025f), .013f, new Color(.3f,.22f,.12f));
                }
            }
            if (sandPulse > 0)
            {
                for (int i = 0; i < 12; i++)
                {
                    // Twelve grains rise as the pulse fades, with heights staggered by i % 3.
                    Vector2 p = new Vector2((i - 5.5f) * .23f, .45f + (1 - sandPulse) * (.30f + i % 3 * .15f));
                    Triangle(p, p + new Vector2(.05f,.07f), p + new Vector2(.1f,0), new Color(.95f,.75f,.45f,sandPulse));
                }
            }
        }

        if (Count("titaniumAlloy") > 0)
        {
            for (int side = -1; side <= 1; side += 2)
            {
                // Pillars sit at ±0.67 rx. Each tapers from 0.36 wide at the bottom to 0.24 at
                // 0.95 ry.
                Vector2 o = new Vector2(side * rx * .67f, baseReferenceY + .12f);
                Vector2 a0 = o + new Vector2(-.18f,0), b0 = o + new Vector2(.18f,0), b1 = o + new Vector2(.12f,ry*.95f), a1 = o + new Vector2(-.12f,ry*.95f);
                Quad(a0,b0,b1,a1, new Color(.27f,.35f,.45f));
                Line(a0,a1,.055f,new Color(.78f,.9f,1)); Line(a1,b1,.055f,new Color(.9f,.97f,1));
                for (int i = 0; i < 3; i++)
                {
                    Vector2 p = o + Vector2.up * (.1f + i*ry*.33f);
                    Line(p + Vector2.left*.045f,p + Vector2.right*.045f,.06f,new Color(.65f,.8f,.9f));
                }
                Line(o+new Vector2(.08f,.08f),o+new Vector2(.04f,ry*.83f),.03f,new Color(.4f,1,.8f,.5f + titaniumPulse*.5f));
            }
            if (titaniumPulse > 0)
                for (int i = 0; i < 5; i++)
                {
                    // Five plus-shaped marks rise by up to 1.2 as the pulse fades.
                    Vector2 p = new Vector2((i-2)*.35f,baseReferenceY + .5f + (1 - titaniumPulse) * 1.2f);
                    Line(p - Vector2.up*.07f,p + Vector2.up*.07f,.04f,new Color(.4f,1,.75f,titaniumPulse));
                    Line(p - Vector2.right*.07f,p + Vector2.right*.07f,.04f,new Color(.4f,1,.75f,titaniumPulse));
                }
        }

        if (Count("solarPanel") > 0)
        {
            // Marks the first panel vertex so that only the panel's geometry gets scaled at the
            // end of this block.
            int start = vertices.Count;
            Vector2 pole = new Vector2(rx + .65f, baseReferenceY);
            Line(pole + Vector2.left * .35f, pole + Vector2.right * .35f, .09f, new Color(.22f,.29f,.34f));
            Line(pole, pole + new Vector2(-.06f,.6f), .1f, new Color(.55f,.67f,.74f));
            Vector2 A = pole + new Vector2(-.6f,.38f), B = pole + new Vector2(.55f,.38f), C = pole + new Vector2(.38f,1.02f), D = pole + new Vector2(-.77f,1.02f);
            var cell = Color.Lerp(new Color(.025f,.13f,.32f),new Color(.1f,.55f,.85f),solarPulse);
            Quad(A,B,C,D,cell);
            Line(A,B,.055f,new Color(.65f,.8f,.88f)); Line(B,C,.055f,new Color(.65f,.8f,.88f)); Line(C,D,.055f,new Color(.85f,.95f,1)); Line(D,A,.055f,new Color(.65f,.8f,.88f));
            for (int i = 1; i < 6; i++) Line(Vector2.Lerp(A,B,i/6f), Vector2.Lerp(D,C,i/6f), .016f, new Color(.3f,.6f,.85f));
            for (int i = 1; i < 3; i++) Line(Vector2.Lerp(A,D,i/3f), Vector2.Lerp(B,C,i/3f), .016f, new Color(.3f,.6f,.85f));
            // The highlight sweeps from the AB edge to the DC edge every 4 s.
            float sweep = Mathf.Repeat(time*.25f,1);
            Line(Vector2.Lerp(A,D,sweep),Vector2.Lerp(B,C,sweep),.035f,new Color(.6f,.9f,1,.2f+solarPulse*.6f));
            if (solarPulse > 0) Arc(pole+new Vector2(-.1f,.7f),.8f+(1-solarPulse)*.5f,.5f+(1-solarPulse)*.5f,0,Mathf.PI*2,.04f,new Color(1,.85f,.35f,solarPulse),48);
            // Shrinks the whole panel to 60% toward the pole. This runs after Triangle has already
            // clipped the corners.
            for (int i = start; i < vertices.Count; i++) vertices[i] = (Vector3)pole + (vertices[i] - (Vector3)pole) * .6f;
        }
    }

    /// <summary>
    /// Splits along the a–c diagonal, so the corners must be given in order around the quad.
    /// </summary>
    private void Quad(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color color) { Triangle(a,b,c,color); Triangle(a,c,d,color); }
    private Vector2 Ellipse(Vector2 center, float x, float y, float a)
    {
        // Point at angle a on an axis-aligned ellipse with radii x and y, clipped like all other
        // geometry.
        return (Vector2)BaseGroundVfx.ClipLocal((Vector3)(center + new Vector2(Mathf.Cos(a) * x, Mathf.Sin(a) * y)),
            owner.transform.position);
    }
    private void Triangle(Vector2 a, Vector2 b, Vector2 c, Color color)
    {
        Vector3 origin = owner.transform.position;
        a = (Vector2)BaseGroundVfx.ClipLocal((Vector3)a, origin);
        b = (Vector2)BaseGroundVfx.ClipLocal((Vector3)b, origin);
        c = (Vector2)BaseGroundVfx.ClipLocal((Vector3)c, origin);
        // Vertices are never shared, so each triangle carries its own flat colour.
        int i = vertices.Count;
        vertices.Add(a); vertices.Add(b); vertices.Add(c);
        colors.Add(color); colors.Add(color); colors.Add(color);
        triangles.Add(i); triangles.Add(i+1); triangles.Add(i+2);
    }
    private void Line(Vector2 a, Vector2 b, float width, Color color)
    {
        // Builds a quad of the given width around the segment. A zero-length segment normalizes to
        // zero and yields zero-area triangles.
        Vector2 d = (b-a).normalized, n = new Vector2(-d.y,d.x) * width * .5f;
        Triangle(a-n,a+n,b+n,color); Triangle(a-n,b+n,b-n,color);
    }
    private void Arc(Vector2 center,float x,float y,float start,float end,float width,Color color,int steps)
    {
        // Each step is a separate line quad, so 72 steps add 144 triangles and 432 vertices.
        for (int i = 0; i < steps; i++)
            Line(Ellipse(center,x,y,Mathf.Lerp(start,end,i/(float)steps)), Ellipse(center,x,y,Mathf.Lerp(start,end,(i+1f)/steps)), width, color);
    }
    /// <summary>
    /// The surface is not a child of the base, so it must be hidden here or it would keep drawing.
    /// </summary>
    private void OnDisable() { if (surface) surface.SetActive(false); }
    /// <summary>
    /// The object, mesh and material are created at runtime, so they are destroyed explicitly with
    /// the component.
    /// </summary>
    private void OnDestroy() { if (surface) Destroy(surface); if (mesh) Destroy(mesh); if (material) Destroy(material); }
}
