/*
 * Multiplies damage by one plus an optionally capped increase during weapon damage, stat and
 * poison calculations, and shows a once-per-wave notice for doomBond.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Modify Damage")]public class ModifyDamageEffect:RelicEffect{public RelicValue increase=new(){source=RelicValueSource.RelicTotal};public bool capped;public float maximum=1;
/// <summary>
/// The cap only limits from above, so 0.5 with maximum 0.3 gives 0.3.
/// </summary>
public float GetIncrease(RelicContext context,RelicInstance relic)=>capped?Mathf.Min(maximum,increase.Evaluate(context,relic)):increase.Evaluate(context,relic);
/// <summary>
/// The notice fires only on a real damage rise, once per wave, tracked by doomNoticeWave holding
/// waveIndex+1; the text is Chinese for zh and zhTW and English otherwise.
/// </summary>
public override void Execute(ref RelicContext context,RelicInstance relic){if(context.eventType!=RelicEventType.BeforeWeaponDamage&&context.eventType!=RelicEventType.CalculateWeaponStats&&context.eventType!=RelicEventType.CalculatePoisonDamage)return;float increasePercent=GetIncrease(context,relic);float before=context.damage;context.damage*=1+increasePercent;if(relic.Data.relicName=="doomBond"&&context.eventType==RelicEventType.BeforeWeaponDamage&&context.damage>before&&relic.GetCounter("doomNoticeWave")!=context.waveIndex+1){relic.SetCounter("doomNoticeWave",context.waveIndex+1);bool chinese=LocalizationManager.Instance.CurrentLang==Lang.zh||LocalizationManager.Instance.CurrentLang==Lang.zhTW;string amount="+"+(increasePercent*100).ToString("0.#")+"%";RelicSelectionFeedback.PlayTriggered(relic,(chinese?"本波全部武器伤害 ":"ALL WEAPON DAMAGE THIS WAVE ")+amount,new Color(1,.3f,.18f),amount);}}}
}
