/*
 * Grants gold as a pickup at the target, hit point or base, from a flat or balance-based amount.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Gold Reward")]public class GoldRewardEffect:RelicEffect{public RelicValue amount=new(){source=RelicValueSource.RelicTotal};public bool fractionOfBalance;public bool capped;public RelicValue maximum=new(){source=RelicValueSource.RelicTotal};public bool randomRange;public int minimumRandomAmount=1;public bool atEventPosition;public bool atTargetPosition;
/// <summary>
/// Flat values truncate; as a fraction, 500 gold at 0.1 rounds to 50; then the cap applies, and the
/// result never drops below zero.
/// </summary>
public int GetAmount(RelicContext context,RelicInstance relic){float value=amount.Evaluate(context,relic);int result=fractionOfBalance?Mathf.RoundToInt(Mathf.Max(0,context.gold)*value):(int)value;if(capped)result=Mathf.Min(result,Mathf.Max(0,(int)maximum.Evaluate(context,relic)));return Mathf.Max(0,result);}
/// <summary>
/// Random mode draws from max(1,minimumRandomAmount), limited to value, up to value inclusive,
/// since Range excludes its int upper bound; the target position outranks the event position.
/// </summary>
public override void Execute(ref RelicContext context,RelicInstance relic){int value=GetAmount(context,relic);int granted=randomRange&&value>0?Random.Range(Mathf.Min(value,Mathf.Max(1,minimumRandomAmount)),value+1):value;if(granted<=0||!TheBase.instance)return;Vector3 position=atTargetPosition?context.targetPosition:atEventPosition?context.hitPosition:TheBase.instance.transform.position;GetGoldEffect.NewGetGoldEffect(position,granted);RelicWaveTelemetry.Reward(relic.Data,granted,0);TextEffect.SpawnText(LocalizationManager.Instance.Get(relic.Data.relicName)+"+"+granted+LocalizationManager.Instance.Get("gold"),position);}}
}
