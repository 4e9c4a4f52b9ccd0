using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CommanderLevelManager : MonoBehaviour
{
    public static CommanderLevelManager instance;

    /// <summary>
    /// One reward runs through the whole sequence: the bottle flies across, the orbit fills,
    /// an overflow closes the card before the level-up notice, and the commander level
    /// finally changes behind the covered panel. The switch follows what was earned, never
    /// the panel's clock.
    ///
    /// Deliveries form a queue so back-to-back rewards run one after the other instead of
    /// interleaving and stealing the level-up beats from each other.
    /// </summary>
    sealed class Delivery
    {
        public bool arrived;
        public int points = 1;
    }

    readonly Queue<Delivery> deliveries = new Queue<Delivery>();

    /// <summary>
    /// Points banked in the save but not yet on the visible bar: they arrive only as their
    /// readout is absorbed, so an interrupted sequence keeps them and the next load replays them
    /// from the emptied bar.
    /// </summary>
    int pendingExperience;

    Coroutine deliveryRoutine;

    public bool DeliveringExperience => deliveryRoutine != null || deliveries.Count > 0;

    public List<RelicDataSO> unlockRelicDataSOList = new List<RelicDataSO>();

    public int commanderLevel;
    public int commanderExperiencePoint;

    public int levelUpNeedExperiencePointTotal;

    /// <summary>
    /// An endless settlement earns a number rather than a travelling bottle, so it lands on
    /// the same queue and the same one-at-a-time discipline as everything else.
    /// </summary>
    public void AddSettlementExperience(int points)
    {
        if (points <= 0)
        {
            return;
        }

        deliveries.Enqueue(new Delivery { arrived = true, points = points });
        // Banked in the save right away so a quit mid-animation loses nothing; LoadData replays
        // the excess.
        pendingExperience += points;
        SaveExperience();

        if (deliveryRoutine == null)
        {
            deliveryRoutine = StartCoroutine(DeliverExperience());
        }
    }

    public void AddExperiencePointFrom(Transform source)
    {
        Canvas sourceCanvas = source.GetComponentInParent<Canvas>();
        Vector2 screen = RectTransformUtility.WorldToScreenPoint(
            sourceCanvas && sourceCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? sourceCanvas.worldCamera : null,
            source.position);

        Delivery delivery = new Delivery();
        deliveries.Enqueue(delivery);
        pendingExperience += 1;
        SaveExperience();
        StartCoroutine(FlyDelivery(delivery, screen));

        if (deliveryRoutine == null)
        {
            deliveryRoutine = StartCoroutine(DeliverExperience());
        }
    }

    IEnumerator FlyDelivery(Delivery delivery, Vector2 screen)
    {
        try
        {
            yield return LabExperienceFlight.Fly(screen);
        }
        finally
        {
            // Whatever happened on the way, this delivery is over and its experience awaits absorption.
            delivery.arrived = true;
        }
    }

    IEnumerator DeliverExperience()
    {
        // Wait one frame before handling the first delivery
        yield return null;

        while (deliveries.Count > 0)
        {
            Delivery delivery = deliveries.Peek();

            while (delivery.points > 0)
            {
                // Also waits while a level-up reward panel is open, so the next level-up never
                // stacks on it.
                while (!delivery.arrived || CommanderLevelUpRewardPanel.instance)
                {
                    yield return null;
                }

                // At most the points left to the next level, at least 1. Example: need 7, have 5,
                // delivery 4 gives 2 now and 2 on the next pass.
                int amount = Mathf.Min(delivery.points, Mathf.Max(1, levelUpNeedExperiencePointTotal - commanderExperiencePoint));
                CommanderLevelPanel panel = CommanderLevelPanel.instance;

                if (panel && panel.isActiveAndEnabled)
                {
                    yield return panel.AbsorbExperience(commanderExperiencePoint + amount, levelUpNeedExperiencePointTotal);
                }

                // Tested before AddExperiencePoint changes the level, so the notice shows the
                // level about to be reached.
                if (commanderExperiencePoint + amount >= levelUpNeedExperiencePointTotal)
                {
                    yield return LabExperienceFlight.LevelUpNotice(commanderLevel + 1);
                }

                // The pending bank drops before AddExperiencePoint saves, keeping the saved total
                // unchanged across the move.
                pendingExperience -= amount;
                delivery.points -= amount;
                AddExperiencePoint(amount);
            }

            deliveries.Dequeue();
        }

        deliveryRoutine = null;
    }

    void SaveExperience()
    {
        GameFileManager.instance.currentGameFile.commanderLevel = commanderLevel;
        GameFileManager.instance.currentGameFile.commanderExperiencePoint = commanderExperiencePoint + pendingExperience;
        GameFileManager.instance.SaveGameFile();
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        LoadData();
    }

    /// <summary>
    /// A saved bank past a level boundary replays its level-ups through the full delivery
    /// sequence instead of jumping the level.
    /// </summary>
    public void LoadData()
    {
        commanderLevel = GameFileManager.instance.currentGameFile.commanderLevel;
        commanderExperiencePoint = GameFileManager.instance.currentGameFile.commanderExperiencePoint;

        GetLevelUpNeedPoint();

        // The whole saved total is replayed from an empty bar through the queue, so every level-up
        // plays its notice and reward in turn.
        if (commanderExperiencePoint >= levelUpNeedExperiencePointTotal && deliveryRoutine == null)
        {
            pendingExperience = commanderExperiencePoint;
            commanderExperiencePoint = 0;
            deliveries.Enqueue(new Delivery { arrived = true, points = pendingExperience });
            deliveryRoutine = StartCoroutine(DeliverExperience());
        }

        if (CommanderLevelPanel.instance)
        {
            CommanderLevelPanel.instance.ShowPanel();
        }
    }

    /// <summary>
    /// Applied as the queued deliveries land.
    /// </summary>
    public void AddExperiencePoint(int _addValue)
    {
        commanderExperiencePoint += _addValue;

        if (commanderExperiencePoint >= levelUpNeedExperiencePointTotal)
        {
            // One level per call is enough because deliveries never add more than the remaining
            // need.
            commanderExperiencePoint -= levelUpNeedExperiencePointTotal;
            LevelUp();
            GetLevelUpNeedPoint();
        }

        SaveExperience();

        if (CommanderLevelPanel.instance)
        {
            CommanderLevelPanel.instance.ShowPanel();
        }
    }

    void GetLevelUpNeedPoint()
    {
        // Level 0 needs round(5) + 1 = 6; level 10 needs round(12.97 + 10) + 1 = 24.
        levelUpNeedExperiencePointTotal = Mathf.RoundToInt(5f * Mathf.Pow(1.1f, commanderLevel) + commanderLevel) + 1;
    }

    public void LevelUp()
    {
        commanderLevel += 1;

        unlockRelicDataSOList = new List<RelicDataSO>();
        RelicDataSO[] relicDatas = RelicManager.instance.GetRelicDataSOs().ToArray();
        int unlockRelicCount = 4;

        if (DebugManager.instance.upgradeTenTimesUnlockRelicCount)
        {
            unlockRelicCount *= 10;
        }

        // Relics are unlocked in fixed blocks by level: level 2 with a block of 4 unlocks indices
        // 8–11. Indices past the list are skipped.
        int index = commanderLevel * unlockRelicCount;
        for (int i = index; i < index + unlockRelicCount; i++)
        {
            if (i < relicDatas.Length)
            {
                unlockRelicDataSOList.Add(relicDatas[i]);
                GameFileManager.instance.UnlockedRelic(relicDatas[i]);
            }
        }

        RelicManager.instance.ReloadData();
        CommanderLevelUpRewardPanel.NewCommanderLevelUpRewardPanel();

        //播放解锁音效
        AudioManager.instance.PlayClip("unlock");

        SteamManagerFixed.instance.ReachInitStat("reachCommanderLevel", commanderLevel);
    }
}
