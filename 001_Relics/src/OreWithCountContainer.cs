/*
 * Displays one ore-with-count pair: its icon fitted to 100 and its count as a plain integer, with
 * the scale reset to one on each show. The factory loads the prefab from Resources without a
 * parent, so the caller places it and calls SetOreWithCount.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OreWithCountContainer : MonoBehaviour
{
    public OreWithCount oreWithCount;

    public Image oreIconImage;

    public Text countText;

    public void SetOreWithCount(OreWithCount _oreWithCount)
    {
        oreWithCount = _oreWithCount;
        ShowContainer();
    }

    public void ShowContainer()
    {
        oreIconImage.sprite = oreWithCount.oreDataSO.oreIcon;
        GameEngine.FixImageWithSize(oreIconImage, 100f);
        countText.text = oreWithCount.oreCount.ToString();
        transform.localScale = Vector3.one;
    }

    public static OreWithCountContainer NewOreWithCountContainer()
    {
        OreWithCountContainer oreWithCountConatiner =
            Instantiate(Resources.Load<OreWithCountContainer>("Prefab/ui/stuff/oreWithCountContainer"));
        return oreWithCountConatiner;
    }
}
