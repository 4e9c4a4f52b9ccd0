/*
 * Splashes part of the hit's damage onto nearby monsters and draws the affected circle.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Area Damage")]public class AreaDamageEffect:RelicEffect{public float radius=0.5f;public float damageFraction=0.5f;public bool useTargetMaxHealth;
/// <summary>
/// The base is the hit damage or the target's max health, and the struck target is skipped, so a
/// base of 40 at fraction 0.5 deals 20 to each neighbour.
/// </summary>
public override void Execute(ref RelicContext context,RelicInstance relic){float baseDamage=useTargetMaxHealth?context.targetMaxHealth:context.damage;if(!MonsterManager.instance||radius<=0||baseDamage<=0)return;foreach(Monster monster in MonsterManager.instance.GetMonstersInCircle(context.hitPosition,radius))if(monster&&monster!=context.targetMonster)monster.Hitted(baseDamage*Mathf.Max(0,damageFraction));DamageRangeDisplayer.NewDamageRangeDisplayer(context.hitPosition).ShowCircle(radius);}}
}
