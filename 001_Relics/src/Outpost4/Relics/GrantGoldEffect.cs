/*
 * Drops gold at the base worth a percentage of current gold, never less than minimum.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Grant Gold Percentage")]
public class GrantGoldEffect:RelicEffect
{
    public RelicValue percentage=new(){source=RelicValueSource.RelicTotal};
    public int minimum=10;
    /// <summary>
    /// Rounds up, then applies the minimum: 300 gold at 0.05 gives 15, while 100 gold gives 5,
    /// which is raised to 10.
    /// </summary>
    public int GetAmount(RelicContext context,RelicInstance relic)=>Mathf.Max(minimum,Mathf.CeilToInt(context.gold*percentage.Evaluate(context,relic)));
    public override void Execute(ref RelicContext context,RelicInstance relic)
    {
        int amount=GetAmount(context,relic);
        // Only a non-positive minimum can make this stop.
        if(amount<=0)return;
        GetGoldEffect.NewGetGoldEffect(TheBase.instance.transform.position,amount);
        RelicWaveTelemetry.Reward(relic.Data,amount,0);
        TextEffect.SpawnText(LocalizationManager.Instance.Get(relic.Data.relicName)+"+"+amount+LocalizationManager.Instance.Get("gold"),TheBase.instance.transform.position);
    }
}
}
