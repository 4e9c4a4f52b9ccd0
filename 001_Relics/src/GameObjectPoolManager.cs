/*
 * Builds fixed-size pools of inactive prefab copies for text, hit, bullet, audio, line, coin and
 * body-piece effects, each parented under its own root object. Awake publishes the singleton and
 * Start fills the pool lists, so every list is null until Start has run. GetFromPool activates and
 * hands out the first inactive entry, and BackToPool only deactivates an object. Pools never grow,
 * so once every entry is in use a request yields null, and whether an entry is free is decided
 * only by its active flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPoolManager : MonoBehaviour
{
    public static GameObjectPoolManager instance;

    public List<GameObject> textEffectPool;
    public List<GameObject> hitEffectPool;
    public List<GameObject> bulletPool;
    public List<GameObject> antiAirBulletPool;
    public List<GameObject> plasmaBulletPool;
    public List<GameObject> gearBulletPool;
    public List<GameObject> flyingDaggerBulletPool;
    public List<GameObject> boomerangBulletPool;
    public List<GameObject> nitroFistBulletPool;
    public List<GameObject> nuclearWasteBulletPool;
    public List<GameObject> missileBulletPool;
    public List<GameObject> miniGunBulletPool;
    public List<GameObject> cuttingLaserBulletPool;
    public List<GameObject> shurikenBulletPool;
    public List<GameObject> sludgeBulletPool;
    public List<GameObject> lineEffectPool;
    public List<GameObject> hitMonsterAudioPool;
    public List<GameObject> coinFlyEffectPool;
    public List<GameObject> goldAudioPool;
    public List<GameObject> oreAudioPool;
    public List<GameObject> monsterDeadBodyPieceEffectPool;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        textEffectPool = InitPool(Resources.Load<GameObject>("Prefab/textEffect"), 200, "textEffectRoot");
        hitEffectPool = InitPool(Resources.Load<GameObject>("Prefab/effect/hitEffect"), 200, "hitEffectRoot");
        bulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bullet"), 500, "bulletPool");
        antiAirBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletAntiAirConnon"), 500, "antiAirBulletPool");
        plasmaBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletPlasmaGun"), 500, "plasmaBulletPool");
        gearBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletGear"), 500, "gearBulletPool");
        flyingDaggerBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletFlyingDagger"), 500, "flyingDaggerBulletPool");
        boomerangBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletBoomerang"), 500, "boomerangBulletPool");
        nitroFistBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletNitroFist"), 500, "nitroFistBulletPool");
        nuclearWasteBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletNuclearWaste"), 500, "nuclearWasteBulletPool");
        missileBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletMissile"), 500, "missileBulletPool");
        miniGunBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletMiniGun"), 500, "miniGunBulletPool");
        cuttingLaserBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletCuttingLaser"), 500, "cuttingLaserBulletPool");
        shurikenBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletShuriken"), 500, "shurikenBulletPool");
        sludgeBulletPool = InitPool(Resources.Load<GameObject>("Prefab/bullet/bulletSludge"), 500, "sludgeBulletPool");
        hitMonsterAudioPool = InitPool(Resources.Load<GameObject>("Prefab/audio/hitMonsterAudio"), 500, "hitMonsterAudioPool");
        lineEffectPool = InitPool(Resources.Load<GameObject>("Prefab/effect/lineEffect"), 500, "lineEffectPool");
        // This pool is parented under the coin fly root of EffectCanvas instead of a new root, so
        // EffectCanvas.instance must already be set when Start runs.
        coinFlyEffectPool = InitPool(Resources.Load<GameObject>("Prefab/ui/stuff/coinFlyEffect"), 500, EffectCanvas.instance.coinFlyEffectRoot.transform.gameObject);
        goldAudioPool = InitPool(Resources.Load<GameObject>("Prefab/audio/goldAudio"), 500, "goldAudioPool");
        oreAudioPool = InitPool(Resources.Load<GameObject>("Prefab/audio/oreAudio"), 500, "oreAudioPool");
        monsterDeadBodyPieceEffectPool = InitPool(Resources.Load<GameObject>("Prefab/monsterDeadBodyEffect"), 200, "monsterDeadBodyEffectPool");
    }

    public GameObject GetFromPool(List<GameObject> list)
    {
        // Linear scan over up to 500 entries per call; destroyed entries fail the Unity null check
        // and are skipped.
        foreach (GameObject g in list)
        {
            if (g && g.activeSelf == false)
            {
                g.gameObject.SetActive(true);
                return g;
            }
        }
        // Reached when every entry is active or destroyed; callers get null because the pool never
        // creates more objects.
        return null;
    }

    public void BackToPool(GameObject obj)
    {
        // The object stays under its pool root and in its list, so it becomes available to the
        // next GetFromPool call.
        obj.gameObject.SetActive(false);
    }

    public List<GameObject> InitPool(GameObject _objPrefab, int _count, string _rootName)
    {
        GameObject rootObj = new GameObject(_rootName);
        // Each root is a child of this manager, so the pooled objects are destroyed along with it.
        rootObj.transform.parent = this.transform;
        return InitPool(_objPrefab, _count, rootObj);
    }
    public List<GameObject> InitPool(GameObject _objPrefab, int _count, GameObject _rootObj)
    {
        List<GameObject> targetPool = new List<GameObject>();
        // With the prefab itself inactive, each Instantiate produces an inactive copy, so OnEnable
        // on pooled components such as PoolObject does not fire while the pool is being built.
        _objPrefab.gameObject.SetActive(false);
        for (int i = 0; i < _count; i++)
        {
            GameObject g = Instantiate(_objPrefab, _rootObj.transform);
            g.gameObject.SetActive(false);
            targetPool.Add(g);
        }
        return targetPool;
    }
}
