/*
 * Moves a mining robot along the x axis between TheBase and the gold mine in a four-state cycle.
 * The robot waits 0.5 s in base, walks to the mine, mines until a timer scaled by miningSpeed
 * reaches 1, then walks back and delivers ore. LoadData builds speeds and yield by stacking
 * DataManager values, a relic event, GameFileManager bonuses, the game's mining multiplier, level
 * multipliers and an optional MiningMuleAgent. RelicContext events are raised by ref at several
 * points, and their fields are read back, so handlers can change speeds, ore amounts and combat
 * permission. Ore is delivered only after a completed mining cycle.
 */
using UnityEngine;

public class MiningRobot : MonoBehaviour
{
    public enum RobotState
    {
        stayInBase,
        walkingToMine,
        mining,
        walkingBackToBase,
    }

    public RobotState thisRobotState;
    /// <summary>
    /// Shared by the in-base wait and the mining progress; each state change resets it to 0.
    /// </summary>
    public float timer;
    public float movingSpeed;
    public float miningSpeed;
    public float miningValue;
    public GameObject robotRoot;
    /// <summary>
    /// Set only when mining completes. A robot sent home by a threat arrives with this false and
    /// delivers nothing.
    /// </summary>
    public bool gotMine;

    //roots
    public GameObject pedalBotEffect;

    //data
    public bool fastBackToBaseWhenFightning = false;
    /// <summary>
    /// Created in MiningBegin; removed when mining completes or when a monster forces a retreat.
    /// </summary>
    public MiningRobotProgressSlider currentMiningRobotProgressSlider;
    public int treasureSeekerTime = 0;

    private void Start()
    {
        LoadData();
    }

