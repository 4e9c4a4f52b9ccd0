/*
 * Runs each combat wave. LoadPlanetWaveData fills wavesData with one text block per wave, and
 * SpawnMonsters parses the current block into child SpawnMonsterLogic batches. The batches report
 * spawned monsters through MonsterSpawn and their own end through SpawnMonsterLogicSpawnOver.
 * MonsterDead removes killed monsters. Each of these, plus a quarter-second poll in Update, runs
 * CheckWaveOver, which ends the fight once no monster or batch is left. The query helpers search
 * the same live monsterList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonsterManager : MonoBehaviour
{
    public static MonsterManager instance;

    /// <summary>
    /// Live monsters registered by MonsterSpawn; destroyed or dead entries are pruned by
    /// ReconcileWaveState.
    /// </summary>
    public List<Monster> monsterList = new List<Monster>();
    public PlanetWavesDataSO currentplanetWaveDataSO;
    public List<string> wavesData;
    /// <summary>
    /// Batches still spawning for the current wave; SpawnMonsters replaces the list each wave.
    /// </summary>
    public List<SpawnMonsterLogic> spawnMonsterLogicList = new List<SpawnMonsterLogic>();

    /// <summary>
    /// True while any batch is pending; the wave cannot end while it is set.
    /// </summary>
    public bool spawning;

    float timer;
    float nextWaveCheck;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        // Polls with unscaled time, so the quarter-second interval does not stretch with the time
        // scale.
        if (Time.unscaledTime < nextWaveCheck) return;
        nextWaveCheck = Time.unscaledTime + 0.25f;
        CheckWaveOver();
    }

    public void SpawnMonsters()
    {
        if (wavesData == null || wavesData.Count == 0)
        {
            spawning = false;
            Debug.LogError("[WaveFlow] No wave data for planet " + GameManager.instance.currentPlanetIndex);
            return;
        }

        // For a non-endless planet with 5 waves, waveIndex 7 gives loopNum 1 and block 2, so every
        // count is doubled. Endless planets clamp to the last block instead and never scale
        // counts.
        int waveIdx = GameManager.instance.waveIndex;
        int loopNum = 0;
        if (GameManager.instance.currentPlanetDataSO.endlessLevel)
        {
            waveIdx = Mathf.Min(waveIdx, wavesData.Count - 1);
        }
        else
        {
            loopNum = waveIdx / wavesData.Count;
            waveIdx %= wavesData.Count;
        }

        // Each line is "name_level_count". Fields past the third are ignored. int.TryParse accepts
        // surrounding whitespace, so a trailing carriage return on the count still parses.
        string[] lineList = GetWaveData(waveIdx).Split("\n");
        float curSpawnDelay = 0.0f;
        spawning = true;
        spawnMonsterLogicList = new List<SpawnMonsterLogic>();

        foreach (string i in lineList)
        {
            string[] infos = i.Split("_");
            if (infos.Length < 3)
            {
                // Blank lines are skipped without an error; any other short row is logged.
                if (!string.IsNullOrWhiteSpace(i))
                    Debug.LogError("[WaveFlow] Invalid spawn row: " + i);
                continue;
            }

            string name = infos[0].Trim();
            if (!int.TryParse(infos[1], out int level)
                || !int.TryParse(infos[2], out int count)
                || level < 0
                || count < 0)
            {
                Debug.LogError("[WaveFlow] Invalid spawn row: " + i);
                continue;
            }

            if (count == 0)
                continue;

            // Scaling runs in this order: loop factor, the debug flag (times 100), then the planet
            // multiplier, rounded. For example, 3 × 2 × 0.4 = 2.4 becomes 2. The result can round
            // to 0, which is skipped below.
            int monsterCount = count * (loopNum + 1);
            if (DebugManager.instance.tenTimesMonster)
            {
                monsterCount *= 100;
            }
            monsterCount = Mathf.RoundToInt(monsterCount * GameManager.instance.monsterCountMultiplier);
            Monster monsterPrefab = Resources.Load<Monster>("Prefab/monster/" + name);
            if (!monsterPrefab)
            {
                Debug.LogError("[WaveFlow] Missing monster prefab: " + name);
                continue;
            }
            if (monsterCount <= 0)
                continue;

            GameObject spawnLogicObj = new GameObject("spawnMonsterLogic");
            // The batch is parented under this manager without keeping world position. Its owner
            // link is how it reports back through SpawnMonsterLogicSpawnOver.
            spawnLogicObj.transform.SetParent(transform, false);
            SpawnMonsterLogic spawnLogic = spawnLogicObj.AddComponent<SpawnMonsterLogic>();
            spawnLogic.owner = this;
            spawnLogic.monsterPrefab = monsterPrefab;
            spawnLogic.count = monsterCount;
            spawnLogic.level = level;
            spawnLogic.spawnDelay = curSpawnDelay;
            if (GameManager.instance.currentPlanetDataSO.endlessLevel)
            {
                // Only endless planets override the interval, from the next wave number and the
                // monster plus its split count. Other planets keep the component's own value.
                spawnLogic.spawnInterval = GameManager.instance.currentPlanetDataSO.GetEndlessSpawnInterval(GameManager.instance.waveIndex + 1, 1 + monsterPrefab.splitCount);
            }
            spawnMonsterLogicList.Add(spawnLogic);
            // Batches run back to back: the next one starts after this one's count × interval plus
            // one second. With a count of 10 and an interval of 0.5, the next delay moves 6
            // seconds later.
            curSpawnDelay += monsterCount * spawnLogic.spawnInterval + 1;
        }

        // If every row was skipped, spawning stays false, so the next check can end the wave at
        // once.
        spawning = spawnMonsterLogicList.Count > 0;
    }

    public void MonsterSpawn(Monster monster)
    {
        // Null and already-listed monsters are ignored, so the list holds no duplicates.
        if(monster && !monsterList.Contains(monster))
        {
            monsterList.Add(monster);
        }
    }

    public void MonsterDead(Monster monster)
    {
        if (monsterList.Contains(monster))
        {
            monsterList.Remove(monster);
        }
        
        // The kill stat is counted even when the monster was not in the list.
        if(SteamManagerFixed.instance)
        {
            SteamManagerFixed.instance.AddIntStat("killMonster", 1);
        }
        // Runs after removal, so the last kill can end the wave.
        CheckWaveOver();
    }

    public void SpawnMonsterLogicSpawnOver(SpawnMonsterLogic spawnMonsterLogic)
    {
        if (spawnMonsterLogicList.Contains(spawnMonsterLogic))
        {
            spawnMonsterLogicList.Remove(spawnMonsterLogic);
        }
        if (spawnMonsterLogicList.Count == 0)
        {
            spawning = false;
        }
        CheckWaveOver();
    }

    public void CheckWaveOver()
    {
        // Returns without acting while the training range is active, in any state other than
        // active fighting with play running, or before the first wave, so none of these ends a
        // fight.
        if (TrainingRange.IsActive) return;
        GameManager gm = GameManager.instance;
        if (!gm || gm.thisGameState != GameManager.GameState.Fighting
            || !gm.fightning || gm.thisGamePlayingState != GameManager.GamePlayingState.Playing
            || gm.waveIndex <= 0) return;
        if (ReconcileWaveState())
        {
            GameManager.instance.FightingOver();
        }
    }

    public bool ReconcileWaveState()
    {
        // Unity's overloaded null check also catches destroyed objects, so entries left by
        // destroyed monsters or batches are dropped here. This is also what keeps spawning
        // accurate if a batch is destroyed without calling back.
        monsterList.RemoveAll(monster => !monster || monster.dead);
        spawnMonsterLogicList.RemoveAll(batch => !batch);
        spawning = spawnMonsterLogicList.Count > 0;
        return monsterList.Count == 0 && !spawning;
    }

    // 获取距离最近的怪物
    public Monster GetCloestMonster(Vector3 pos)
    {
        if (monsterList.Count == 0)
            return null;

        // Squared distances to MonsterCenterPos are compared. On a tie the earlier entry wins, and
        // an empty list returns null.
        Monster closestMonster = monsterList[0];

        foreach (Monster i in monsterList)
        {
            if ((i.MonsterCenterPos() - pos).sqrMagnitude < (closestMonster.MonsterCenterPos() - pos).sqrMagnitude)
            {
                closestMonster = i;
            }
        }

        return closestMonster;
    }

    public Monster GetCloestFlyingMonster(Vector3 pos)
    {
        if (monsterList.Count == 0)
            return null;

        List<Monster> flyingMonsters = new List<Monster>();

        foreach(Monster i in monsterList)
        {
            if(i.thisMonsterType == Monster.MonsterType.Flying)
            {
                flyingMonsters.Add(i);
            }
        }
        if (flyingMonsters.Count == 0)
        {
            return null;
        }

        Monster closestMonster = flyingMonsters[0];

        foreach (Monster i in flyingMonsters)
        {
            // This search measures from transform.position rather than MonsterCenterPos.
            if ((i.transform.position - pos).sqrMagnitude < (closestMonster.transform.position - pos).sqrMagnitude)
            {
                closestMonster = i;
            }
        }

        return closestMonster;
    }

    // 获取距离最近的怪物
    public Monster GetCloestMonsterSubMonsters(Vector3 pos, List<Monster> monsters)
    {
        // Returns the monster nearest to the center point, leaving out those in the given list. It
        // returns null when no candidate remains.
        if (monsterList.Count == 0)
            return null;

        List<Monster> remainingMonsters = new List<Monster>();
        remainingMonsters.AddRange(monsterList);

        foreach(Monster i in monsters)
        {
            if (remainingMonsters.Contains(i))
            {
                remainingMonsters.Remove(i);
            }
        }
        if(remainingMonsters.Count == 0)
        {
            return null;
        }

        Monster closestMonster = remainingMonsters[0];

        foreach (Monster i in remainingMonsters)
        {
            if ((i.MonsterCenterPos() - pos).sqrMagnitude < (closestMonster.MonsterCenterPos() - pos).sqrMagnitude)
            {
                closestMonster = i;
            }
        }

        return closestMonster;
    }

    //范围内获取怪物
    public List<Monster> GetMonstersInCircle(Vector3 pos, float radius)
    {
        // Delegates to the spatial hash grid rather than physics.
        return MonsterHashGrid.instance.GetMonstersInCircle(pos, radius);
    }

    //范围内获取怪物
    public List<Monster> GetMonstersInBox(Vector3 pos, Vector2 size, float angle)
    {
        List<Monster> finalRet = new List<Monster>();

        // The angle is in degrees. A monster is collected once for each of its own GameObject's
        // colliders that overlaps the box.
        Collider2D[] cols = Physics2D.OverlapBoxAll(pos, size, angle);
        foreach (Collider2D i in cols)
        {
            if (i.gameObject.TryGetComponent<Monster>(out Monster monster))
            {
                finalRet.Add(monster);
            }
        }
        return finalRet;
    }

    public void LoadPlanetWaveData()
    {

        // Resets first, so an early return leaves an empty wave list and SpawnMonsters logs the
        // missing data.
        currentplanetWaveDataSO = null;
        wavesData = new List<string>();

        if (GameManager.instance.currentPlanetDataSO.endlessLevel)
        {
            currentplanetWaveDataSO = GameManager.instance.currentPlanetDataSO.currentPlanetWavesDataSO;
            if (currentplanetWaveDataSO)
            {
                // Copies the asset's list so changes here do not touch the asset.
                wavesData = new List<string>(currentplanetWaveDataSO.waveDatas);
            }
            return;
        }

        // Non-endless planets may have several wave sets under "PlanetWaves". One matching
        // planetIndex is picked at random each load. If none match, the planet's own set is used.
        PlanetWavesDataSO[] allPlanetWaveDataSO = Resources.LoadAll<PlanetWavesDataSO>("PlanetWaves");

        List<PlanetWavesDataSO> targetPlaners = new List<PlanetWavesDataSO>();
        foreach (PlanetWavesDataSO i in allPlanetWaveDataSO)
        {
            if (i.planetIndex == GameManager.instance.currentPlanetIndex)
            {
                targetPlaners.Add(i);
            }
        }

        if (targetPlaners.Count == 0)
        {
            currentplanetWaveDataSO = GameManager.instance.currentPlanetDataSO.currentPlanetWavesDataSO;
            if (currentplanetWaveDataSO)
            {
                wavesData = new List<string>(currentplanetWaveDataSO.waveDatas);
            }
            return;
        }
        else
        {
            // 随机选择一个波次
            currentplanetWaveDataSO = targetPlaners[UnityEngine.Random.Range(0, targetPlaners.Count)];
        }

        wavesData = new List<string>(currentplanetWaveDataSO.waveDatas);
    }

    private void FixedUpdate()
    {
    }

    public List<Monster> GetFlyingMonsters()
    {
        List<Monster> flyingMonsters = new List<Monster>();

        foreach (Monster i in monsterList)
        {
            if (i.thisMonsterType == Monster.MonsterType.Flying)
            {
                flyingMonsters.Add(i);
            }
        }

        return flyingMonsters;
    }

    public List<Monster> GetMonstersInRange()
    {
        List<Monster> monsters = new List<Monster>();

        foreach (Monster i in monsterList)
        {
            if (i.InRange())
            {
                monsters.Add(i);
            }
        }

        return monsters;
    }

    /// <summary>
    /// Both branches index directly, so the caller must pass an index within wavesData.
    /// SpawnMonsters does this with its clamp or modulo.
    /// </summary>
    public string GetWaveData(int _waveIndex)
    {
        if(GameManager.instance.currentPlanetDataSO.endlessLevel)
        {
            return wavesData[_waveIndex];
        }
        else
        {
            return wavesData[_waveIndex];
        }
    }
}
