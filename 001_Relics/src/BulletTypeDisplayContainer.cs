/*
 * Shows one bullet type as an accent-tinted glyph and a localized name. The name key is the type's
 * enum name passed through GameEngine.FirstCharacterLow with "Type" appended. OnEnable redraws it
 * so a reactivated container shows its current data.
 */
using UnityEngine;
using UnityEngine.UI;

public class BulletTypeDisplayContainer : MonoBehaviour
{
    public BulletTypeDataSO bulletTypeDataSO;
    public Image iconImage;
    public Text contentText;

    public void SetBulletTypeDataSO(BulletTypeDataSO _bulletTypeDataSO)
    {
        bulletTypeDataSO = _bulletTypeDataSO;
        ShowContainer();
    }

    public void ShowContainer()
    {
        // Does nothing until a data asset has been assigned.
        if (!bulletTypeDataSO) return;
        iconImage.color = ReportUITheme.Accent;
        WeaponTypeGlyph.Apply(iconImage, bulletTypeDataSO.thisBulletType);
        contentText.color = ReportUITheme.Ink;
        contentText.text = LocalizationManager.Instance.Get(GameEngine.FirstCharacterLow(bulletTypeDataSO.thisBulletType.ToString()) + "Type");
    }

    void OnEnable()
    {
        if (bulletTypeDataSO) ShowContainer();
    }
}
