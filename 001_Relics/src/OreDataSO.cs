/*
 * Defines a Unity asset type describing one ore: names, icon, index, color and its OreType.
 * LevelDataSO's weighted drop roll returns this OreType and falls back to Diamond.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/ore data so", fileName = "ore data so")]
public class OreDataSO : ScriptableObject//矿石数据，实现，与武器无关
{
    public string oreName;
    public string oreNameCH;
    public Sprite oreIcon;
    public int oreIndex;
    public OreType thisOreType;
    public Color oreColor;

    public enum OreType
    {
        Gold,
        Diamond,
        Red,
        Yellow,
        Green,
        Purple,
        Pink,
        Star,
        Meat,
        Ear,
        Pyramind,
        Heart,
        Orange,
        UShape,
        Dark,
        MetalMaterial,
        Cup,
        Medal,
    }

}
