/*
 * Holds per-run scratch state: upgrade purchase counts, free and discounted upgrades, supply wave
 * schedules, counters read by relic effects and run statistics. LevelStart must run at the start
 * of each run to reset this state and rebuild the weapon and relic supply schedules. It reads
 * GameFileManager, GameManager and RelicManager, so those singletons must already exist. Gameplay
 * hooks such as GotNewUpgrade, WavePass, RobotMine, KillMonster and the fixed-step tick bump
 * counters and raise relic events through GameEvents with a captured RelicContext. The discount
 * table is rebuilt after each cleared wave and each new relic.
 */
using System.Collections.Generic;
using UnityEngine;

public class TempDataManager : MonoBehaviour
{
    public static TempDataManager instance;

    /// <summary>
    /// The retrofit fields are reset through BaseRetrofit.ResetRun in LevelStart. This class does
    /// not change them anywhere else.
    /// </summary>
    public int retrofitId;
    public int retrofitChosenWave;
    public int retrofitCompletedWaves;
    public int retrofitLastSettledWave;
    public System.Collections.Generic.List<int> retrofitOffers = new System.Collections.Generic.List<int>();
    public bool retrofitOffered;
    public float retrofitLastHealthLoss;


    //升级信息
    public List<UpgradeAndTime> upgradeAndTimeList;

    //超频槽升级信息池
    public List<UpgradeAndTime> upgradeAndTmeAfterOverclockSlotList;

    //免费升级信息
    public List<string> freeUpgradeList;

    public int recycleDamageBonus;
    public int recycleOreBonus;

    /// <summary>
    /// 本波有折扣的升级
    /// </summary>
    public List<string> discountCouponUpgradeList = new();

    /// <summary>
    /// 当前波次升级卡的局内价格倍率，小于 1 表示折扣。
    /// </summary>
    private readonly Dictionary<string, float> upgradePriceMultipliers = new();

    /// <summary>
    /// 武器补给出现的波次
    /// </summary>
    public List<int> weaponSupplyWaveList = new List<int>();

    /// <summary>
    /// 遗物补给出现的波次
    /// </summary>
    public List<int> relicSupplyWaveList = new List<int>();

    /// <summary>
    /// SetRelicSupplyWaveList replaces this only when relic supply is active; otherwise the value
    /// 100 stays.
    /// </summary>
    public int relicSupplyInterval = 100;

    /// <summary>
    /// 通过的波数
    /// </summary>
    public int wavePassTime;

    /// <summary>
    /// 延迟配件使用后每波时间
    /// </summary>
    public int wavePassTimeAfterDelayMachine;

    /// <summary>
    /// LevelStart does not clear this counter, the other per-relic counters in this block, or
    /// wavePassTime, so they carry over between runs unless reset elsewhere.
    /// </summary>
    public int wavePassTimeAfterIronBlock;

    /// <summary>
    /// 升级用时，除价格外，跳动算一次升级，
    /// </summary>
    public int upgradeTimeAfterWrenchGot;

    /// <summary>
    /// 太阳能板用时
    /// </summary>
    public float solarPanelTimer;

    /// <summary>
    /// 本回合击杀怪物数量
    /// </summary>
    public int killedMonsterCountThisRound;

    public int killedMonsterCountThisRoundAfterCursedGoldGot;

    /// <summary>
    /// 采矿频率用时，跳动算一次
    /// </summary>
    public int mineTime;

    /// <summary>
    /// 合金镐用时
    /// </summary>
    public int mineTimeAfterAlloyPickaxe;

    /// <summary>
    /// 合金镐用时的时间计算，为小数，跳动算一次
    /// </summary>
    public float mineAlloyPickaxeAdditionalValue;

    /// <summary>
    /// 获得金币用时，跳动算一次
    /// </summary>
    public int getGoldTime;

    public int getGoldTimeAfterGoldenSandpaper;

    /// <summary>
    /// 刷新遗物用时，跳动算一次
    /// </summary>
    public int refreshRelicTime;

    public int refreshRelicTimeAfterDumbbell;

    /// <summary>
    /// 被攻击用时，跳动算一次
    /// </summary>
    public int baseHittedTime;

    /// <summary>
    /// 被攻击的伤害比用时
    /// </summary>
    public int baseHittedTimeAfterHatred;

