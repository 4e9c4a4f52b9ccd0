/*
 * Hits a living target for a share of its maximum health, optionally capped, with
 * fracture-specific visuals.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{

[CreateAssetMenuAttribute(menuName="Relic System/Effect/Damage Target Health Fraction")]public class DamageTargetEffect:RelicEffect{public RelicValue fraction=new(){source=RelicValueSource.RelicTotal};public bool capped;public RelicValue maximum=new(){source=RelicValueSource.RelicTotal};public bool critical;
/// <summary>
/// A negative fraction counts as zero; max health 200, fraction 0.1 and cap 15 give min(20,15)=15.
/// </summary>
public float GetDamage(RelicContext context,RelicInstance relic){float result=context.targetMaxHealth*Mathf.Max(0,fraction.Evaluate(context,relic));return capped?Mathf.Min(result,Mathf.Max(0,maximum.Evaluate(context,relic))):result;}
/// <summary>
/// Zero damage still calls Hitted; only the fracture visual and text need damage above zero.
/// </summary>
public override void Execute(ref RelicContext context,RelicInstance relic){if(context.targetMonster&&!context.targetMonster.dead){float damage=GetDamage(context,relic);if(damage>0&&relic.Data.relicName=="fracture"){FractureVisual.Play(context.targetMonster.transform.position);TextEffect.SpawnText(LocalizationManager.Instance.Get("fracture"),context.targetMonster.transform.position+Vector3.up*.6f);}context.targetMonster.Hitted(damage,critical);}}}
}