    private void FixedUpdate()
    {
        if (GameManager.instance.thisGamePlayingState != GameManager.GamePlayingState.Playing)
        {
            return;
        }

        //check monster
        fastBackToBaseWhenFightning = true;
        // Retreating is the default each step, and the CalculateRobotPermissions event can turn it
        // off through allowCombatMining.
        Outpost4.Relics.RelicContext permissionContext = Outpost4.Relics.RelicContext.Capture();
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.CalculateRobotPermissions, ref permissionContext);
        fastBackToBaseWhenFightning = !permissionContext.allowCombatMining;
        // When combat mining is allowed, a robot heading out or mining still flees from any
        // monster within radius 1 during Fighting. It reports RobotThreatEncountered at its
        // position, removes its slider and heads home without ore.
        if (!fastBackToBaseWhenFightning && GameManager.instance.thisGameState == GameManager.GameState.Fighting)
        {
            if (thisRobotState == RobotState.walkingToMine || thisRobotState == RobotState.mining)
            {
                if (MonsterManager.instance.GetMonstersInCircle(transform.position, 1).Count > 0)
                {
                    Outpost4.Relics.RelicContext threatContext = Outpost4.Relics.RelicContext.Capture();
                    threatContext.hitPosition = transform.position;
                    Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.RobotThreatEncountered, ref threatContext);
                    if (currentMiningRobotProgressSlider)
                    {
                        currentMiningRobotProgressSlider.RemoveSlider();
                    }
                    TurnToBase();
                    return;
                }
            }
        }

        switch (thisRobotState)
        {
            case RobotState.stayInBase:
                // The pedal effect is hidden in base and while mining; WalkingToPos shows it
                // again.
                pedalBotEffect.gameObject.SetActive(false);

                // Without combat permission, robots stay in base through Fighting with the wait
                // timer frozen.
                if (fastBackToBaseWhenFightning && GameManager.instance.thisGameState == GameManager.GameState.Fighting)
                {
                    return;
                }

                timer += Time.deltaTime;
                if (timer > 0.5f)
                {
                    thisRobotState = RobotState.walkingToMine;
                    timer = 0;
                }
                break;

            case RobotState.walkingToMine:
                {
                    // Without combat permission, Fighting switches the robot to walking back.
                    if (fastBackToBaseWhenFightning && GameManager.instance.thisGameState == GameManager.GameState.Fighting)
                    {
                        thisRobotState = RobotState.walkingBackToBase;
                        timer = 0;
                    }

                    WalkingToPos(Mine.goldMine.transform.position);

                    // Only x distance is checked because movement is purely horizontal; arrival
                    // within 0.3 starts mining.
                    float dis = Mathf.Abs(transform.position.x - Mine.goldMine.transform.position.x);
                    if (dis < 0.3f)
                    {
                        thisRobotState = RobotState.mining;
                        timer = 0;
                        MiningBegin();
                    }
                }
                break;

            case RobotState.mining:
                {
                    // Example: if miningSpeed is 0.5 and MiningMultiplier returns 1, mining takes
                    // 2 s; on an endless level it takes 1 s.
                    float minigSpeedMultiplier = miningSpeed * RelicD3135.MiningMultiplier();
                    if (GameManager.instance.currentPlanetDataSO.endlessLevel)
                    {
                        minigSpeedMultiplier *= 2;
                    }
                    timer += Time.deltaTime * minigSpeedMultiplier;
                    // gotMine is set before MiningOver, so the return trip delivers ore.
                    if (timer > 1)
                    {
                        thisRobotState = RobotState.walkingBackToBase;
                        gotMine = true;
                        MiningOver();
                    }

                    pedalBotEffect.gameObject.SetActive(false);
                }
                break;

            case RobotState.walkingBackToBase:
                {
                    WalkingToPos(TheBase.instance.transform.position);

                    // Arrival at the base uses a tighter 0.2 threshold than arrival at the mine.
                    float dis = Mathf.Abs(transform.position.x - TheBase.instance.transform.position.x);
                    if (dis < 0.2f)
                    {
                        thisRobotState = RobotState.stayInBase;
                        timer = 0;
                        BackToBase();
                    }
                }
                break;

            default:
                break;
        }
    }

    private void WalkingToPos(Vector3 pos)
    {
        float finalMoveSpeed = movingSpeed;
        // Handlers of CalculateRobotMoveSpeed can rewrite the speed; robotOutbound is true only on
        // the way to the mine.
        Outpost4.Relics.RelicContext speedContext = Outpost4.Relics.RelicContext.Capture();
        speedContext.moveSpeed = finalMoveSpeed;
        speedContext.robotOutbound = thisRobotState == RobotState.walkingToMine;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.CalculateRobotMoveSpeed, ref speedContext);
        finalMoveSpeed = speedContext.moveSpeed;
        float distance = Mathf.Abs(transform.position.x - pos.x);
        if (GameManager.instance.currentPlanetDataSO.endlessLevel)
        {
            finalMoveSpeed *= 2;
        }

        float step = Time.deltaTime * finalMoveSpeed;
        // Clamping the step to the remaining x distance prevents overshoot. For example, speed 2
        // at deltaTime 0.02 gives 0.04, which is cut to 0.01 if only 0.01 remains.
        step = Mathf.Clamp(step, 0, distance);

        if (pos.x > transform.position.x)
        {
            transform.position += new Vector3(1, 0, 0) * step;
            // Faces right with no rotation and turns 180 degrees about y when walking left.
            robotRoot.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
        else
        {
            transform.position += new Vector3(-1, 0, 0) * step;
            robotRoot.transform.rotation = Quaternion.Euler(0, 180, 0);
        }

        // The effect appears only while walking and only if pedalBot is above 0.
        if (RelicManager.instance.pedalBot > 0)
        {
            pedalBotEffect.gameObject.SetActive(true);
        }
    }

    private void TurnToBase()
    {
        thisRobotState = RobotState.walkingBackToBase;
        timer = 0;
    }

    private void BackToBase()
    {
        if (gotMine == false)
        {
            return;
        }

        gotMine = false;

        // The cast truncates, so a miningValue of 3.7 yields 3.
        int getValue = (int)miningValue;

        // The amount passes through CalculateRobotOre and then RobotReturned, and each may change
        // it; the final value is used for the effects and the thresholds below.
        Outpost4.Relics.RelicContext oreContext = Outpost4.Relics.RelicContext.Capture();
        oreContext.oreAmount = getValue;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.CalculateRobotOre, ref oreContext);
        getValue = oreContext.oreAmount;

        Outpost4.Relics.RelicContext returnContext = Outpost4.Relics.RelicContext.Capture();
        returnContext.oreAmount = getValue;
        returnContext.hitPosition = transform.position;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.RobotReturned, ref returnContext);
        getValue = returnContext.oreAmount;
        GetGoldEffect get = GetGoldEffect.NewGetGoldEffect(transform.position, getValue);
        get.fromMining = true;

        float otherOreChance = collectOtherOreChance;
        // Example: with chance 0.2 and percent 0.2, a delivery of 12 has a one-in-five chance of
        // an extra drop of ceil(2.4) = 3 of a random ore type from the planet data.
        if (UnityEngine.Random.value < otherOreChance)
        {
            GetGoldEffect get2 = GetGoldEffect.NewGetGoldEffect(transform.position + new Vector3(0, 0.2f, 0), Mathf.CeilToInt(getValue * collectOtherOrePercent));
            get2.fromMining = true;
            get2.thisOreType = GameManager.instance.currentPlanetDataSO.GetRandomDropOreType();
        }

        Outpost4.Relics.RelicContext deliveredContext = Outpost4.Relics.RelicContext.Capture();
        deliveredContext.oreAmount = getValue;
        // RobotOreDelivered only reports the amount; nothing is read back.
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.RobotOreDelivered, ref deliveredContext);

        TempDataManager.instance.RobotMine();

        // The threshold of 10 applies to the amount after relic changes.
        if (getValue >= 10)
        {
            TempDataManager.instance.MineBiggerThanTen();
            BuffsPanel.instance.CheckBuffs();
        }
    }

    /// <summary>
    /// Defaults that LoadData replaces with GameFileManager values.
    /// </summary>
    private float collectOtherOreChance = 0.2f;
    private float collectOtherOrePercent = 0.2f;

    //////////// Data
    public void LoadData()
    {
        // Multipliers stack in order. For example, a move speed of 1 with a file bonus of 0.1 and
        // a first-wave bonus of 0.5 becomes 1 × 1.1 × 1.5 = 1.65 before the game and level
        // multipliers.
        movingSpeed = DataManager.instance.miningWalkingSpeedValue;
        miningSpeed = DataManager.instance.miningMiningSpeedValue;
        miningValue = DataManager.instance.miningMiningValueValue;

        Outpost4.Relics.RelicContext statsContext = Outpost4.Relics.RelicContext.Capture();
        statsContext.moveSpeed = movingSpeed;
        // Only moveSpeed goes through CalculateRobotStats, before the file bonuses scale it.
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.CalculateRobotStats, ref statsContext);
        movingSpeed = statsContext.moveSpeed;

        float fileMoving = 1 + GameFileManager.instance.miningRobotAdditionalMoveSpeed;
        float fileMining = 1 + GameFileManager.instance.miningRobotAdditionalMiningSpeed;
        movingSpeed *= fileMoving;
        miningSpeed *= fileMining;
        // The first-wave bonus depends on waveIndex at the time LoadData runs, which Start does
        // once.
        if (GameManager.instance.waveIndex == 0)
        {
            float firstWaveMultiplier = 1 + GameFileManager.instance.miningRobotSpeedUpInFirstWave;
            movingSpeed *= firstWaveMultiplier;
            miningSpeed *= firstWaveMultiplier;
        }
        collectOtherOreChance = GameFileManager.instance.miningRobotCollectOtherOreChance;
        collectOtherOrePercent = GameFileManager.instance.miningRobotCollectOtherOrePercent;
        movingSpeed *= GameManager.instance.miningSpeedMultiplier;
        miningSpeed *= GameManager.instance.miningSpeedMultiplier;

        LevelDataSO levelDataSO = GameManager.instance.currentPlanetDataSO;

        // Level multipliers apply only when above 1, so a level can raise these values but never
        // lower them.
        if (levelDataSO.miningRobotMoveSpeedMultiplier > 1)
        {
            movingSpeed *= levelDataSO.miningRobotMoveSpeedMultiplier;
        }

        if (levelDataSO.miningRobotMiningSpeedMultiplier > 1)
        {
            miningSpeed *= levelDataSO.miningRobotMiningSpeedMultiplier;
        }

        if (levelDataSO.goldOreCountMultiplier > 1)
        {
            miningValue *= levelDataSO.goldOreCountMultiplier;
        }

        // A MiningMuleAgent on the same object scales the yield last.
        Outpost4.Relics.MiningMuleAgent muleAgent = GetComponent<Outpost4.Relics.MiningMuleAgent>();
        if (muleAgent != null)
        {
            miningValue *= muleAgent.YieldMultiplier;
        }
    }

    public void MiningBegin()
    {
        currentMiningRobotProgressSlider = MiningRobotProgressSlider.NewMiningRobotProgressSlider();
        // Links the slider back to this robot so the slider can follow its progress.
        currentMiningRobotProgressSlider.currentMiningRobot = this;
    }

    public void MiningOver()
    {
        Outpost4.Relics.RelicContext completedContext = Outpost4.Relics.RelicContext.Capture();
        // Reports completion with this robot's instance id and position, then lets GameManager
        // check for events.
        completedContext.targetId = GetInstanceID();
        completedContext.hitPosition = transform.position;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.RobotMiningCompleted, ref completedContext);
        GameManager.instance.CheckEvent();


        if (currentMiningRobotProgressSlider)
        {
            currentMiningRobotProgressSlider.RemoveSlider();
        }
    }

    public void FightingBegin()
    {
        // treasureSeekerTime is reset to 0 at both the start and the end of a fight.
        treasureSeekerTime = 0;
    }

    public void FightingOver()
    {
        treasureSeekerTime = 0;
    }
}
