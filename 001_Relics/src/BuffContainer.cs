/*
 * Drives one row of the buff panel for one relic. CheckBuff, called by BuffsPanel.CheckBuffs,
 * branches on thisBuffType. It reads that relic's stored value from RelicManager (and, for some
 * relics, per-relic counters, weapon lists, gold, base health or fight state) and writes a
 * localized string into buffText through ShowText. Most relic values are fractions multiplied by
 * 100 for display. Float results are appended with default formatting, except for the rows that
 * pass an explicit format string. Start only assigns the icon.
 */
using System.Collections.Generic;
using Outpost4.Relics;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BuffContainer : MonoBehaviour
{
    /// <summary>
    /// BuffsPanel uses the same values to pick the RelicManager field that decides row visibility.
    /// Test has no case in either switch, so its text and visibility are never changed by them.
    /// </summary>
    public enum BuffType
    {
        GoldenBullet, // 金子弹
        CowardsBadge, // 懦夫勋章
        MotherBoard, // 主板
        BossProtocol, // Boss协议
        IronBlock, // 铁块
        EnergyCondenser, // 能量凝聚器
        GoldenDagger, // 金匕首
        ShockWave, // 冲击波
        MachineLearning, // 机器学习
        Lubricant, // 润滑剂
        Catalyst, // 催化剂
        SharpeningStone, // 磨刀石
        Battery, // 电池
        BackupPower, // 随身电源
        EnergyRing, // 能量圈
        Refinery, // 精铸炉
        Preheat, // 预热
        Vengeance, // 复仇
        AlloyPickaxe, // 合金镐
        GoldenSandpaper, // 黄金砂纸
        Dumbbell, // 健身槌
        Hatred, // 仇恨情绪
        MineralResidue, // 矿物残留物
        Wrench, // 数字扳手
        RiflingPolish, // 膛线抛光
        ScrapeItAll, // 聚宝锟铻扫把
        Test
    }
    public BuffType thisBuffType;
    public Sprite buffIcon;
    public Text buffText;
    public Image iconImage;
    
    private void Start()
    {
        iconImage.sprite = buffIcon;
        GameEngine.FixImageWithSize(iconImage, 25f);
    }
    
    public void CheckBuff()
    {
        switch (thisBuffType)
        {
            case BuffType.GoldenBullet:
                // Example: goldenBullet 0.15 → 15 → "15%".
                float _goldBulletPercent = RelicManager.instance.goldenBullet * 100;
                ShowText(_goldBulletPercent + "%");
                break;
            case BuffType.CowardsBadge:
                // The bonus counts only while the base is at full health. Any lost health shows a
                // red "notActivated".
                if(TheBase.instance.lifePercent() < 1) ShowText(Trans("notActivated"), Color.red);
                else
                {
                    float _cowardsBadgePercent = RelicManager.instance.cowardsBadge * 100;
                    ShowText(_cowardsBadgePercent + "%");
                }
                break;
            case BuffType.MotherBoard:
                float _mBCount = WeaponManager.instance.weaponsList.Count;
                float _mBValue = RelicManager.instance.motherBoard;
                // The bonus scales with the number of equipped weapons. Example: 0.05 with 3
                // weapons → 0.05 × 100 × 3 = "15%".
                float _mBPercent = _mBValue * 100 * _mBCount;
                ShowText(_mBPercent + "%");
                break;
            case BuffType.BossProtocol:
                // The value is shown only during a boss wave. A missing modular relic falls back
                // to 0 through the null-conditional and ?? operators.
                RelicContext _bossProtocalContext = RelicContext.Capture();
                if (_bossProtocalContext.IsBossWave)
                {
                    float _bosProtocalValue = RelicManager.instance.GetModularRelic("bossProtocal")?.TotalValue ?? 0;
                    float _bosProtocalPercent = _bosProtocalValue * 100;
                    ShowText(_bosProtocalPercent + "%");
                }
                else ShowText(Trans("notActivated"), Color.red);
                break;
            case BuffType.IronBlock:
                RelicInstance _ironBlockRelic = RelicManager.instance.GetModularRelic("ironBlock");
                // A missing relic shows 0%.
                float _ironBlockValue = _ironBlockRelic == null ? 0 : _ironBlockRelic.ClearedWaveDamageBonus;
                float _ironBlockPercent = _ironBlockValue * 100;
                ShowText(_ironBlockPercent + "%");
                break;
            case BuffType.EnergyCondenser:
                string _ecString = Trans("energyType");
                float _ecValue = RelicManager.instance.energyCondenser;
                float _ecPercent = _ecValue * 100;
                ShowText(_ecString + _ecPercent + "%");
                break;
            case BuffType.Wrench:
                RelicInstance _wrenchRelic = RelicManager.instance.GetModularRelic("wrench");
                float _wrenchValue = _wrenchRelic == null ? 0 : _wrenchRelic.UpgradeDamageBonus;
                float _wrenchPercent = _wrenchValue * 100;
                ShowText(_wrenchPercent + "%");
                break;
            case BuffType.GoldenDagger:
                float _goldenDaggerCount = RelicManager.instance.goldenDagger;
                // One percent per gold, with negative gold treated as 0, capped by goldenDagger.
                // Example: cap 0.3 with 12 gold → min(0.3, 0.12) → "12%". With 50 gold → min(0.3,
                // 0.5) → "30%".
                float _goldenDaggerValue = Mathf.Min(_goldenDaggerCount, Mathf.Max(0, MoneyManager.instance.goldCount) * 0.01f);
                float _goldenDaggerPercent = _goldenDaggerValue * 100;
                ShowText(_goldenDaggerPercent + "%");
                break;
            case BuffType.ShockWave:
                float _swValue = RelicManager.instance.shockwave;
                float _swPercent = _swValue * 100;
                ShowText(_swPercent + "%");
                break;
            case BuffType.MachineLearning:
                List<WeaponBase> _weaponBaseList = WeaponManager.instance.weaponsList;
                string _machineLString = "";
                RelicInstance _machineLearningRelic = RelicManager.instance.GetModularRelic("machineLearning");
                // Adds one entry per weapon whose current bullet type is Bullet. Each entry is
                // TotalValue times that weapon's kill counter, keyed by its instance ID and capped
                // at 2 (200%). Example: 0.01 × 150 kills = 1.5 → "150% ".
                foreach (var _weaponBase in _weaponBaseList)
                {
                    if (_weaponBase.currentBulletType == Bullet.BulletType.Bullet)
                    {
                        float _machineLValue = Mathf.Min(2, _machineLearningRelic == null ? 0 : _machineLearningRelic.TotalValue * _machineLearningRelic.GetCounter("kills:" + _weaponBase.GetInstanceID()));
                        float _machineLPercent = _machineLValue * 100;
                        _machineLString += Trans(GameEngine.FirstCharacterLow(_weaponBase.currentWeaponType.ToString())) + _machineLPercent + "% ";
                    }
                }
                ShowText(_machineLString);
                break;
            case BuffType.Lubricant:
                string _lubricantText = "";
                foreach (WeaponBase _weaponBase in WeaponManager.instance.weaponsList)
                {
                    if (_weaponBase.weaponDataSO.thisBulletType == Bullet.BulletType.Bullet)
                    {
                        RelicInstance _lubricantRelic = RelicManager.instance.GetModularRelic("lubricant");
                        // Reads 0 outside the Fighting state or without the relic. Otherwise the
                        // attack counter is capped at TotalValue × 100 and is already in percent
                        // units, so it is not multiplied again. Example: TotalValue 0.3 with 45
                        // attacks → min(30, 45) → "30%".
                        float _lubricantValue = _lubricantRelic == null || GameManager.instance.thisGameState != GameManager.GameState.Fighting ? 0 : Mathf.Min(_lubricantRelic.TotalValue * 100, _lubricantRelic.GetCounter("attacks:" + _weaponBase.GetInstanceID()));
                        _lubricantText += Trans(GameEngine.FirstCharacterLow(_weaponBase.currentWeaponType.ToString())) + _lubricantValue + "%";
                    }
                }
                ShowText(_lubricantText);
                break;
            case BuffType.Catalyst:
                string _catalystString = Trans("explosiveType");
                float _catalystValue = RelicManager.instance.catalyst;
                float _catalystPercent = _catalystValue * 100;
                ShowText(_catalystString + _catalystPercent + "%");
                break;
            case BuffType.SharpeningStone:
                string _sharpeningStoneText = "";
                foreach (WeaponBase _weaponBase in WeaponManager.instance.weaponsList)
                {
                    // Only weapons with at least 15 kills this round are listed. With none, the
                    // text is empty.
                    if (_weaponBase.killMonstersCountThisRound >= 15)
                        _sharpeningStoneText += Trans(GameEngine.FirstCharacterLow(_weaponBase.currentWeaponType.ToString())) + " +" + RelicManager.instance.sharpeningStone * 100 + "% ";
                }
                ShowText(_sharpeningStoneText);
                break;
            case BuffType.Battery:
                // The attack-speed part is fixed. The energy part is 10 plus battery × 100;
                // battery 0.05 → "+15%".
                ShowText(Trans("attackSpeed") + " +10% / " + Trans("energyType") + " +" + (10 + RelicManager.instance.battery * 100) + "%");
                break;
            case BuffType.BackupPower:
                // Active only after 10 seconds of fighting. The inactive text is colored with a
                // rich-text tag while the color argument stays white, so buffText must allow rich
                // text to show red.
                if (GameManager.instance.thisGameState == GameManager.GameState.Fighting && GameManager.instance.fightningTimer >= 10) ShowText(Trans("damage") + (RelicManager.instance.backupPower * 100) + "%");
                else ShowText("<color=red>" + Trans("notActivated") + "</color>");
                break;
            case BuffType.EnergyRing:
                ShowText(Trans("explosiveType") + (RelicManager.instance.energyRing * 100) + "%" + Trans("radius") + " -20%");
                break;
            case BuffType.Refinery:
                // The duration penalty is a fixed -60%, while the damage part comes from refinery.
                ShowText(LocalizationManager.Instance.Get("bioChamicalType") + LocalizationManager.Instance.Get("damage") + (RelicManager.instance.refinery * 100) + "%" + LocalizationManager.Instance.Get("lastTime") + "-" + 60 + "%");
                break;
            case BuffType.Preheat:
                if (GameManager.instance.thisGameState == GameManager.GameState.Fighting && GameManager.instance.fightningTimer >= 10) ShowText((RelicManager.instance.preheat * 100) + "%");
                else ShowText(GameManager.instance.thisGameState != GameManager.GameState.Fighting ? Trans("notActivated") : $"{Mathf.Max(0, 10 - GameManager.instance.fightningTimer):#}s");
                break;
            case BuffType.Vengeance:
                // Needs a live base with a positive maximum and health under 30%. Otherwise the
                // row reads "notActivated" in the default white.
                if (TheBase.instance.lifeMax > 0 && TheBase.instance.lifeCurrent > 0 && TheBase.instance.lifePercent() < 0.3f)
                    ShowText((RelicManager.instance.vengeance * 100) + "%");
                else ShowText(Trans("notActivated"));
                break;
            case BuffType.AlloyPickaxe:
                // Shown as a plain number, not a percent: the smaller of the relic's cap and the
                // mineBonus counter.
                ShowText(Mathf.Min(RelicManager.instance.alloyPickaxe, RelicManager.instance.GetModularRelic("alloyPickaxe")?.GetCounter("mineBonus") ?? 0)+"");
                break;
            case BuffType.GoldenSandpaper:
                // The "0.##" format drops trailing zeros: 0.125 → 12.5 → "12.5%".
                ShowText(((RelicManager.instance.GetModularRelic("goldenSandpaper")?.RewardGoldDamageBonus ?? 0) * 100).ToString("0.##") + "%");
                break;
            case BuffType.Dumbbell:
                // Reroll count times the per-reroll value: 4 rerolls × 0.02 → "8%".
                ShowText(((RelicManager.instance.GetModularRelic("dumbbell")?.GetCounter("rerolls") ?? 0) * RelicManager.instance.dumbbell * 100) + "%");
                break;
            case BuffType.Hatred:
                // Health hits times hatred, capped at 0.6: 20 hits × 0.05 = 1.0 → 0.6 → "60%".
                ShowText(Mathf.Min(0.6f, (RelicManager.instance.GetModularRelic("hatred")?.GetCounter("healthHits") ?? 0) * RelicManager.instance.hatred) * 100 + "%");
                break;
            case BuffType.MineralResidue:
                ShowText((RelicManager.instance.GetModularRelic("mineralResidue")?.MiningDamageBonus ?? 0)*100 + "%");
                break;
            case BuffType.RiflingPolish:
                List<WeaponBase> _allWeapons = WeaponManager.instance.weaponsList;
                string _riflingPolishText = "";
                foreach (WeaponBase _weaponBase in _allWeapons)
                {
                    if (_weaponBase.currentBulletType == Bullet.BulletType.Bullet)
                    {
                        // The crit bonus per bullet weapon is riflingPolish times that weapon's
                        // upgrade counter. Example: 0.03 × 2 upgrades → 6 → "+6%", and each weapon
                        // line ends with a newline.
                        float _bonus = RelicManager.instance.riflingPolish * (RelicManager.instance.GetModularRelic("riflingPolish")?.GetCounter("upgrades:" + _weaponBase.GetInstanceID()) ?? 0) * 100;
                        _riflingPolishText += LocalizationManager.Instance.Get(GameEngine.FirstCharacterLow(_weaponBase.currentWeaponType.ToString())) + " +" + _bonus.ToString("0.#") + "%\n";
                    }
                }
                ShowText(LocalizationManager.Instance.Get("crit") + _riflingPolishText);
                break;
            case BuffType.ScrapeItAll:
                // Poor-wave counter times scrapeItAll: 3 × 0.05 → "15%".
                ShowText(((RelicManager.instance.GetModularRelic("scrapeItAll")?.GetCounter("poorWaves") ?? 0) * RelicManager.instance.scrapeItAll * 100) + "%");
                break;
        }
    }

    /// <summary>
    /// Defaults to white, so a row that was red earlier is recolored when it becomes active.
    /// </summary>
    public void ShowText(string _string)
    {
        ShowText(_string, Color.white);
    }
    
    public void ShowText(string _string, Color _color)
    {
        buffText.text = _string;
        buffText.color = _color;
    }

    public string Trans(string _string)
    {
        return LocalizationManager.Instance.Get(_string);
    }
}
