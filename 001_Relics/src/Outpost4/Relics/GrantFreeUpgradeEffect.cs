/*
 * After an upgrade purchase, queues that upgrade's name in the free-upgrade list, with coupon
 * feedback for two named relics.
 */
using UnityEngine;
namespace Outpost4.Relics{
[CreateAssetMenu(menuName="Relic System/Effect/Grant Next Upgrade Free")]
public class GrantFreeUpgradeEffect:RelicEffect
{
    public override void Execute(ref RelicContext context,RelicInstance relic)
    {
        // Other events or an empty upgrade name change nothing.
        if(context.eventType!=RelicEventType.AfterUpgradePurchased||string.IsNullOrEmpty(context.upgradeName))return;
        TempDataManager.instance.freeUpgradeList.Add(context.upgradeName);
        if(relic.Data.relicName=="overclockSlot"||relic.Data.relicName=="giftBag")CouponOfferFeedback.Play(relic,0);
    }
}
}
