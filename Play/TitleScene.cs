// The title side of the game's scene as the host builds it: the title canvas and the panels it holds.
using UnityEngine;
using static MainScene;

public static class TitleScene
{
    public static TitleCanvas Build()
    {
        var title = Obj<TitleCanvas>(null, "functionsPanel", "labPanel");
        title.gameObject.AddComponent<Canvas>();
        title.levelChoosePanel = Obj<LevelChoosePanel>(title.transform, "containerPrefab");
        title.levelChoosePanel.gameObject.SetActive(false);
        title.functionsPanel.gameObject.SetActive(false);
        return title;
    }
}
