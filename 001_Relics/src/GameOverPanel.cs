/*
 * Shows the game-over screen: on Start it places a spawned level statistics panel at its centre,
 * lets SettlementLayout arrange it, opens the endless commander settlement, and switches the
 * title's localization key when the endless run was retired.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverPanel : MonoBehaviour
{
    void Start()
    {
        var stats = Instantiate(Resources.Load<LevelStatisticsPanel>("Prefab/ui/levelStatisticsPanel"), transform);
        stats.transform.localPosition = Vector3.zero;
        SettlementLayout.Attach(this, stats);
        EndlessCommanderSettlement.Open();
        // Matches children, including inactive ones, named titleText or title; only those with a
        // LocalizeText component are rekeyed.
        if (GameManager.instance.EndlessRetired)
            foreach (var text in GetComponentsInChildren<Text>(true))
                if (text.name == "titleText" || text.name == "title")
                {
                    var localized = text.GetComponent<LocalizeText>();
                    if (localized) localized.SetKey("endlessRetiredTitle");
                }
    }

    public void RestartButtonClick()
    {
        GameManager.instance.RestartGame();
    }
}
