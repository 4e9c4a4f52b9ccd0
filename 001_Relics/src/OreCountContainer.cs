/*
 * One ore row with an icon and a count. It can be given an ore asset alone, which ShowCount then
 * updates with live totals, or an ore-with-count pair. The pair also sets the count text and its
 * colour. When both are set, the pair's icon wins. The icon is fitted to 60.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OreCountContainer : MonoBehaviour
{
    public OreDataSO oreDataSO;

    public Image iconImage;
    public Text countText;
    public OreWithCount oreWithCount;

    public void SetOreDataSO(OreDataSO _oreDataSO)
    {
        oreDataSO = _oreDataSO;
        ShowContainer();
    }

    public void SetOreWithCount(OreWithCount _oreWithCount)
    {
        oreWithCount = _oreWithCount;
        ShowContainer();
    }

    public void ShowContainer()
    {
        if (oreDataSO)
        {
            iconImage.sprite = oreDataSO.oreIcon;
        }
        if (oreWithCount.oreDataSO)
        {
            iconImage.sprite = oreWithCount.oreDataSO.oreIcon;
            countText.text = GameEngine.bigNumToString(oreWithCount.oreCount);
            countText.color = oreWithCount.oreDataSO.oreColor;
        }
        GameEngine.FixImageWithSize(iconImage, 60f);
    }

    /// <summary>
    /// Formats the count with bigNumToString. Gold rows outside the title also show unpaid loan
    /// debt in orange; 300 with debt 50 reads "300 (-50)". Each manager is checked before use.
    /// </summary>
    public void ShowCount(int count)
    {
        countText.text = GameEngine.bigNumToString(count);
        if (oreDataSO
            && oreDataSO.thisOreType == OreDataSO.OreType.Gold
            && TempDataManager.instance
            && TempDataManager.instance.loanDebt > 0
            && GameManager.instance
            && GameManager.instance.thisGameState != GameManager.GameState.Title)
        {
            countText.text += " <color=#FF9966>(-"
                + TempDataManager.instance.loanDebt.ToString() + ")</color>";
        }
    }
}
