/*
 * Grants an ore amount equal to a share of current gold, picking a random non-gold ore the planet
 * drops.
 */
using UnityEngine;
using System.Collections.Generic;
using static OreDataSO;
namespace Outpost4.Relics{
[CreateAssetMenuAttribute(menuName="Relic System/Effect/GoldToRandomOreEffect")]public class GoldToRandomOreEffect:RelicEffect{public float fraction=.1f;public bool useRelicValue;
public float GetFraction(RelicInstance r)=>Mathf.Max(0,useRelicValue?r.SingleValue:fraction);
public override void Execute(ref RelicContext c,RelicInstance r)
{
 if(!MoneyManager.instance||!GameManager.instance||!GameManager.instance.currentPlanetDataSO)return;
 // 250 gold at fraction 0.1 floors to 25; a result of zero stops early.
 int amount=Mathf.FloorToInt(Mathf.Max(0,c.gold)*GetFraction(r));
 if(amount<=0)return;
 List<OreType> ores=new();
 // Only ores with a positive chance count, and each type only once, so duplicates don't skew the
 // uniform pick.
 foreach(OreWithChance ore in GameManager.instance.currentPlanetDataSO.oreWithChanceList)
  if(ore.oreDataSO&&ore.chance>0&&ore.oreDataSO.thisOreType!=OreType.Gold&&!ores.Contains(ore.oreDataSO.thisOreType))ores.Add(ore.oreDataSO.thisOreType);
 if(ores.Count==0)return;
 MoneyManager.instance.AddOreTemp(ores[Random.Range(0,ores.Count)],amount,false,true,false);
 RelicWaveTelemetry.Reward(r.Data,0,amount);
}
}
}
