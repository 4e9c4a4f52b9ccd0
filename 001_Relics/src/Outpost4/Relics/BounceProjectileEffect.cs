/*
 * Flags the context so the projectile bounces; the relic value plays no part.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/effects/BounceProjectileEffect")]
public class BounceProjectileEffect:RelicEffect
{
    public override void Execute(ref RelicContext context,RelicInstance relic)=>context.bounceProjectile=true;
}
}