    /// <summary>
    /// 采矿次数大于10计算用时
    /// </summary>
    public int mineBiggerThanTenTime;

    /// <summary>
    /// 刷新用时
    /// </summary>
    public int canUseRefreshTime;

    /// <summary>
    /// 螺丝刀用时
    /// </summary>
    public int killMonsterCountAfterScrwedriverGot;

    public int wavePassTimeAfterGoldenWrapCount;

    /// <summary>
    /// 土堆用时
    /// </summary>
    public int wavePassTimeAfterSoilPileGot;

    /// <summary>
    /// 刻痕用时,被攻击的伤害比
    /// </summary>
    public float baseHittedValueTotalAfterScarGot;

    /// <summary>
    /// 全能铲用时
    /// </summary>
    public int scrapeItAllTime;

    /// <summary>
    /// 升级路线
    /// </summary>
    public UpgradeBranchDataSO currentUpgradeBranchDataSO;

    //--------------------------------局内统计数据--------------------------------
    /// <summary>
    /// 局内时间
    /// </summary>
    public float levelTimer;

    /// <summary>
    /// 局内击杀怪物数量
    /// </summary>
    public int levelKillMonsterCount;

    /// <summary>
    /// 局内获得金币量
    /// </summary>
    public int levelGoldCount;

    /// <summary>
    /// 局内获得钻石量
    /// </summary>
    public int levelDiamondCount;

    /// <summary>
    /// 本局的唯一标识，开局时生成。
    /// </summary>
    public string endlessCommanderRunId;

    /// <summary>本局禁用的圣遗物。</summary>
    public List<string> runBannedRelics = new();

    /// <summary>开局时记录的 BaseCost。</summary>
    public int endlessCommanderBaseCost;

    /// <summary>局内已采集的矿量。</summary>
    public double endlessCommanderOreCollected;

    /// <summary>
    /// Run-scoped relic state. LevelStart resets most of these fields, but it leaves repairTime
    /// untouched, and baseDamagedThisWave is reset per wave in WaveBegin.
    /// </summary>
    public int repairTime;
    public bool blankCartridgeUsed;
    public string cloneSheepTargetAsset;
    public float recycleBinDamage, godTrialRemaining, rollerOffset;
    public string godTrialAsset;
    /// <summary>
    /// Only iouBorrowedWave gets the initializer −1, which LevelStart also restores. Every other
    /// int in this declaration starts at 0.
    /// </summary>
    public int godTrialSource, loanDebt, lotteryRewardsPending, sacrificedRobots, robotSacrificesPending, dreamRewardsPending, iouSupplyDebt, iouBorrowedWave = -1;
    public bool greedyPotClaimed;
    public int cloneSheepWaves, cloneSheepStartedWave, cloneSheepSettledWave;
    public bool baseDamagedThisWave;

    /// <summary>
    /// An upgrade missing from the current wave's table costs full price (1). Stored values were
    /// clamped to 0..1 when TryGetDiscountCouponStuff filled the table.
    /// </summary>
    public float GetUpgradePriceMultiplier(string upgradeName)
    {
        if (!upgradePriceMultipliers.TryGetValue(upgradeName, out float _multiplier))
        {
            return 1f;
        }

        return _multiplier;
    }

    /// <summary>
    /// Removes the multiplier and every copy of the name from the discount list, so a discount
    /// serves one purchase until the table is rebuilt.
    /// </summary>
    public void ConsumeUpgradeDiscount(string upgradeName)
    {
        upgradePriceMultipliers.Remove(upgradeName);
        discountCouponUpgradeList.RemoveAll(name => name == upgradeName);
    }

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {

    }

