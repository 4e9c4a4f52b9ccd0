/*
 * Draws a UI-mesh spark from vertex colours alone: 32 wedges form a glow that fades from
 * translucent cyan at the centre to transparent at the rim, and a four-faceted diamond is drawn
 * over it. Each facet is filled with one solid tone.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
public class ExperienceSparkGraphic : MaskableGraphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        // The radius is half the rect's shorter side, so the glow fits inside the rect; a 38×38
        // rect gives 19.
        float radius=Mathf.Min(rectTransform.rect.width,rectTransform.rect.height)*.5f;
        Vector2 center=rectTransform.rect.center;
        const int rays=32;
        for(int i=0;i<rays;i++){
            // A step of PI/16 across 32 wedges spans exactly 2π, so the last wedge ends where the
            // first one starts.
            float a=i*Mathf.PI/16,b=(i+1)*Mathf.PI/16;
            int start=vh.currentVertCount;
            vh.AddVert(center,new Color(.2f,.95f,1f,.55f),Vector2.zero);
            vh.AddVert(center+new Vector2(Mathf.Cos(a),Mathf.Sin(a))*radius,new Color(.2f,.85f,1f,0),Vector2.zero);
            vh.AddVert(center+new Vector2(Mathf.Cos(b),Mathf.Sin(b))*radius,new Color(.2f,.85f,1f,0),Vector2.zero);
            vh.AddTriangle(start,start+1,start+2);
        }
        // The diamond is taller than it is wide. With r=19, it reaches about 10.45 up and down and
        // 5.7 to each side.
        Vector2 top=center+Vector2.up*radius*.55f,bottom=center-Vector2.up*radius*.55f,left=center-Vector2.right*radius*.3f,right=center+Vector2.right*radius*.3f;
        Triangle(vh,top,left,center,new Color(.5f,1,1));Triangle(vh,top,center,right,Color.white);
        Triangle(vh,center,left,bottom,new Color(.05f,.6f,.85f));Triangle(vh,right,center,bottom,new Color(.3f,.9f,1));
    }
    /// <summary>
    /// Adds three vertices that no other triangle shares, so each facet keeps a flat colour instead
    /// of blending with its neighbours.
    /// </summary>
    static void Triangle(VertexHelper vh,Vector2 a,Vector2 b,Vector2 c,Color color)
    {
        int i=vh.currentVertCount;
        vh.AddVert(a,color,Vector2.zero);vh.AddVert(b,color,Vector2.zero);vh.AddVert(c,color,Vector2.zero);
        vh.AddTriangle(i,i+1,i+2);
    }
}
