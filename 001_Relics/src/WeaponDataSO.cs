/*
 * Holds the inspector data for one weapon and builds its description from localization keys
 * derived from its weapon-type and bullet-type enum names.
 */
using System;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "weapon data so", menuName = "SO/weapon data so")]
public class WeaponDataSO : ScriptableObject
{
    public Bullet.BulletType thisBulletType ;
    public WeaponType thisWeaponType = WeaponType.Gun;

    public string weaponName;
    public string weaponNameCH;

    public string weaponDesc;
    public Sprite weaponIcon ;
    public Sprite weaponIconFixed;

    public int weaponLevel ;

    public string GetDesc()
    {
        // The text is the upper-cased type name, a blank line, the type description, a blank line,
        // then bullet type, dash and rarity. Keys lower the enum name's first letter, so a Gun
        // uses "gun" and "gunDesc".
        string desc = "";
        desc += LocalizationManager.Instance.Get( GameEngine.FirstCharacterLow(thisWeaponType.ToString()) );
        desc = desc.ToUpper();
        desc += "\n";
        desc += "\n";

        desc += GameEngine.FirstCharacterLow(LocalizationManager.Instance.Get( GameEngine.FirstCharacterLow(thisWeaponType.ToString()) + "Desc" ));
        desc += "\n";
        desc += "\n";
        desc += GameEngine.FirstCharacterLow(LocalizationManager.Instance.Get( GameEngine.FirstCharacterLow(thisBulletType.ToString()) + "Type"));
        desc += "-";

        // Levels 0 to 4 add a rarity word; any other level leaves the text ending in the dash.
        switch(weaponLevel)
        {
            case 0:
                desc += LocalizationManager.Instance.Get("normal");
                break;
            case 1:
                desc += LocalizationManager.Instance.Get("rare");
                break;
            case 2:
                desc += LocalizationManager.Instance.Get("advanced");

                break;
            case 3:
                desc += LocalizationManager.Instance.Get("top");

                break;
            case 4:
                desc += LocalizationManager.Instance.Get("myth");
                break;

        }

        return desc;
    }

    /// <summary>
    /// Returns weaponIconFixed, never weaponIcon.
    /// </summary>
    public Sprite GetWeaponIcon()
    {
        return weaponIconFixed;
    }

}
