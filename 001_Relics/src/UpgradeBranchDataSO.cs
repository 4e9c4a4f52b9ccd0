/*
 * Defines a Unity asset type grouping the upgrade branches of one weapon type with an icon,
 * multipliers and a weapon reference. Inspector edits, or the set data menu item, call SetData on
 * every branch.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/upgrade branch", fileName = "upgrade branch")]
public class UpgradeBranchDataSO : ScriptableObject //分支数据，仅显示
{
    public string branchNameCH;
    public WeaponType thisWeaponType;
    public UpgradeBranchType thisUpgradeBranchType;
    public UpgradeBranch[] upgradeBranches;
    public Sprite iconSprite;
    public float damageMultiplier = 1;
    public float priceMultiplier = 1;
    public WeaponDataSO currentWeaponDataSO;
    public int weaponLevel;

    [ContextMenu("set data")]
    public void SetData()
    {
        foreach (var item in upgradeBranches)
        {
            item.SetData();
        }
    }

    /// <summary>
    /// Unity calls this in the editor when the asset loads or an inspector value changes, so branch
    /// data is recomputed without a manual step.
    /// </summary>
    private void OnValidate()
    {
        SetData();
    }

    public string GetDesc()
    {
        return GameEngine.FirstCharacterLow(LocalizationManager.Instance.Get(GameEngine.FirstCharacterLow(thisWeaponType.ToString())));

    }

    public Sprite GetUpgradeBranchIcon()
    {
        // The weapon icon takes priority over iconSprite; with neither set, null is returned.
        if(currentWeaponDataSO)
        {
            return currentWeaponDataSO.weaponIconFixed;
        }

        if (iconSprite)
        {
            return iconSprite;
        }

        return null;
    }
}
