/*
 * Adds the evaluated amount, truncated and floored at zero, to canUseRefreshTime when the temp
 * data manager exists.
 */
using UnityEngine;
using static OreDataSO;
namespace Outpost4.Relics{

[CreateAssetMenuAttribute(menuName="Relic System/Effect/Grant Banked Refresh")]public class GrantBankedRefreshEffect:RelicEffect{public RelicValue amount=new(){source=RelicValueSource.RelicTotal};
public override void Execute(ref RelicContext context,RelicInstance relic)
{if(TempDataManager.instance!=null)TempDataManager.instance.canUseRefreshTime+=Mathf.Max(0,(int)amount.Evaluate(context,relic));}}
}
