/*
 * Displays one ore's icon, sized to 60 through GameEngine.FixImageWithSize, plus a caption.
 * LevelChoosePanel sets the ore first, then the percentage string.
 */
using UnityEngine;
using UnityEngine.UI;

public class OreDropChanceContainer : ContainerBase {

    public Image iconImage;
    public OreDataSO oreDataSO;

    public Text contentText;

    public void SetOreDataSO(OreDataSO _oreDataSO) {
        oreDataSO = _oreDataSO;
        ShowContainer();
    }
    public void ShowContainer() {
        iconImage.sprite = oreDataSO.oreIcon;

        GameEngine.FixImageWithSize(iconImage, 60);
    }
    public void ShowString(string _string) {
        contentText.text = _string;
    }
}
