/*
 * Keeps the player's owned relics as counts in relicWithCountList and rebuilds the modular runtime
 * from that list after every change. It also copies each relic's value into the public float field
 * of the same name by reflection. Relic events from GameEvents pass through ProcessRelicEvent,
 * which updates the god trial, recycle bin, clone sheep, copy joker and blueprint state before the
 * runtime handles the event. Relics are gained through AddRelicDataSO and lost through
 * RemoveOwnedRelic. Exchange-style relics build an ExchangePlan, fill its rewards by random draws
 * or a capacity matching, and apply it by removing first and then adding. Revivals, dream rewards
 * and hatched eggs that come up during a frame are granted in LateUpdate, and only while a game is
 * in the Playing state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Outpost4.Relics;

public class RelicManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; other systems reach the manager through this static reference.
    /// </summary>
    public static RelicManager instance;

    /// <summary>
    /// Every public float field is overwritten by the reflection loops in ProcessRelicEvent,
    /// AddRelicDataSO and RefreshOwnedRelics with GetRelicValue of the field's own name, so a new
    /// field here must match a RelicDataSO relicName exactly.
    /// </summary>
    public float goldenBullet;
    public float pedalBot;
    public float springCoil;
    public float motherBoard;
    public float cowardsBadge;
    public float overclockSlot;
    public float bossProtocal;
    public float delayMachine;
    public float doomBond;
    public float ironBlock;
    public float goldenEye;
    public float savingsJar;
    public float gunpowder;
    public float steelPlate;
    public float energyCondenser;
    public float goldenCasing;
    public float bouncyRounds;
    public float explosiveRounds;
    public float discountCoupon;
    public float giftBag;
    public float wrench;
    public float goldenDagger;
    public float collector;
    public float corpseExplosion;
    public float shellSpikes;
    public float antiAirNet;
    public float tipJar;
    public float shockwave;
    public float machineLearning;
    public float lubricant;
    public float overload;
    public float catalyst;
    public float radiation;
    public float energyFocus;
    public float sharpeningStone;
    public float crossPickaxe;
    public float battery;
    public float shieldGenerator;
    public float luckyStar;
    public float unstableElement;
    public float backupPower;
    public float goldenGear;
    public float crystalCollector;
    public float energyRing;
    public float highVoltageLightning;
    public float sandbags;
    public float titaniumAlloy;
    public float solarPanel;
    public float refinery;
    public float preheat;
    public float lightTreads;
    public float scrapMetal;
    public float electricShield;
    public float cola;
    public float trader;
    public float timeRing;
    public float cursedGold;
    public float vengeance;
    public float bulletStorm;
    public float fracture;
    public float detonator;
    public float circuit;
    public float alloyPickaxe;
    public float goldVault;
    public float riflingPolish;
    public float emergencyReload;
    public float insurance;
    public float redEnvelope;
    public float goldenSandpaper;
    public float adhesive;
    public float dumbbell;
    public float bargaining;
    public float barbedWire;
    public float warCompensation;
    public float doubleStrike;
    public float headshot;
    public float hatred;
    public float mineralResidue;
    public float convergentPaths;
    public float internRepair;
    public float luckyFind;
    public float goldenTicket;
    public float goldenEgg;
    public float goldenWhistle;
    public float ironNail;
    public float steelBead;
    public float treasureSeeker;
    public float venomFang;
    public float vein;
    public float medal;
    public float materialRecycle;
    public float replicator;
    public float flour;
    public float bouncyMaterial;
    public float screwdriver;
    public float goldenWrap;
    public float miningUnderFire;
    public float soilPile;
    public float unyielding;
    public float healthAssessment;
    public float scar;
    public float handyRepair;
    public float goldTooth;
    public float scrapeItAll;
    public float fanta;

    /// <summary>
    /// Delegates to the runtime, so the number reflects the last Rebuild rather than the list
    /// directly.
    /// </summary>
    public int OwnedRelicTypes => modularRuntime.OwnedRelicTypes;

    /// <summary>
    /// Holds one RelicInstance per owned relic, plus the copy joker's copy and the blueprint's
    /// copy; rebuilt from relicWithCountList by RebuildModularRelics.
    /// </summary>
    private readonly RelicRuntime modularRuntime = new RelicRuntime();
    /// <summary>
    /// Written in this class by RemoveOwnedRelic and UseCloneSheep, which set or remove the entry
    /// to match the list count.
    /// </summary>
    public Dictionary<RelicDataSO, int> relicDataSOGotList = new Dictionary<RelicDataSO, int>();
    /// <summary>
    /// Authoritative ownership record: GetRelicCount reads the first entry whose asset name
    /// matches, and the runtime is rebuilt from this list.
    /// </summary>
    public List<RelicWithCount> relicWithCountList = new List<RelicWithCount>();
    /// <summary>
    /// After Start or ReloadData this is the same list object as the save file's, so entries added
    /// here are added to the game file too.
    /// </summary>
    public List<RelicLevelData> relicLevelDataList = new List<RelicLevelData>();
    /// <summary>
    /// Filled by QueueRevival during removals and drained in LateUpdate, so a lost relic is
    /// re-added after the current removal finishes rather than inside it.
    /// </summary>
    private readonly List<RelicDataSO> pendingRevival = new List<RelicDataSO>();

    public RelicInstance GetModularRelic(RelicDataSO data) => modularRuntime.GetInstance(data);
    public RelicInstance GetModularRelic(string name) => modularRuntime.GetInstance(name);

    public void ResetModularRelics()
    {
        // Queued revivals are dropped first so nothing lost before the reset comes back
        // afterwards.
        pendingRevival.Clear();
        modularRuntime.Clear();
        RebuildModularRelics();
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps a disable/enable cycle from
    /// registering the handler twice.
    /// </summary>
    void OnEnable() { GameEvents.OnRelicEvent += ProcessRelicEvent; RebuildModularRelics(); }
    void OnDisable() => GameEvents.OnRelicEvent -= ProcessRelicEvent;
    public RelicInstance CopiedRelic => modularRuntime.Copy;
    public RelicInstance BlueprintRelic => modularRuntime.BlueprintCopy;
    /// <summary>
    /// Looks up the owned instance first, then the blueprint copy, then the copy joker copy,
    /// matching by relicName; returns null if none holds the key.
    /// </summary>
    public RelicInstance GetEffectRelic(string key)
    {
        var relic = GetModularRelic(key);
        if (relic == null) relic = BlueprintRelic?.Data.relicName == key ? BlueprintRelic : CopiedRelic?.Data.relicName == key ? CopiedRelic : null;
        return relic;
    }
    public bool IsCurrentCopy(RelicInstance relic) => modularRuntime.Copy == relic || modularRuntime.BlueprintCopy == relic;
    /// <summary>
    /// Owned count plus one for each copy currently set to this relic; for example, owning 2 "x"
    /// while the copy joker copies "x" gives 3.
    /// </summary>
    public int EffectCopies(string key) => GetRelicCount(key) + (modularRuntime.Copy != null && modularRuntime.Copy.Data.relicName == key ? 1 : 0) +
        (BlueprintRelic != null && BlueprintRelic.Data.relicName == key ? 1 : 0);
    public string CurrentCopiedRelicName => modularRuntime.Copy == null ? null : modularRuntime.Copy.Data.relicName;
    /// <summary>
    /// Sums TotalValue of the owned instance and of each copy set to this key, so the effect stacks
    /// when a relic is both owned and copied.
    /// </summary>
    public float EffectValue(string key) => (GetModularRelic(key)?.TotalValue ?? 0f) +
        ((CopiedRelic?.Data.relicName == key) ? CopiedRelic.TotalValue : 0f) + ((BlueprintRelic?.Data.relicName == key) ? BlueprintRelic.TotalValue : 0f);

    /// <summary>
    /// ProcessD2125 runs first so the god trial and recycle bin multipliers are already in the
    /// context when the runtime processes the same event last.
    /// </summary>
    void ProcessRelicEvent(RelicEventType type, ref RelicContext context)
    {
        ProcessD2125(type, ref context);
        UpdateSheepLifetime(type, context.waveIndex);
        if (type == RelicEventType.WaveStarted)
        {
            // A blueprint that targets copyJoker picks a new joker once per wave;
            // blueprintJokerWave stops a repeated WaveStarted for the same wave from picking
            // again.
            RelicInstance blueprint = GetModularRelic("blueprint");
            if (blueprint != null && blueprint.GetCounter("blueprintTarget:copyJoker") == 1 && blueprint.GetCounter("blueprintJokerWave") != context.waveIndex)
            {
                blueprint.SetCounter("blueprintJokerWave", context.waveIndex);
                ChooseBlueprintJoker(blueprint, true);
                RefreshOwnedRelics();
                modularRuntime.ActivateCopy(BlueprintRelic, ref context);
            }
            // The copy joker picks a random owned relic, other than itself and blueprint, once per
            // wave; with no candidates the copy becomes null.
            RelicInstance source = GetModularRelic("copyJoker");
            if (source != null && source.GetCounter("copiedWave") != context.waveIndex)
            {
                source.SetCounter("copiedWave", context.waveIndex);
                List<RelicDataSO> options = new List<RelicDataSO>();
                // Only entries with a positive count qualify, so relics at zero are never copied.
                foreach (var entry in relicWithCountList) if (entry != null && entry.relicDataSO && entry.relicDataSOCount > 0 && entry.relicDataSO.relicName != "copyJoker" && entry.relicDataSO.relicName != "blueprint") options.Add(entry.relicDataSO);
                modularRuntime.SetCopy(options.Count == 0 ? null : options[Random.Range(0, options.Count)]);
                // Rebuild after SetCopy so the runtime creates the copy instance before
                // ActivateCopy runs.
                RebuildModularRelics();
                modularRuntime.ActivateCopy(ref context);
                if (modularRuntime.Copy != null) RelicDisplayPanel.NotifyTriggered(source);
                // Float fields are refreshed here because GetRelicValue includes the copy's
                // TotalValue, which just changed.
                foreach (var f in GetType().GetFields())
                    if (f.FieldType == typeof(float)) f.SetValue(this, GetRelicValue(f.Name));
                WeaponManager.instance?.CheckWeapons(); TheBase.instance?.LoadData();
                if (modularRuntime.Copy != null) TextEffect.SpawnText(LocalizationManager.Instance.Get("copyJoker") + " · " + LocalizationManager.Instance.Get(modularRuntime.Copy.Data.relicName), TheBase.instance.transform.position);
            }
        }
        modularRuntime.Process(type, ref context);
    }

    public void RebuildModularRelics()
    {
        // Clears any copy when no copyJoker is owned, so a copy cannot outlive the joker that made
        // it.
        if (GetRelicCount("copyJoker") == 0) modularRuntime.SetCopy(null);
        modularRuntime.Rebuild(relicWithCountList);
        // Robots reload after every rebuild because their data depends on the rebuilt relic
        // instances.
        if (RobotManager.instance)
            foreach (var robot in RobotManager.instance.robotList) if (robot) robot.LoadData();
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // The list comes back sorted by appearTimeInGame, so the loop below unlocks the four
        // earliest relics; at least four assets must exist for those indices.
        var relicDataSOs = GetRelicDataSOs();
        foreach (var relicDataSO in relicDataSOs)
        {
            if (relicDataSO.unlockedByDefault == true)
            {
                GameFileManager.instance.UnlockedRelic(relicDataSO);
            }
        }

        for (int i = 0; i < 4; i++) GameFileManager.instance.UnlockedRelic(relicDataSOs[i]);
        if (DebugManager.instance.unlockAllRelic)
        {
            for (int i = 0; i < relicDataSOs.Count; i++) GameFileManager.instance.UnlockedRelic(relicDataSOs[i]);
        }

        // Binding to the save file's list means level changes made here are written into the
        // current game file; each entry is Init'ed before use.
        relicLevelDataList = GameFileManager.instance.currentGameFile.relicLevelDataList;
        foreach (var relicLevelData in relicLevelDataList)
        {
            relicLevelData.Init();
        }
        RebuildModularRelics();
    }

    public void ReloadData()
    {
        // Rebinds to the level list of whichever game file is now current, then rebuilds from the
        // owned list.
        relicLevelDataList = GameFileManager.instance.currentGameFile.relicLevelDataList;
        RebuildModularRelics();
    }

    public void AddRelicDataSO(RelicDataSO data) => AddRelicDataSO(data, true);
    public void AddRelicDataSO(RelicDataSO data, bool completeSupply) => AddRelicDataSO(data, completeSupply, true, false);
    /// <summary>
    /// Grants one or more copies of a relic and drives every dependent refresh; single is true for
    /// internal reward grants so the five-times debug option does not multiply them.
    /// </summary>
    void AddRelicDataSO(RelicDataSO _relicDataSO, bool completeSupply, bool allowBlessing, bool single = false)
    {
        // Nothing happens for a null, banned or already maxed relic, so callers can pass any
        // candidate.
        if (!_relicDataSO || RelicD3135.IsBanned(_relicDataSO) || GetRelicCount(_relicDataSO.relicName) >= _relicDataSO.maxCount) return;
        var goddess = GetEffectRelic("goddessBlessing");
        // The goddess chance is read before the relic is added, clamped to 0..1, and is 0 unless
        // RelicTacticalEffect.Config accepts the goddess instance.
        float chance = RelicTacticalEffect.Config(goddess) ? Mathf.Clamp01(EffectValue("goddessBlessing")) : 0f;
        int amount = 1;
        // A double egg can raise amount, for example to 2; doubled then blocks the goddess bonus
        // for this grant.
        bool doubled = allowBlessing && TryConsumeDoubleEgg(_relicDataSO, out amount);
        if (!single && DebugManager.instance.fiveTimesRelicGet) amount *= 5;
        // Amount is capped to the remaining room; for example, maxCount 3, owned 0, debug
        // five-times gives 5, clamped to 3.
        amount = Mathf.Min(amount, _relicDataSO.maxCount - GetRelicCount(_relicDataSO.relicName));
        // Adds amount to any public int field named after the relic, keeping such a field in step
        // with the list.
        foreach (var relicField in GetType().GetFields())
        {
            if (relicField.FieldType == typeof(int))
            {
                if (relicField.Name == _relicDataSO.relicName)
                {
                    int count = (int)(relicField.GetValue(this));
                    relicField.SetValue(this, count + amount);
                    continue;
                }
            }
        }

        // An existing entry is incremented; otherwise a new entry is appended.
        var isAlreadyHasThisRelic = false;
        foreach (var relicWithCount in relicWithCountList)
        {
            if (relicWithCount.relicDataSO == _relicDataSO)
            {
                relicWithCount.relicDataSOCount += amount;
                isAlreadyHasThisRelic = true;
            }
        }

        if (isAlreadyHasThisRelic == false)
        {
            var newRelicWithCount = new RelicWithCount { relicDataSO = _relicDataSO, relicDataSOCount = amount };
            relicWithCountList.Add(newRelicWithCount);
        }

        // Rebuild happens before RelicAcquired is raised so handlers find the new instance in the
        // runtime.
        RebuildModularRelics();
        var acquired = RelicContext.Capture();
        acquired.acquiredRelic = _relicDataSO;
        GameEvents.Raise(RelicEventType.RelicAcquired, ref acquired);
        RelicDisplayPanel.instance.SpawnContainers();
        var completedSupply = RelicContext.Capture();
        completedSupply.supplyType = ToDoEventType.relicChoose;
        GameEvents.Raise(RelicEventType.SupplyReceived, ref completedSupply);
        BuffsPanel.instance.CheckBuffs();
        RobotManager.instance?.CheckRobots();
        WeaponManager.instance.CheckWeapons();
        TempDataManager.instance.AddNewRelic();

        TheBase.instance.LoadData();
        // Floats are recomputed after the first LoadData, so weapons and the base are reloaded
        // again below to read the updated values.
        foreach (var relicField in GetType().GetFields())
        {
            if (relicField.FieldType == typeof(float))
            {
                relicField.SetValue(this, GetRelicValue(relicField.Name));
            }
        }
        WeaponManager.instance.CheckWeapons();
        TheBase.instance.LoadData();
        GameFileManager.instance.UnlockedRelic(_relicDataSO);

        // An existing level entry records the pickup through GetRelic; otherwise a level-0 entry
        // is created, initialised and then records it.
        bool isAlreadyCreateLevelData = false;
        foreach (var relicLevelData in relicLevelDataList)
        {
            if (relicLevelData.relicName == _relicDataSO.relicName)
            {
                relicLevelData.GetRelic();
                isAlreadyCreateLevelData = true;
            }
        }

        if (isAlreadyCreateLevelData == false)
        {
            RelicLevelData relicLevelData = new RelicLevelData { relicName = _relicDataSO.relicName, relicLevel = 0 };
            relicLevelData.Init();
            relicLevelDataList.Add(relicLevelData);
            relicLevelData.GetRelic();
        }

        BuffsPanel.instance.CheckBuffs();
        // The roll is only drawn when the grant is eligible and chance is above 0; otherwise 1f is
        // passed. The recursive call disables blessing and supply completion, so one acquisition
        // yields at most one bonus copy and one EventOver.
        if (RelicTacticalEffect.BonusAllowed(GetRelicCount(_relicDataSO.relicName), _relicDataSO.maxCount, allowBlessing && !doubled, chance, allowBlessing && !doubled && chance > 0f ? Random.value : 1f))
        {
            RelicDisplayPanel.NotifyTriggered(goddess);
            AddRelicDataSO(_relicDataSO, false, false);
            RelicSelectionFeedback.PlayBlessing(goddess.Data, _relicDataSO);
        }

        // Only the outermost caller with completeSupply ends the event.
        if (completeSupply) GameManager.instance.EventOver();
    }

    /// <summary>
    /// Removes exactly one copy; returns false when the relic is not held with a positive count.
    /// </summary>
    public bool RemoveOwnedRelic(RelicDataSO data)
    {
        var owned = relicWithCountList.Find(r => r.relicDataSO == data && r.relicDataSOCount > 0);
        if (owned == null) return false;
        // The revival roll and the sheep and gear bookkeeping run before the decrement, so a
        // recycling gear losing its own last copy is still captured and credited.
        QueueRevival(data, Random.value);
        ConsumeSheepCopyIfRemoved(data);
        foreach (var gear in CaptureRecyclingGears()) RelicUtilityEffect.RecordRelicLoss(gear, 1);
        owned.relicDataSOCount--;
        // At zero the entry is removed from both collections; otherwise the dictionary takes the
        // new count.
        if (owned.relicDataSOCount == 0) { relicWithCountList.Remove(owned); relicDataSOGotList.Remove(data); }
        else relicDataSOGotList[data] = owned.relicDataSOCount;
        var legacy = GetType().GetField(data.relicName);
        if (legacy != null && legacy.FieldType == typeof(int)) legacy.SetValue(this, owned.relicDataSOCount);
        return true;
    }

    /// <summary>
    /// Rebuilds, refreshes every float field, then reloads each dependent manager; the null checks
    /// let this run when some managers are absent.
    /// </summary>
    public void RefreshOwnedRelics()
    {
        RebuildModularRelics();
        foreach (var f in GetType().GetFields()) if (f.FieldType == typeof(float)) f.SetValue(this, GetRelicValue(f.Name));
        RelicDisplayPanel.instance?.SpawnContainers(); RobotManager.instance?.CheckRobots();
        WeaponManager.instance?.CheckWeapons(); TheBase.instance?.LoadData(); BuffsPanel.instance?.CheckBuffs();
    }

    /// <summary>
    /// Offers owned relics other than blueprint that are neither the current target nor a past
    /// target.
    /// </summary>
    public List<RelicDataSO> BlueprintChoices()
    {
        var result = new List<RelicDataSO>();
        RelicInstance blueprint = GetModularRelic("blueprint");
        foreach (var owned in relicWithCountList)
            if (owned.relicDataSO && owned.relicDataSOCount > 0 && owned.relicDataSO.relicName != "blueprint" &&
                (blueprint == null || blueprint.GetCounter("blueprintTarget:" + owned.relicDataSO.relicName) == 0 &&
                    blueprint.GetCounter("blueprintVisited:" + owned.relicDataSO.relicName) == 0))
            result.Add(owned.relicDataSO);
        return result;
    }

    public int BlueprintSelectionsRemaining
    {
        get
        {
            RelicInstance blueprint = GetModularRelic("blueprint");
            // Rounded SingleValue minus selections already made, floored at 0; for example,
            // SingleValue 2.4 rounds to 2, and with 1 chosen this gives 1.
            return blueprint == null ? 0 : Mathf.Max(0, Mathf.RoundToInt(blueprint.SingleValue) - blueprint.GetCounter("blueprintChosen"));
        }
    }

    public bool UseBlueprint(RelicDataSO target)
    {
        RelicInstance blueprint = GetModularRelic("blueprint");
        // The target must pass BlueprintChoices, so a relic already targeted or visited cannot be
        // chosen again.
        if (blueprint == null || BlueprintSelectionsRemaining == 0 || !BlueprintChoices().Contains(target)) return false;
        // Every current target is marked visited before the targets reset, which keeps it out of
        // later choices.
        foreach (var candidate in GetRelicDataSOs()) if (blueprint.GetCounter("blueprintTarget:" + candidate.relicName) != 0) blueprint.SetCounter("blueprintVisited:" + candidate.relicName, 1);
        blueprint.ResetCounters("blueprintTarget");
        blueprint.AddCounter("blueprintChosen", 1);
        blueprint.SetCounter("blueprintVisited:" + target.relicName, 1);
        blueprint.SetCounter("blueprintTarget:" + target.relicName, 1);
        // Targeting copyJoker picks a joker at once but keeps the copy counters and timers, unlike
        // the per-wave pick.
        if (target.relicName == "copyJoker") ChooseBlueprintJoker(blueprint, false);
        RefreshOwnedRelics();
        var activationContext = RelicContext.Capture();
        modularRuntime.ActivateCopy(BlueprintRelic, ref activationContext);
        RelicDisplayPanel.NotifyTriggered(blueprint);
        return true;
    }

    /// <summary>
    /// Records the chosen relic as counter "blueprintJoker:&lt;name&gt;" = 1 on the blueprint; with
    /// no eligible relic no counter is set.
    /// </summary>
    void ChooseBlueprintJoker(RelicInstance blueprint, bool resetCopyState = true)
    {
        modularRuntime.ResetBlueprintCopy();
        blueprint.ResetCounters("blueprintJoker");
        if (resetCopyState) { blueprint.ResetCounters("blueprintCopy"); blueprint.ResetTimers("blueprintCopy"); }
        List<RelicDataSO> options = new List<RelicDataSO>();
        foreach (var owned in relicWithCountList)
            if (owned.relicDataSO && owned.relicDataSOCount > 0 && owned.relicDataSO.relicName != "copyJoker" && owned.relicDataSO.relicName != "blueprint")
                options.Add(owned.relicDataSO);
        if (options.Count > 0) blueprint.SetCounter("blueprintJoker:" + options[Random.Range(0, options.Count)].relicName, 1);
    }

    /// <summary>
    /// Candidates must be unlocked, absent from both ban checks, not pandoraBox itself, and below
    /// maxCount.
    /// </summary>
    public List<RelicDataSO> PandoraRewards()
    {
        var result = new List<RelicDataSO>();
        if (!GameFileManager.instance) return result;
        var file = GameFileManager.instance.currentGameFile;
        foreach (var relic in GetRelicDataSOs())
            if (relic.relicName != "pandoraBox" && file.unlockedRelicList.Contains(relic.name) &&
                !file.banRelicList.Contains(relic.name) && !RelicD3135.IsBanned(relic) && GetRelicCount(relic.relicName) < relic.maxCount)
                result.Add(relic);
        return result;
    }

    public bool CanUsePandora(RelicInstance box)
    {
        // A box is usable once: it must be an owned effect, be a pandoraBox, and have pandoraUsed
        // at 0.
        if (!OwnsEffect(box) || box.Data.relicName != "pandoraBox" || box.GetCounter("pandoraUsed") != 0) return false;
        // Total free slots across rewards, excluding the relic that will be consumed; for example,
        // two rewards with one free slot each give 2, which fails a box needing 3.
        long capacity = 0;
        RelicDataSO consumed = ConsumableOwner(box);
        foreach (var relic in PandoraRewards()) if (relic != consumed) capacity += Mathf.Max(0, relic.maxCount - GetRelicCount(relic.relicName));
        return capacity >= Mathf.Max(1, Mathf.RoundToInt(box.SingleValue));
    }

    public bool UsePandora(RelicInstance box = null)
    {
        // With no argument the owned pandoraBox instance is used.
        if (box == null) box = GetModularRelic("pandoraBox");
        if (!CanUsePandora(box)) return false;
        var plan = new ExchangePlan { source = box, consumedOwner = ConsumableOwner(box) };
        if (!AssignRandomRewards(plan, PandoraRewards(), Mathf.Max(1, Mathf.RoundToInt(box.SingleValue)))) return false;
        // pandoraUsed is set before the owner is removed, so the box cannot be used again if it is
        // still held.
        box.SetCounter("pandoraUsed", 1);
        if (plan.consumedOwner) RemoveOwnedRelic(plan.consumedOwner);
        RefreshOwnedRelics();
        // The owner is removed and the runtime refreshed before rewards are added, so reward
        // capacity checks see the reduced counts.
        foreach (var reward in plan.rewards) AddRelicDataSO(reward, false, false, true);
        RelicSelectionFeedback.PlayPandoraRewards(box.Data, plan.rewards);
        return true;
    }

    /// <summary>
    /// Linear scan by relicName over the owned list; returns 0 when no entry matches.
    /// </summary>
    public int GetRelicCount(string relicName)
    {
        foreach (var relicWithCount in relicWithCountList)
        {
            if (relicWithCount.relicDataSO.relicName == relicName) return relicWithCount.relicDataSOCount;
        }

        return 0;
    }

    public List<RelicDataSO> GetRelicDataSOs()
    {
        // Loads from Resources on every call; sorting by appearTimeInGame gives the order that
        // Start and the catalogs rely on.
        RelicDataSO[] relicDataSOs = Resources.LoadAll<RelicDataSO>("RelicDataSOs");
        List<RelicDataSO> relicDataSOList = new List<RelicDataSO>();
        relicDataSOList.AddRange(relicDataSOs);
        relicDataSOList.Sort((a, b) => a.appearTimeInGame.CompareTo(b.appearTimeInGame));
        return relicDataSOList;
    }

    /// <summary>
    /// Value is the asset's GetValue times the owned count, plus each copy's TotalValue when set to
    /// this name; for example, 0.1 × 3 owned plus a copy at 0.1 gives 0.4.
    /// </summary>
    public float GetRelicValue(string _string)
    {
        RelicDataSO[] relicDataSOs = Resources.LoadAll<RelicDataSO>("RelicDataSOs");
        RelicDataSO relicDataSO = null;

        // When several assets share the name, the last match is used.
        foreach (var relic in relicDataSOs)
        {
            if (relic.relicName == _string)
            {
                relicDataSO = relic;
            }
        }

        if (relicDataSO == null) Debug.Log(_string);
        return relicDataSO.GetValue() * GetRelicCount(_string) + (CopiedRelic?.Data.relicName == _string ? CopiedRelic.TotalValue : 0f)
            + (BlueprintRelic?.Data.relicName == _string ? BlueprintRelic.TotalValue : 0f);
    }

    /// <summary>
    /// Returns null when the relic has no level entry yet.
    /// </summary>
    public RelicLevelData GetRelicLevelData(string _relicName)
    {
        foreach (var relicLevelData in relicLevelDataList)
        {
            if (relicLevelData.relicName == _relicName) return relicLevelData;
        }

        return null;
    }

    public void RelicLevelUp(RelicDataSO relicDataSO)
    {
        if (!relicDataSO) return;

        RelicLevelData relicLevelData = GetRelicLevelData(relicDataSO.relicName);
        if (relicLevelData == null)
        {
            // A level entry is only created for relics with a positive maxLevel; levels stop at
            // maxLevel.
            if (relicDataSO.maxLevel <= 0) return;
            relicLevelData = new RelicLevelData { relicName = relicDataSO.relicName, relicLevel = 0 };
            relicLevelData.Init();
            relicLevelDataList.Add(relicLevelData);
        }
        if (relicLevelData.relicLevel >= relicDataSO.maxLevel) return;
        relicLevelData.LevelUp();
    }

    /// <summary>
    /// Gathers owned instances and both copies, keeps those RelicD3135.CoolingDown reports for this
    /// wave, and removes duplicates.
    /// </summary>
    public List<RelicInstance> CooldownRelics(int wave)
    {
        var instances = relicWithCountList.Where(r => r.relicDataSO && r.relicDataSOCount > 0).Select(r => GetModularRelic(r.relicDataSO)).ToList();
        instances.Add(BlueprintRelic); instances.Add(CopiedRelic);
        return instances.Where(r => r != null && RelicD3135.CoolingDown(r, wave)).Distinct().ToList();
    }

    /// <summary>
    /// Exchange catalog minus hatchingEgg and any relic already at maxCount.
    /// </summary>
    public List<RelicDataSO> HatchChoices() => ExchangeCatalog().Where(d => d.relicName != "hatchingEgg" && GetRelicCount(d.relicName) < d.maxCount).ToList();
    public ExchangePlan PlanHatch(RelicInstance egg)
    {
        // An egg plans only when it is owned as an effect and hatchReady is exactly 1; the number
        // of rewards comes from RelicD3135.RewardCount.
        if (egg == null || egg.Data.relicName != "hatchingEgg" || !OwnsEffect(egg) || egg.GetCounter("hatchReady") != 1) return null;
        ExchangePlan plan = new ExchangePlan { source = egg, consumedOwner = ConsumableOwner(egg) };
        return AssignRandomRewards(plan, HatchChoices(), RelicD3135.RewardCount(egg)) ? plan : null;
    }

    /// <summary>
    /// Checks the owned egg and both copies each frame, but only during play.
    /// </summary>
    public void FlushHatchingEggs()
    {
        var game = GameManager.instance;
        if (!game || game.thisGameState == GameManager.GameState.Title || game.thisGamePlayingState != GameManager.GamePlayingState.Playing) return;
        foreach (var egg in new[] { GetModularRelic("hatchingEgg"), BlueprintRelic, CopiedRelic })
        {
            if (egg == null || egg.Data.relicName != "hatchingEgg" || !OwnsEffect(egg) || egg.GetCounter("hatchReady") != 1) continue;
            var plan = PlanHatch(egg);
            if (plan == null) continue;
            // hatchReady moves to 2 before the removal and reward grants, so this egg cannot hatch
            // again; if the owner cannot be removed it returns to 1 and is retried later.
            egg.SetCounter("hatchReady", 2);
            RelicDisplayPanel.NotifyTriggered(egg);
            var consumed = plan.consumedOwner;
            if (consumed && !RemoveOwnedRelic(consumed)) { egg.SetCounter("hatchReady", 1); continue; }
            RefreshOwnedRelics();
            foreach (var reward in plan.rewards) AddRelicDataSO(reward, false, false, true);
        }
    }

    /// <summary>
    /// Chance is the revival scroll's SingleValue times the owned count, plus each copy's
    /// SingleValue; for example, 0.1 × 2 plus a blueprint copy at 0.1 gives 0.3, so a roll of 0.25
    /// queues the relic.
    /// </summary>
    public void QueueRevival(RelicDataSO lost, float roll)
    {
        float chance = 0f;
        RelicInstance owner = GetModularRelic("revivalScroll");
        if (owner != null) chance += owner.SingleValue * GetRelicCount("revivalScroll");
        foreach (var extra in new[] { BlueprintRelic, CopiedRelic })
            if (extra?.Data.relicName == "revivalScroll" && OwnsEffect(extra)) chance += extra.SingleValue;
        if (lost && roll < Mathf.Clamp01(chance)) pendingRevival.Add(lost);
    }

    void LateUpdate()
    {
        // Lottery, dream and hatch rewards are flushed before revivals.
        RelicD2630.FlushLotteryRewards();
        FlushDreamRewards();
        FlushHatchingEggs();
        if (pendingRevival.Count == 0) return;
        var game = GameManager.instance;
        // Queued revivals are discarded when no game is playing.
        if (!game || game.thisGameState == GameManager.GameState.Title || game.thisGamePlayingState != GameManager.GamePlayingState.Playing) { pendingRevival.Clear(); return; }
        // The queue is copied and cleared first, so removals triggered while re-adding, such as a
        // consumed double egg, queue new revivals for the next frame instead of changing the list
        // being iterated.
        var queued = pendingRevival.ToArray();
        pendingRevival.Clear();
        RefreshOwnedRelics();
        foreach (var relic in queued) AddRelicDataSO(relic, false, false, true);
    }

    /// <summary>
    /// Owned relics other than recycleBin, each listed once.
    /// </summary>
    public List<RelicDataSO> RecycleBinChoices() =>
        relicWithCountList.Where(r => r.relicDataSO && r.relicDataSOCount > 0 && r.relicDataSO.relicName != "recycleBin").Select(r => r.relicDataSO).Distinct().ToList();
    /// <summary>
    /// Unlocked, unbanned relics with rarity at least normal that still have room.
    /// </summary>
    public List<RelicDataSO> DreamRewardChoices() => ExchangeCatalog().Where(d => d.thisStuffRarity >= StuffRarity.normal && GetRelicCount(d.relicName) < d.maxCount).ToList();
    public void FlushDreamRewards()
    {
        var temp = TempDataManager.instance;
        var game = GameManager.instance;
        // Returns at once when nothing is pending or no game is playing.
        if (!temp || temp.dreamRewardsPending <= 0 || !game || game.thisGameState == GameManager.GameState.Title || game.thisGamePlayingState != GameManager.GamePlayingState.Playing) return;
        while (temp.dreamRewardsPending > 0)
        {
            var choices = DreamRewardChoices();
            // With no choices left the remaining count is kept for a later frame.
            if (choices.Count == 0) return;
            temp.dreamRewardsPending--;
            AddRelicDataSO(choices[Random.Range(0, choices.Count)], false, false, true);
        }
    }
    public bool UseRecycleBin(RelicDataSO target)
    {
        // Removal must succeed; each removal adds 1 to recycleBinDamage, which ProcessD2125
        // applies to weapon damage until combat for the wave completes.
        if (GetEffectRelic("recycleBin") == null || !TempDataManager.instance || !RecycleBinChoices().Contains(target) || !RemoveOwnedRelic(target)) return false;
        TempDataManager.instance.recycleBinDamage++;
        RefreshOwnedRelics();
        return true;
    }

    public bool UseGodTrial()
    {
        TempDataManager temp = TempDataManager.instance; RelicInstance relic = GetEffectRelic("godTrial");
        // Only one trial at a time, and each instance triggers once through godUsed.
        if (!temp || relic == null || temp.godTrialRemaining > 0f || relic.GetCounter("godUsed") != 0) return false;
        relic.SetCounter("godUsed", 1);
        relic.SetCounter("godActive", 1);
        // The trial lasts 10 seconds of GameplayTick time; godTrialSource records 1 for the
        // blueprint copy, 2 for the joker copy and 0 for the owned instance, so expiry finds the
        // same instance.
        temp.godTrialRemaining = 10f;
        temp.godTrialAsset = relic.Data.name;
        temp.godTrialSource = ReferenceEquals(relic, BlueprintRelic) ? 1 : ReferenceEquals(relic, CopiedRelic) ? 2 : 0;
        return true;
    }

    /// <summary>
    /// Handles the recycle bin and god trial effects that are stored on TempDataManager; does
    /// nothing without it.
    /// </summary>
    public void ProcessD2125(RelicEventType type, ref RelicContext context)
    {
        TempDataManager temp = TempDataManager.instance; if (!temp) return;
        if (type == RelicEventType.WaveCombatCompleted) temp.recycleBinDamage = 0f;
        if (type == RelicEventType.GameplayTick && temp.godTrialRemaining > 0f)
        {
            // Negative deltas are ignored and the timer never goes below 0.
            temp.godTrialRemaining = Mathf.Max(0f, temp.godTrialRemaining - Mathf.Max(0f, context.deltaTime));
            if (temp.godTrialRemaining <= 0f)
            {
                RelicInstance god = temp.godTrialSource == 1 ? BlueprintRelic : temp.godTrialSource == 2 ? CopiedRelic : GetModularRelic("godTrial");
                // At expiry the relic is removed only if the same asset is still active; temporary
                // copies are deactivated but not removed.
                if (god != null && god.Data.name == temp.godTrialAsset && god.GetCounter("godActive") == 1)
                {
                    god.SetCounter("godActive", 0);
                    if (!god.IsTemporary && RemoveOwnedRelic(god.Data)) RefreshOwnedRelics();
                }
                temp.godTrialAsset = null;
            }
        }
        bool godActive = temp.godTrialRemaining > 0f;
        // Damage scales by 1 + recycle bin stacks and doubles during the trial; for example, 1
        // stack with the trial active gives ×4.
        if (type == RelicEventType.BeforeWeaponDamage) context.damage *= (1f + temp.recycleBinDamage) * (godActive ? 2 : 1);
        if (godActive && type == RelicEventType.CalculateAttackSpeed) context.attackSpeed *= 2f;
        // Adding 1 then clamping sets crit chance to 1 while the trial is active.
        if (godActive && type == RelicEventType.ProjectileInitialized) context.critChance = Mathf.Clamp01(context.critChance + 1f);
    }

    public bool TryConsumeDoubleEgg(RelicDataSO target) => TryConsumeDoubleEgg(target, out _);
    /// <summary>
    /// Returns true and sets amount when an unused double egg applies; amount stays 1 otherwise.
    /// </summary>
    public bool TryConsumeDoubleEgg(RelicDataSO target, out int amount)
    {
        amount = 1;
        // Needs room for at least 2 more copies and never doubles the egg itself.
        if (!target || target.relicName == "doubleEgg" || target.maxCount - GetRelicCount(target.relicName) < 2) return false;
        // Uses the first unused egg among the owned instance, the blueprint copy and the joker
        // copy.
        var egg = new[] { GetModularRelic("doubleEgg"), BlueprintRelic, CopiedRelic }.FirstOrDefault(r => r?.Data.relicName == "doubleEgg" && r.GetCounter("eggUsed") == 0);
        if (egg == null) return false;
        // At least 2, clamped to the remaining room; for example, SingleValue 3, maxCount 5 and
        // owned 3 give 2.
        amount = Mathf.Min(Mathf.Max(2, Mathf.RoundToInt(egg.SingleValue)), target.maxCount - GetRelicCount(target.relicName));
        egg.SetCounter("eggUsed", 1);
        RelicDisplayPanel.NotifyTriggered(egg);
        // An owned egg is spent; if copies remain, the counter is reset so the remaining eggs can
        // trigger later.
        if (!egg.IsTemporary) { RemoveOwnedRelic(egg.Data); if (GetRelicCount("doubleEgg") > 0) egg.SetCounter("eggUsed", 0); }
        return true;
    }
    /// <summary>
    /// Owned relics other than cloneSheep and greedyPot, each listed once.
    /// </summary>
    public List<RelicDataSO> SheepChoices() => relicWithCountList.Where(r => r.relicDataSO && r.relicDataSOCount > 0 && r.relicDataSO.relicName != "cloneSheep" &&
        r.relicDataSO.relicName != "greedyPot").Select(r => r.relicDataSO).Distinct().ToList();
    /// <summary>
    /// Adds one copy of the target for a number of waves, directly rather than through
    /// AddRelicDataSO, so no blessing, egg or level data applies.
    /// </summary>
    public bool UseCloneSheep(RelicDataSO target)
    {
        RelicInstance sheep = GetEffectRelic("cloneSheep"); TempDataManager temp = TempDataManager.instance;
        if (sheep == null || sheep.GetCounter("sheepUsed") != 0 || !temp || temp.cloneSheepWaves > 0 || !SheepChoices().Contains(target)) return false;
        // The lifetime is at least 5 waves.
        int waves = Mathf.Max(5, Mathf.RoundToInt(sheep.SingleValue));
        // An owned sheep is removed before the clone is made; a temporary copy is not removed.
        if (!sheep.IsTemporary && !RemoveOwnedRelic(sheep.Data)) return false;
        sheep.SetCounter("sheepUsed", 1);
        // SheepChoices guarantees the target has an entry, so the lookup here finds one.
        var entry = relicWithCountList.Find(r => r.relicDataSO == target);
        entry.relicDataSOCount++;
        relicDataSOGotList[target] = entry.relicDataSOCount;
        var legacy = GetType().GetField(target.relicName);
        if (legacy != null && legacy.FieldType == typeof(int)) legacy.SetValue(this, entry.relicDataSOCount);
        // Both wave markers start at -1 so no wave is counted until a WaveStarted is seen.
        temp.cloneSheepTargetAsset = target.name; temp.cloneSheepWaves = waves; temp.cloneSheepStartedWave = temp.cloneSheepSettledWave = -1;
        RefreshOwnedRelics();
        var context = RelicContext.Capture(); context.acquiredRelic = target; GameEvents.Raise(RelicEventType.RelicAcquired, ref context);
        return true;
    }
    /// <summary>
    /// If the cloned relic is lost earlier, tracking stops so the expiry does not remove a
    /// different copy.
    /// </summary>
    public void ConsumeSheepCopyIfRemoved(RelicDataSO data)
    {
        var temp = TempDataManager.instance;
        if (temp && temp.cloneSheepWaves > 0 && temp.cloneSheepTargetAsset == data.name) { temp.cloneSheepWaves = 0; temp.cloneSheepTargetAsset = null; }
    }
    /// <summary>
    /// A wave counts only when WaveStarted and WaveCombatCompleted arrive for the same wave index,
    /// and only once per wave; for example, 5 waves means 5 such completions before one copy is
    /// removed.
    /// </summary>
    public void UpdateSheepLifetime(RelicEventType type, int wave)
    {
        var temp = TempDataManager.instance;
        if (!temp || temp.cloneSheepWaves <= 0) return;
        if (type == RelicEventType.WaveStarted) temp.cloneSheepStartedWave = wave;
        if (type != RelicEventType.WaveCombatCompleted || temp.cloneSheepStartedWave != wave || temp.cloneSheepSettledWave == wave) return;
        temp.cloneSheepSettledWave = wave;
        if (--temp.cloneSheepWaves > 0) return;
        // The asset is cleared before removal so ConsumeSheepCopyIfRemoved does not act on this
        // removal.
        string asset = temp.cloneSheepTargetAsset; temp.cloneSheepTargetAsset = null;
        var owned = relicWithCountList.Find(r => r.relicDataSO && r.relicDataSO.name == asset);
        if (owned != null && RemoveOwnedRelic(owned.relicDataSO)) RefreshOwnedRelics();
    }

    /// <summary>
    /// Copies count only while the relic making the copy is still owned.
    /// </summary>
    public List<RelicInstance> CaptureRecyclingGears()
    {
        var result = new List<RelicInstance>();
        RelicInstance gear = GetModularRelic("recyclingGear");
        if (gear != null && GetRelicCount("recyclingGear") > 0) result.Add(gear);
        if (GetRelicCount("blueprint") > 0 && BlueprintRelic?.Data.relicName == "recyclingGear") result.Add(BlueprintRelic);
        if (GetRelicCount("copyJoker") > 0 && CopiedRelic?.Data.relicName == "recyclingGear") result.Add(CopiedRelic);
        return result;
    }
    /// <summary>
    /// Each gear adds its recycled count, clamped to 0..6, times its SingleValue; if the counts
    /// together exceed 6 the bonus is scaled to 6; for example, two gears at 6 each with 0.05 give
    /// 0.6 × 6/12 = 0.3.
    /// </summary>
    public float GearDamageBonus()
    {
        var gears = CaptureRecyclingGears(); int total = 0; float bonus = 0f;
        foreach (var gear in gears) { int count = Mathf.Clamp(gear.GetCounter("recycledRelics"), 0, 6); total += count; bonus += count * gear.SingleValue; }
        return total <= 6 ? bonus : bonus * 6f / total;
    }

    /// <summary>
    /// Temporary instances must be a current copy; other instances must be the exact object the
    /// runtime returns for their data.
    /// </summary>
    public bool OwnsEffect(RelicInstance relic) => relic != null && (relic.IsTemporary ? IsCurrentCopy(relic) : ReferenceEquals(GetModularRelic(relic.Data), relic));
    /// <summary>
    /// The blueprint copy consumes the blueprint, the joker copy consumes nothing, and an owned
    /// source consumes itself.
    /// </summary>
    RelicDataSO ConsumableOwner(RelicInstance source) => ReferenceEquals(source, BlueprintRelic) ? GetModularRelic("blueprint")?.Data : source.IsTemporary ? null : source.Data;
    public List<RelicDataSO> ReassemblerChoices(RelicInstance source)
    {
        var result = new List<RelicDataSO>();
        // Empty when the source is not owned or has already been used.
        if (!OwnsEffect(source) || source.GetCounter("utilityUsed") != 0) return result;
        var consumed = ConsumableOwner(source);
        foreach (var entry in relicWithCountList) if (entry.relicDataSO && entry.relicDataSOCount > 0 && entry.relicDataSO != consumed) result.Add(entry.relicDataSO);
        return result;
    }

    /// <summary>
    /// Goes up one tier when roll is below the chance clamped to 0..1, never above legend; for
    /// example, a roll of 0.2 against a chance of 0.3 goes up one tier.
    /// </summary>
    public static StuffRarity ReassembledRarity(StuffRarity oldRarity, float roll, float chance)
    {
        return (StuffRarity)Mathf.Min((int)StuffRarity.legend, (int)oldRarity + (roll < Mathf.Clamp01(chance) ? 1 : 0));
    }

    /// <summary>
    /// Unlocked relics that pass both ban checks, in appearTimeInGame order.
    /// </summary>
    List<RelicDataSO> ExchangeCatalog()
    {
        var result = new List<RelicDataSO>();
        if (!GameFileManager.instance) return result;
        var file = GameFileManager.instance.currentGameFile;
        foreach (var relic in GetRelicDataSOs())
            if (file.unlockedRelicList.Contains(relic.name) && !file.banRelicList.Contains(relic.name) && !RelicD3135.IsBanned(relic)) result.Add(relic);
        return result;
    }

    /// <summary>
    /// Tries the possibly upgraded tier first and falls back to the target's own tier; returns null
    /// if neither has a free candidate.
    /// </summary>
    public ExchangePlan PlanReassembly(RelicInstance source, RelicDataSO target, float roll)
    {
        var config = RelicUtilityEffect.Config(source);
        if (!config || config.kind != RelicUtilityEffect.Kind.Reassembler || !ReassemblerChoices(source).Contains(target)) return null;
        var plan = new ExchangePlan { source = source, consumedOwner = ConsumableOwner(source) };
        plan.removed.Add(target);
        StuffRarity premium = ReassembledRarity(target.thisStuffRarity, roll, source.SingleValue);
        var catalog = ExchangeCatalog();
        if (AssignRewards(plan, catalog, new[] { premium })) return plan;
        if (premium != target.thisStuffRarity && AssignRewards(plan, catalog, new[] { target.thisStuffRarity })) return plan;
        return null;
    }

    /// <summary>
    /// Removes every owned copy, including the source's own, and asks for that many rewards plus
    /// round(SingleValue); for example, 5 owned with SingleValue 2 gives 7 rewards.
    /// </summary>
    public ExchangePlan PlanPandoraReset(RelicInstance source)
    {
        var config = RelicUtilityEffect.Config(source);
        if (!OwnsEffect(source) || !config || config.kind != RelicUtilityEffect.Kind.PandoraReset || source.GetCounter("utilityUsed") != 0) return null;
        var plan = new ExchangePlan { source = source };
        foreach (var entry in relicWithCountList) if (entry.relicDataSO) for (int i = 0; i < entry.relicDataSOCount; i++) plan.removed.Add(entry.relicDataSO);
        if (plan.removed.Count == 0) return null;
        int bonus = Mathf.Max(0, Mathf.RoundToInt(source.SingleValue));
        return AssignRandomRewards(plan, ExchangeCatalog(), plan.removed.Count + bonus) ? plan : null;
    }

    /// <summary>
    /// Counts are projected after the planned removals; each candidate's capacity is maxCount minus
    /// the projected count, and the source and consumed owner are excluded.
    /// </summary>
    public bool AssignRandomRewards(ExchangePlan plan, List<RelicDataSO> catalog, int count)
    {
        plan.rewards.Clear(); var project = new Dictionary<RelicDataSO, int>();
        foreach (var owned in relicWithCountList) if (owned.relicDataSO) project[owned.relicDataSO] = owned.relicDataSOCount;
        if (plan.consumedOwner && project.ContainsKey(plan.consumedOwner)) project[plan.consumedOwner]--;
        foreach (var removed in plan.removed) if (project.ContainsKey(removed)) project[removed]--;
        var pool = new List<RelicDataSO>(); var capacity = new Dictionary<RelicDataSO, int>(); long total = 0;
        foreach (var candidate in catalog)
        {
            if (!candidate || candidate == plan.consumedOwner || candidate == plan.source?.Data || capacity.ContainsKey(candidate)) continue;
            int owned; project.TryGetValue(candidate, out owned);
            int available = Mathf.Max(0, candidate.maxCount - Mathf.Max(0, owned));
            if (available == 0) continue; pool.Add(candidate); capacity[candidate] = available; total += available;
        }
        // Fails without drawing when count is not positive or total capacity is short.
        if (count <= 0 || total < count) return false;
        for (int i = 0; i < count; i++)
        {
            // Draws uniformly among distinct candidates rather than weighting by capacity, and
            // drops a candidate once its slots are used up.
            var choice = pool[Random.Range(0, pool.Count)]; plan.rewards.Add(choice);
            if (--capacity[choice] == 0) pool.Remove(choice);
        }
        return true;
    }

    /// <summary>
    /// Gives one reward per removed relic, at tiers[i] and different from that removed asset, while
    /// respecting capacity; tiers needs an entry for each removed item.
    /// </summary>
    public bool AssignRewards(ExchangePlan plan, List<RelicDataSO> catalog, IList<StuffRarity> tiers)
    {
        plan.rewards.Clear(); var project = new Dictionary<RelicDataSO, int>();
        foreach (var owned in relicWithCountList) if (owned.relicDataSO) project[owned.relicDataSO] = owned.relicDataSOCount;
        if (plan.consumedOwner && project.ContainsKey(plan.consumedOwner)) project[plan.consumedOwner]--;
        foreach (var removed in plan.removed) if (project.ContainsKey(removed)) project[removed]--;
        var capacity = new Dictionary<RelicDataSO, int>(); var occupants = new Dictionary<RelicDataSO, List<int>>();
        foreach (var candidate in catalog)
        {
            if (candidate == plan.consumedOwner || candidate == plan.source?.Data) continue;
            int owned; project.TryGetValue(candidate, out owned);
            int available = Mathf.Max(0, candidate.maxCount - owned);
            if (available <= 0) continue;
            capacity[candidate] = available; occupants[candidate] = new List<int>();
        }
        var candidates = new List<RelicDataSO>[plan.removed.Count];
        for (int i = 0; i < candidates.Length; i++)
        {
            candidates[i] = new List<RelicDataSO>(); plan.rewards.Add(null);
            foreach (var candidate in capacity) if (candidate.Key != plan.removed[i] && candidate.Key.thisStuffRarity == tiers[i]) candidates[i].Add(candidate.Key);
            // Fisher–Yates shuffle so the matching below picks randomly among valid candidates.
            for (int k = candidates[i].Count - 1; k > 0; k--) { int j = Random.Range(0, k + 1); var value = candidates[i][j]; candidates[i][j] = candidates[i][k]; candidates[i][k] = value; }
        }
        // If any slot cannot be matched, rewards are cleared and the whole plan fails.
        for (int removedIndex = 0; removedIndex < candidates.Length; removedIndex++)
            if (!Assign(removedIndex, new HashSet<RelicDataSO>(), candidates, capacity, occupants, plan.rewards)) { plan.rewards.Clear(); return false; }
        return true;
    }

    /// <summary>
    /// Augmenting-path step: takes a free slot of a candidate, or moves one of its current
    /// occupants to another candidate; visited keeps each candidate to one try per top-level call.
    /// </summary>
    static bool Assign(int index, HashSet<RelicDataSO> visited, List<RelicDataSO>[] candidates,
        Dictionary<RelicDataSO, int> capacity, Dictionary<RelicDataSO, List<int>> occupants, List<RelicDataSO> rewards)
    {
        foreach (var candidate in candidates[index])
        {
            if (!visited.Add(candidate)) continue;
            var pairs = occupants[candidate];
            if (pairs.Count < capacity[candidate]) { pairs.Add(index); rewards[index] = candidate; return true; }
            for (int i = 0; i < pairs.Count; i++)
                if (Assign(pairs[i], visited, candidates, capacity, occupants, rewards)) { pairs[i] = index; rewards[index] = candidate; return true; }
        }
        return false;
    }

    public bool CommitExchange(ExchangePlan plan)
    {
        // Checks everything again against current state, since the plan may have been built
        // earlier.
        if (plan == null || !OwnsEffect(plan.source) || plan.source.GetCounter("utilityUsed") != 0 || plan.removed.Count == 0) return false;
        // PandoraReset plans expect extra rewards equal to round(SingleValue); other kinds expect
        // one per removed item.
        int slots = plan.removed.Count +
            (RelicUtilityEffect.Config(plan.source)?.kind == RelicUtilityEffect.Kind.PandoraReset ? Mathf.Max(0, Mathf.RoundToInt(plan.source.SingleValue)) : 0);
        if (plan.rewards.Count != slots) return false;
        var distribution = new Dictionary<RelicDataSO, int>();
        foreach (var removed in plan.removed) { int count; distribution.TryGetValue(removed, out count); distribution[removed] = count + 1; }
        if (plan.consumedOwner) { int count; distribution.TryGetValue(plan.consumedOwner, out count); distribution[plan.consumedOwner] = count + 1; }
        // Every removal, including the consumed owner, must still be held in the required number.
        foreach (var consumed in distribution) if (GetRelicCount(consumed.Key.relicName) < consumed.Value) return false;
        var catalog = ExchangeCatalog(); var projected = new Dictionary<RelicDataSO, int>();
        foreach (var reward in plan.rewards)
        {
            if (!reward || !catalog.Contains(reward)) return false;
            // Projected counts start from current ownership minus this plan's removals, then each
            // reward must stay within maxCount.
            int count; if (!projected.TryGetValue(reward, out count)) { int consumed; distribution.TryGetValue(reward, out consumed); count = GetRelicCount(reward.relicName) - consumed; }
            projected[reward] = count + 1; if (count + 1 > reward.maxCount) return false;
        }
        // The source is marked used before any change, then removals run and the runtime refreshes
        // before rewards are added.
        plan.source.SetCounter("utilityUsed", 1);
        if (plan.consumedOwner) RemoveOwnedRelic(plan.consumedOwner);
        foreach (var removed in plan.removed) RemoveOwnedRelic(removed);
        RefreshOwnedRelics();
        foreach (var reward in plan.rewards) AddRelicDataSO(reward, false, false, true);
        if (RelicUtilityEffect.Config(plan.source)?.kind == RelicUtilityEffect.Kind.PandoraReset) RelicSelectionFeedback.PlayRandomRelicRewards(plan.source.Data, plan.rewards);
        else RelicSelectionFeedback.PlayTriggered(plan.source, LocalizationManager.Instance.Get("relicExchangeComplete"), new Color(0.3f, 0.85f, 1f), LocalizationManager.Instance.Get(plan.source.Data.relicName));
        return true;
    }

    /// <summary>
    /// Describes an exchange: the source relic, an optional owner consumed with it, the relics to
    /// remove, and the rewards, which are filled by AssignRandomRewards or AssignRewards.
    /// </summary>
    public sealed class ExchangePlan
    {
        public RelicInstance source;
        public RelicDataSO consumedOwner;
        public readonly List<RelicDataSO> removed = new List<RelicDataSO>();
        public readonly List<RelicDataSO> rewards = new List<RelicDataSO>();
    }
}
