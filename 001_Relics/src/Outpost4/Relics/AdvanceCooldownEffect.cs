/*
 * Advances weapon cooldown by a non-negative evaluated amount, either for every weapon or only in
 * the context.
 */
using UnityEngine;
namespace Outpost4.Relics{

[CreateAssetMenu(menuName="Relic System/effects/AdvanceCooldownEffect")]
public class AdvanceCooldownEffect:RelicEffect
{
    public RelicValue amount=new(){source=RelicValueSource.RelicTotal};
    public bool allWeapons;
    public override void Execute(ref RelicContext context,RelicInstance relic)
    {
        float value=Mathf.Max(0,amount.Evaluate(context,relic));
        // With allWeapons set the context is untouched; otherwise progress clamps to 0..1, so 0.8
        // plus 0.5 gives 1.
        if(allWeapons){if(WeaponManager.instance)WeaponManager.instance.AllWeaponsCDTime(value);}
        else context.cooldownProgress=Mathf.Clamp01(context.cooldownProgress+value);
    }
}
}
