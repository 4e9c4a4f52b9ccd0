using UnityEngine;

/// <summary>
/// An ore gravity rod: while a run is playing it pays spawnCount ore of its colour every 10 s,
/// faster by spawnSpeedAdditionalMultiplier. Its colour is the manager slot it fills.
/// </summary>
public class OreSpawner : MonoBehaviour
{
    public int spawnCount;
    public float spawnSpeedAdditionalMultiplier;
    OreDataSO.OreType oreType;
    float interval = 10f, timer;

    public void LoadData()
    {
        OreSpawnerManager m = OreSpawnerManager.instance;
        oreType = this == m.diamondOreSpawner ? OreDataSO.OreType.Diamond : this == m.yellowOreSpawner ? OreDataSO.OreType.Yellow
            : this == m.redOreSpawner ? OreDataSO.OreType.Red : this == m.greenOreSpwner ? OreDataSO.OreType.Green
            : this == m.purpleOreSpawner ? OreDataSO.OreType.Purple : OreDataSO.OreType.Pink;
        interval = 10f / Mathf.Max(0.1f, 1f + spawnSpeedAdditionalMultiplier);
        timer = 0f;
    }

    void FixedUpdate()
    {
        GameManager game = GameManager.instance;
        if (spawnCount <= 0 || !game || game.thisGamePlayingState != GameManager.GamePlayingState.Playing ||
            game.thisGameState == GameManager.GameState.Title) return;
        // Scaled time, so a paused game spawns nothing.
        timer += Time.deltaTime;
        if (timer < interval) return;
        timer -= interval;
        GetGoldEffect.NewGetGoldEffect(transform.position, spawnCount).thisOreType = oreType;
    }
}
