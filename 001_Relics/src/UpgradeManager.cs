/*
 * Tracks which upgrade-branch assets are available in the current run. Adding a weapon, the base
 * or a mining device loads every UpgradeBranchDataSO under the Resources folder "UpgradeBranchs".
 * Branches that match the weapon type and pass MobileWeaponAccess are appended to
 * currentGotBranchDataSOsList, which TempDataManager reads when rolling discounts. Planet flags
 * can skip the base and mining-device branches.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeManager : MonoBehaviour
{
    public static UpgradeManager instance;

    public List<UpgradeBranchDataSO> currentGotBranchDataSOsList;

    /// <summary>
    /// 升级获得的武器数量，衡量局内伤害用。
    /// </summary>
    public int weaponGotCount;



    private void Awake()
    {
        instance = this;

        currentGotBranchDataSOsList = new List<UpgradeBranchDataSO>();
    }


    void Start()
    {

    }


    private void AddWeaponByType(WeaponType weaponType)
    {
        // Loads all branch assets on every call. The Contains check keeps one list entry per asset
        // across repeated adds.
        UpgradeBranchDataSO[] _weaponUpgradeBranchDataSOs = Resources.LoadAll<UpgradeBranchDataSO>("UpgradeBranchs");

        foreach (var _upgradeBranchDataSO in _weaponUpgradeBranchDataSOs)
        {
            if (_upgradeBranchDataSO.thisWeaponType != weaponType)
            {
                continue;
            }

            if (!MobileWeaponAccess.IsAllowed(_upgradeBranchDataSO))
            {
                continue;
            }

            //处理升级线
            if (!currentGotBranchDataSOsList.Contains(_upgradeBranchDataSO))
            {
                currentGotBranchDataSOsList.Add(_upgradeBranchDataSO);
            }
        }
    }


    //新武器获得时，武器&升级获得
    public void AddWeapon(WeaponDataSO weaponData)
    {
        if (!MobileWeaponAccess.IsAllowed(weaponData))
        {
            return;
        }

        AddWeaponByType(weaponData.thisWeaponType);

        // weaponGotCount rises only for weapons that pass the access check. CheckWeapons runs both
        // before and after the display and buff panels refresh.
        WeaponManager.instance.CheckWeapons();
        weaponGotCount++;
        WeaponDisplayPanel.instance?.SpawnContainers();
        BuffsPanel.instance.CheckBuffs();
        WeaponManager.instance.CheckWeapons();
    }


    public void GetBaseUpgrades()
    {
        if (GameManager.instance.currentPlanetDataSO.noBaseUpgrade)
        {
            return;
        }

        AddWeaponByType(WeaponType.Base);
    }



    public void AddMiningDevice(WeaponType _weaponType)
    {
        if (GameManager.instance.currentPlanetDataSO.noMiningDeviceUpgrade)
        {
            return;
        }

        AddWeaponByType(_weaponType);
    }






}
