/*
 * Keeps two ore ledgers: oreWithCountList holds saved totals that are loaded from and written back
 * to the game file, and oreWithCountListTemp holds what is gathered during one level, gold
 * included. LevelStart resets the per-level ledger. AddOreTemp applies collection bonuses, loan
 * repayment and overflow clamps before crediting that ledger and raising gold events. LevelEnd
 * converts and boosts the per-level ore, merges it into the saved ledger and saves. Gold is not
 * among the counts written to the file, and upgrades may draw on a loan capped at LoanLimit while
 * the loanShark relic effect is held.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Outpost4.Relics;

public class MoneyManager : MonoBehaviour
{
    public static MoneyManager instance;

    /// <summary>
    /// Ceiling on loan debt: available credit is LoanLimit minus current debt, never below zero, so
    /// with 200 owed up to 300 more can be borrowed.
    /// </summary>
    public const int LoanLimit = 500;

    /// <summary>
    /// Per-level ledger that LevelStart replaces with an empty list; AddOreTemp keeps it ordered by
    /// oreIndex whenever it adds a new ore type.
    /// </summary>
    public List<OreWithCount>  oreWithCountListTemp;
    /// <summary>
    /// Saved ledger rebuilt from the game file by LoadData; SaveOreToFile copies it back except for
    /// gold.
    /// </summary>
    public List<OreWithCount> oreWithCountList;
    /// <summary>
    /// Makes LevelEnd settle only once per level; LevelStart clears it.
    /// </summary>
    bool settlementCompleted;

    // Loan cash reaches upgrades only; listings and relic events remain gold-only.
    public static bool CanFinanceUpgrade(int gold, int debt, int price, bool hasLoan)
    {
        // The long cast keeps gold plus credit from overflowing int. Example: gold 100, debt 450,
        // price 200 with a loan gives 100 + 50 = 150, so false; without a loan only the 100 gold
        // counts. Negative prices are rejected.
        return price >= 0 && (long)gold + (hasLoan ? Mathf.Max(0, LoanLimit - debt) : 0) >= price;
    }
    /// <summary>
    /// Treats debt as zero when there is no TempDataManager, and allows credit only while at least
    /// one copy of the loanShark relic effect is present.
    /// </summary>
    public bool CanAffordUpgrade(int price) { return CanFinanceUpgrade(goldCount, TempDataManager.instance ? TempDataManager.instance.loanDebt : 0, price, RelicManager.instance && RelicManager.instance.EffectCopies("loanShark") > 0); }
    /// <summary>
    /// Returns false and changes nothing when the upgrade cannot be financed.
    /// </summary>
    public bool TrySpendUpgradeGold(int price)
    {
        if (!CanAffordUpgrade(price)) return false;
        // Gold covers what it can and the rest becomes debt: with 80 gold and a price of 120, 80
        // is spent and debt rises by 40.
        int spent = Mathf.Min(goldCount, price);
        if (price > spent) TempDataManager.instance.loanDebt += price - spent;
        // SpentGold and its relic events receive only the gold part of the price, not the borrowed
        // part.
        SpentGold(spent);
        return true;
    }
    /// <summary>
    /// Income goes to debt first and the remainder is returned: income 30 with debt 50 leaves debt
    /// 20 and returns 0; income 80 with debt 50 clears it and returns 30. Negative income or debt
    /// repays nothing.
    /// </summary>
    public static int RepayLoan(int income, ref int debt)
    {
        int repaid = Mathf.Min(Mathf.Max(0, income), Mathf.Max(0, debt));
        debt -= repaid;
        return income - repaid;
    }
    /// <summary>
    /// Maps a double to a non-negative int: NaN and values at or below zero become 0, values at or
    /// past int.MaxValue saturate, and fractions are truncated, so 12.9 gives 12.
    /// </summary>
    public static int ClampResourceAmount(double amount)
    {
        if (double.IsNaN(amount) || amount <= 0) return 0;
        return amount >= int.MaxValue ? int.MaxValue : (int)amount;
    }

    void Awake()
    {
        instance = this;


    }

    void Start()
    {
        // Runs in Start so the other managers' Awake calls have already happened when the game
        // file is read.
        LoadData();
    }

    /// <summary>
    /// In a level, raises per-level gold to at least 999999999 and refreshes the panels. Otherwise,
    /// tops every non-gold ore in the saved ledger up to 99999 and saves the file. Neither branch
    /// lowers a count that is already higher.
    /// </summary>
    public void ApplyDebugWealth(bool inPlanet)
    {
        if (inPlanet)
        {
            oreWithCountListTemp ??= new List<OreWithCount>();
            var gold = oreWithCountListTemp.Find(ore => ore.oreDataSO.thisOreType == OreDataSO.OreType.Gold);
            if (gold is null)
            {
                gold = new OreWithCount { oreDataSO = GetOreDataSOByType(OreDataSO.OreType.Gold), oreCount = 0 };
                oreWithCountListTemp.Add(gold);
            }
            // Math.Max keeps a larger existing balance; AddOreTemp is bypassed, so no bonuses,
            // debt repayment or gold events apply.
            gold.oreCount = Math.Max(gold.oreCount, 999999999);

            ShowPanel();
            if (UpgradePanel.instance) UpgradePanel.instance.RefreshContainers();
            if (BuffsPanel.instance) BuffsPanel.instance.CheckBuffs();
            return;
        }

        oreWithCountList ??= new List<OreWithCount>();
        foreach (OreDataSO.OreType ore in Enum.GetValues(typeof(OreDataSO.OreType)))
        {
            if (ore == OreDataSO.OreType.Gold) continue;
            int owned = GetOreCount(ore);
            // Adds only the shortfall, so an ore at 1000 gains 98999.
            if (owned < 99999) AddOre(ore, 99999 - owned);
        }
        SaveOreToFile();
        ShowPanel();
    }

    public void SceneStart()
    {

    }


    /// <summary>
    /// AddOreTemp also adds the gold to the level counter.
    /// </summary>
    public void AddGold(int count)
    {
        //fgo一个个生成会导致UI写不了panel 所以数值添加给临时矿物 再立即写panel （飘金币动画另外调用）
        AddOreTemp(OreDataSO.OreType.Gold, count);
        ShowPanel();
        // AddOreTemp already passes the boosted amount to TempDataManager.AddGold; GetGold is a
        // separate call made once per AddGold.
        TempDataManager.instance.GetGold();

        AudioManager.instance.PlayClip("gold");


    }
    public void AddDiamond(int count)
    {
        AddOreTemp(OreDataSO.OreType.Diamond, count);
        ShowPanel();

        AudioManager.instance.PlayClip("diamond");

        // TempDataManager receives the raw count, while the per-level ledger receives the count
        // after collection multipliers.
        TempDataManager.instance.AddDiamond(count);
    }




    public void SpentGold(int count)
    {
        var relicContext = RelicContext.Capture();
        relicContext.goldSpent = count;
        // PlayerShopping is raised before the deduction, and SpentOreTemp then raises
        // BeforeGoldSpent, so both events fire while the gold is still in the ledger.
        GameEvents.Raise(RelicEventType.PlayerShopping, ref relicContext);
        SpentOreTemp(OreDataSO.OreType.Gold, count);
        ShowPanel();
    }
    public void SpentDiamond(int count)
    {
        // Diamonds come out of the saved ledger, not the per-level one, so the change is written
        // to the file at once.
        SpentOre(OreDataSO.OreType.Diamond, count);
        ShowPanel();
        GameFileManager.instance.SaveGameFile();
    }



    public void ShowPanel()
    {
        // Does nothing when no MoneyPanel instance is set, so ledger changes work in scenes
        // without the panel.
        if(MoneyPanel.instance)
        {
            MoneyPanel.instance.ShowPanel();
        }
    }

    public void LoadData()
    {
        // Discards the saved ledger and rebuilds it from the file's per-ore counts; AddOre skips
        // zero counts, so ores with none get no entry and read as 0.
        oreWithCountList = new List<OreWithCount>();

        AddOre(OreDataSO.OreType.Diamond, GameFileManager.instance.currentGameFile.diamondCount);
        AddOre(OreDataSO.OreType.Red, GameFileManager.instance.currentGameFile.redCount);
        AddOre(OreDataSO.OreType.Yellow, GameFileManager.instance.currentGameFile.yellowCount);
        AddOre(OreDataSO.OreType.Green, GameFileManager.instance.currentGameFile.greenCount);
        AddOre(OreDataSO.OreType.Purple, GameFileManager.instance.currentGameFile.purpleCount);
        AddOre(OreDataSO.OreType.Pink, GameFileManager.instance.currentGameFile.pinkCount);
        AddOre(OreDataSO.OreType.Star, GameFileManager.instance.currentGameFile.starCount);
        AddOre(OreDataSO.OreType.Meat, GameFileManager.instance.currentGameFile.meatCount);
        AddOre(OreDataSO.OreType.Ear, GameFileManager.instance.currentGameFile.earCount);
        AddOre(OreDataSO.OreType.Pyramind, GameFileManager.instance.currentGameFile.pyramindCount);
        AddOre(OreDataSO.OreType.Heart, GameFileManager.instance.currentGameFile.heartCount);
        AddOre(OreDataSO.OreType.Orange, GameFileManager.instance.currentGameFile.orangeCount);
        AddOre(OreDataSO.OreType.UShape, GameFileManager.instance.currentGameFile.uShapeCount);
        AddOre(OreDataSO.OreType.Dark, GameFileManager.instance.currentGameFile.darkCount);
        AddOre(OreDataSO.OreType.MetalMaterial, GameFileManager.instance.currentGameFile.metalMaterialCount);
        AddOre(OreDataSO.OreType.Cup, GameFileManager.instance.currentGameFile.cupCount);
        AddOre(OreDataSO.OreType.Medal, GameFileManager.instance.currentGameFile.medalCount);

        // The debug rich flag adds 99999 per ore in memory only; nothing is saved here, though a
        // later SaveOreToFile writes the boosted totals.
        if (DebugManager.instance.rich)
        {
            AddOre(OreDataSO.OreType.Diamond, 99999);
            AddOre(OreDataSO.OreType.Red, 99999);
            AddOre(OreDataSO.OreType.Yellow, 99999);
            AddOre(OreDataSO.OreType.Green, 99999);
            AddOre(OreDataSO.OreType.Purple, 99999);
            AddOre(OreDataSO.OreType.Pink, 99999);
            AddOre(OreDataSO.OreType.Star, 99999);
            AddOre(OreDataSO.OreType.Meat, 99999);
            AddOre(OreDataSO.OreType.Ear, 99999);
            AddOre(OreDataSO.OreType.Pyramind, 99999);
            AddOre(OreDataSO.OreType.Heart, 99999);
            AddOre(OreDataSO.OreType.Orange, 99999);
            AddOre(OreDataSO.OreType.UShape, 99999);  
            AddOre(OreDataSO.OreType.Dark, 99999);
            AddOre(OreDataSO.OreType.MetalMaterial, 99999); 
            AddOre(OreDataSO.OreType.Cup, 99999);
            AddOre(OreDataSO.OreType.Medal, 99999);
        }


        ShowPanel();
    }

    public void SaveTempDiamond()
    {
        // Merges every per-level entry, gold included, into the saved ledger. The per-level ledger
        // is not cleared, so each call adds the level's ore again; LevelEnd's settlementCompleted
        // flag limits this to one call per level.
        foreach (var orewithcount in oreWithCountListTemp)
        {
            AddOre(orewithcount.oreDataSO.thisOreType, orewithcount.oreCount);
         
        }

        SaveOreToFile();

    }

    public void SaveOreToFile()
    {
        // Copies each saved-ledger count except gold into the game file fields; an ore with no
        // entry is written as 0.
        GameFileManager.instance.currentGameFile.diamondCount = GetOreCount(OreDataSO.OreType.Diamond);
        GameFileManager.instance.currentGameFile.redCount = GetOreCount(OreDataSO.OreType.Red);
        GameFileManager.instance.currentGameFile.yellowCount = GetOreCount(OreDataSO.OreType.Yellow);
        GameFileManager.instance.currentGameFile.greenCount = GetOreCount(OreDataSO.OreType.Green);
        GameFileManager.instance.currentGameFile.purpleCount = GetOreCount(OreDataSO.OreType.Purple);
        GameFileManager.instance.currentGameFile.pinkCount = GetOreCount(OreDataSO.OreType.Pink);
        GameFileManager.instance.currentGameFile.starCount = GetOreCount(OreDataSO.OreType.Star);

        GameFileManager.instance.currentGameFile.meatCount = GetOreCount(OreDataSO.OreType.Meat);
        GameFileManager.instance.currentGameFile.earCount = GetOreCount(OreDataSO.OreType.Ear);
        GameFileManager.instance.currentGameFile.pyramindCount = GetOreCount(OreDataSO.OreType.Pyramind);
        GameFileManager.instance.currentGameFile.heartCount = GetOreCount(OreDataSO.OreType.Heart);

        GameFileManager.instance.currentGameFile.orangeCount = GetOreCount(OreDataSO.OreType.Orange);
        GameFileManager.instance.currentGameFile.uShapeCount = GetOreCount(OreDataSO.OreType.UShape);
        GameFileManager.instance.currentGameFile.darkCount = GetOreCount(OreDataSO.OreType.Dark);
        GameFileManager.instance.currentGameFile.metalMaterialCount = GetOreCount(OreDataSO.OreType.MetalMaterial);
        GameFileManager.instance.currentGameFile.cupCount = GetOreCount(OreDataSO.OreType.Cup);
        GameFileManager.instance.currentGameFile.medalCount = GetOreCount(OreDataSO.OreType.Medal);

        GameFileManager.instance.SaveGameFile();
    }






    /// <summary>
    /// Credits ore gathered during a level. The count is boosted, used to repay loan debt if it is
    /// gold, and clamped so the ledger cannot pass int.MaxValue. It is then recorded and reported
    /// through sound, stats and relic events. Passing false for applyCollectionBonuses skips both
    /// multiplier steps, as LevelEnd's settlement bonus does; fromMining and suppressGoldRewards
    /// only reach the GoldReceived event.
    /// </summary>
    public void AddOreTemp(OreDataSO.OreType oreType, int count, bool fromMining = false, bool suppressGoldRewards = false, bool applyCollectionBonuses = true)
    {
        // The recycle bonus applies to every ore except cups and medals: 10 ore with a 0.25 bonus
        // becomes 12 after truncation.
        if (applyCollectionBonuses && count > 0 && TempDataManager.instance &&
            oreType != OreDataSO.OreType.Cup && oreType != OreDataSO.OreType.Medal) count = ClampResourceAmount(count * (1d + TempDataManager.instance.recycleOreBonus));
        // Per-ore multipliers are truncated to whole numbers first, so a 1.7 multiplier doubles
        // the count (1 + 1) and anything below 1 adds nothing. Ore types without a case keep their
        // count.
        if (applyCollectionBonuses) switch (oreType)
        {
            case OreDataSO.OreType.Gold: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.goldCountAdditionalMultiplier))); break;
            case OreDataSO.OreType.Diamond: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.diamondCountAdditionalMultiplier))); break;
            case OreDataSO.OreType.Red: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.redOreCountAdditionalMultiplier))); break;
            case OreDataSO.OreType.Yellow: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.yellowOreCountAdditionalMultiplier))); break;
            case OreDataSO.OreType.Green: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.greenOreCountAdditionalMultiplier))); break;
            case OreDataSO.OreType.Purple: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.purpleOreCountAdditionalMultiplier))); break;
            case OreDataSO.OreType.Pink: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.pinkOreCountAdditionalMulriplier))); break;
            case OreDataSO.OreType.Star: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.starOreCountAdditionalMultiplier))); break;
            case OreDataSO.OreType.Meat: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.meatOreCountAdditionalMultiplier))); break;
            case OreDataSO.OreType.Ear: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.earOreCountAdditionalMultiplier))); break;
            case OreDataSO.OreType.Pyramind: count = ClampResourceAmount(count * (1 + Math.Truncate((double)GameFileManager.instance.pyramindOreCountAdditionalMultiplier))); break;
        }
        // Gold pays down loan debt before it is credited; only the remainder reaches the ledger,
        // the stats and the relic events.
        if (oreType == OreDataSO.OreType.Gold && TempDataManager.instance && count > 0)
            count = RepayLoan(count, ref TempDataManager.instance.loanDebt);
        // Caps the credit at the room left below int.MaxValue in the current per-level entry, so
        // the addition below cannot overflow.
        count = Math.Min(ClampResourceAmount(count), int.MaxValue - Math.Max(0, GetOreCountTemp(oreType)));
        // The endless-commander tally counts only the credited amount of ore other than cups and
        // medals while playing, and saturates at 1e12.
        if (count > 0 && EndlessCommanderSettlement.Eligible && TempDataManager.instance &&
            GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.Playing && oreType != OreDataSO.OreType.Cup && oreType != OreDataSO.OreType.Medal)
            TempDataManager.instance.endlessCommanderOreCollected = Math.Min(1e12, TempDataManager.instance.endlessCommanderOreCollected + count);
        bool exist = false;
        foreach (var orewithcount in oreWithCountListTemp)
        {
            if (orewithcount.oreDataSO.thisOreType == oreType)
            {
                // Summing in double through ClampResourceAmount keeps the total within int range
                // and treats a negative stored count as 0.
                orewithcount.oreCount = ClampResourceAmount((double)Math.Max(0, orewithcount.oreCount) + count);
                exist = true;
            }
        }
        if (!exist)
        { 
            var q = new OreWithCount();
            q.oreCount = count;
            q.oreDataSO = GetOreDataSOByType(oreType);
            oreWithCountListTemp.Add(q);
            // A newly added type is placed by re-sorting on oreIndex, which keeps the panel order
            // stable whatever order ore arrives in.
            oreWithCountListTemp.Sort((a, b) => a.oreDataSO.oreIndex.CompareTo(b.oreDataSO.oreIndex));
        }

       
        ShowPanel();

        //（即时掉落）最后判断 因为刷新升级面板会导致金币再次叠加
        if (GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.Playing)
        {
            if (oreType == OreDataSO.OreType.Gold)
            {
                UpgradePanel.instance.RefreshContainers();
            }

            // Sound comes from pooled audio objects, one per call, and is skipped when the options
            // file disables ore audio.
            if (!GameFileManager.instance.currentOptionsFile.noOreAudio)
            {
                if (oreType == OreDataSO.OreType.Gold)
                {
                    GameObjectPoolManager.instance.GetFromPool(GameObjectPoolManager.instance.goldAudioPool);
                }
                else
                {
                    GameObjectPoolManager.instance.GetFromPool(GameObjectPoolManager.instance.oreAudioPool);
                }
            }
        }




        //成就
        switch (oreType)
        {
            case OreDataSO.OreType.Gold:
                // Stats and TempDataManager receive the count after bonuses, loan repayment and
                // the overflow cap, which can be 0.
                SteamManagerFixed.instance.AddIntStat("getGold", count);
                TempDataManager.instance.AddGold(count);
                WaveReportFlow.Gold(count);
                break;

            case OreDataSO.OreType.Diamond:
                SteamManagerFixed.instance.AddIntStat("getDiamond", count);
                break;
        }

        // GoldReceived fires only for a positive credited amount, carrying fromMining and
        // suppressGoldRewards for relic handlers, and the buffs panel is rechecked afterwards.
        if (oreType == OreDataSO.OreType.Gold && count > 0)
        {
            var relicContext = RelicContext.Capture();
            relicContext.goldAmount = count;
            relicContext.fromMining = fromMining;
            relicContext.suppressGoldRewards = suppressGoldRewards;
            GameEvents.Raise(RelicEventType.GoldReceived, ref relicContext);
            if (BuffsPanel.instance) BuffsPanel.instance.CheckBuffs();
        }
    }


    public void AddOre(OreWithCount oreWithCount)
    {
        AddOre(oreWithCount.oreDataSO.thisOreType, oreWithCount.oreCount);
    }

    /// <summary>
    /// Credits the saved ledger with no multipliers, events or saving; non-positive counts are
    /// ignored and the sum saturates at int.MaxValue. Callers persist the result with
    /// SaveOreToFile.
    /// </summary>
    public void AddOre(OreDataSO.OreType oreType, int count)
    {
        count = ClampResourceAmount(count);
        if (count == 0) return;
        bool exist = false;
        foreach (var orewithcount in oreWithCountList)
        {
            if (orewithcount.oreDataSO.thisOreType == oreType)
            {
                orewithcount.oreCount = ClampResourceAmount((double)Math.Max(0, orewithcount.oreCount) + count);
                exist = true;
            }
        }
        if (!exist)
        {
            var q = new OreWithCount();
            q.oreCount = count;
            q.oreDataSO = GetOreDataSOByType(oreType);
            oreWithCountList.Add(q);

       
        }

        ShowPanel();
    }



    //使用矿石（自动保存到文件）
    public void SpentOre(List<OreWithCount> oreWithCountList)
    {
        // Deducts each listed cost; each inner call saves, and one more save follows at the end.
        foreach (var oreWithCount in oreWithCountList)
        {
            SpentOre(oreWithCount.oreDataSO.thisOreType, oreWithCount.oreCount);
        }

        MoneyPanel.instance.ShowPanel();

        SaveOreToFile();
    }
    public void SpentOre(OreDataSO.OreType oreType)
    {
    }
    /// <summary>
    /// Subtracts without checking the balance, so EnoughOreInLibrary is the check to run first. A
    /// type with no entry is left untouched, and the file is still saved.
    /// </summary>
    public void SpentOre(OreDataSO.OreType oreType, int count)
    {
        foreach (var orewithcount in oreWithCountList)
        {
            if (orewithcount.oreDataSO.thisOreType == oreType)
            {
                orewithcount.oreCount -= count;
             
            }
        }

        MoneyPanel.instance.ShowPanel();


        SaveOreToFile();
    }

    //使用矿石（会手动保存一次文件）
    public void SpentOre(OreWithCount oreWithCount)
    {
        SpentOre(oreWithCount.oreDataSO.thisOreType, oreWithCount.oreCount);
    }

    public void SpentOreTemp(OreDataSO.OreType oreType, int count)
    {
        // Raises BeforeGoldSpent for positive gold before deducting; the per-level entry is then
        // reduced with no floor at zero, and a type with no entry is unchanged.
        if (oreType == OreDataSO.OreType.Gold && count > 0)
        {
            var relicContext = RelicContext.Capture();
            relicContext.goldSpent = count;
            GameEvents.Raise(RelicEventType.BeforeGoldSpent, ref relicContext);
        }
        foreach (var orewithcount in oreWithCountListTemp)
        {
            if (orewithcount.oreDataSO.thisOreType == oreType)
            {
                orewithcount.oreCount -= count;

            }
        }

        MoneyPanel.instance.ShowPanel();
    }

    //根据矿石类型获取资源数量
    public int GetOreCount(OreDataSO oreDataSO)
    {
        // A null or destroyed asset reads as 0 through Unity's object-to-bool conversion.
        if (!oreDataSO) return 0;
        return GetOreCount(oreDataSO.thisOreType);
    }
    /// <summary>
    /// Returns the first matching saved entry, or 0 when the type has no entry yet.
    /// </summary>
    public int GetOreCount(OreDataSO.OreType oreType)
    {
        foreach (var orewithcount in oreWithCountList)
        {
            if (orewithcount.oreDataSO.thisOreType == oreType)
            {
                return orewithcount.oreCount;
            }
        }

        return 0;
    }

    //临时矿石
    public int GetOreCountTemp(OreDataSO.OreType oreType)
    {
        foreach (var orewithcount in oreWithCountListTemp)
        {
            if (orewithcount.oreDataSO.thisOreType == oreType)
            {
                return orewithcount.oreCount;
            }
        }

        return 0;
    }


    public OreDataSO GetOreDataSOByType(OreDataSO.OreType oreType)
    {
        // Loads every OreDataSO from the Resources folder OreDataSOs on each call and returns the
        // first with the requested type, or null when none matches.
        var oreDataSOList = Resources.LoadAll<OreDataSO>("OreDataSOs");
        foreach (var oreDataSO in oreDataSOList)
        {
            if (oreType == oreDataSO.thisOreType)
            {
                return oreDataSO;
            }
        }

        return null;
    }


    /// <summary>
    /// Starts a level with an empty per-level ledger and a cleared settlement flag. Starting gold
    /// is credited through AddOreTemp, so the gold multiplier and loan repayment apply to it.
    /// </summary>
    public void LevelStart()
    {
        settlementCompleted = false;
        oreWithCountListTemp = new List<OreWithCount>();

        if (GameFileManager.instance.beginGoldCount > 0)
        {
            AddOreTemp(OreDataSO.OreType.Gold, (int)GameFileManager.instance.beginGoldCount);
        }

        if (DebugManager.instance.richInPlanet) AddOreTemp(OreDataSO.OreType.Gold, 999999999);
    }

    public int goldCount
    {
        // Current per-level gold, or 0 when there is no gold entry; the saved ledger is not
        // consulted.
        get
        {
            foreach (var orewithcount in oreWithCountListTemp)
                if (orewithcount.oreDataSO.thisOreType == OreDataSO.OreType.Gold) return orewithcount.oreCount;
            return 0;
        }
    }

    /// <summary>
    /// Settles a level once. It flushes pending gold rewards, converts a share of gold into a
    /// random drop ore, and lets relics add a settlement bonus. Everything is then merged into the
    /// saved ledger and written to the file.
    /// </summary>
    public void LevelEnd()
    {
        if (settlementCompleted) return;
        settlementCompleted = true;
        GetGoldEffect.FlushPendingRewards();
        // Read after FlushPendingRewards, so the conversion sees any gold that call credits.
        int tempGold = GetOreCountTemp(OreDataSO.OreType.Gold);
        //金币转化为其他矿石
        if (GameFileManager.instance.battleOverGoldTurnToOtherOrePercent > 0)
        {
            // Rounded up: 45 gold at 0.1 gives 5 ore, which still passes through AddOreTemp's
            // multipliers. The gold itself is not deducted.
            int oreCount = Mathf.CeilToInt(tempGold * GameFileManager.instance.battleOverGoldTurnToOtherOrePercent);
            AddOreTemp(GameManager.instance.currentPlanetDataSO.GetRandomDropOreType(), oreCount);
        }

        var beforeSettlement = RelicContext.Capture();
        beforeSettlement.victory = GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.GameWin;
        GameEvents.Raise(RelicEventType.BeforeRunSettlement, ref beforeSettlement);
        if (beforeSettlement.settlementOreBonus > 0)
        {
            // Snapshot the ledger first so the new ores cannot feed this multiplier again.
            foreach (var ore in new List<OreWithCount>(oreWithCountListTemp))
                if (ore.oreDataSO && ore.oreDataSO.thisOreType != OreDataSO.OreType.Gold && ore.oreCount > 0)
                {
                    // The bonus is floored and capped at the room left in the entry: 37 ore with a
                    // 0.5 bonus adds 18.
                    int bonus = Mathf.Min(int.MaxValue - ore.oreCount, Mathf.FloorToInt(ore.oreCount * beforeSettlement.settlementOreBonus));
                    // Passes suppressGoldRewards true and applyCollectionBonuses false, so
                    // settlement ore gets no further multipliers.
                    if (bonus > 0) AddOreTemp(ore.oreDataSO.thisOreType, bonus, false, true, false);
                }
        }
        // Merges the per-level ledger, gold included, into the saved totals and writes the file.
        SaveTempDiamond();
    }


    //该矿石数量是否满足购物
    public bool EnoughOreInLibrary(OreWithCount oreWithCount)
    {
        // Checks a cost only against the saved ledger; a cost with no ore type counts as
        // unaffordable, and per-level ore is ignored.
        if (!oreWithCount.oreDataSO) return false;
        int count = GetOreCount(oreWithCount.oreDataSO);
        if (count < oreWithCount.oreCount)
        {
            return false;
        }

        return true;
    }
}
