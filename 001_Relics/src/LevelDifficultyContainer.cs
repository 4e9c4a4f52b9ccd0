/*
 * One difficulty slot in the planet detail area. LevelChoosePanel creates three, sets their flags
 * and calls ShowContainer. A click on an unlocked slot writes the choice into the panel's save
 * record and redraws the whole detail.
 */
using UnityEngine.UI;
using UnityEngine;

public class LevelDifficultyContainer : ContainerBase
{
    public int difficultyIndex;

    //是否解锁，点击时会有信息。
    public bool unlocked;
    //是否是当前选中的难度
    public bool choosed;
    //是否通关
    public bool passed;


    //显示文本，“噩梦”
    public Text difficultyIndexText;

    public Image containerImage;
    public Image passedMarkImage;


    public void ShowContainer()
    {
        //根据解锁和选中状态显示难度
        if (unlocked)
        {
            // Unlocked slots show the localized name for index 0-2 and are white when chosen, gray
            // otherwise. Locked slots are black with "?".
            containerImage.color = Color.white;
            switch (difficultyIndex)
            {
                case 0:
                    difficultyIndexText.text = LocalizationManager.Instance.Get("ordinary");
                    break;
                case 1:
                    difficultyIndexText.text = LocalizationManager.Instance.Get("hard");
                    break;
                case 2:
                    difficultyIndexText.text = LocalizationManager.Instance.Get("nightmare");
                    break;
            }

            if (choosed)
            {
                containerImage.color = Color.white;
            }
            else
            {
                containerImage.color = Color.gray;
            }
        }
        else
        {
            containerImage.color = Color.black;
            difficultyIndexText.text = "?";
        }
        passedMarkImage.gameObject.SetActive(passed);
    }

    public override void OnClickDown()
    {
        // A restricted planet blocks the click entirely, including the base handler.
        if (MobilePlanetAccess.IsRestricted(LevelChoosePanel.instance.currentLevelData)) return;
        base.OnClickDown();
        if (unlocked)
        {
            // The record is the same object held in the save's list, so this change lands in the
            // game file. With no record, the click changes nothing.
            if (LevelChoosePanel.instance.currentLevelDifficultyData != null)
            {
                LevelChoosePanel.instance.currentLevelDifficultyData.currentChooseDifficultyIndex = difficultyIndex;
                LevelChoosePanel.instance.ShowLevelDetail();
            }
        }
    }
}
