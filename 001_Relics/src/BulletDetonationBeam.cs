/*
 * Marks a target monster, tracking its centre and slowing it every physics step. Three seconds
 * after Start it moves to the last tracked point, explodes and destroys itself.
 */
using UnityEngine;

public class BulletDetonationBeam : Bullet
{
    public LineRenderer laserLineRenderer;
    float timer;
    public Vector3 pointPos;
    public LineEffect lineEffect;

    public override void Start()
    {
        Invoke("Explode",3f);

        moveSpeed = 0;
    }

    public override void FixedUpdate()
    {
        UpdateLine();
    }

    public override void Explode()
    {
        transform.position = pointPos;
        UpdateLine();
        base.Explode();
        Destroy(gameObject);
    }

    private void UpdateLine()
    {
        if (targetMonster)
        {
            pointPos = targetMonster.MonsterCenterPos();
            targetMonster.Slowed();
        }
    }
}
