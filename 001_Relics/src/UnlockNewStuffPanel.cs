/*
 * Shows newly unlocked levels one card at a time. Callers create the panel with
 * NewUnlockNewStuffPanel and queue levels with AddLevelDataSO; levels added before Start runs are
 * shown from the first one on. Confirming a card removes its level from the queue, unlocks it
 * through GameFileManager, destroys the card and checks the queue again. The panel destroys itself
 * once the queue is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnlockNewStuffPanel : PanelBase
{
    /// <summary>
    /// Set by NewUnlockNewStuffPanel; cards reach the panel through it.
    /// </summary>
    public static UnlockNewStuffPanel instance;
    public List<LevelDataSO> unlockedLevelDataSOList=new List<LevelDataSO>();

    public UnlockNewStuffContainer unlockNewStuffContainerPrefab;

    void Start()
    {
        unlockNewStuffContainerPrefab.gameObject.SetActive(false);
        CheckUnlockedStuff();
    }

    public void AddLevelDataSO(LevelDataSO _levelDataSO)
    {
        unlockedLevelDataSOList.Add(_levelDataSO);
    }

    //有解锁则显示更新，从上往下刷新，直到没有解锁为止
    public void CheckUnlockedStuff()
    {
        // Only the first queued level is shown, so one card is on screen at a time.
        if(unlockedLevelDataSOList.Count>0)
        {
            UnlockNewStuffContainer container=Instantiate(unlockNewStuffContainerPrefab,transform);
            container.gameObject.SetActive(true);
            container.SetLevelDataSO(unlockedLevelDataSOList[0]);
        }
        else
        {
            ClosePanel();
        }
    }

    public void ConfirmNewStuffContainer(UnlockNewStuffContainer container)
    {
        // Remove drops only the first matching entry, so a level queued twice is shown twice.
        unlockedLevelDataSOList.Remove(container.levelDataSO);
        GameFileManager.instance.UnlockNewLevel(container.levelDataSO);
        Destroy(container.gameObject);
        CheckUnlockedStuff();
    }

    public static UnlockNewStuffPanel NewUnlockNewStuffPanel()
    {
        return instance=Instantiate(
            Resources.Load<UnlockNewStuffPanel>("Prefab/ui/unlockNewStuffPanel"),
            EffectCanvas.instance.transform
        );
    }

    public void ClosePanel()
    {
        Destroy(gameObject);
    }
}
