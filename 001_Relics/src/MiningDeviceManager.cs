/*
 * Turns on mining devices for a run through a static instance. Each GetDevice call activates and
 * registers the robot device. It also activates the gold rush and missile drone devices when the
 * chosen type matches or their save-file flags are set. SetDevice only records the chosen type, so
 * it must run before GetDevice to have any effect.
 */
using UnityEngine;


public class MiningDeviceManager : MonoBehaviour
{
    public static MiningDeviceManager instance;

    public RobotManager robotManager;
    public GoldRushController goldRushController;
    public MissileDroneMiningController missileDroneMiningController;

    public enum DeviceType
    {
        robot,
        goldRush,
        missileDrone,
    }

    /// <summary>
    /// Read only in GetDevice, where robot adds nothing beyond the robot device that is always
    /// turned on.
    /// </summary>
    public DeviceType thisDeviceType;


    void Awake()
    {
        instance = this;
    }

    void Start()
    {
    }


    /// <summary>
    /// The robot device is always enabled; gold rush and missile drone devices are enabled when
    /// they are the chosen device or their save-file flags are above zero.
    /// </summary>
    public void GetDevice()
    {
        robotManager.gameObject.SetActive(true);
        UpgradeManager.instance.AddMiningDevice(WeaponType.Mining);
        robotManager.CheckRobots();

        if (GameFileManager.instance.goldRushDeviceActive>0 || thisDeviceType == DeviceType.goldRush)
        {
            goldRushController.gameObject.SetActive(true);
            UpgradeManager.instance.AddMiningDevice(WeaponType.GoldRush);
            goldRushController.LoadData(); 
        }
        if (GameFileManager.instance.missileMiningDeviceActive > 0 || thisDeviceType == DeviceType.missileDrone)
        {
            missileDroneMiningController.gameObject.SetActive(true);
            UpgradeManager.instance.AddMiningDevice(WeaponType.MissileDrone);
            missileDroneMiningController.CheckDrones();
        }
    }

    public void SetDevice(DeviceType _deviceType)
    {
        thisDeviceType = _deviceType;
    }
}
