/*
 * Configures the six ore spawners at level start from saved upgrade values, enabling only those
 * whose count is above zero.
 */
using UnityEngine;

using DG.Tweening;

public class OreSpawnerManager : MonoBehaviour
{
    public static OreSpawnerManager instance;

    public OreSpawner diamondOreSpawner, yellowOreSpawner, redOreSpawner, greenOreSpwner, purpleOreSpawner, pinkOreSpawner;

    void Awake()
    {
        instance = this;
    }

    public void LevelStart()
    {
        SetOreSpawner(diamondOreSpawner, GameFileManager.instance.diamondAutoSpawner, GameFileManager.instance.diamondAutoSpawnerSpeed);

        SetOreSpawner(yellowOreSpawner, GameFileManager.instance.yellowOreAutoSpawner, GameFileManager.instance.yellowOreAutoSpawnerSpeed);
        SetOreSpawner(redOreSpawner, GameFileManager.instance.redOreAutoSpawner, GameFileManager.instance.redOreAutoSpawnerSpeed);
        SetOreSpawner(greenOreSpwner, GameFileManager.instance.greenOreAutoSpawner, GameFileManager.instance.greenOreAutoSpawnerSpeed);
        SetOreSpawner(purpleOreSpawner, GameFileManager.instance.purpleOreAutoSpawner, GameFileManager.instance.purpleOreAutoSpawnerSpeed);
        SetOreSpawner(pinkOreSpawner, GameFileManager.instance.pinkOreAutoSpawner, GameFileManager.instance.pinkOreAutoSpawnerSpeed);
    }

    public void SetOreSpawner(OreSpawner _spawner, float _count, float _speed)
    {
        // A count of zero or below disables the spawner and leaves its old settings untouched.
        if(_count <= 0)
        {
            _spawner.gameObject.SetActive(false);
            return;
        }

        _spawner.gameObject.SetActive(true);
        // The count is truncated toward zero, so 2.7 becomes 2.
        _spawner.spawnCount = (int)_count;
        // The global bonus scales each spawner's own speed. For example, 0.5 with a bonus of 0.2
        // becomes 0.6, which is stored as the spawner's multiplier.
        _speed *= (1 + GameFileManager.instance.allOreSpawnerAdditionalSpeedMultiplier);
        _spawner.spawnSpeedAdditionalMultiplier = _speed;
        // LoadData runs only after both count and multiplier are assigned.
        _spawner.LoadData();
    }
}
