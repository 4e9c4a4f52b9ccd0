/*
 * Matches the context's bullet type against one configured type; with exclude set, the test is
 * inverted so every other type passes.
 */
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Condition/Bullet Type")]
    public class BulletTypeCondition : RelicCondition
    {
        public Bullet.BulletType bulletType;
        public bool exclude;

        public override bool Check(RelicContext context, RelicInstance relic)
        {
            if (!exclude)
                return context.bulletType == bulletType;
            return context.bulletType != bulletType;
        }
    }
}