    public void LevelStart()
    {
        blankCartridgeUsed = false;
        cloneSheepTargetAsset = null;
        cloneSheepWaves = cloneSheepStartedWave = cloneSheepSettledWave = 0;
        recycleBinDamage = godTrialRemaining = rollerOffset = 0f;
        godTrialAsset = null;
        godTrialSource = 0;
        loanDebt = 0;
        greedyPotClaimed = false;
        lotteryRewardsPending = 0;
        sacrificedRobots = robotSacrificesPending = dreamRewardsPending = iouSupplyDebt = 0;
        runBannedRelics.Clear();
        iouBorrowedWave = -1;
        // Format "N" gives 32 hex digits without hyphens, with a new id for each run.
        endlessCommanderRunId = System.Guid.NewGuid().ToString("N");
        // Falls back to 1 when no CommanderLevelManager instance exists.
        endlessCommanderBaseCost = CommanderLevelManager.instance ? CommanderLevelManager.instance.levelUpNeedExperiencePointTotal : 1;
        endlessCommanderOreCollected = 0d;
        BaseRetrofit.ResetRun(this);

        // These are new lists, so any code still holding the old references keeps the previous
        // run's entries.
        upgradeAndTimeList = new List<UpgradeAndTime>();
        upgradeAndTmeAfterOverclockSlotList = new List<UpgradeAndTime>();
        freeUpgradeList = new List<string>();
        recycleDamageBonus = 0;
        recycleOreBonus = 0;
        discountCouponUpgradeList.Clear();
        upgradePriceMultipliers.Clear();
        RelicManager.instance.ResetModularRelics();

        levelTimer = 0f;
        levelKillMonsterCount = 0;
        levelGoldCount = 0;
        levelDiamondCount = 0;

        // Both schedules read GameFileManager and the current planet, so those must be set before
        // LevelStart runs.
        SetWeaponSupplyWaveList();
        SetRelicSupplyWaveList();
    }

