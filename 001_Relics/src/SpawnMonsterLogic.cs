/*
 * Spawns a batch of monsters from one prefab as a coroutine. After spawnDelay it runs count waves
 * spaced spawnInterval apart, parenting each monster under the owning MonsterManager and handing
 * it over. Completion is reported to the owner once, whether the routine ends, exits early,
 * throws, is disabled or is destroyed. The object then destroys itself.
 */
using System.Collections;
using UnityEngine;

public class SpawnMonsterLogic : MonoBehaviour
{
    public MonsterManager owner;

    bool completed;
    IEnumerator Start()
    {
        if (!owner)
        {
            owner = MonsterManager.instance;
        }

        try
        {
            spawning = true;
            if (!monsterPrefab || count <= 0)
            {
                yield break;
            }
            yield return new WaitForSeconds(spawnDelay);
            int spawnCountInSameTime = 1;
            if (GameManager.instance.currentPlanetDataSO.monsterCountMultiplier > 1)
            {
                // A planet multiplier above 1 scales monsters per wave: 1.6 gives 2, and 2.5 gives
                // 2 because RoundToInt rounds halves to even.
                spawnCountInSameTime = Mathf.RoundToInt(spawnCountInSameTime * GameManager.instance.currentPlanetDataSO.monsterCountMultiplier);
            }

            // The total is count times the per-wave number, e.g. 5 waves of 2 give 10.
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < spawnCountInSameTime; j++)
                {
                    SpawnOne();
                }

                yield return new WaitForSeconds(spawnInterval);
            }
        }
        finally
        {
            // The finally block covers a normal end, the early exit and exceptions; a coroutine
            // stopped from outside is covered by OnDisable.
            Complete();
            if (this)
            {
                Destroy(gameObject, 1f);
            }
        }
    }

    private void Complete()
    {
        // Complete can be reached from the coroutine, OnDisable and OnDestroy; the flag makes the
        // owner hear only once.
        if (completed)
        {
            return;
        }

        completed = true;
        spawning = false;

        if (owner)
        {
            owner.SpawnMonsterLogicSpawnOver(this);
        }
    }

    void SpawnOne()
    {
        Monster monster = null;

        try
        {
            monster = Instantiate(monsterPrefab, owner.transform);
            monster.monsterPrefab = monsterPrefab;
            monster.SetMonsterLevel(level);
            monster.GetBeginPos();
            owner.MonsterSpawn(monster);
        }
        catch
        {
            // A monster that failed setup is hidden and destroyed, and rethrowing ends the batch
            // through the finally block.
            if (monster)
            {
                monster.gameObject.SetActive(false);
                Destroy(monster.gameObject);
            }

            throw;
        }
    }

    private void OnDisable()
    {
        // Stopping the coroutine before Complete keeps later waves from spawning once the owner
        // has been told the batch is over.
        StopAllCoroutines();
        Complete();
    }

    private void OnDestroy()
    {
        Complete();
    }




    public Monster monsterPrefab;

    public int count;

    public int level;


    public bool spawning;
    public float spawnInterval = 0.35f;


    public float spawnDelay;





}
