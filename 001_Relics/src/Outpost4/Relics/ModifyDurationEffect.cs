/*
 * Scales the context's duration by a non-negative multiplier; the default 0.4 cuts 10 to 4.
 */
using UnityEngine;
namespace Outpost4.Relics{

[CreateAssetMenuAttribute(menuName="Relic System/Effect/Modify Duration")]public class ModifyDurationEffect:RelicEffect{public float multiplier=.4f;
public override void Execute(ref RelicContext context,RelicInstance relic)=>context.duration*=Mathf.Max(0,multiplier);}
}
