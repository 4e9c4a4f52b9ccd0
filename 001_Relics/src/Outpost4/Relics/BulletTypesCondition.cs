/*
 * Passes when the context's bullet type equals either of two configured types; setting both to the
 * same value makes it a single-type test.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/conditions/BulletTypesCondition")]
    public class BulletTypesCondition : RelicCondition
    {
        public Bullet.BulletType first;
        public Bullet.BulletType second;
        public override bool Check(RelicContext context, RelicInstance relic)
        {
            return context.bulletType == first || context.bulletType == second;
        }
    }
}
