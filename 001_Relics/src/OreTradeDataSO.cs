/*
 * Defines a Unity asset type pairing the ore amount received with the ore amount required for one
 * trade.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/ore trade data so", fileName = "treade data so")]
public class OreTradeDataSO : ScriptableObject
{
    public OreWithCount getOreWithCount;
    public OreWithCount needOreWithCount;
}
