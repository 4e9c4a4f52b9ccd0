/*
 * Provides an extra bonus amount for relic damage, read through GetExtra.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{

[CreateAssetMenuAttribute(menuName="Relic System/Effect/Amplify Relic Damage Bonuses")]public class AmplifyRelicDamageEffect:RelicEffect{public float extra=.25f;public bool useRelicValue;
/// <summary>
/// Uses the relic total when useRelicValue is set, else the extra field; negative values give zero.
/// </summary>
public float GetExtra(RelicInstance r)=>Mathf.Max(0,useRelicValue?r.TotalValue:extra);
public override void Execute(ref RelicContext context,RelicInstance relic){}}
}
