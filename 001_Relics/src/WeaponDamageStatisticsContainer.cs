/*
 * One weapon row in the level summary, filled in Start from weaponBase, so the weapon must be
 * assigned before that first frame. UpdateSlider tweens the bar to the weapon's total over 0.5 s
 * on unscaled time.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WeaponDamageStatisticsContainer : MonoBehaviour
{
    public WeaponBase weaponBase;

    public Image iconImage;

    public Text nameText;
    public Slider slider;
    public Text damageTotalText;
    public Text damageAverageText;
    public Text waveCountText;

    private void Start()
    {
        iconImage.sprite = weaponBase.weaponDataSO.weaponIcon;
        nameText.text = LocalizationManager.Instance.Get(GameEngine.FirstCharacterLow(weaponBase.weaponDataSO.thisWeaponType.ToString()));
        damageTotalText.text = GameEngine.bigNumToString(weaponBase.damageTotal);
        GameEngine.FixImageWithSize(iconImage, 80f);
        // Waves active are counted from the weapon's appearance wave to the current one, with a
        // floor of 1. For example, a total of 900 from wave 2 to wave 5 gives 3 waves and an
        // average of "300". A weapon added this wave divides by 1, not 0.
        int waveCount = GameManager.instance.waveIndex - weaponBase.appearWaveIndex;
        waveCount = Mathf.Max(1, waveCount);
        waveCountText.text = waveCount.ToString();
        damageAverageText.text = (weaponBase.damageTotal / waveCount).ToString("0.#");
    }

    public void UpdateSlider()
    {
        slider.DOValue((float)weaponBase.damageTotal, 0.5f).SetUpdate(true);
    }
}
