/*
 * Lightning strike that, on Start, hits corpses and damages monsters in a 1 by 2 box centred one
 * unit above it. It draws a vertical line effect and destroys itself after one second.
 */
using UnityEngine;

public class BulletHighVoltageLightning : MonoBehaviour
{
    public float damage;
    public void Start()
    {
        ExplodableCorpse.HitBox(transform.position + new Vector3(0, 1, 0), new Vector2(1, 2), 0);
        foreach (var m in MonsterManager.instance.GetMonstersInBox(transform.position + new Vector3(0, 1, 0), new Vector2(1, 2), 0))
        {
            m.Hitted(damage);
        }
        Destroy(gameObject, 1);

       
        LineEffect le = LineEffect.NewLineEffect();
        le.SetPosRot(transform.position + Vector3.up,Vector3.up);
        le.ShowLineSpriteRenderer(9);
        le.SetLineSize(new Vector2(2, 1));
    }
}
