/*
 * Shows one planet in the choice list and forwards clicks to LevelChoosePanel. The static
 * IsRevealed decides whether a planet can be interacted with at all. ShowContainer recomputes the
 * per-instance unlocked flag from the save and debug settings and dims locked planets. OnClickDown
 * checks both before calling the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelDataContainer : ContainerBase {

    public LevelDataSO levelDataSO;
    public Image iconImage;
    public Text descText;
    //等级数.
    public Text levelIndexText;
    //对这个行星的记录： 通关/新记录/最高得分
    public Text recordText;

    //这个行星是否解锁
    public bool unlocked = false;

    public Image containerImage;

    //星级图片
    public List<Image> starList = new List<Image>();
    public Image starPrefab;

    public Text notAvailableInDemoText;

    // 是否已被展示（解锁状态）。未展示的星球不参与交互。
    public static bool IsRevealed(LevelDataSO data) {
        // Null and hidden planets are never revealed, and the debug all-unlocked switch reveals
        // the rest. Otherwise the planet's asset name must be in the save's unlocked list; a
        // missing manager or save counts as not revealed.
        if (!data || data.hideInLevelChoosePanel) return false;
        // 调试模式：全部解锁
        if (DebugManager.instance && DebugManager.instance.allUnlocked) return true;
        // 存档里已解锁的星球
        return GameFileManager.instance && GameFileManager.instance.currentGameFile != null &&
            GameFileManager.instance.currentGameFile.unlockedLevelList.Contains(data.name);
    }

    public void SetLevelDataSO(LevelDataSO _levelDataSO) {

        levelDataSO = _levelDataSO;
        ShowContainer();
    }
    public override void OnEnable() {
        base.OnEnable();
        ShowContainer();
    }
    public void ShowContainer() {
        //先查找数据库，查看是否已经解锁
        //看当前存档解锁
        if (levelDataSO == null) return;

        levelIndexText.text = levelDataSO.levelIndex.ToString();
        // This is the same save check as IsRevealed, but without its null guards on the managers
        // and without the hidden flag.
        unlocked = GameFileManager.instance.currentGameFile.unlockedLevelList.Contains(levelDataSO.name);

        if (DebugManager.instance.allUnlocked)
            unlocked = true;

        // The demo label appears only when all three hold: demo mode is on, the planet is flagged
        // not available in demo, and the planet is unlocked.
        notAvailableInDemoText.gameObject.SetActive(false);
        if (DebugManager.instance.demo)
        {
            if (levelDataSO.notAvailableInDemo)
            {
                if (unlocked)
                {
                    notAvailableInDemoText.gameObject.SetActive(true);
                }
            }
        }

        iconImage.sprite = levelDataSO.levelIcon;



        GameEngine.FixImageWithSize(iconImage, 140);

        // Locked planets are dimmed; the unlocked branch restores the colours.
        if (!unlocked) {
            iconImage.color = Color.black;
            levelIndexText.color = Color.gray;

            recordText.gameObject.SetActive(false);
            containerImage.color = Color.gray;
        } else {
            iconImage.color = Color.white;
            levelIndexText.color = Color.white;
            containerImage.color = Color.white;
        }

        recordText.gameObject.SetActive(false);
    }
    void SortStars() {
        float starDistance = 35;
        // Stars sit 35 apart, starting one step left of centre. Three stars therefore land at x =
        // -35, 0 and 35, all at y = -80.
        float offsetStar = -1 * starDistance;
        for (int i = 0; i < starList.Count; i++) {
            starList[i].transform.localPosition = new Vector3(i * starDistance + offsetStar, -80, 0);
        }
    }


    public override void OnClickDown() {
        // Restricted planets reach the panel before the unlocked and demo checks, so they can
        // still be previewed. Other planets must be unlocked and, in demo mode, available in demo.
        if (!IsRevealed(levelDataSO)) return;
        if (MobilePlanetAccess.IsRestricted(levelDataSO))
        {
            LevelChoosePanel.instance.ChooseLevelDataContainer(this);
            return;
        }
        if (!unlocked) return;
        if (DebugManager.instance.demo)
        {
            if (levelDataSO.notAvailableInDemo)
            {
                return;
            }
        }
        LevelChoosePanel.instance.ChooseLevelDataContainer(this);
    }

    void Update() {

    }
    public override void OnClickEnter() {
        // Hover feedback is given only for unlocked planets.
        if (!unlocked) return;
        base.OnClickEnter();
    }
}
