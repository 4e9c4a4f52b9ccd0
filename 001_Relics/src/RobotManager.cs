/*
 * Keeps the mining robots under this object matched to a target count. The target is built from
 * save data, a debug setting, relic events and the planet multiplier. CheckRobots first recomputes
 * the target through LoadData, then trims surplus robots from the end of the list and instantiates
 * any shortfall from the disabled prefab. It then reloads every robot and staggers the timers of
 * walking robots. FightOver reconciles the count before telling the robots that the fight has
 * ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RobotManager : MonoBehaviour
{
    public static RobotManager instance;

    public List<MiningRobot> robotList = new List<MiningRobot>();

    public MiningRobot robotPrefab;

    public int goldRobotCount = 1;

    private void Awake()
    {
        instance = this;
    }

    IEnumerator Start()
    {
        // Hides the prefab object that serves as the Instantiate template; each clone is activated
        // explicitly after it is created.
        robotPrefab.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.2f);
    }

    public void CheckRobots()
    {
        CheckRobots(true);
    }

    public void CheckRobots(bool recordLoss)
    {
        LoadData();

        // Removes robots from the tail, so earlier entries stay. A destroyed entry is still
        // dropped from the list, but only a live robot has its slider removed, is reported to
        // RelicD3135.RecordRobotLost when recordLoss is true, and is destroyed.
        while (robotList.Count > Mathf.Max(0, goldRobotCount))
        {
            var robot = robotList[robotList.Count - 1];
            robotList.RemoveAt(robotList.Count - 1);
            if (robot)
            {
                if (robot.currentMiningRobotProgressSlider)
                {
                    robot.currentMiningRobotProgressSlider.RemoveSlider();
                }

                robot.gameObject.SetActive(false);
                if (recordLoss)
                {
                    RelicD3135.RecordRobotLost();
                }

                Destroy(robot.gameObject);
            }
        }

        // After trimming this is never negative. For example, a target of 3 with 1 robot spawns 2.
        // Pending sacrifices are cleared on every check.
        int _spawnCount = goldRobotCount - robotList.Count;
        if (TempDataManager.instance) TempDataManager.instance.robotSacrificesPending = 0;
        for (int i = 0; i < _spawnCount; i++)
        {
            MiningRobot robot = Instantiate(robotPrefab, transform);
            robot.gameObject.SetActive(true);
            robotList.Add(robot);
        }

        foreach (var robot in robotList)
        {
            robot.LoadData();
        }

        SetRobotOffset();
    }

    public void LoadData()
    {
        // Order matters: base count plus file bonus (each cast truncates), debug ×10,
        // CalculateRobotCount handlers, planet multiplier, CalculateFinalRobotCount handlers, and
        // finally sacrificed robots are subtracted with a floor of 0. For example, base 2 plus 1
        // extra, multiplier 2 and one sacrifice gives 3×2−1 = 5 if no handler changes the count.
        goldRobotCount = (int)DataManager.instance.miningGoldRobotCountValue;

        goldRobotCount += (int)GameFileManager.instance.miningRobotAdditionalCount;

        //debug
        if (DebugManager.instance.tenTimesMiningRobot)
        {
            goldRobotCount *= 10;
        }

        var context = Outpost4.Relics.RelicContext.Capture();
        context.robotCount = goldRobotCount;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.CalculateRobotCount, ref context);
        goldRobotCount = context.robotCount;


        int _minerRobotCountMultiplier = GameManager.instance.currentPlanetDataSO.minerRobotCountMultiplier;
        if (_minerRobotCountMultiplier > 1)
        {
            goldRobotCount *= _minerRobotCountMultiplier;
        }

        context.robotCount = goldRobotCount;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.CalculateFinalRobotCount, ref context);
        goldRobotCount = Mathf.Max(0, context.robotCount - (TempDataManager.instance ? TempDataManager.instance.sacrificedRobots : 0));
    }



    public void FightOver()
    {
        CheckRobots();

        foreach (var robot in robotList)
        {
            robot.FightingOver();
        }
    }

    public void FightBegin()
    {
        foreach (var robot in robotList)
        {
            robot.FightingBegin();
        }
    }

    private void SetRobotOffset()
    {
        for (int i = 0; i < robotList.Count; i++)
        {
            if (robotList[i].thisRobotState == MiningRobot.RobotState.walkingToMine)
            {
                // Walking robots get start timers of 0.5, 0.25, 0, −0.25 and so on by list index,
                // so their walks are staggered. Robots in any other state keep their timers.
                robotList[i].timer = 0.5f - 0.25f * i;
            }
        }
    }

}
