/*
 * Updates an upgrade offer's price display when a coupon lowers its price. Refresh attaches a
 * CouponPriceVisual to the offer's price text, where it only holds the child objects it creates.
 * Those children are created on the first discounted call and reused on later ones. Each call
 * shows or hides the original-price label, the strike line and the coupon effect object, depending
 * on whether the offer is discounted. When it is discounted, the call writes the new price, places
 * the crossed original price above it, and puts a compact ticket graphic behind the coupon badge
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the crossed original price above the discounted price and a fitted
/// ticket behind the coupon badge of an upgrade offer.
/// </summary>
public sealed class CouponPriceVisual : MonoBehaviour {
    /// <summary>
    /// Created lazily by Refresh and kept, so later refreshes reposition the same objects instead
    /// of adding new ones.
    /// </summary>
    Image strike;
    Text originalLabel;

    public static void Refresh(UpgradeDataContainer offer, int original) {
        if (!offer.priceText) return;

        CouponPriceVisual visual = offer.priceText.GetComponent<CouponPriceVisual>();
        if (!visual) visual = offer.priceText.gameObject.AddComponent<CouponPriceVisual>();

        // Discounted only when the original price is above the current price and the item is below
        // max level. Example: original 120, price 90, level 2 of 5 gives true; at max level
        // everything is hidden.
        bool discounted = original > offer.price && offer.currentLevel < offer.levelMax;
        if (offer.discountCouponEffectImage) {
            offer.discountCouponEffectImage.SetActive(discounted);
        }
        if (visual.strike) {
            visual.strike.gameObject.SetActive(discounted);
        }
        if (visual.originalLabel) {
            visual.originalLabel.gameObject.SetActive(discounted);
        }
        // When not discounted, the price text is left as it is; this method only hides the coupon
        // extras.
        if (!discounted) return;

        Text normal = offer.priceText;
        normal.supportRichText = true;
        normal.text = offer.price.ToString();

        if (!visual.originalLabel) {
            GameObject go = new GameObject(
                "Original price",
                typeof(RectTransform),
                typeof(Text)
            );
            visual.originalLabel = go.GetComponent<Text>();
            // The label is a child of the price text, so it moves with it; it sits 46 units above
            // the price and matches its width.
            visual.originalLabel.rectTransform.SetParent(normal.transform, false);
            visual.originalLabel.font = normal.font;
            visual.originalLabel.fontSize = 22;
            visual.originalLabel.alignment = TextAnchor.MiddleCenter;
            visual.originalLabel.color = new Color(.62f, .69f, .65f);
            visual.originalLabel.raycastTarget = false;
        }
        visual.originalLabel.text = original.ToString();
        visual.originalLabel.rectTransform.anchoredPosition = new Vector2(0f, 46f);
        visual.originalLabel.rectTransform.sizeDelta = new Vector2(
            normal.rectTransform.rect.width,
            28f
        );

        if (!visual.strike) {
            GameObject go = new GameObject(
                "Original price strike",
                typeof(RectTransform),
                typeof(Image)
            );
            visual.strike = go.GetComponent<Image>();
            // The strike is a child of the original label, so hiding the label also hides it; it
            // is offset 2 down to cross the digits.
            visual.strike.rectTransform.SetParent(visual.originalLabel.transform, false);
            visual.strike.raycastTarget = false;
            visual.strike.color = new Color(.8f, .7f, .5f);
        }
        visual.strike.rectTransform.anchoredPosition = new Vector2(0f, -2f);
        visual.strike.rectTransform.sizeDelta = new Vector2(
            original.ToString().Length * 14f + 10f,
            2f
        );

        if (offer.discountCouponEffectImage) {
            Image legacy = offer.discountCouponEffectImage.GetComponent<Image>();
            // The old image is disabled rather than deactivated, so the effect object and its
            // children stay visible.
            if (legacy) legacy.enabled = false;
            CouponTicketGraphic ticket = offer.discountCouponEffectImage
                .GetComponentInChildren<CouponTicketGraphic>(true);
            if (!ticket) {
                GameObject go = new GameObject(
                    "Coupon price ticket",
                    typeof(RectTransform),
                    typeof(CouponTicketGraphic)
                );
                ticket = go.GetComponent<CouponTicketGraphic>();
                ticket.rectTransform.SetParent(
                    offer.discountCouponEffectImage.transform,
                    false
                );
                // Stretches the ticket to fill the effect object. Being the first sibling, it
                // draws behind the discount text.
                ticket.rectTransform.anchorMin = Vector2.zero;
                ticket.rectTransform.anchorMax = Vector2.one;
                ticket.rectTransform.offsetMin = ticket.rectTransform.offsetMax = Vector2.zero;
                ticket.transform.SetAsFirstSibling();
            }
            // Compact mode drops the price stub and uses a dark gold body; SetVerticesDirty
            // rebuilds the mesh with that setting.
            ticket.compact = true;
            ticket.raycastTarget = false;
            ticket.SetVerticesDirty();

            offer.discountEffectText.color = new Color(1f, .85f, .4f);
            offer.discountEffectText.fontStyle = FontStyle.Bold;
            offer.discountEffectText.resizeTextForBestFit = true;
            offer.discountEffectText.resizeTextMinSize = 16;
            offer.discountEffectText.resizeTextMaxSize = 36;
            offer.discountEffectText.raycastTarget = false;
        }
    }
}
