/*
 * Hurts the base by a fixed amount while its life stays above a floor.
 */
using UnityEngine;
namespace Outpost4.Relics{

[CreateAssetMenu(menuName="Relic System/Effect/Damage Base With Health Floor")]
public class DamageBaseEffect:RelicEffect
{
    public float damage=1;
    public float healthFloor=10;
    public override void Execute(ref RelicContext context,RelicInstance relic)
    {
        // Life equal to the floor is spared; negative damage becomes zero.
        if(TheBase.instance&&TheBase.instance.lifeCurrent>healthFloor)TheBase.instance.Hitted(Mathf.Max(0,damage));
    }
}
}
