/*
 * A weapon choice card: `SetWeaponDataSO` stores the weapon and fills the optional description,
 * icon, frame and bullet-type glyph. Clicking forwards the card to the weapon choice panel and to
 * a debug add panel on its parent, when either is present.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeaponChooseContainer : ContainerBase
{
    public WeaponDataSO currentWeaponDataSO;

    public Text titleText;
    public Text descText;
    public Image containerImage;
    public Image iconImage;

    public List<Sprite> containerSprites;

    public Image weaponTypeImage;

    public float iconSize = 200;

    public void SetWeaponDataSO(WeaponDataSO weaponDataSO)
    {
        // Stored first because `ShowBulletTypeAndIcon` reads it; each UI field is optional and
        // null-checked.
        currentWeaponDataSO = weaponDataSO;

        if (descText)
            descText.text = MobileWeaponAccess.MarkDescription(currentWeaponDataSO, currentWeaponDataSO.GetDesc());

        if (iconImage)
            iconImage.sprite = currentWeaponDataSO.GetWeaponIcon();
        if (containerImage)
            containerImage.sprite = SpriteManager.instance.GetWeaponContainerSpriteByWeaponLevel(currentWeaponDataSO.weaponLevel);

        // The icon is sized to `iconSize` (200 by default); the type glyph uses a fixed 80.
        GameEngine.FixImageWithSize(iconImage, iconSize);

        ShowBulletTypeAndIcon("",
            SpriteManager.instance.GetWeaponTypeSprite(currentWeaponDataSO.thisBulletType));
    }

    private void ShowBulletTypeAndIcon(string _string, Sprite icon)
    {
        if (weaponTypeImage)
        {
            weaponTypeImage.sprite = icon;
            GameEngine.FixImageWithSize(weaponTypeImage, 80);
            WeaponTypeGlyph.Apply(weaponTypeImage, currentWeaponDataSO.thisBulletType);
        }
    }

    public override void OnClickEnter()
    {
        if (isActiveAndEnabled)
        ChoiceCardHover.Set(this, true, new Color(0.3f, 0.8f, 1f));
    }

    public override void OnClickExit()
    {
        if (isActiveAndEnabled)
        ChoiceCardHover.Set(this, false, new Color(0.3f, 0.8f, 1f));
    }

    public override void OnClickDown()
    {
        // Hover styling is cleared before forwarding, so the card does not stay highlighted after
        // the pick.
        ChoiceCardHover.Clear(this);
        if (WeaponChoosePanel.instance)
            WeaponChoosePanel.instance.ChooseContainer(this);
        // Also forwards to a debug add panel on the parent, if one exists; both panels may receive
        // the same click.
        if (transform.parent.TryGetComponent(out DebugAddWeaponPanel weaponPanel))
        {
            weaponPanel.ChooseContainer(this);
        }

        base.OnClickDown();
    }
}
