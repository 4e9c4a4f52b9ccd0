using Outpost4.Relics;
using UnityEngine;

/// <summary>
/// The red mushroom relic raises the base's maximum health; the base sprite grows with that bonus
/// (half of it, at most 1.6 times its size) and returns to its own size without the relic.
/// </summary>
public static class RedMushroomScale
{
    static Transform sprite;
    static Vector3 restScale;

    public static void Refresh(TheBase theBase)
    {
        if (!theBase || !theBase.baseSpriteRenderer) return;
        Transform target = theBase.baseSpriteRenderer.transform;
        // A new base (a new scene) gives a new resting size.
        if (sprite != target) { sprite = target; restScale = target.localScale; }
        float bonus = 0f;
        RelicManager relics = RelicManager.instance;
        if (relics)
        {
            foreach (RelicWithCount owned in relics.relicWithCountList)
                if (owned != null && owned.relicDataSOCount > 0 && IsMushroom(owned.relicDataSO))
                    bonus += Bonus(relics.GetModularRelic(owned.relicDataSO));
            // Copies made by other relics raise maximum health as well.
            if (relics.CopiedRelic != null && IsMushroom(relics.CopiedRelic.Data)) bonus += Bonus(relics.CopiedRelic);
            if (relics.BlueprintRelic != null && IsMushroom(relics.BlueprintRelic.Data)) bonus += Bonus(relics.BlueprintRelic);
        }
        target.localScale = restScale * Mathf.Min(1f + bonus * 0.5f, 1.6f);
    }

    static float Bonus(RelicInstance relic) { return relic == null ? 0f : Mathf.Max(0f, relic.TotalValue); }

    static bool IsMushroom(RelicDataSO data)
    {
        if (!data || data.triggers == null) return false;
        foreach (RelicTriggerData trigger in data.triggers)
            if (trigger != null && trigger.effects != null)
                foreach (RelicEffect effect in trigger.effects)
                    if (effect is RelicDExpansionEffect d && d.kind == RelicDExpansionEffect.Kind.RedMushroom) return true;
        return false;
    }
}
