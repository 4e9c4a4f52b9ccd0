/*
 * Shared enums, small data structs and a pair of constant flags that the rest of the game refers
 * to. The types hold no behaviour of their own. Unity serializes enum fields by their integer
 * value, so the explicit numbers matter: reordering or renumbering a member stored in a serialized
 * field changes what saved assets load as.
 */
using UnityEngine;

public enum DataUpgradeType
{
    Normal = 0,
    AddOne = 1,
    Custom = 2,
}

public enum FunctionType
{
    labUpgrade = 0,
    weaponDisplay = 1,
    relicLibrary = 2,
    roundLog = 3,
    blackMarket = 4,
}

/// <summary>
/// UpgradeOtherPropertiesEffect checks LocalizationManager's current language against zh and zhTW
/// to choose its Chinese or English feedback text.
/// </summary>
public enum Lang
{
    en = 0,
    zh = 1,
    ru = 2,
    ptbr = 3,
    es = 4,
    de = 5,
    ja = 6,
    fr = 7,
    pl = 8,
    ko = 9,
    zhTW = 10,
    it = 11,
}

[System.Serializable]
public struct LevelRecordData
{
    public int levelIndex;
    public int winTime;
    public int loseTime;
}

[System.Serializable]
public struct MonsterLevelData
{
    public float life;
    public float moveSpeed;
    public float attackDamage;
    public Sprite sprite;
    public bool spriteLookRight;
}

/// <summary>
/// These are const, so every use is replaced by its literal value at compile time. A check against
/// either flag always takes a fixed branch.
/// </summary>
public static class OutpostDistribution
{
    public const bool Steam = true;
    public const bool GooglePlay = false;
}

[System.Serializable]
public enum StuffRarity
{
    normal = 0,
    rare = 1,
    advanced = 2,
    myth = 3,
    legend = 4,
}

[System.Serializable]
public enum ToDoEventType
{
    weaponChoose = 0,
    relicChoose = 1,
    miningDeviceChoose = 2,
    duplicateRelic = 3,
    weaponRecycle = 4,
    relicRecycle = 5,
    relicChooseDirect = 6,
    baseRetrofit = 7,
    relicTripleChoice = 8,
}

[System.Serializable]
public struct UpgradeAndTime
{
    public string upgradeName;
    public int time;
}

public enum UpgradeBranchType
{
    Base = 0,
    Weapon = 1,
    MiningDevice = 2,
}

/// <summary>
/// Unlike its neighbours it lacks Serializable, so Unity will not show or save it in inspector
/// fields.
/// </summary>
public struct WeaponDataContext
{
    public float lastTime;
}

/// <summary>
/// UpgradeOtherPropertiesEffect skips Base and Mining and builds DataManager field names from a
/// member's ToString(). Renaming a member therefore changes which save field it maps to.
/// </summary>
public enum WeaponType
{
    Base = 0,
    Mining = 1,
    Gun = 2,
    Sniper = 3,
    ShotGun = 4,
    AntiAirCannon = 5,
    PlasmaGun = 6,
    Laser = 7,
    ElectricRing = 8,
    TeslaCoil = 9,
    BallLightning = 10,
    DistortionField = 11,
    Gear = 12,
    FlyingDagger = 13,
    Boomerang = 14,
    SpinningBlade = 15,
    NitroFist = 16,
    FlameThrower = 17,
    ToxicCloud = 18,
    AcidRain = 19,
    CurseBeam = 20,
    NuclearWaste = 21,
    Missile = 22,
    Bomb = 23,
    Landmine = 24,
    ShrapnelBomb = 25,
    Nuke = 26,
    GoldRush = 27,
    MissileDrone = 28,
    GatlingGun = 29,
    MiniGun = 30,
    Revolver = 31,
    CuttingLaser = 32,
    ElectricJavalin = 33,
    ChainLightning = 34,
    LightningStrike = 35,
    Shuriken = 36,
    Spikes = 37,
    Droplet = 38,
    Sludge = 39,
    OilBarrel = 40,
    DryIceSpray = 41,
    DetonationBeam = 42,
    ExplosiveDrone = 43,
}
