/*
 * Shows one card in UnlockNewStuffPanel's queue. It plays the unlock sound when it starts and
 * shows a level's icon and localized unlock text. When confirmed, it hands itself back to the
 * panel, which saves the unlock and shows the next card.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockNewStuffContainer : ContainerBase
{
    public LevelDataSO levelDataSO;
    public Image iconImage;
    public Text contentText;

    void Start()
    {
        AudioManager.instance.PlayClip("unlock");
    }

    public void SetLevelDataSO(LevelDataSO _levelDataSO)
    {
        levelDataSO=_levelDataSO;
        ShowContainer();
    }

    //展示某个新解锁的关卡的图标和相关文字
    public void ShowContainer()
    {
        // A card with no level assigned keeps its prefab contents.
        if(levelDataSO)
        {
            iconImage.sprite=levelDataSO.levelIcon;
            contentText.text=LocalizationManager.Instance.Get("unlock")+"："+levelDataSO.GetLevelDesc();
        }
    }

    public void ConfirmButtonClick()
    {
        // The panel destroys this card during the call, so nothing here should rely on the card
        // afterwards.
        UnlockNewStuffPanel.instance.ConfirmNewStuffContainer(this);
    }
}
