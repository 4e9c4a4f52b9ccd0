/*
 * Singleton that holds inspector-assigned sprites and maps weapon level, bullet type and stuff
 * rarity to them. Each lookup is a switch with a fallback, so an unlisted input returns the first
 * sprite of its group instead of failing. The result is null only if that field was left
 * unassigned.
 */
using UnityEngine;

public class SpriteManager : MonoBehaviour
{
    public static SpriteManager instance;



    //stuff
    public Sprite remindSprite;

    public Sprite bulletTypeIcon;

    public Sprite energyTypeIcon;

    public Sprite mechanicalTypeIcon;

    public Sprite bioTypeIcon;

    public Sprite explosiveTypeIcon;

    /// <summary>
    /// Five container frames, indexed by weapon level in GetWeaponContainerSpriteByWeaponLevel.
    /// </summary>
    public Sprite weaponContainerSpriteA;
    public Sprite weaponContainerSpriteB;
    public Sprite weaponContainerSpriteC;
    public Sprite weaponContainerSpriteD;
    public Sprite weaponContainerSpriteE;

    [Header("----- ui -----")]
    public Sprite circleBgSprite;
    public Sprite circleOutLineSprite;

    /// <summary>
    /// Rarity frames that GetRaritySprite returns. The normal frame doubles as the fallback for
    /// unknown rarities.
    /// </summary>
    public Sprite relicContainerNormalSprite;
    public Sprite relicContainerRareSprite;
    public Sprite relicContainerAdvancedSprite;
    public Sprite relicContainerMythSprite;
    public Sprite relicContainerLegendSprite;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Levels 0–4 map to frames A–E. A negative level or one above 4 returns A, so level 7 shows
    /// the same frame as level 0.
    /// </summary>
    public Sprite GetWeaponContainerSpriteByWeaponLevel(int weaponLevel)
    {
        switch (weaponLevel)
        {
            case 0:
                return weaponContainerSpriteA;

            case 1:
                return weaponContainerSpriteB;

            case 2:
                return weaponContainerSpriteC;

            case 3:
                return weaponContainerSpriteD;

            case 4:
                return weaponContainerSpriteE;

            default:
                return weaponContainerSpriteA;

        }
    }

    /// <summary>
    /// The default label is stacked on the Bullet case, so any enum value not listed here shows the
    /// bullet icon.
    /// </summary>
    public Sprite GetWeaponTypeSprite(Bullet.BulletType bulletType)
    {
        switch (bulletType)
        {
            default:
            case Bullet.BulletType.Bullet:
                return bulletTypeIcon;

            case Bullet.BulletType.Energy:
                return energyTypeIcon;

            case Bullet.BulletType.Mechanical:
                return mechanicalTypeIcon;

            case Bullet.BulletType.BioChamical:
                return bioTypeIcon;

            case Bullet.BulletType.Explosive:
                return explosiveTypeIcon;

        }
    }

    /// <summary>
    /// Any rarity outside the five listed falls back to the normal container.
    /// </summary>
    public Sprite GetRaritySprite(StuffRarity _stuffRarity)
    {
        switch (_stuffRarity)
        {
            case StuffRarity.normal:
                return relicContainerNormalSprite;

            case StuffRarity.rare:
                return relicContainerRareSprite;

            case StuffRarity.advanced:
                return relicContainerAdvancedSprite;

            case StuffRarity.myth:
                return relicContainerMythSprite;

            case StuffRarity.legend:
                return relicContainerLegendSprite;

            default:
                return relicContainerNormalSprite;

        }
    }

}
