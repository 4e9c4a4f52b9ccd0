/*
 * Runs a once-per-run base retrofit. After wave 1, QueueAfterWave may roll two or three style
 * offers and queue a to-do event. OpenDelivery then shows the choice, and TryChoose stores the
 * pick in TempDataManager and reloads base and weapon stats. While a style is active, relic events
 * passed to OnEvent scale damage, radius, duration, fire rate, max health and free rerolls.
 * SettleWave counts the waves finished after the choice, which drives Evolution growth, Fortress
 * repairs and extra supplies. BaseRetrofitCatalog supplies each style's localized text, accent
 * colour, sprite and foundation height.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Outpost4.Relics;
using UnityEngine;
using UnityEngine.UI;

public static partial class BaseRetrofit {
    /// <summary>
    /// Style ids are contiguous from 1 to 8, which ValidId, the RollOffers loop and the catalog
    /// index rely on; 0 means no retrofit.
    /// </summary>
    public const int Bio = 1, Mechanical = 2, Explosive = 3, Ballistic = 4;
    public const int Fortress = 5, Energy = 6, Evolution = 7, Logistics = 8;
    public static bool ChannelEnabled => true;

    /// <summary>
    /// Every condition must hold: the research is unlocked, this is not a demo, the planet does not
    /// use the leave-with-base-destroyed story animation, and the training range is not active.
    /// </summary>
    public static bool Eligible =>
        ChannelEnabled && BaseRetrofitResearch.FeatureUnlocked &&
        DebugManager.instance && !DebugManager.instance.demo &&
        GameManager.instance && GameManager.instance.currentPlanetDataSO &&
        !GameManager.instance.currentPlanetDataSO.leavePlanetWithBaseDestroyedStoryAnimation &&
        !TrainingRange.IsActive;

    /// <summary>
    /// Returns the stored id only while eligible and researched, and 0 otherwise, so every effect
    /// switches off without clearing the saved choice.
    /// </summary>
    public static int ActiveId => Eligible && TempDataManager.instance &&
        BaseRetrofitResearch.IsStyleUnlocked(TempDataManager.instance.retrofitId)
        ? TempDataManager.instance.retrofitId : 0;

    public static bool ValidId(int id) => id >= Bio && id <= Logistics;
    /// <summary>
    /// Maps a style to the integer value of the bullet type it boosts. Fortress, Evolution and
    /// Logistics return -1, so they never match a weapon category.
    /// </summary>
    public static int Category(int id) => id == Bio ? 3 : id == Mechanical ? 2 :
        id == Explosive ? 4 : id == Ballistic ? 0 : id == Energy ? 1 : -1;
    /// <summary>
    /// -1 never equals a bullet type, so styles without a category always give 1.
    /// </summary>
    public static float DamageMultiplier(int id, Bullet.BulletType category) =>
        Category(id) != (int)category ? 1f : 1.2f;
    /// <summary>
    /// Adds 2% per completed wave, clamped to 10 waves: 4 waves give 1.08, and 15 waves still give
    /// 1.2.
    /// </summary>
    public static float GrowthMultiplier(int completed) =>
        1f + Mathf.Clamp(completed, 0, 10) * .02f;

    /// <summary>
    /// Ballistic boosts only the first 8 seconds of combat. Energy needs 5 seconds since the last
    /// recorded loss: with a loss at 6s, the boost starts at 11s.
    /// </summary>
    public static float SpeedMultiplier(int id, Bullet.BulletType category, bool fighting,
        float elapsed, float lastLoss) {
        if (!fighting) return 1f;
        if (id == Ballistic && category == Bullet.BulletType.Bullet && elapsed < 8f) return 1.15f;
        if (id == Energy && category == Bullet.BulletType.Energy && elapsed - lastLoss >= 5f) return 1.1f;
        return 1f;
    }

    /// <summary>
    /// A null weapon, or a style with no category, gives the normal weight of 1.
    /// </summary>
    public static int SupplyWeight(WeaponDataSO weapon) => weapon && Category(ActiveId) ==
        (int)weapon.thisBulletType ? 2 : 1;
    /// <summary>
    /// Only weapon branches get the 10% discount: Logistics covers all of them, and Mechanical
    /// covers only mechanical weapons.
    /// </summary>
    public static float UpgradePriceMultiplier(UpgradeBranchDataSO branch) =>
        branch && branch.thisUpgradeBranchType == UpgradeBranchType.Weapon &&
        (ActiveId == Logistics || (ActiveId == Mechanical && branch.currentWeaponDataSO &&
         branch.currentWeaponDataSO.thisBulletType == Bullet.BulletType.Mechanical)) ? .9f : 1f;

    /// <summary>
    /// A 4-second effect from a biochemical source lasts 5 seconds under Bio.
    /// </summary>
    public static float DotDuration(float seconds, WeaponBase source) =>
        ActiveId == Bio && source && source.currentBulletType == Bullet.BulletType.BioChamical
            ? seconds * 1.25f : seconds;
    public static float PoisonPower(WeaponBase source) => source
        ? DamageMultiplier(ActiveId, source.currentBulletType) : 1f;

    /// <summary>
    /// Zeroes every per-run field and gives a fresh offer list. It then refreshes the view so any
    /// retrofit appearance is reset. The data argument must be non-null.
    /// </summary>
    public static void ResetRun(TempDataManager data) {
        data.retrofitId = data.retrofitChosenWave = data.retrofitCompletedWaves =
            data.retrofitLastSettledWave = 0;
        data.retrofitLastHealthLoss = 0;
        data.retrofitOffered = false;
        data.retrofitOffers = new List<int>();
        RefreshAppearance();
    }

    /// <summary>
    /// Offers at most once, only when nothing is chosen, only after wave 1, and not when wave 1 is
    /// the final wave.
    /// </summary>
    public static bool ShouldOffer(bool eligible, bool alreadyOffered, int selected, int wave,
        bool lastWave) => eligible && !alreadyOffered && selected == 0 &&
        wave == 1 && !lastWave;

    public static void QueueAfterWave() {
        var game = GameManager.instance;
        var data = TempDataManager.instance;
        if (!game || !data || !ShouldOffer(Eligible, data.retrofitOffered, data.retrofitId, game.waveIndex,
            !game.currentPlanetDataSO.endlessLevel && game.waveIndex >= game.waveTotal)) return;

        // owned holds the categories of weapon branches already held. unlocked adds the categories
        // of weapons that are not destroyed and are available here: all of them in endless mode,
        // or those on the planet list or in the save's unlocked list.
        var unlocked = new HashSet<int>();
        var owned = new HashSet<int>();
        if (UpgradeManager.instance)
            foreach (var branch in UpgradeManager.instance.currentGotBranchDataSOsList)
                if (branch && branch.thisUpgradeBranchType == UpgradeBranchType.Weapon &&
                    branch.currentWeaponDataSO) owned.Add((int)branch.currentWeaponDataSO.thisBulletType);
        foreach (var weapon in Resources.LoadAll<WeaponDataSO>("WeaponDataSOs"))
            if (weapon && (!WeaponManager.instance || !WeaponManager.instance.IsWeaponDestroyed(weapon.thisWeaponType)) &&
                (game.currentPlanetDataSO.endlessLevel || game.currentPlanetDataSO.customUnlockWeaponDataSOList.Contains(weapon) ||
                 (GameFileManager.instance && GameFileManager.instance.currentGameFile.unlockedWeaponList.Contains(weapon.name))))
                unlocked.Add((int)weapon.thisBulletType);
        // Owned categories count as available even when no loadable weapon qualifies.
        unlocked.UnionWith(owned);

        // Marking the offer before queueing stops later waves from rolling again, and the event is
        // added only once.
        data.retrofitOffers = RollOffers(owned, unlocked, null);
        data.retrofitOffered = true;
        if (!game.toDoEventList.Contains(ToDoEventType.baseRetrofit)) game.toDoEventList.Add(ToDoEventType.baseRetrofit);
    }

    /// <summary>
    /// Draws from the researched styles (null means BaseRetrofitResearch.UnlockedIds) whose weapon
    /// category can appear this run; Fortress, Evolution and Logistics always qualify. The first
    /// offer favours an owned category. Only the free 4 and 6 researched gives a choice of two.
    /// </summary>
    public static List<int> RollOffers(HashSet<int> owned, HashSet<int> unlocked, HashSet<int> research) {
        research = research ?? BaseRetrofitResearch.UnlockedIds();
        var pool = new List<int>(); var favoured = new List<int>(); var result = new List<int>();
        // Styles qualify if researched and either have no category or one that can appear; owned
        // categories are set aside to be favoured.
        for (int id = Bio; id <= Logistics; id++)
            if (research.Contains(id) && (Category(id) < 0 || unlocked.Contains(Category(id))))
                (owned.Contains(Category(id)) ? favoured : pool).Add(id);
        // Takes one favoured style first if any exist. The other favoured styles then join the
        // general pool.
        Pick(favoured, result);
        pool.AddRange(favoured);
        while (result.Count < (research.Count > 2 ? 3 : 2) && pool.Count > 0) Pick(pool, result);
        return result;
    }
    static void Pick(List<int> pool, List<int> result) {
        // Removing the drawn entry keeps offers unique; the integer Random.Range excludes its
        // upper bound.
        if (pool.Count == 0) return;
        int index = UnityEngine.Random.Range(0, pool.Count);
        result.Add(pool[index]); pool.RemoveAt(index);
    }
    public static void OpenDelivery() {
        if (BaseRetrofitPanel.IsOpen) return;
        var game = GameManager.instance; var data = TempDataManager.instance;
        // When there is nothing to deliver, the pending event is finished only if it heads the
        // queue, so the queue does not stall on it.
        if (!Eligible || !data || data.retrofitId != 0 || data.retrofitOffers.Count < 2) {
            if (game && game.toDoEventList.Count > 0 && game.toDoEventList[0] == ToDoEventType.baseRetrofit)
                game.EventOver();
            return;
        }
        WaveReportFlow.RetrofitSupply(BaseRetrofitPanel.Open);
    }
    public static bool TryChoose(int id) {
        var data = TempDataManager.instance; var game = GameManager.instance;
        // The choice is accepted only if it was offered, is researched, no style is set yet, and
        // the retrofit event is first in the queue.
        if (!Eligible || !data || !ValidId(id) || !BaseRetrofitResearch.IsStyleUnlocked(id) ||
            data.retrofitId != 0 || !data.retrofitOffered ||
            !data.retrofitOffers.Contains(id) || game.toDoEventList.Count == 0 ||
            game.toDoEventList[0] != ToDoEventType.baseRetrofit) return false;
        // Setting the chosen and last-settled wave to the current wave means only later waves
        // count toward growth and repairs.
        data.retrofitId = id; data.retrofitChosenWave = game.waveIndex;
        data.retrofitLastSettledWave = game.waveIndex; data.retrofitCompletedWaves = 0;
        data.retrofitLastHealthLoss = 0;
        if (TheBase.instance) {
            // The health fraction is taken before LoadData reapplies stats: 60/100 becomes 78/130
            // under Fortress. A zero maximum is treated as full health.
            float ratio = TheBase.instance.lifeMax > 0 ? TheBase.instance.lifeCurrent / TheBase.instance.lifeMax : 1;
            TheBase.instance.LoadData();
            TheBase.instance.lifeCurrent = Mathf.Clamp01(ratio) * TheBase.instance.lifeMax;
            TheBase.instance.UpdateLifeSlider();
        }
        // Weapons reload so the new style's stat events take effect at once.
        if (WeaponManager.instance)
            foreach (var weapon in WeaponManager.instance.weaponsList)
                if (weapon) weapon.LoadData();
        UpgradePanel.instance?.RefreshContainers();
        RefreshAppearance();
        return true;
    }

    public static void RefreshAppearance() {
        if (!TheBase.instance) return;
        var view = TheBase.instance.GetComponent<BaseRetrofitView>();
        // A view is added only for an active style; an existing view still refreshes when the id
        // is 0.
        if (!view && ActiveId != 0) view = TheBase.instance.gameObject.AddComponent<BaseRetrofitView>();
        if (view) view.Refresh();
    }

    public static void OnEvent(RelicEventType type, ref RelicContext c) {
        // ValidId rejects the 0 returned when no style is active.
        int id = ActiveId; if (!ValidId(id)) return;
        var data = TempDataManager.instance;
        switch (type) {
            case RelicEventType.CalculateWeaponStats:
                c.damage *= DamageMultiplier(id, c.bulletType);
                if (id == Explosive && c.bulletType == Bullet.BulletType.Explosive) c.radius *= 1.1f;
                if (id == Bio && c.bulletType == Bullet.BulletType.BioChamical) c.duration *= 1.25f;
                break;
            case RelicEventType.BeforeWeaponDamage: if (id == Evolution) c.damage *= GrowthMultiplier(data.retrofitCompletedWaves); break;
            case RelicEventType.CalculatePoisonDamage: if (id == Evolution) c.damage *= GrowthMultiplier(data.retrofitCompletedWaves); break;
            case RelicEventType.CalculateAttackSpeed:
                c.attackSpeed *= SpeedMultiplier(id, c.bulletType, c.isFighting, c.combatElapsed,
                    data.retrofitLastHealthLoss); break;
            // Resetting at wave start makes the Energy timer count from the start of each wave.
            case RelicEventType.WaveStarted: data.retrofitLastHealthLoss = 0; break;
            // Only positive damage restarts the Energy no-loss timer.
            case RelicEventType.BaseDamageApplied: if (c.damage > 0) data.retrofitLastHealthLoss = c.combatElapsed; break;
            case RelicEventType.CalculateFinalBaseStats: if (id == Fortress) c.baseMaxHealth *= 1.3f; break;
            case RelicEventType.CalculateSupplyRefresh:
                // Logistics grants one extra reroll, and only on the first offer of a weapon or
                // relic supply.
                if (id == Logistics && c.initialSupply && (c.supplyType == ToDoEventType.weaponChoose ||
                    c.supplyType == ToDoEventType.relicChoose)) c.freeRefreshes++;
                break;
            case RelicEventType.WaveRewardsSettled: SettleWave(c.waveIndex); break;
        }
    }

    public static void SettleWave(int wave) {
        var data = TempDataManager.instance; var game = GameManager.instance; int id = ActiveId;
        // Requiring a wave newer than both the chosen and last settled wave stops repeat calls for
        // one wave from counting twice; choosing on wave 1 and settling wave 2 gives a count of 1.
        if (id == 0 || !data || !game || wave <= data.retrofitChosenWave ||
            wave <= data.retrofitLastSettledWave) return;
        data.retrofitLastSettledWave = wave; data.retrofitCompletedWaves++;
        // The repair is 5% of max health and is skipped once the base has no life left.
        if (id == Fortress && TheBase.instance && TheBase.instance.lifeCurrent > 0)
            TheBase.instance.Repair(TheBase.instance.lifeMax * .05f);
        bool lastWave = !game.currentPlanetDataSO.endlessLevel && wave >= game.waveTotal;
        // Extra supply fires only when the count hits exactly 10 or 20, so at most two per run;
        // skipped on the final wave and outside the Playing state, where the event would not
        // be processed.
        if (id == Evolution && (data.retrofitCompletedWaves == 10 || data.retrofitCompletedWaves == 20) &&
            !lastWave && game.thisGamePlayingState == GameManager.GamePlayingState.Playing)
            game.toDoEventList.Add(ToDoEventType.weaponChoose);
    }
}
/// <summary>
/// Catalog of the eight styles. foundationInsets is indexed by id - 1 and gives a fraction of each
/// sprite's height.
/// </summary>
public static class BaseRetrofitCatalog {
    static readonly float[] foundationInsets = {
        .043761637f, .035779815f, .0637037f, .04194471f,
        .05946935f, .03784693f, .0859375f, .01926298f,
    };
    /// <summary>
    /// The sprite is loaded on first use from a two-digit path such as base-05 and cached; a failed
    /// load stays null and is retried on each access.
    /// </summary>
    public sealed class Definition {
        public readonly int Id; public readonly string NameZh, NameEn, DescZh, DescEn;
        public readonly Color Accent; Sprite sprite;
        public Definition(int id, string zh, string en, string descZh, string descEn, Color accent) {
            Id = id; NameZh = zh; NameEn = en; DescZh = descZh; DescEn = descEn; Accent = accent;
        }
        public string Name => Text("retrofit_" + Id + "_name", NameZh, NameEn);
        public string Description => Text("retrofit_" + Id + "_desc", DescZh, DescEn);
        public Sprite Sprite => sprite ? sprite : sprite = Resources.Load<Sprite>("BaseRetrofits/base-" + Id.ToString("00"));
    }
    /// <summary>
    /// Entries are ordered so that All[id - 1] has that Id, which Get relies on.
    /// </summary>
    public static readonly Definition[] All = {
        new Definition(1, "生化培养基地", "BIO CULTIVATION", "生化武器伤害 +20%\n生化武器补给权重 ×2\n生化持续伤害时间 +25%",
            "Biochemical damage +20%\nBiochemical supply weight ×2\nBiochemical damage-over-time duration +25%", new Color(.38f, .9f, .57f)),
        new Definition(2, "机械制造基地", "MECHANICAL FOUNDRY", "机械武器伤害 +20%\n机械武器补给权重 ×2\n机械武器升级费用 -10%",
            "Mechanical damage +20%\nMechanical supply weight ×2\nMechanical weapon upgrade costs -10%", new Color(1, .62f, .25f)),
        new Definition(3, "爆破核心基地", "DEMOLITION CORE", "爆炸武器伤害 +20%\n爆炸武器补给权重 ×2\n爆炸半径 +10%",
            "Explosive damage +20%\nExplosive supply weight ×2\nExplosion radius +10%", new Color(1, .39f, .33f)),
        new Definition(4, "弹道军械基地", "BALLISTIC ARSENAL", "子弹武器伤害 +20%\n子弹武器补给权重 ×2\n每波前8秒：子弹武器射速 +15%",
            "Bullet damage +20%\nBullet supply weight ×2\nFirst 8s of each wave: bullet fire rate +15%", new Color(1, .82f, .38f)),
        new Definition(5, "装甲要塞基地", "ARMORED FORTRESS", "基地最大生命 +30%\n从下一波起，波后恢复5%最大生命\n改造时保留当前生命比例",
            "Maximum base HP +30%\nAfter subsequent waves: repair 5% max HP\nRetains current health percentage on retrofit", new Color(.94f, .82f, .57f)),
        new Definition(6, "能量核心基地", "ENERGY CORE", "能量武器伤害 +20%\n能量武器补给权重 ×2\n战斗中5秒未损失生命：能量射速 +10%",
            "Energy damage +20%\nEnergy supply weight ×2\nAfter 5s without HP loss in combat: energy fire rate +10%", new Color(.25f, .83f, 1)),
        new Definition(7, "进化矩阵基地", "EVOLUTION MATRIX", "改造后每过一波：所有武器伤害 +2%\n伤害成长上限 +20%\n每过10波：额外一次武器补给，每局最多2次",
            "Each subsequent wave: all weapon damage +2%\nDamage growth capped at +20%\nEvery 10 subsequent waves: extra weapon supply, max 2 per run", new Color(.55f, .68f, 1)),
        new Definition(8, "后勤指挥基地", "LOGISTICS COMMAND", "每次武器/遗物补给：额外1次免费刷新\n所有武器升级费用 -10%\n免费刷新仅限当次补给",
            "Each weapon/relic supply: +1 free reroll\nAll weapon upgrade costs -10%\nRerolls expire with the supply", new Color(.48f, .88f, .9f)),
    };
    public static Definition Get(int id) => BaseRetrofit.ValidId(id) ? All[id - 1] : null;
    /// <summary>
    /// Converts the inset to pixels, measures from the pivot and scales to world units. Inset .05
    /// on a 200-pixel sprite with pivot y 100 at 100 ppu gives (10 - 100) / 100 = -0.9. An invalid
    /// id gives no definition.
    /// </summary>
    public static float FoundationY(int id) {
        var sprite = Get(id).Sprite;
        return (foundationInsets[id - 1] * sprite.rect.height - sprite.pivot.y) / sprite.pixelsPerUnit;
    }
    /// <summary>
    /// A localized value is used unless it starts with "#", and escaped \n becomes a real newline.
    /// Otherwise Chinese or Traditional Chinese settings get the Chinese text, and all other cases,
    /// including no manager, get English.
    /// </summary>
    public static string Text(string key, string zh, string en) {
        var l = LocalizationManager.Instance;
        if (l) { string v = l.Get(key); if (!v.StartsWith("#")) return v.Replace("\\n", "\n"); }
        return l && (l.CurrentLang == Lang.zh || l.CurrentLang == Lang.zhTW) ? zh : en;
    }
}
