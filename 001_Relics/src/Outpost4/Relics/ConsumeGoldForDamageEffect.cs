/*
 * Spends all current gold, counts the run in a capped scrapedWaves counter and announces how much
 * the derived damage bonus grew.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{

[CreateAssetMenuAttribute(menuName="Relic System/Effect/ConsumeGoldForDamageEffect")]public class ConsumeGoldForDamageEffect:RelicEffect{public bool useRelicValue;public int maximumSteps=20;
/// <summary>
/// The bonus is step times waves, with waves clamped to maximumSteps and the result capped at 0.6;
/// with a step of 0.03, 5 waves give 0.15.
/// </summary>
public float GetStep(RelicInstance r)=>useRelicValue?Mathf.Max(0,r.TotalValue):.03f;public float GetBonus(RelicInstance r,int waves)=>Mathf.Min(.6f,GetStep(r)*Mathf.Clamp(waves,0,maximumSteps));
public override void Execute(ref RelicContext c,RelicInstance r)
{
 if(!MoneyManager.instance)return;
 GetGoldEffect.FlushPendingRewards();
 int paid=MoneyManager.instance.goldCount;
 if(paid>0)MoneyManager.instance.SpentOreTemp(OreType.Gold,paid);
 MoneyManager.instance.ShowPanel();
 int waves=r.GetCounter("scrapedWaves");
 r.SetCounter("scrapedWaves",Mathf.Min(maximumSteps,waves+1));
 // Text appears only when the bonus actually grew, so nothing shows once either cap is reached.
 if(GetBonus(r,waves+1)>GetBonus(r,waves)&&TheBase.instance)TextEffect.SpawnText(LocalizationManager.Instance.Get(r.Data.relicName)+"  "+LocalizationManager.Instance.Get("damage")+" +"+((GetBonus(r,waves+1)-GetBonus(r,waves))*100).ToString("0.#")+"% ("+(GetBonus(r,r.GetCounter("scrapedWaves"))*100).ToString("0.#")+"%)",TheBase.instance.transform.position);
}
}
}
