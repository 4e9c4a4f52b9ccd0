/*
 * Keeps the list of spawned weapons and a per-type count of permanently destroyed weapons.
 * CheckWeapons instantiates prefab copies for each unlocked branch whose type is not yet present,
 * and InitWeapon spreads copies on a half-circle after subtracting destroyed ones. The destroyed
 * counts can be captured and restored as a serializable list. FixedUpdate ticks the shared-ammo
 * relic, firing a random eligible weapon when its cooldown ends, and refreshes each weapon's
 * damage slider roughly every 0.2 s. Wave and upgrade calls fan out to every weapon and raise
 * relic events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeaponManager : MonoBehaviour
{
    public static WeaponManager instance;
    /// <summary>
    /// One dictionary entry as a plain serializable pair, since the capture is returned as a list.
    /// </summary>
    [Serializable]
    public class DestroyedWeaponState
    {
        public WeaponType type;
        public int count;
    }

    private float timer;
    public List<DestroyedWeaponState> CaptureDestroyedWeapons()
    {
        List<DestroyedWeaponState> saved = new List<DestroyedWeaponState>();
        foreach (KeyValuePair<WeaponType, int> destroyed in destroyedWeapons)
            saved.Add(new DestroyedWeaponState { type = destroyed.Key, count = destroyed.Value });
        return saved;
    }

    /// <summary>
    /// Clears first so counts from a previous run do not survive; null leaves nothing destroyed,
    /// entries with count 0 or less are dropped, and a repeated type keeps its last count.
    /// </summary>
    public void RestoreDestroyedWeapons(List<DestroyedWeaponState> saved)
    {
        destroyedWeapons.Clear();
        if (saved == null) return;
        foreach (DestroyedWeaponState destroyed in saved)
            if (destroyed.count > 0) destroyedWeapons[destroyed.type] = destroyed.count;
    }

    /// <summary>
    /// True only when some copy was destroyed and no live copy of that type remains.
    /// </summary>
    public bool IsWeaponDestroyed(WeaponType type)
    {
        return destroyedWeapons.ContainsKey(type) && !weaponsList.Exists(weapon => weapon && weapon.currentWeaponType == type);
    }

    public void ResetDestroyedWeapons()
    {
        destroyedWeapons.Clear();
    }

    public void DestroyWeaponPermanently(WeaponBase weapon)
    {
        // Only weapons still in the list are counted, so a repeated call for the same weapon does
        // nothing.
        if (!weapon || !weaponsList.Remove(weapon)) return;
        WeaponType type = weapon.currentWeaponType;
        destroyedWeapons.TryGetValue(type, out int count);
        destroyedWeapons[type] = count + 1;
        // Deactivating first hides the weapon immediately, since Destroy takes effect at the end
        // of the frame.
        weapon.gameObject.SetActive(false);
        Destroy(weapon.gameObject);
        // Once the last copy of a type is gone, its weapon branches are removed and a current
        // branch selection of that type is cleared.
        if (!weaponsList.Exists(remaining => remaining && remaining.currentWeaponType == type))
        {
            UpgradeManager.instance.currentGotBranchDataSOsList.RemoveAll(branch =>
                branch.thisUpgradeBranchType == UpgradeBranchType.Weapon && branch.thisWeaponType == type);
            if (TempDataManager.instance.currentUpgradeBranchDataSO &&
                TempDataManager.instance.currentUpgradeBranchDataSO.thisWeaponType == type)
                TempDataManager.instance.currentUpgradeBranchDataSO = null;
        }
        if (WeaponDisplayPanel.instance) WeaponDisplayPanel.instance.SpawnContainers();
    }

    /// <summary>
    /// Non-null only while a shared-ammo shot is firing; the finally block resets it even if Fire
    /// throws.
    /// </summary>
    public WeaponBase SharedAmmoFiringWeapon { get; private set; }

    public List<WeaponBase> weaponsList = new List<WeaponBase>();
    private readonly Dictionary<WeaponType, int> destroyedWeapons = new Dictionary<WeaponType, int>();
    private readonly List<WeaponBase> sharedCandidates = new List<WeaponBase>();

    private void TickSharedAmmo()
    {
        GameManager manager = GameManager.instance;
        if (!WeaponBase.SharedAmmoActive || !manager || manager.paused || manager.thisGamePlayingState != GameManager.GamePlayingState.Playing ||
            (manager.thisGameState != GameManager.GameState.Fighting && manager.thisGameState != GameManager.GameState.Mining)) return;
        var relic = RelicManager.instance.GetEffectRelic("sharedAmmo");
        // The cooldown is kept in the relic's timer and counts down one fixed step per call.
        float cooldown = Mathf.Max(0f, relic.GetTimer("sharedCooldown") - Time.fixedDeltaTime);
        relic.SetTimer("sharedCooldown", cooldown);
        if (cooldown > 0f) return;
        sharedCandidates.Clear();
        foreach (WeaponBase weapon in weaponsList) if (weapon && weapon.CanSharedAttack()) sharedCandidates.Add(weapon);
        if (sharedCandidates.Count == 0) return;
        var donor = sharedCandidates[UnityEngine.Random.Range(0, sharedCandidates.Count)];
        // An attack speed of 2 gives a 0.5 s cooldown; the 0.01 floor caps the interval at 100 s.
        float interval = 1f / Mathf.Max(0.01f, donor.EffectiveAttackSpeed());
        int before = donor.AttackSerial;
        SharedAmmoFiringWeapon = donor;
        try { donor.Fire(); }
        finally { SharedAmmoFiringWeapon = null; }
        // The cooldown restarts only if the attack serial changed, so a Fire call that did not
        // attack is retried on the next step.
        if (donor.AttackSerial != before) relic.SetTimer("sharedCooldown", interval);
    }
    void Awake()
    {
        instance = this;
    }
    void Start()
    {
       

    }
    /// <summary>
    /// For each allowed branch whose type is missing, every prefab of that type under Prefab/weapon
    /// is instantiated, with the planet multiplier as the count when above 1; every weapon then
    /// loads its data and display containers are relinked to their weapons.
    /// </summary>
    public void CheckWeapons()
    {

        
        foreach (UpgradeBranchDataSO upgradeBranchDataSO in UpgradeManager.instance.currentGotBranchDataSOsList)
        {
            // Branches not allowed on this platform are skipped; permanently destroyed copies are
            // subtracted from the count in InitWeapon.
            if (!MobileWeaponAccess.IsAllowed(upgradeBranchDataSO)) continue;
            if (CheckContains(upgradeBranchDataSO)==false)
            {
                foreach (WeaponBase prefeffWeaponBase in Resources.LoadAll<WeaponBase>("Prefab/weapon"))
                {
                    if (prefeffWeaponBase.currentWeaponType == upgradeBranchDataSO.thisWeaponType)
                    {
                        int count = 1;
                        int planetMultiplier = GameManager.instance.currentPlanetDataSO.weaponCountMultiplier;
                        if (planetMultiplier > 1) count *= planetMultiplier;
                        InitWeapon(prefeffWeaponBase, upgradeBranchDataSO.currentWeaponDataSO, count);
                    }
                }
                
            }
        }
        foreach (WeaponBase weaponBase in weaponsList)
        {
            weaponBase.LoadData();
        }
        foreach (WeaponDisplayContainer WeaponDisplayContainer in WeaponDisplayPanel.instance.containerList)
        {
            if (WeaponDisplayContainer.weaponBase) WeaponDisplayContainer.weaponBase.weaponDisplayContainer = WeaponDisplayContainer;
            
        }
    }
        public bool CheckContains(UpgradeBranchDataSO upgradeBranchDataSO)
    {
        bool flag = false;
        foreach (WeaponBase weaponBase in weaponsList)
        {
            if (weaponBase.currentWeaponType== upgradeBranchDataSO.thisWeaponType)
            {
                flag = true;
            }
        }
        return flag;
    }
    public int WeaponsCount()
    {
        return weaponsList.Count;

    }
    public void WaveBegin()
    {
        foreach (WeaponBase weaponBase in weaponsList)
        {
            weaponBase.WaveBegin();
        }
    }
    public void WaveOver()
    {
        foreach (WeaponBase weaponBase in weaponsList)
        {
            if (!weaponBase) continue;
            // A fresh context per weapon lets each event carry that weapon's bullet type.
            var context = Outpost4.Relics.RelicContext.Capture();
            context.bulletType = weaponBase.currentBulletType;
            Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.WeaponWaveCleared, ref context);
            weaponBase.WaveOver();
        }
    }
    public void AllWeaponsFastCD()
    {
        foreach (WeaponBase weaponBase in weaponsList)
        {
            weaponBase.timer = 1;
        }
    }
    public void AllWeaponsCDTime(float time)
    {
        foreach (WeaponBase weaponBase in weaponsList)
        {
            weaponBase.timer += time;
        }
    }
    public void WeaponUpgrade(WeaponType weaponType)
    {
        // Handlers see the context by reference and may set upgradeAllWeapons, which makes every
        // weapon upgrade instead of only the matching type.
        var context = Outpost4.Relics.RelicContext.Capture();
        context.weaponType = weaponType;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.BeforeWeaponUpgrade, ref context);
        foreach (WeaponBase weaponBase in (weaponsList))
        {
            if (!weaponBase) continue;
            if (weaponBase.currentWeaponType == weaponType || context.upgradeAllWeapons) weaponBase.WeaponUpgrade();
        }
    }
    void FixedUpdate()
    {
        
        TickSharedAmmo();
        // Inside FixedUpdate, Time.deltaTime is the fixed step, so the refresh runs after just
        // over 0.2 s of game time.
        timer += Time.deltaTime;
        if (timer>0.2f)
        {
            timer = 0f;
            float maxDamage = 10;
            foreach (WeaponBase weaponBase in weaponsList)
            {
                if (weaponBase.damageThisWave > maxDamage)
                {
                    maxDamage =(float)weaponBase.damageThisWave;
                }
            }
            foreach (WeaponBase weaponBase in weaponsList)
            {

               // maxDamage starts at 10, and the slider maximum only grows: with top damage 100
               // and a max of 120, 150 > 120 sets it to 250, and it grows again only when top
               // damage passes about 166.7.
               if (maxDamage*1.5f > weaponBase.weaponDisplayContainer.damageStatSlider.maxValue)
                {
                    weaponBase.weaponDisplayContainer.damageStatSlider.maxValue = (maxDamage*2.5f);
                }
                weaponBase.weaponDisplayContainer.damageStatSlider.value = (float)weaponBase.damageThisWave;
                weaponBase.weaponDisplayContainer.SetDamageText(weaponBase.damageThisWave);
            }
           
        }
    }
    public void InitWeapon(WeaponBase _weaponBase, WeaponDataSO _weaponDataSO)
    {
        InitWeapon(_weaponBase, _weaponDataSO, 1);
     }
    /// <summary>
    /// Destroyed copies reduce the count, e.g. 3 requested with 1 destroyed gives 2, and a result
    /// of 0 spawns nothing.
    /// </summary>
    public void InitWeapon(WeaponBase _weaponBase,WeaponDataSO _weaponDataSO,int _count)
    {
        if (!MobileWeaponAccess.IsAllowed(_weaponDataSO)) return;
        if (destroyedWeapons.TryGetValue(_weaponBase.currentWeaponType, out int destroyed))
            _count = Mathf.Max(0, _count - destroyed);
        float distance = 0;
        
       
        float angle=0;
        

        // Several copies are spread over a half-circle of radius 0.25: with 3 copies the angles
        // are 0, 90 and 180 degrees, at (0.25, 0), (0, 0.25) and (-0.25, 0); a single copy sits at
        // the origin.
        if (_count > 1)
        {
            distance = 0.25f;
            angle = Mathf.PI / (_count - 1);
        }
        

        for (int i = 0; i < _count; i++)
        {
            WeaponBase weaponBase = Instantiate(_weaponBase);
            weaponBase.transform.parent = transform;
            weaponBase.transform.localPosition =Vector3.zero;
            float angle2 = angle * i;
            Vector2 pos = new Vector2(Mathf.Cos(angle2), Mathf.Sin(angle2)) * distance;
            weaponBase.transform.localPosition = pos;
            weaponBase.weaponDataSO= _weaponDataSO;
            

            weaponsList.Add(weaponBase);
        }
    }
   



}
