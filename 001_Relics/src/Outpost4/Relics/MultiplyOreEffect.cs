/*
 * Multiplies returned ore, showing a mining-critical text unless hidden.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Multiply Returned Ore")]public class MultiplyOreEffect:RelicEffect{public int multiplier=2;
/// <summary>
/// The product is taken as a double and passed through ClampResourceAmount; a negative multiplier
/// gives zero.
/// </summary>
public override void Execute(ref RelicContext context,RelicInstance relic){context.oreAmount=MoneyManager.ClampResourceAmount((double)context.oreAmount*Mathf.Max(0,multiplier));if(!VisualPreferences.HideMiningCritical){TextEffect critical=TextEffect.SpawnText(LocalizationManager.Instance.Get("double"),context.hitPosition);if(critical)critical.miningCriticalText=true;}}}
}
