/*
 * Builds the list of game rounds on Start: it destroys earlier clones, hides the template
 * container, loads every GameRoundDataSO from Resources and instantiates one container per asset
 * next to the template. Each container then fills itself through SetGameRoundDataSO.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameRoundPanel : MonoBehaviour
{
    public GameRoundContainer gameRoundContainerPrefab;
    public List<GameRoundContainer> gameRoundContainerList;

    void Start()
    {
        SpawnContainers();
    }

    void SpawnContainers()
    {
        gameRoundContainerPrefab.gameObject.SetActive(false);
        foreach (var container in gameRoundContainerList)
        {
            Destroy(container.gameObject);
        }
        gameRoundContainerList = new List<GameRoundContainer>();
        // Entries appear in the order Resources.LoadAll returns the assets.
        GameRoundDataSO[] gameRoundDataSOArray = Resources.LoadAll<GameRoundDataSO>("GameRoundDataSOs");
        foreach (var gameRoundDataSO in gameRoundDataSOArray)
        {
            var gameRoundContainer =
                Instantiate(gameRoundContainerPrefab, gameRoundContainerPrefab.transform.parent);
            gameRoundContainer.gameObject.SetActive(true);
            gameRoundContainer.SetGameRoundDataSO(gameRoundDataSO);
            gameRoundContainerList.Add(gameRoundContainer);
        }
    }
}
