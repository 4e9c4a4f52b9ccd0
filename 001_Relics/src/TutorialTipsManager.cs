/*
 * Shows a one-time tutorial tip when ore drops and retires it once ore is picked up, keeping the
 * completion in the save file. Start reads the saved flag. DropOre lazily creates a single tip
 * near the ore's screen position and shows it again on later drops. GetDropOre records completion,
 * saves the file and destroys the tip.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialTipsManager : MonoBehaviour
{
    public static TutorialTipsManager instance;

    public bool getDropOre;
    public TutorialTipTextContainer getDropOreTutorialTipTextContainer;



    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        getDropOre = GetTutorialIsCompleted("getDropOre");
    }


    public void DropOre(Vector3 pos)
    {
        if (!getDropOre)
        {
            // The tip is created and positioned only once, so later drops show it again at the
            // first ore's screen spot.
            if (getDropOreTutorialTipTextContainer == null)
            {
                getDropOreTutorialTipTextContainer = TutorialTipTextContainer.NewTutorialTipTextContainer();
                getDropOreTutorialTipTextContainer.SetText(LocalizationManager.Instance.Get("clickOreTip"));

                getDropOreTutorialTipTextContainer.transform.position = Camera.main.WorldToScreenPoint(pos + new Vector3(0, 1, 0));
            }
            getDropOreTutorialTipTextContainer.gameObject.SetActive(true);
        }

    }

    public void GetDropOre()
    {
        if (!getDropOre)
        {
            CompletedTutorial("getDropOre");
            getDropOre = true;

            if (getDropOreTutorialTipTextContainer)
            {
                Destroy(getDropOreTutorialTipTextContainer.gameObject);
            }
        }

    }


    public bool GetTutorialIsCompleted(string _string)
    {
        List<string> _completedTutorialTipList = GameFileManager.instance.currentGameFile.completedTutorialTipList;

        return _completedTutorialTipList.Contains(_string);
    }

    public void CompletedTutorial(string _string)
    {
        // Adds the name without a duplicate check and saves at once. GetDropOre's flag keeps this
        // to one call per session.
        GameFileManager.instance.currentGameFile.completedTutorialTipList.Add(_string);

        GameFileManager.instance.SaveGameFile();
    }


}
