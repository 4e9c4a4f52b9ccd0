/*
 * Multiplies the upgrade price by a 0..1 multiplier, so it never raises the price.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Modify Upgrade Price")]
public class ModifyUpgradePriceEffect:RelicEffect
{
    public float multiplier=.75f;public override void Execute(ref RelicContext context,RelicInstance relic){context.upgradePriceMultiplier*=Mathf.Clamp01(multiplier);if(relic.Data.relicName=="discountCoupon"&&multiplier<1&&Time.unscaledTime-lastNoticeTime>.5f){lastNoticeTime=Time.unscaledTime;CouponOfferFeedback.Play(relic,multiplier);}}
    /// <summary>
    /// Static and shared across all instances, so discountCoupon feedback shows at most once per
    /// half second of unscaled time.
    /// </summary>
    static float lastNoticeTime=-100;
}
}
