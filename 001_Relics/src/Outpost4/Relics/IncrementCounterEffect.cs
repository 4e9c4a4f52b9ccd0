/*
 * Adds to a relic counter, optionally one per weapon.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Increment Counter")]
public class IncrementCounterEffect:RelicEffect
{
    public string counterKey="wavesCleared";
    public int amount=1;
    public bool perWeapon;
    public bool useGoldAmount;public bool useRelicTotal;
    /// <summary>
    /// Per-weapon mode skips weapon id 0 and uses keys like "wavesCleared:3"; the relic total
    /// outranks the gold amount, which outranks the fixed amount.
    /// </summary>
    public override void Execute(ref RelicContext context,RelicInstance relic)
    {if(perWeapon&&context.weaponId==0)return;relic.AddCounter(perWeapon?counterKey+":"+context.weaponId:counterKey,useRelicTotal?Mathf.Max(0,(int)relic.TotalValue):useGoldAmount?Mathf.Max(0,context.goldAmount):amount);}
}
}