    /// <summary>
    /// A purchase consumes the upgrade's discount and one free-upgrade entry. It then raises the
    /// purchase count, starting at 1 for a new name, and finally raises AfterUpgradePurchased so
    /// relics can react.
    /// </summary>
    public void GotNewUpgrade(string _upgrade)
    {
        ConsumeUpgradeDiscount(_upgrade);
        if (freeUpgradeList.Contains(_upgrade))
        {
            // List.Remove deletes only the first match, so extra copies of a free upgrade stay
            // available for later purchases.
            freeUpgradeList.Remove(_upgrade);
        }

        bool _result = false;
        for (int i = 0; i < upgradeAndTimeList.Count; i++)
        {
            UpgradeAndTime _upgradeAndTime;
            if (upgradeAndTimeList[i].upgradeName == _upgrade)
            {
                _upgradeAndTime = upgradeAndTimeList[i];
                // The entry is rebuilt with time + 1 and written back at index i, so a count of 2
                // becomes 3. Every entry with a matching name is bumped.
                UpgradeAndTime tempUpgradeAndTime = new UpgradeAndTime()
                {
                    upgradeName = _upgrade,
                    time = _upgradeAndTime.time + 1
                };

                upgradeAndTimeList[i] = tempUpgradeAndTime;
                _result = true;
            }
        }

        if (!_result)
        {
            var _upgradeAndTime = new UpgradeAndTime()
            {
                upgradeName = _upgrade,
                time = 1
            };

            upgradeAndTimeList.Add(_upgradeAndTime);
        }

        var context = Outpost4.Relics.RelicContext.Capture();
        context.upgradeName = _upgrade;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.AfterUpgradePurchased, ref context);
    }

    public void WaveBegin()
    {
        // Cleared at each wave start. Nothing in this class sets it to true.
        baseDamagedThisWave = false;
    }

    public void WavePass()
    {
        // The counter rises before WaveCleared is raised. Discounts for the next wave are rerolled
        // only after the handlers have run.
        wavePassTime += 1;

        var context = Outpost4.Relics.RelicContext.Capture();
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.WaveCleared, ref context);
        TryGetDiscountCouponStuff();
    }

    public void RobotMine()
    {

        // Relic handlers run before the buff panel refreshes. BuffsPanel.instance must be non-null
        // here, or the call throws.
        var context = Outpost4.Relics.RelicContext.Capture();
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.RobotMined, ref context);
        BuffsPanel.instance.CheckBuffs();

    }

    /// <summary>
    /// Runs on the physics step, where Time.deltaTime reports the fixed timestep, so levelTimer
    /// grows by that step.
    /// </summary>
    private void FixedUpdate()
    {
        SolarPanelLogic();

        if (GameManager.instance.thisGameState == GameManager.GameState.Fighting)
        {
            // Run time only counts during the Fighting state.
            levelTimer += Time.deltaTime;
        }

    }

    public void SolarPanelLogic()
    {
        // Raises GameplayTick with the step length only during Fighting, and skips any step whose
        // deltaTime is zero.
        if (GameManager.instance.thisGameState == GameManager.GameState.Fighting && Time.deltaTime > 0)
        {
            var context = Outpost4.Relics.RelicContext.Capture();
            context.deltaTime = Time.deltaTime;
            Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.GameplayTick, ref context);
        }
    }

    public void KillMonster()
    {
        // Per-round kill count. The run-wide total is kept separately in MonsterDead.
        killedMonsterCountThisRound++;

        var context = Outpost4.Relics.RelicContext.Capture();
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.WeaponKillRewardsSettled, ref context);
    }

    public void GetGold()
    {
        getGoldTime += 1;
    }

    public void RefreshRelic()
    {
        refreshRelicTime += 1;
    }

    public void BaseHitted()
    {
        baseHittedTime += 1;
    }

    public void MineBiggerThanTen()
    {

    }

    /// <summary>
    /// 折扣券相关内容：清除上一次折扣状态后，重新计算本波升级卡的价格倍率。
    /// </summary>
    private void TryGetDiscountCouponStuff()
    {
        //去除上次折扣内容
        discountCouponUpgradeList.Clear();
        // Clearing both containers first means a discount from the previous roll never survives a
        // reroll.
        upgradePriceMultipliers.Clear();

        // 本波升级卡折扣计算
        if (UpgradeManager.instance == null)
        {
            // With no UpgradeManager the table stays empty, so every upgrade is priced at 1.
            return;
        }

        foreach (UpgradeBranchDataSO _upgradeBranchDataSO in UpgradeManager.instance.currentGotBranchDataSOsList)
        {
            foreach (UpgradeBranch _upgradeBranch in _upgradeBranchDataSO.upgradeBranches)
            {
                // The key is built from the branch asset's weapon type and the branch's
                // typeString. It must match the names passed to GetUpgradePriceMultiplier and
                // ConsumeUpgradeDiscount for a discount to apply.
                string _upgradeName = GameEngine.FirstCharacterLow(_upgradeBranchDataSO.thisWeaponType.ToString()) + GameEngine.FirstCharacterUp(_upgradeBranch.typeString);

                // A name produced by two branches is rolled only once, and the first roll is kept.
                if (!upgradePriceMultipliers.ContainsKey(_upgradeName))
                {
                    var _context = Outpost4.Relics.RelicContext.Capture();
                    _context.upgradeName = _upgradeName;
                    _context.upgradePriceMultiplier = 1f;
                    Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.UpgradeOfferRolled, ref _context);
                    // Handlers start from 1 and may lower it. Clamping to 0..1 means 0.7 gives 30%
                    // off, anything above 1 becomes 1, and a negative value becomes 0, which makes
                    // the upgrade free.
                    float _priceMultiplier = Mathf.Clamp01(_context.upgradePriceMultiplier);

                    upgradePriceMultipliers[_upgradeName] = _priceMultiplier;
                    // Only real discounts go into the list. A multiplier of 1 is still stored in
                    // the table.
                    if (_priceMultiplier < 1f)
                    {
                        discountCouponUpgradeList.Add(_upgradeName);
                    }
                }
            }
        }
    }

    public void AddNewRelic()
    {
        // A newly gained relic rerolls this wave's prices, so a discount already used this wave
        // can be offered again.
        TryGetDiscountCouponStuff();
    }

    public void MonsterDead()
    {
        levelKillMonsterCount += 1;
    }

    public void AddGold(int count)
    {
        // The sum is computed as a double, so it cannot overflow int before
        // MoneyManager.ClampResourceAmount bounds it.
        levelGoldCount = MoneyManager.ClampResourceAmount((double)levelGoldCount + count);
    }

    public void AddDiamond(int count)
    {
        levelDiamondCount = MoneyManager.ClampResourceAmount((double)levelDiamondCount + count);
    }

    public void BaseHitted(float value)
    {

    }

    /// <summary>
    /// 根据武器槽数量计算武器应该出现的游戏波
    /// </summary>
    public void SetWeaponSupplyWaveList()
    {
        // Starts at wave 0 and adds one wave per unlocked extra weapon slot, spaced by 5 minus
        // weaponSupplyReduceWave. For example, 2 slots with a reduction of 1 give 0, 4, 8, which
        // the final shift turns into 0, 3, 7.
        weaponSupplyWaveList = new List<int>();

        // add wave0
        weaponSupplyWaveList.Add(0);

        int _weaponCount = 0;
        if (GameFileManager.instance.secondWeapon > 0f)
        {
            _weaponCount += 1;
        }
        if (GameFileManager.instance.thirdWeapon > 0f)
        {
            _weaponCount += 1;
        }
        if (GameFileManager.instance.fourthWeapon > 0f)
        {
            _weaponCount += 1;
        }
        if (GameFileManager.instance.fivethWeapon > 0f)
        {
            _weaponCount += 1;
        }
        int _timeInterval = 5;

        _timeInterval -= (int)GameFileManager.instance.weaponSupplyReduceWave;

        int _value = 0;
        for (int i = 0; i < _weaponCount; i++)
        {
            _value += _timeInterval;
            weaponSupplyWaveList.Add(_value);
        }

        // Planet overrides replace the computed list. The endless-level list is checked last, so
        // it wins over a custom list.
        if (GameManager.instance.currentPlanetDataSO.useCustomWeaponWaveIndexList)
        {
            weaponSupplyWaveList = GameManager.instance.currentPlanetDataSO.customWeaponWaveIndexList;
        }

        if (GameManager.instance.currentPlanetDataSO.endlessLevel)
        {
            weaponSupplyWaveList = new List<int>() { 6, 13, 20, 28, 37, 47, 58, 69, 82 };
        }

        // Builds a new sorted list with every wave moved one earlier and floored at 0, so the
        // planet's custom list itself is not modified.
        weaponSupplyWaveList = EarlierSupplyWaves(weaponSupplyWaveList);
    }

    /// <summary>
    /// Duplicates survive the shift: waves 0 and 1 both become 0.
    /// </summary>
    private static List<int> EarlierSupplyWaves(List<int> source)
    {
        List<int> result = new List<int>();
        foreach (int wave in source)
        {
            int earlier = Mathf.Max(0, wave - 1);
            result.Add(earlier);
        }
        result.Sort();
        return result;
    }

    public void SetRelicSupplyWaveList()
    {
        relicSupplyWaveList = new List<int>();

        // With relic supply active, waves start at 1 and step by 5 minus relicSupplyWaveReduce
        // while the wave is below 15. For example, a reduction of 2 gives 1, 4, 7, 10, 13, which
        // becomes 0, 3, 6, 9, 12 after the shift. The do-while always adds wave 1.
        if (GameFileManager.instance.relicSupplyActive > 0f)
        {
            relicSupplyInterval = 5;
            if (GameFileManager.instance.relicSupplyWaveReduce > 0f)
            {
                relicSupplyInterval -= (int)GameFileManager.instance.relicSupplyWaveReduce;
            }
            if (relicSupplyInterval <= 0)//防止数值错误时死循环
            {
                relicSupplyInterval = 1;
            }
            relicSupplyWaveList = new List<int>();
            int wave = 1;
            int n = 0;
            do
            {
                relicSupplyWaveList.Add(wave);
                wave += relicSupplyInterval;
                // n caps the list at 100 entries as a second guard on the loop.
                n++;

            } while (wave < 15 && n < 100);
        }

        if (GameManager.instance.currentPlanetDataSO.useCustomRelicWaveIndexList)
        {
            // The custom list is copied and replaces the computed one.
            relicSupplyWaveList = new List<int>(GameManager.instance.currentPlanetDataSO.customRelicWaveIndexList);
        }

        if (GameManager.instance.currentPlanetDataSO.endlessLevel)
        {
            // Endless levels append waves 2, 4, … 198 to the existing list instead of replacing
            // it, unlike the weapon schedule.
            for (int i = 1; i < 100; i++)
            {
                relicSupplyWaveList.Add(i * 2);
            }
        }

        relicSupplyWaveList = EarlierSupplyWaves(relicSupplyWaveList);
    }

    /// <summary>
    /// Returns true only on the first report of each name and false afterwards. LevelStart does not
    /// clear this list.
    /// </summary>
    public bool UpgradeContainerReachedMaxLevel(string _string)
    {
        if (!reachedMaxLevelUpgradeContainerList.Contains(_string))
        {
            reachedMaxLevelUpgradeContainerList.Add(_string);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 到达基座升级上限
    /// </summary>
    public List<string> reachedMaxLevelUpgradeContainerList = new();

}
