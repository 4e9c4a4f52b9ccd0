/*
 * Resets every purchased lab research level in the current save and returns the ore spent on it.
 * Prepare works on a JSON deep copy of the save. It totals each tree's refund, zeroes the levels,
 * and relocks weapons, functions and planets that a fresh GameFile does not already unlock. It
 * then writes the refunded balances into the copy's wallet fields. Apply runs Prepare, backs up
 * the live save to PlayerPrefs, swaps in the copy and saves it, then updates MoneyManager and the
 * lab and level-choice UI. RecordPurchase keeps per-tree receipts so later refunds use what was
 * actually paid, and ClaimNewLevelExperience tracks a high-water level so rebought levels do not
 * count as new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Research-only reset. Clears research levels and the unlocks/reminders they granted.
// Refund prefers tracked receipts and falls back to the saved level + current
// research price.
public static class LabResearchReset
{
    /// <summary>
    /// Dry-run result: the reset copy of the save, the total ore to return per type, the sum of all
    /// purchased levels, and whether any tree was priced from its level instead of from receipts.
    /// </summary>
    public sealed class Plan
    {
        public GameFile result;
        public readonly Dictionary<OreDataSO.OreType,int> refund = new();
        public int levels;
        public bool legacyPrices;
    }

    /// <summary>
    /// Adds count to the running total for type; the checked cast throws once a total passes
    /// int.MaxValue, so an oversized refund fails instead of wrapping.
    /// </summary>
    private static void Add(Dictionary<OreDataSO.OreType,int> costs,OreDataSO.OreType type,long count){
        // Negative counts and Gold (no research wallet) abort the whole refund rather than being skipped.
        if(count<0||type==OreDataSO.OreType.Gold) throw new InvalidOperationException("Invalid research currency.");
        costs.TryGetValue(type,out var old);
        costs[type]=checked((int)(old+count));
    }

    private static Dictionary<OreDataSO.OreType,int> Costs(UpgradeTreeData record,LabUpgradaDataSO data){
        var costs=new Dictionary<OreDataSO.OreType,int>();
        // Tracked trees refund exactly their receipts; a tracked tree whose receipt list is null
        // refunds nothing.
        if(record.refundTracked){
            if(record.paidResearchCosts!=null)foreach(var paid in record.paidResearchCosts)Add(costs,paid.oreType,paid.count);
        }else{
            // Untracked trees are priced as if level k cost k times each base price, so the total
            // is a triangular number: level 3 with a base of 10 ore gives sum 6 and a refund of
            // 60.
            long level=record.upgradeTreeLevel,sum=checked(level*(level+1)/2);
            foreach(var price in data.orePriceList){
                // A price entry without ore data cannot be matched to a wallet, so the whole
                // refund fails.
                if(!price.oreDataSO)throw new InvalidOperationException("Missing research currency.");
                Add(costs,price.oreDataSO.thisOreType,checked(price.oreCount*sum));
            }
        }
        return costs;
    }

    /// <summary>
    /// Flattens the per-type totals into the serializable receipt list stored on the tree record.
    /// </summary>
    private static List<LabResearchCost> Receipts(Dictionary<OreDataSO.OreType,int> costs){
        var result=new List<LabResearchCost>();
        foreach(var price in costs)result.Add(new LabResearchCost{oreType=price.Key,count=price.Value});
        return result;
    }

    /// <summary>
    /// Merges a payment into the tree's receipts, creating the record if the tree has none. Costs
    /// runs before refundTracked is set, so an untracked tree first has its past levels estimated
    /// from level and current prices, and the new payment is added on top.
    /// </summary>
    public static void RecordPurchase(LabUpgradaDataSO data,List<OreWithCount> payment){
        var trees=GameFileManager.instance.currentGameFile.upgradeDataList;
        var record=trees.Find(r=>r.upgradeTreeName==data.name);
        if(record==null){record=new UpgradeTreeData{upgradeTreeName=data.name};trees.Add(record);}
        var costs=Costs(record,data);
        foreach(var payment2 in payment)Add(costs,payment2.oreDataSO.thisOreType,payment2.oreCount);
        record.paidResearchCosts=Receipts(costs);
        record.refundTracked=true;
        // Keeps the high-water mark at least the current level so it never falls behind what was
        // bought.
        record.experienceHighWaterLevel=Mathf.Max(record.experienceHighWaterLevel,record.upgradeTreeLevel);
    }

    /// <summary>
    /// Returns true only when the tree's level exceeds the highest level recorded, and moves the
    /// mark up; unknown names return false. Prepare raises the mark before zeroing levels, so
    /// rebuying up to the old level returns false.
    /// </summary>
    public static bool ClaimNewLevelExperience(string name){
        var record=GameFileManager.instance.currentGameFile.upgradeDataList.Find(r=>r.upgradeTreeName==name);
        if(record==null||record.upgradeTreeLevel<=record.experienceHighWaterLevel)return false;
        record.experienceHighWaterLevel=record.upgradeTreeLevel;
        return true;
    }

    /// <summary>
    /// Null weapons and weapons unlocked in a fresh GameFile are left alone; otherwise both the
    /// unlock and its reminder entry are removed.
    /// </summary>
    private static void RelockWeapon(GameFile save,GameFile defaults,WeaponDataSO weapon){
        if(!weapon||defaults.unlockedWeaponList.Contains(weapon.name))return;
        save.unlockedWeaponList.Remove(weapon.name);save.remindUnlockedWeapons.Remove(weapon.name);
    }

    public static Plan Prepare(){
        var save=GameFileManager.instance.currentGameFile;
        // The JSON round trip gives an independent copy, so the live save is untouched until Apply
        // swaps it in.
        var plan=new Plan{result=JsonUtility.FromJson<GameFile>(JsonUtility.ToJson(save))};
        // A freshly constructed GameFile supplies the default unlocks that the reset must keep.
        var defaults=new GameFile();
        var assets=new Dictionary<string,LabUpgradaDataSO>();
        // Assets are keyed by name to match upgradeTreeName; two assets with the same name make
        // Dictionary.Add throw.
        foreach(var asset in Resources.LoadAll<LabUpgradaDataSO>("LabUpgradeDataSOs"))assets.Add(asset.name,asset);

        foreach(var record in plan.result.upgradeDataList){
            if(record.upgradeTreeLevel<=0)continue;
            // A purchased tree with no matching asset aborts the whole plan rather than refunding
            // less.
            if(!assets.TryGetValue(record.upgradeTreeName,out var data))throw new InvalidOperationException("Missing research: "+record.upgradeTreeName);
            plan.legacyPrices|=!record.refundTracked;
            foreach(var cost in Costs(record,data))Add(plan.refund,cost.Key,cost.Value);
            plan.levels=checked(plan.levels+record.upgradeTreeLevel);
            // The high-water mark is kept before the level is zeroed, so experience is not granted
            // again for rebought levels.
            record.experienceHighWaterLevel=Mathf.Max(record.experienceHighWaterLevel,record.upgradeTreeLevel);
            record.upgradeTreeLevel=0;
            record.refundTracked=true;
            record.paidResearchCosts=new();

            if(data.thisTreeDataType==LabUpgradaDataSO.TreeDataType.WeaponData)RelockWeapon(plan.result,defaults,data.weaponDataSO);
            if(data.unlockWeaponDataSOs!=null)foreach(var weapon in data.unlockWeaponDataSOs)RelockWeapon(plan.result,defaults,weapon);

            if(data.thisTreeDataType==LabUpgradaDataSO.TreeDataType.FunctionData&&data.functionDataSO&&!defaults.unlockedFunctionList.Contains(data.functionDataSO.name)){
                plan.result.unlockedFunctionList.Remove(data.functionDataSO.name);
                plan.result.remindUnlockedFunctions.Remove(data.functionDataSO.thisFunctionType.ToString());
            }
            if(data.thisTreeDataType==LabUpgradaDataSO.TreeDataType.LevelData&&data.levelDataSO&&!defaults.unlockedLevelList.Contains(data.levelDataSO.name)){
                plan.result.unlockedLevelList.Remove(data.levelDataSO.name);
                plan.result.remindUnlockedLevels.Remove(data.levelDataSO.name);
                // If the relocked planet was the selected one, the selection falls back to index
                // 1.
                if(plan.result.currentChooseLevelIndex==data.levelDataSO.levelIndex)plan.result.currentChooseLevelIndex=1;
            }
        }

        foreach(var refund in plan.refund){
            string name=refund.Key.ToString();
            // The wallet field is found by name: an ore type named Copper maps to the field
            // copperCount. Its new value is MoneyManager's current balance plus the refund, not
            // the value stored in the copy.
            var field=typeof(GameFile).GetField(char.ToLowerInvariant(name[0])+name.Substring(1)+"Count");
            if(field==null)throw new InvalidOperationException("Missing wallet: "+name);
            field.SetValue(plan.result,checked(MoneyManager.instance.GetOreCount(refund.Key)+refund.Value));
        }
        return plan;
    }

    public static void Apply(){
        if(TrainingRange.IsActive)throw new InvalidOperationException("Cannot reset research during practice.");
        var plan=Prepare();
        // With nothing purchased there is nothing to refund, so the save is neither backed up nor
        // rewritten.
        if(plan.levels==0)return;

        var manager=GameFileManager.instance;
        var originalSave=manager.currentGameFile;
        // The pre-reset save goes under a separate key for local saves, and PlayerPrefs.Save
        // flushes it before the save file is replaced.
        PlayerPrefs.SetString(DebugManager.useLocalSaveFile?"labResetBackupLocal":"labResetBackup",JsonUtility.ToJson(originalSave));
        PlayerPrefs.Save();

        manager.currentGameFile=plan.result;
        // If saving the reset copy throws, the original save object is restored and saved again
        // before the exception propagates, so the refund below never runs.
        try{manager.SaveGameFile();}
        catch{
            manager.currentGameFile=originalSave;
            manager.SaveGameFile();
            throw;
        }

        // MoneyManager receives the refund only after the new save was written; SetData then runs
        // against that save.
        foreach(var refund in plan.refund)MoneyManager.instance.AddOre(refund.Key,refund.Value);
        manager.SetData();

        var lab=LabPanel.instance;
        lab.HideUpgradeBuyPanel();
        // Each lab container's level is re-read through LabUpgradeAvailability.SavedLevel so the
        // tree shows the reset levels.
        foreach(var container in lab.GetComponentsInChildren<LabUpgradeContainer>(true))if(container.labUpgradeDataSO)container.level=LabUpgradeAvailability.SavedLevel(container.labUpgradeDataSO);
        lab.ShowPanel();
        lab.diamondCount=plan.result.diamondCount;
        lab.ShowDiamondCountPanel();

        if(TitleCanvas.instance)TitleCanvas.instance.RefreshMenuReminders();
        if(LevelChoosePanel.instance){
            // The planet index is changed only when Prepare moved the selection away from the
            // current planet.
            if(GameManager.instance.currentPlanetIndex!=plan.result.currentChooseLevelIndex)GameManager.instance.SetPlanetIndex(plan.result.currentChooseLevelIndex);
            foreach(var container in LevelChoosePanel.instance.containerList)if(container&&container.levelDataSO)container.ShowContainer();
            LevelChoosePanel.instance.ShowLevelDetail(null);
        }
    }
}
