/*
 * A short-lived black hole that pulls every monster within radius toward itself every 0.05 s, for
 * 3 s in total (about 60 pulls). If the RelicBlackHole shader loads, Awake hides the child sprites
 * and draws a square quad whose age is fed to the shader every frame. OnDestroy frees the mesh and
 * material made at runtime.
 */
using UnityEngine;

public class BulletBlackHole : MonoBehaviour
{
    public float radius;

    Material vortexMaterial;

    Mesh vortexMesh;

    float visualAge;

    void Awake()
    {
        var ringShader = Resources.Load<Shader>("RelicBlackHole");
        // Without the shader, the original sprites stay visible and no quad is built.
        if (!ringShader) return;
        // Remove the original sprite presentation so only the quad below draws.
        foreach (var sprite in GetComponentsInChildren<SpriteRenderer>())
            sprite.enabled = false;
        var disk = new GameObject("Accretion disk", typeof(MeshFilter), typeof(MeshRenderer));
        disk.transform.SetParent(transform, false);
        // The quad extends 1.1 times the radius from the center. For example, radius 2 gives 2.2,
        // and radius 0 is treated as 0.1, giving 0.11.
        var drawRadius = Mathf.Max(0.1f, radius) * 1.1f;
        vortexMesh = new Mesh { name = "Black hole quad" };
        vortexMesh.vertices = new[]
        {
            new Vector3(-drawRadius, -drawRadius),
            new Vector3(-drawRadius, drawRadius),
            new Vector3(drawRadius, drawRadius),
            new Vector3(drawRadius, -drawRadius)
        };
        vortexMesh.uv = new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right };
        vortexMesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        vortexMaterial = new Material(ringShader);
        disk.GetComponent<MeshFilter>().sharedMesh = vortexMesh;
        disk.GetComponent<MeshRenderer>().sharedMaterial = vortexMaterial;
        disk.GetComponent<MeshRenderer>().sortingOrder = 35;
    }

    void Update()
    {
        visualAge += Time.deltaTime;
        if (vortexMaterial) vortexMaterial.SetFloat("_Age", visualAge);
    }

    void OnDestroy()
    {
        if (vortexMaterial) Destroy(vortexMaterial);
        if (vortexMesh) Destroy(vortexMesh);
    }

    void Start(){
        InvokeRepeating("Work", 0, 0.05f);
        Destroy(gameObject, 3);
    }

    public void Work(){
        //对一定范围内的敌人施加吸引力
        var monsters = MonsterManager.instance.GetMonstersInCircle(transform.position, radius);
        foreach (var monster in monsters){
            // Each monster is given the unit direction toward the center and a fixed 0.03 factor.
            monster.DragedTo((transform.position - monster.transform.position).normalized, 0.03f);
        }

    }

}
