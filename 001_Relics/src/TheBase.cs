/*
 * Holds the base's health, shield and repair values, and runs every hit and repair through relic
 * events that may change the amounts. LoadData builds maximum health from data, save bonuses,
 * commander level, relic events and the planet multiplier; InitBase, invoked 0.1 s after each
 * enable, applies it and fills health. Hitted applies reductions, shield and relic hooks before
 * subtracting health, reporting, and ending the game at zero. Repair, WaveOver and AddMaxLifeValue
 * add health back. UpdateLifeSlider pushes current health, maximum and shield to the HUD after
 * these changes.
 */
using Outpost4.Relics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TheBase : MonoBehaviour
{
    public static TheBase instance;

    private void Awake()
    {
        instance = this;
        if (!GetComponent<BaseRoller>())
            gameObject.AddComponent<BaseRoller>();
        baseDataSOs = Resources.LoadAll<BaseDataSO>("BaseDataSOs");
    }

    public float lifeMax;
    public float baseRestoreValue;
    public float lifeCurrent;
    public float shieldValue;
    public bool electricShieldActive;
    public bool electricShieldWorking;
    public bool emergencyReloadActive;
    public bool insuranceActive;
    public float insuranceTimer;
    private void OnEnable()
    {
        // Because this runs on every enable, health is refilled each time the base is re-enabled.
        Invoke("InitBase", .1f);
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(.2f);
    }

    void InitBase()
    {
        LoadData();
        lifeCurrent = lifeMax;
        UpdateLifeSlider();
    }

    public SpriteRenderer baseSpriteRenderer;
    public float repairValue;

    BaseDataSO[] baseDataSOs;

    public BaseDataSO currentBaseDataSO;
    public int baseHitDropGold;
    float baseHitDropGoldTimer;
    public float damageReducePercent;
    public System.Action OnLifeValueChange;

    public void Hitted(float damageValue)
    {
        if (TrainingRange.IsActive)
            return;
        if (DebugManager.instance.baseInvincible)
            damageValue = 0;
        // Checked after invincibility, so when both are set the incoming value becomes lifeMax.
        if (DebugManager.instance.baseOneHitDestroy)
            damageValue = lifeMax;
        if (lifeCurrent <= 0f) return;
        // When ProtectBase returns true, the method stops here: no shield change, flash, sound or
        // events.
        if (EnergyBarrier.ProtectBase(damageValue)) return;
        damageValue *= 1f - damageReducePercent;
        damageValue = System.Math.Max(0f, damageValue);
        var envelope = Outpost4.Relics.RelicContext.Capture();
        envelope.damage = damageValue;
        envelope.hitPosition = transform.position;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.BeforeBaseDamage, ref envelope);
        damageValue = envelope.damage;
        // Base index 3 takes 67% of the damage after the relic hook and before the shield.
        if (GameFileManager.instance.currentGameFile.currentChooseBaseIndex == 3)
            damageValue *= .67f;
        // The shield absorbs damage first: 80 incoming against a shield of 30 empties it and
        // leaves 50; against a shield of 100, the shield drops to 20 and no damage remains.
        if (shieldValue >= damageValue)
        {
            shieldValue -= damageValue;
            damageValue = 0f;
        }
        else
        {
            damageValue -= shieldValue;
            shieldValue = 0f;
        }

        var health = RelicContext.Capture();
        health.damage = damageValue;
        health.hitPosition = transform.position;
        // Both hooks share one envelope, so the lethal-damage handlers see damage already changed
        // by the health hook.
        GameEvents.Raise(RelicEventType.BeforeBaseHealthDamage, ref health);
        GameEvents.Raise(RelicEventType.BaseLethalDamage, ref health);
        damageValue = health.damage;

        float before = lifeCurrent;
        lifeCurrent -= damageValue;
        // survivedFatalDamage leaves at least 1 health even when the damage exceeds it.
        if (health.survivedFatalDamage) lifeCurrent = Mathf.Max(1f, lifeCurrent);
        TempDataManager.instance.BaseHitted(damageValue);
        if (damageValue > 0f && before > 0f)
        {
            TempDataManager.instance.baseDamagedThisWave = true;
            var report = RelicContext.Capture();
            // Reported damage is capped at the health before the hit: 50 damage on 20 health
            // reports 20.
            report.previousBaseHealth = before; report.damage = Mathf.Min(before, damageValue);
            WaveReportFlow.BaseDamage(report.damage);
            GameEvents.Raise(RelicEventType.BaseDamageApplied, ref report);
        }
        if (lifeCurrent <= 0)
        {
            lifeCurrent = 0;
            Dead();
        }
        UpdateLifeSlider();
        // Fires only when the base survives, after the death check and slider update.
        if (damageValue > 0f && before > 0f && lifeCurrent > 0f)
        {
            var applied = RelicContext.Capture();
            applied.previousBaseHealth = before;
            applied.damage = Mathf.Min(before, damageValue);
            applied.hitPosition = transform.position;
            GameEvents.Raise(RelicEventType.AfterBaseHealthDamage, ref applied);
        }
        TempDataManager.instance.BaseHitted();
        // Hit flash: HittedOver swaps the default material back 0.1 s later.
        baseSpriteRenderer.material = MaterialsManager.instance.monsterMatHitWhite;
        Invoke("HittedOver", .1f);
        BuffsPanel.instance.CheckBuffs();
        // Gold drops at most once every two seconds; FixedUpdate refills the timer only while
        // baseHitDropGold is positive.
        if (baseHitDropGoldTimer >= 2f)
        {
            baseHitDropGoldTimer = 0f;
            GetGoldEffect.NewGetGoldEffect(transform.position, baseHitDropGold).thisOreType = OreDataSO.OreType.Gold;
        }
        AudioManager.PlayClips("baseHitted");
        MainCam.instance.CamShake();
        OnLifeValueChange?.Invoke();
    }

    void HittedOver()
    {
        baseSpriteRenderer.material = MaterialsManager.instance.monsterMatDef;
    }

    public void UpdateLifeSlider()
    {
        // Guards the division below before any maximum is set.
        if (lifeMax == 0) return;
        BaseLifeSliderPanel.instance.UpdateSlider(lifeCurrent / lifeMax);
        // The text reads current/max, with the shield in parentheses on a second line when it is
        // positive.
        string s = GameEngine.FloatToString(lifeCurrent) + "/" + lifeMax.ToString("#");
        if (shieldValue > 0)
        {
            s += "\n";
            s = s + "(" + shieldValue.ToString("#") + ")";
        }
        BaseLifeSliderPanel.instance.ShowValueText(s);
        BuffsPanel.instance?.CheckBuffs();
    }

    public void Dead()
    {
        GameManager.instance.GameOver();
        GameObject deadEffect = Instantiate(Resources.Load<GameObject>("Prefab/effect/baseExplosionEffect"));
        // The instance has no parent, so this local position is its world position.
        deadEffect.transform.localPosition = new Vector3(0, -3.5f, 0);
        baseSpriteRenderer.color = Color.gray;
        AudioManager.instance.PlayClip("base destroyed");
    }

    public void LoadData()
    {
        float oldMaximum = lifeMax;
        lifeMax = 10;
        lifeMax = DataManager.instance.baseLifeMaxValue;
        lifeMax += GameFileManager.instance.baseAdditionalLifeMax;
        // Commander level adds 2 health per level outside endless levels.
        if (!GameManager.instance.currentPlanetDataSO.endlessLevel)
            lifeMax += CommanderLevelManager.instance.commanderLevel * 2;
        var envelope = RelicContext.Capture();
        envelope.baseMaxHealth = lifeMax;
        GameEvents.Raise(RelicEventType.CalculateBaseStats, ref envelope);
        lifeMax = envelope.baseMaxHealth;
        float lifeMul = GameManager.instance.currentPlanetDataSO.baseLifeMultiplier;
        // Multipliers of 1 or below are ignored, so planets can only raise maximum health here.
        if (lifeMul > 1f) lifeMax *= lifeMul;
        var finalEnvelope = RelicContext.Capture();
        finalEnvelope.baseMaxHealth = lifeMax;
        // The final stats event sees the already multiplied value.
        GameEvents.Raise(RelicEventType.CalculateFinalBaseStats, ref finalEnvelope);
        lifeMax = finalEnvelope.baseMaxHealth;
        RedMushroomScale.Refresh(this);
        // A rise in the maximum is also added to current health, so going from 100 to 120 heals 20
        // and shows text; a fall only clamps.
        if (lifeMax > oldMaximum) AddMaxLifeValue(lifeMax - oldMaximum);
        lifeCurrent = Mathf.Clamp(lifeCurrent, 0, lifeMax);
        baseRestoreValue = DataManager.instance.baseRestoreValue;
        baseRestoreValue += GameFileManager.instance.baseLifeRestore;
        UpdateLifeSlider();
        repairValue = 3f;
        repairValue += GameFileManager.instance.baseRepairAdditionalValue;
        damageReducePercent = GameFileManager.instance.baseAdditionalReduceDamage;
        baseHitDropGold = (int)GameFileManager.instance.baseHitDropGold;
    }
    public void Repair()
    {
        Repair(repairValue);
    }

    public void Repair(float value)
    {
        Repair(value, false);
    }

    void Repair(float value, bool automatic)
    {
        // At full health, the repair is skipped entirely, including the relic event and the text.
        if (lifePercent() >= 1) return;
        var envelope = RelicContext.Capture();
        envelope.repairAmount = value;
        GameEvents.Raise(RelicEventType.BeforeBaseRepair, ref envelope);
        value = envelope.repairAmount;
        float before = lifeCurrent;
        // Negative amounts from relic hooks count as zero; delta is the health actually gained
        // after clamping to lifeMax.
        lifeCurrent = Mathf.Clamp(lifeCurrent + Mathf.Max(0f, value), 0f, lifeMax);
        float delta = lifeCurrent - before;
        UpdateLifeSlider();
        if (automatic && delta > 0f) PolishedHudBar.ShowAutoRepair(delta);
        if (delta > 0f)
        {
            // Automatic repairs use a fixed Chinese or English label; manual repairs use the
            // localized "repair" string.
            string prefix = automatic
                ? LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW ? "自动维修" : "AUTO REPAIR"
                : LocalizationManager.Instance.Get("repair");
            TextEffect repairText = TextEffect.SpawnText(prefix + " +" + delta.ToString("0.##"), transform.position + Vector3.up * .6f);
            if (repairText)
            {
                repairText.SetColor(new Color(.3f, 1f, .65f));
                repairText.SetSize(automatic ? 1.2f : 1f);
            }
        }
        OnLifeValueChange?.Invoke();
    }

    public void AddMaxLifeValue(float value)
    {
        lifeCurrent += value;
        lifeCurrent = Mathf.Clamp(lifeCurrent, 0, lifeMax);
        UpdateLifeSlider();
        // The text shows the full value even when clamping limited the gain.
        TextEffect.SpawnText(LocalizationManager.Instance.Get("addMaxLife") + "  " + value.ToString(), transform.position);
        OnLifeValueChange?.Invoke();
    }

    public float lifePercent()
    {
        return lifeCurrent / lifeMax;
    }

    public void WaveBegin()
    {
    }

    public void WaveOver()
    {
        // The settlement, recovery and recovery-completed events fire in that order before the
        // automatic repair; AfterBaseWaveSettlement fires after it, so its handlers see the
        // repaired health.
        var settlement = RelicContext.Capture();
        GameEvents.Raise(RelicEventType.BaseWaveSettlement, ref settlement);
        var recovery = RelicContext.Capture();
        GameEvents.Raise(RelicEventType.BaseWaveRecovery, ref recovery);
        var recoveryCompleted = RelicContext.Capture();
        GameEvents.Raise(RelicEventType.BaseRecoveryCompleted, ref recoveryCompleted);
        Repair(baseRestoreValue, true);
        var afterSettlement = RelicContext.Capture();
        GameEvents.Raise(RelicEventType.AfterBaseWaveSettlement, ref afterSettlement);
    }

    private void FixedUpdate()
    {
        if (baseHitDropGold <= 0) return;
        if (baseHitDropGoldTimer < 2f)
            baseHitDropGoldTimer += Time.deltaTime;
    }
}
