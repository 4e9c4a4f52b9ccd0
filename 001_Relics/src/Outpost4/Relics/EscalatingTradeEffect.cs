/*
 * Raises the relic-choice refresh price geometrically with each counted supply reroll.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{

[CreateAssetMenuAttribute(menuName="Relic System/Effect/EscalatingTradeEffect")]public class EscalatingTradeEffect:RelicEffect{public int firstPrice=2;public bool useRelicValue;
/// <summary>
/// Takes the ceiling of firstPrice times multiplier to the power of trades, with trades capped at
/// 30, minus a tiny epsilon so float noise doesn't round up; a price of 2 with multiplier 2 after 3
/// trades gives 16.
/// </summary>
public int GetPrice(RelicInstance r){double multiplier=useRelicValue?Mathf.Max(1,r.SingleValue):2;multiplier=System.Math.Round(multiplier,5);double exact=Mathf.Max(1,firstPrice)*System.Math.Pow(multiplier,Mathf.Clamp(r.GetCounter("trades"),0,30));return (int)System.Math.Min(int.MaxValue,System.Math.Ceiling(exact-0.0000001));}
public override void Execute(ref RelicContext c,RelicInstance r)
{
 // Rerolls only bump the counter, capped at 30, and set no price.
 if(c.eventType==RelicEventType.SupplyRerolled){r.SetCounter("trades",Mathf.Min(30,r.GetCounter("trades")+1));return;}
 if(c.supplyType!=ToDoEventType.relicChoose)return;
 c.refreshPrice=GetPrice(r);
 c.paidRefreshes=int.MaxValue;
}
}
}
