using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The unread mark on a functions-menu button. A function tile reads the save's remind lists for
/// its function (a button without a FunctionContainer is the planet button and reads the levels).
/// </summary>
public class RemindContainer : MonoBehaviour
{
    Image mark;

    public void CheckMark()
    {
        TitleCanvas title = TitleCanvas.instance;
        GameFile file = GameFileManager.instance ? GameFileManager.instance.currentGameFile : null;
        if (!title || file == null) return;
        FunctionContainer function = GetComponent<FunctionContainer>();
        string key = function && function.functionDataSO ? function.functionDataSO.thisFunctionType.ToString() : null;
        List<string> items = null; Component panel = title.levelChoosePanel; bool pending = false;
        if (key != null)
        {
            FunctionType type = function.functionDataSO.thisFunctionType;
            items = type == FunctionType.weaponDisplay ? file.remindUnlockedWeapons
                  : type == FunctionType.relicLibrary ? file.remindUnlockedRelics
                  : type == FunctionType.labUpgrade ? file.remindUnlockedBases : null;
            panel = type == FunctionType.weaponDisplay ? title.weaponPanel
                  : type == FunctionType.relicLibrary ? (Component)title.libraryPanel
                  : type == FunctionType.labUpgrade ? (Component)title.labPanel
                  : type == FunctionType.roundLog ? (Component)title.roundLogsPanel : title.blackMarketPanel;
            // The lab also calls for a visit while it is recommended or a research is affordable.
            if (type == FunctionType.labUpgrade && title.labPanel)
                pending = title.RecommendLab || title.labPanel.HasAffordableUpgrade();
        }
        else items = file.remindUnlockedLevels;

        // Menu buttons refresh while the visited panel is still open, which marks its news as seen.
        if (panel && panel.gameObject.activeInHierarchy &&
            (file.remindUnlockedFunctions.Remove(key ?? "") | (items != null && items.Count > 0)))
        {
            if (items != null) items.Clear();
            GameFileManager.instance.SaveGameFile();
        }
        bool show = pending || (items != null && items.Count > 0) ||
                    (key != null && file.remindUnlockedFunctions.Contains(key));
        if (function && !function.unlocked) show = false;
        if (show && !mark) mark = NewMark();
        if (mark) mark.gameObject.SetActive(show);
    }

    Image NewMark()
    {
        GameObject go = new GameObject("Remind mark", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
        RectTransform rect = (RectTransform)go.transform;
        rect.SetParent(transform, false);
        rect.anchorMin = rect.anchorMax = Vector2.one;
        rect.anchoredPosition = new Vector2(-14, -14); rect.sizeDelta = new Vector2(28, 28);
        go.GetComponent<LayoutElement>().ignoreLayout = true;
        Image image = go.GetComponent<Image>();
        image.sprite = SpriteManager.instance ? SpriteManager.instance.remindSprite : null;
        // Without a sprite the mark falls back to a plain red dot colour.
        if (!image.sprite) image.color = new Color(1f, 0.3f, 0.25f);
        image.raycastTarget = false;
        return image;
    }
}
