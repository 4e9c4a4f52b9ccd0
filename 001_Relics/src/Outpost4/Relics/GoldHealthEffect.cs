/*
 * Adds base max health in proportion to gold held, capped at maximum.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{
[CreateAssetMenuAttribute(menuName="Relic System/effects/GoldHealthEffect")]public class GoldHealthEffect:RelicEffect{public int goldPerStep=20;public int maximum=20;
/// <summary>
/// With 60 gold at 20 per step and a relic total of 2, the result is 6, truncated and held within
/// 0..maximum.
/// </summary>
public int GetAmount(RelicContext context,RelicInstance relic)=>Mathf.Min(maximum,Mathf.Max(0,(int)(relic.TotalValue*(Mathf.Max(0,context.gold)/Mathf.Max(1,goldPerStep)))));
public override void Execute(ref RelicContext context,RelicInstance relic)=>context.baseMaxHealth+=GetAmount(context,relic);}
}
