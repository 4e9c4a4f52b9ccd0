/*
 * Adds gold directly to the balance, flat or as a multiple of it, without overflowing int.
 */
using UnityEngine;
using static OreDataSO;
using System;
namespace Outpost4.Relics{
[CreateAssetMenuAttribute(menuName="Relic System/Effect/ImmediateGoldEffect")]public class ImmediateGoldEffect:RelicEffect{public int amount=20;public bool doubleBalance;public bool useRelicValue;
/// <summary>
/// With doubleBalance and a factor of 1 the whole balance is added; the 1e-5 stops 2.999999 from
/// flooring to 2.
/// </summary>
public int GetGain(RelicInstance r,int balance){double raw=doubleBalance?Math.Max(0,balance)*(useRelicValue?Math.Max(0,r.SingleValue):1d):useRelicValue?r.TotalValue:amount;return (int)Math.Min(int.MaxValue-Math.Max(0,balance),Math.Max(0,Math.Floor(raw+1e-5)));}
/// <summary>
/// The cap is rechecked against the live balance before adding.
/// </summary>
public override void Execute(ref RelicContext c,RelicInstance r){if(!MoneyManager.instance)return;int gain=GetGain(r,MoneyManager.instance.goldCount);gain=Mathf.Min(Mathf.Max(0,gain),int.MaxValue-Mathf.Max(0,MoneyManager.instance.goldCount));if(gain<=0)return;MoneyManager.instance.AddOreTemp(OreType.Gold,gain,false,true,false);RelicWaveTelemetry.Reward(r.Data,gain,0);}}
}
