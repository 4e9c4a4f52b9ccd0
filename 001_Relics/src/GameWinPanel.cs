/*
 * Victory screen: on Start it centres a spawned level statistics panel, hands it to
 * SettlementLayout and opens the endless commander settlement; confirming restarts the game.
 */
using UnityEngine;

public class GameWinPanel : MonoBehaviour
{
    void Start()
    {
        var stats = Instantiate(Resources.Load<LevelStatisticsPanel>("Prefab/ui/levelStatisticsPanel"), transform);
        stats.transform.localPosition = Vector3.zero;
        SettlementLayout.Attach(this, stats);
        EndlessCommanderSettlement.Open();
    }

    public void ConfirmButtonClick()
    {
        GameManager.instance.RestartGame();
    }
}
