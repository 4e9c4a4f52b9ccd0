/*
 * Draws short-lived electric arcs as one shared dynamic mesh. Discharge creates the single scene
 * instance on first use and passes the endpoints to Emit, which stores them in a 24-slot ring
 * together with a seed. On each LateUpdate, RenderAt clears the lists and rebuilds the whole mesh
 * from every arc younger than Duration. It does this through Stroke, Flare and Disc, which all
 * feed vertices through Add and Triangle. Only the endpoints, birth time and seed are kept for
 * each arc; the shape is regenerated from the seed and the current stage.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tens of dynamic arcs must not become tens of GameObjects and LineRenderers every attack.
/// One world mesh pre-allocates every live lightning, draws their common ribbon transparency and flare stages in a single pass.
/// The main trunk receives a deterministic jagged profile; a fixed set of thinner branches per attack (three on mobile, five elsewhere) provides visual complexity without per-bolt allocation.
/// </summary>
[DefaultExecutionOrder(110)]
public sealed class TeslaArcVfx : MonoBehaviour
{
    /// <summary>
    /// Number of arcs drawn at once; the 25th Emit overwrites the oldest slot.
    /// </summary>
    public const int Capacity = 24;
    public const float Duration = 0.34f;

    struct Arc { public Vector3 from,to; public float born; public int seed; public bool active; }
    static TeslaArcVfx instance; readonly Arc[] arcs=new Arc[Capacity];
    Mesh mesh; Material material; int cursor;
    /// <summary>
    /// These scratch buffers are shared by every arc: path holds up to 33 trunk points (32 steps
    /// plus one), and branch holds branch, spark and flare-cross points.
    /// </summary>
    readonly Vector3[] path=new Vector3[33],branch=new Vector3[9];
    readonly List<Vector3> vertices=new List<Vector3>(60000);
    readonly List<Color> colors=new List<Color>(60000);
    readonly List<int> indices=new List<int>(180000);
    static readonly Color Blue=new Color(.08f,.32f,1f),Cyan=new Color(.15f,.78f,1f),White=new Color(.82f,.96f,1f);

    public static void Discharge(Vector3 from,Vector3 to)
    {
        if(!instance) instance=new GameObject("Tesla discharges (batched)").AddComponent<TeslaArcVfx>();
        instance.Emit(from,to,Time.time);
    }

    public void Emit(Vector3 from,Vector3 to,float now)
    {
        // cursor is incremented before the initializer runs, so the first arc lands in slot 0 with
        // seed 1, and each later arc gets a new seed.
        EnsureMesh(); arcs[(cursor++)%Capacity]=new Arc{from=from,to=to,born=now,seed=cursor,active=true};
    }

    void EnsureMesh()
    {
        if(mesh) return;
        mesh=new Mesh{name="Tesla electric arcs",indexFormat=UnityEngine.Rendering.IndexFormat.UInt32};
        mesh.MarkDynamic();
        gameObject.AddComponent<MeshFilter>().sharedMesh=mesh;
        material=new Material(Resources.Load<Shader>("TeslaArc")){name="Tesla additive glow"};
        var r=gameObject.AddComponent<MeshRenderer>();
        VisualPreferences.TrackWeapon(r); r.sharedMaterial=material; r.sortingOrder=8;
        r.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows=false;
        r.lightProbeUsage=UnityEngine.Rendering.LightProbeUsage.Off; r.reflectionProbeUsage=UnityEngine.Rendering.ReflectionProbeUsage.Off;
    }

    void LateUpdate() => RenderAt(Time.time);

    public void RenderAt(float now)
    {
        EnsureMesh(); vertices.Clear(); colors.Clear(); indices.Clear();
        for(int a=0;a<Capacity;a++)
        {
            // Skips slots that were never filled or have expired; a negative age covers arcs born
            // later than the time being rendered.
            var arc=arcs[a]; float age=now-arc.born; if(!arc.active||age<0||age>=Duration) continue;
            // life eases from 1 to 0 over Duration; at half age it is 0.5^0.7, about 0.62.
            float life=Mathf.Pow(1-age/Duration,.7f);
            // Stages with stage % 3 == 1 drop to 0.56 brightness, which gives a flicker. Mixing
            // stage into seed gives each stage a new but repeatable shape.
            int stage=Mathf.FloorToInt(age*28); int seed=arc.seed*7919+stage*103; float alt=stage%3==1?.56f:1f,power=alt*life;
            // Length is measured in the XY plane; endpoints closer than 0.02 draw only a flare at
            // the target.
            var d=arc.to-arc.from; d.z=0; float len=d.magnitude; if(len<.02f){Flare(arc.to,.3f,power);continue;}
            // steps is seven per unit, clamped to 10..32; for example, length 2 gives 14 steps and
            // 15 points, within path's 33 slots.
            var n=d/len; var side=new Vector3(-n.y,n.x,0); int steps=Mathf.Clamp(Mathf.CeilToInt(len*7),10,32);
            float amp=Mathf.Min(.32f,len*.09f);
            // The offset is scaled by sin(t·π), which is zero at t=0 and t=1, so the trunk starts
            // and ends exactly on its endpoints. amp is 0.09 per unit, capped at 0.32.
            for(int i=0;i<=steps;i++){float t=(float)i/steps;float along=Noise(seed+i*37)*.75f+Mathf.Sin(t*19f+stage)*.25f;path[i]=Vector3.Lerp(arc.from,arc.to,t)+side*(along*amp*Mathf.Sin(t*Mathf.PI));}
            // Fast motion is sampled at 28 Hz, lightning never slides between two shapes.
            Stroke(path,steps+1,.16f,Blue,power*.32f,false);
            Stroke(path,steps+1,.06f,Cyan,power*.85f,false);
            Stroke(path,steps+1,.019f,White,power);
            int branches=Application.isMobilePlatform?3:5;
            for(int b=0;b<branches;b++)
            {
                // steps is at least 10, so the modulus is at least 7 and start stays within
                // 2..steps-2. Adding stage moves the branches at every stage.
                int start=2+(b*5+stage)%(steps-3);
                // Noise is in [-1,1], so the length ranges from 0.6 to 1.4 times a base of 0.22 of
                // the trunk, capped at 0.55. Even b branch to one side and odd b to the other.
                var origin=path[start]; float sgn=b%2==0?1:-1; float lb=Mathf.Min(len*.22f,.55f)*(1+.4f*Noise(seed+b));
                var target=origin+n*lb*.6f+side*sgn*lb;
                for(int i=0;i<7;i++){float t=i/6f;branch[i]=Vector3.Lerp(origin,target,t)+n*Noise(seed+b*71+i)*lb*.22f*Mathf.Sin(t*Mathf.PI);}
                Stroke(branch,7,.065f,Blue,power*.28f,true); Stroke(branch,7,.015f,Cyan,power*.85f,true);
            }
            Flare(arc.from,.19f+.06f*power,life*.9f); Flare(arc.to,.25f+.1f*power,life);
            // Nine sparks around the target, 2.39996 radians apart and rotated by seed; reach
            // grows with age, so they spread outward as the arc fades.
            for(int i=0;i<9;i++)
            {
                float angle=i*2.39996f+arc.seed; var dir=new Vector3(Mathf.Cos(angle),Mathf.Sin(angle),0);
                float reach=age*(1.2f+.7f*Noise(arc.seed*13+i));
                branch[0]=arc.to+dir*(.07f+reach); branch[1]=branch[0]+dir*(.07f+.15f*life)+side*.035f*Noise(seed+i); branch[2]=branch[1]+dir*.06f;
                Stroke(branch,3,.035f,Blue,life*.3f,true); Stroke(branch,3,.012f,White,life,true);
            }
        }
        mesh.Clear(); mesh.SetVertices(vertices); mesh.SetColors(colors); mesh.SetTriangles(indices,0); mesh.RecalculateBounds();
    }

    /// <summary>
    /// Integer hash mapped to [-1,1]: low 16 bits of 0 give -1 and 65535 gives 1. Equal seeds give
    /// equal values, which keeps a stage's shape stable across frames.
    /// </summary>
    static float Noise(int seed){unchecked{uint h=(uint)seed;h^=h>>16;h*=0x7feb352du;h^=h>>15;h*=0x846ca68bu;h^=h>>16;return (h&0xffff)/32767.5f-1;}}

    void Stroke(Vector3[] points,int count,float width,Color color,float alpha,bool taper=false)
    {
        int first=vertices.Count;
        for(int i=0;i<count;i++)
        {
            // The tangent is a central difference, one-sided at the ends; side is its in-plane
            // normal.
            var tangent=points[Mathf.Min(i+1,count-1)]-points[Mathf.Max(0,i-1)]; var side=new Vector3(-tangent.y,tangent.x,0).normalized;
            // With taper, fade falls from 1 at the first point to 1/count at the last, and width
            // shrinks toward a quarter.
            float fade=taper?1-(float)i/count:1; float w=width*(.25f+.75f*fade);
            // Edge vertices get alpha 0 and the centre gets alpha·fade, so the colour blends out
            // across the width.
            Add(points[i]-side*w,color,0); Add(points[i],color,alpha*fade); Add(points[i]+side*w,color,0);
            // Continuous ribbon, not disconnected blobs.
            if(i>0)
            {
                // Rows p and n each hold left, centre and right vertices; four triangles fill the
                // two quads between them.
                int p=first+(i-1)*3,n=p+3; Triangle(p,n,p+1); Triangle(p+1,n,n+1); Triangle(p+1,n+1,p+2); Triangle(p+2,n+1,n+2);
            }
        }
    }

    void Flare(Vector3 center,float radius,float alpha)
    {
        Disc(center,radius,Blue,alpha*.6f); Disc(center,radius*.45f,Cyan,alpha); Disc(center,radius*.16f,White,alpha);
        // The vertical stroke below reuses branch[1], set here, as its centre, so these two lines
        // must stay in this order.
        branch[0]=center-Vector3.right*radius*1.6f;branch[1]=center;branch[2]=center+Vector3.right*radius*1.6f;Stroke(branch,3,.024f,Cyan,alpha*.8f,false);
        branch[0]=center-Vector3.up*radius;branch[2]=center+Vector3.up*radius;Stroke(branch,3,.015f,White,alpha*.8f,false);
    }

    void Disc(Vector3 center,float radius,Color color,float alpha)
    {
        const int segments=20;
        int first=vertices.Count;
        Add(center,color,alpha);
        // The loop runs segments+1 times so the last rim vertex repeats the first and the
        // 20-triangle fan closes.
        for(int i=0;i<=segments;i++)
        {
            float angle=i*Mathf.PI*2/segments;
            Add(center+new Vector3(Mathf.Cos(angle),Mathf.Sin(angle),0)*radius,color,0);
            if(i>0) Triangle(first,first+i,first+i+1);
        }
    }

    /// <summary>
    /// Points arrive in world space and are stored relative to this object, so the mesh lines up
    /// wherever the object sits. The alpha argument replaces the colour's own alpha.
    /// </summary>
    void Add(Vector3 position,Color color,float alpha){vertices.Add(transform.InverseTransformPoint(position));color.a=alpha;colors.Add(color);}    
    void Triangle(int a,int b,int c){indices.Add(a);indices.Add(b);indices.Add(c);}    
    /// <summary>
    /// Emptying the slots keeps old arcs from reappearing on re-enable.
    /// </summary>
    void OnDisable(){System.Array.Clear(arcs,0,arcs.Length); if(mesh)mesh.Clear();}
    void OnDestroy()
    {
        // Only the current instance clears the static, so a later Discharge creates a new one.
        if(instance==this)instance=null;
        if(mesh){if(Application.isPlaying)Destroy(mesh);else DestroyImmediate(mesh);}
        if(material){if(Application.isPlaying)Destroy(material);else DestroyImmediate(material);}
    }
}
