/*
 * Defines a Unity asset type for a mining device's key, names and icon; its description is the
 * localized text keyed by deviceKey.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/mining device data so", fileName = "mining device data so")]
public class MiningDeviceDataSO : ScriptableObject
{
    public string deviceKey;
    public string deviceNameCH;
    public string deviceDesc;
    public Sprite deviceIcon;

    public string GetDesc()
    {
        return LocalizationManager.Instance.Get(deviceKey);
    }
}
