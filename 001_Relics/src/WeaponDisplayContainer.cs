/*
 * A UI card for one weapon. It is filled either from an upgrade branch through ShowContainer, with
 * a smaller icon, or from weapon data through SetWeaponDataSO, which adds lock state and
 * description. Once WeaponDisplayPanel assigns weaponBase, FixedUpdate mirrors that weapon's
 * cooldown or reload timer into the slider and shows its magazine count. Clicks on weapons that
 * MobileWeaponAccess disallows show a notice instead of the normal click handling.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponDisplayContainer : ContainerBase
{
    public UpgradeBranchDataSO currentUpgradeBranchDataSO;
    public Image containerImage;
    public Image iconImage;
    public Image weaponTypeImage;

    public WeaponBase weaponBase;
    public Slider weaponBaseCDSlider;
    public Slider damageStatSlider;
    public Text damageStatText;

    public WeaponDataSO weaponDataSO;
    public bool unlocked;

    public Text bulletCountInMagText;
    public Text contentText;

    public override void OnClickDown()
    {
        // Blocks only when weapon data is set, so cards filled from a branch alone, with
        // weaponDataSO null, go straight to the base handler.
        if (weaponDataSO && !MobileWeaponAccess.IsAllowed(weaponDataSO))
        {
            // Passes the description text's font when that text exists, otherwise null.
            MobileWeaponAccess.NotifyUnavailable(contentText ? contentText.font : null);
            return;
        }
        base.OnClickDown();
    }

    public void SetUpgradeBranchDataSO(UpgradeBranchDataSO upgradeBranchDataSO)
    {
        currentUpgradeBranchDataSO = upgradeBranchDataSO;
        ShowContainer();
    }

    public void SetWeaponDataSO(WeaponDataSO _weaponDataSO)
    {
        weaponDataSO = _weaponDataSO;

        iconImage.sprite = weaponDataSO.GetWeaponIcon();
        GameEngine.FixImageWithSize(iconImage, 170f);
        // Starts locked, with a black silhouette icon; either the saved unlock list or the debug
        // unlock-all flag switches it to unlocked.
        unlocked = false;
        iconImage.color = Color.black;
        // Unlocks are matched by the asset's name string stored in the save file.
        if (GameFileManager.instance.currentGameFile.unlockedWeaponList.Contains(weaponDataSO.name))
        {
            unlocked = true;
        }

        if (DebugManager.instance.allUnlocked)
        {
            unlocked = true;
        }

        if (unlocked)
        {
            iconImage.color = Color.white;
            containerImage.color = Color.white;
            contentText.text = weaponDataSO.GetDesc();
            weaponTypeImage.color = Color.white;
        }
        else
        {
            // Locked cards keep the black icon set above and show placeholder text instead of the
            // description.
            containerImage.color = Color.gray;
            contentText.text = "?????\n??????";
            weaponTypeImage.color = Color.black;
        }

        // Runs after the lock branch, so the mobile marking applies to either the description or
        // the placeholder.
        if (contentText) contentText.text = MobileWeaponAccess.MarkDescription(weaponDataSO, contentText.text);
        containerImage.sprite = SpriteManager.instance.GetWeaponContainerSpriteByWeaponLevel(weaponDataSO.weaponLevel);
        weaponTypeImage.sprite = SpriteManager.instance.GetWeaponTypeSprite(weaponDataSO.thisBulletType);
        WeaponTypeGlyph.Apply(weaponTypeImage, weaponDataSO.thisBulletType);
    }

    private void ShowContainer()
    {
        // Needs the branch's currentWeaponDataSO; the icon is sized to 100 here against 170 in
        // SetWeaponDataSO.
        iconImage.sprite = currentUpgradeBranchDataSO.currentWeaponDataSO.GetWeaponIcon();
        GameEngine.FixImageWithSize(iconImage, 100f);
        containerImage.sprite = SpriteManager.instance.GetWeaponContainerSpriteByWeaponLevel(currentUpgradeBranchDataSO.currentWeaponDataSO.weaponLevel);
        weaponTypeImage.sprite = SpriteManager.instance.GetWeaponTypeSprite(currentUpgradeBranchDataSO.currentWeaponDataSO.thisBulletType);
        WeaponTypeGlyph.Apply(weaponTypeImage, currentUpgradeBranchDataSO.currentWeaponDataSO.thisBulletType);
    }

    public override void OnClickEnter()
    {
        base.OnClickEnter();
    }

    public override void OnClickExit()
    {
        base.OnClickExit();

        EffectCanvas.instance.HideDetail();
    }

    private void FixedUpdate()
    {
        if (weaponBaseCDSlider && weaponBase)
        {
            // The slider shows 1 minus the weapon timer, so a timer of 0.25 reads as 0.75.
            weaponBaseCDSlider.value = 1f - weaponBase.timer;
        }

        if (weaponBase)
        {
            if (weaponBase.needReloading)
            {
                bulletCountInMagText.gameObject.SetActive(true);
                bulletCountInMagText.text = weaponBase.bulletCountInMag.ToString();
                // While reloading, the reload timer overrides the cooldown value written above in
                // the same step.
                if (weaponBase.reloading)
                {
                    weaponBaseCDSlider.value = 1f - weaponBase.reloadingTimer;
                }
            }
            else
            {
                bulletCountInMagText.gameObject.SetActive(false);
            }
        }
    }

    public void SetDamageText(double value)
    {
        damageStatText.text = GameEngine.bigNumToString(value);

        // Moves the text to the slider's fill height: value/max maps to y from -60 to 60, then 10
        // is added, so a half-full slider gives y 10. Lerp clamps, so a value over max stays at
        // 70.
        float posY = Mathf.Lerp(-60f, 60f, damageStatSlider.value / damageStatSlider.maxValue);
        posY += 10f;
        damageStatText.transform.localPosition = new Vector3(0f, posY, 0f);
    }
}
