/*
 * Spawns a resource pickup at the base or hit point, gold by chance or else a random planet ore,
 * with a label.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Grant Planet Resource")]public class GrantResourceEffect:RelicEffect{public RelicValue amount=new(){source=RelicValueSource.RelicTotal};public float goldChance;public bool atEventPosition;public bool suppressGoldRewards;
/// <summary>
/// Truncates the evaluated value, never below zero.
/// </summary>
public int GetAmount(RelicContext context,RelicInstance relic)=>Mathf.Max(0,(int)amount.Evaluate(context,relic));
/// <summary>
/// goldChance clamps to 0..1, so 1 always gives gold and 0 never rolls; the pickup is told whether
/// to suppress gold rewards, and solarPanel also pulses its base visual.
/// </summary>
public override void Execute(ref RelicContext context,RelicInstance relic)
{int candidate=GetAmount(context,relic);if(candidate<=0||!TheBase.instance||!GameManager.instance||!GameManager.instance.currentPlanetDataSO)return;float chance=Mathf.Clamp01(goldChance);OreType ore=chance>=1||(chance>0&&Random.value<chance)?OreType.Gold:GameManager.instance.currentPlanetDataSO.GetRandomDropOreType();Vector3 position=atEventPosition?context.hitPosition:TheBase.instance.transform.position;GetGoldEffect created=GetGoldEffect.NewGetGoldEffect(position,candidate);created.thisOreType=ore;created.suppressGoldRewards=suppressGoldRewards;if(relic.Data.relicName=="solarPanel")BaseRelicVisual.Pulse("solarPanel");TextEffect.SpawnText(LocalizationManager.Instance.Get(relic.Data.relicName)+"+"+candidate+LocalizationManager.Instance.Get(GameEngine.FirstCharacterLow(ore.ToString())),position);}
}
}
