using System.Collections.Generic;
using Outpost4.Relics;
using UnityEngine;

/// <summary>
/// Hover panel of a relic choice card: the bullet types the relic affects and its current bonus
/// on the owned weapons, shown in the shared detail popup of the effect canvas.
/// </summary>
public class AffectedWeaponsPanel
{
    static AffectedWeaponsPanel instance;
    bool shown;

    public static AffectedWeaponsPanel Instance() { return instance ?? (instance = new AffectedWeaponsPanel()); }

    public void SetRelicChooseContainer(RelicChooseContainer container)
    {
        RelicDataSO data = container ? container.currentRelicDataSO : null;
        if (!data || !EffectCanvas.instance) return;
        var types = new List<string>();
        if (data.affectedBulletTypeList != null)
            foreach (Bullet.BulletType type in data.affectedBulletTypeList)
                types.Add(LocalizationManager.Instance.Get(GameEngine.FirstCharacterLow(type.ToString()) + "Type"));
        string text = string.Join(", ", types);
        // The card's relic counts as one more stack, as it would be once picked.
        int stacks = (RelicManager.instance ? RelicManager.instance.GetRelicCount(data.relicName) : 0) + 1;
        text = (text + RelicBonusDescription.Build(data, stacks,
            WeaponManager.instance ? WeaponManager.instance.weaponsList : null, RelicContext.Capture())).Trim('\n');
        if (text.Length == 0) { Hide(); return; }
        shown = true;
        EffectCanvas.instance.ShowDetail(LocalizationManager.Instance.Get(data.relicName), text, container.transform.position);
    }

    public void Hide()
    {
        // Closes only a popup this panel opened, so other detail popups stay untouched.
        if (!shown) return;
        shown = false;
        if (EffectCanvas.instance) EffectCanvas.instance.HideDetail();
    }
}
