/*
 * Shows one saved game round as a list entry with its name, level icon, wave reached and an ore
 * reward. ShowContainer counts the monsters in every reached wave by parsing the wave text.
 * TrySetOre turns roughly a third of that count into random ore drops, once per container.
 * ShowOreCountContainers rebuilds the ore rows from oreWithCountList. Whether the reward was
 * claimed comes from the save file's passed list, keyed by round asset name; GetOreButtonClick
 * records the claim, saves, collects the ore and redraws the entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameRoundContainer : MonoBehaviour
{
    public GameRoundDataSO gameRoundDataSO;
    public Text roundIndexText;
    public Image iconImage;
    public Text waveIndexText;
    public OreCountContainer oreCountContainerPrefab;
    public List<OreCountContainer> oreCountContainerList;
    public Button getOreButton;
    public Text getOreButtonText;
    /// <summary>
    /// Recomputed from the save file on every ShowContainer call; it decides the button's look and
    /// enabled state.
    /// </summary>
    public bool roundPassed;
    /// <summary>
    /// Once set, TrySetOre returns immediately, so later ShowContainer calls keep the first rolled
    /// ore list.
    /// </summary>
    public bool setOreList;
    /// <summary>
    /// Rebuilt on every ShowContainer call, but TrySetOre reads it only on its first run and
    /// overwrites it there with the scaled count.
    /// </summary>
    private int monsterCountTotal;

    public void SetGameRoundDataSO(GameRoundDataSO _gameRoundDataSO)
    {
        gameRoundDataSO = _gameRoundDataSO;
        ShowContainer();
    }

    public void ShowContainer()
    {
        roundIndexText.text = gameRoundDataSO.roundIndex.ToString();
        roundIndexText.text = gameRoundDataSO.name;
        iconImage.sprite = gameRoundDataSO.planetLevelDataSO.levelIcon;
        waveIndexText.text = "波次：" + gameRoundDataSO.reachedWave.ToString();

        PlanetWavesDataSO currentPlanetWavesDataSO = gameRoundDataSO.planetLevelDataSO.currentPlanetWavesDataSO;
        monsterCountTotal = 0;
        // Only waves below reachedWave that also exist in waveDatas are counted; reached waves
        // beyond that list add nothing.
        for (int i = 0; i < gameRoundDataSO.reachedWave; i++)
        {
            if (i < currentPlanetWavesDataSO.waveDatas.Count)
            {
                string waveData = currentPlanetWavesDataSO.waveDatas[i];
                string[] lines = waveData.Split("\n");
                foreach (string line in lines)
                {
                    // Each line is split on underscores: field 0 names the monster prefab and
                    // field 2 holds its count; lines with fewer than three fields are skipped. For
                    // example, a line "A_B_4" whose prefab has splitCount 1 adds 4 × (1 + 1) = 8.
                    string[] parts = line.Split("_");
                    if (parts.Length >= 3)
                    {
                        string monsterType = parts[0];
                        Monster monsterPrefab = Resources.Load<Monster>("Prefab/monster/" + monsterType);
                        int monsterCountSingle = int.Parse(parts[2]);
                        monsterCountSingle *= (1 + monsterPrefab.splitCount);
                        monsterCountTotal += monsterCountSingle;
                    }
                }
            }
        }

        // Must follow the monster count above, because TrySetOre derives the number of ore rolls
        // from it.
        TrySetOre();
        ShowOreCountContainers();
        roundPassed = GameFileManager.instance.currentGameFile.gameRoundPassedList
            .Contains(gameRoundDataSO.name);
        if (roundPassed)
        {
            getOreButton.enabled = false;
            getOreButton.GetComponent<Image>().color = Color.gray;
            getOreButtonText.text = "已领取";
        }
        else
        {
            getOreButton.enabled = true;
            getOreButton.GetComponent<Image>().color = Color.white;
            getOreButtonText.text = "领取";
        }
    }

    public List<OreWithCount> oreWithCountList = new List<OreWithCount>();

    /// <summary>
    /// Raises the count of an existing entry for the same ore asset, or appends a new entry with
    /// count 1.
    /// </summary>
    public void AddOre(OreDataSO _oreDataSO)
    {
        bool hasAdd = false;
        foreach (var oreWithCount in oreWithCountList)
        {
            if (oreWithCount.oreDataSO == _oreDataSO)
            {
                oreWithCount.oreCount += 1;
                hasAdd = true;
            }
        }

        if (hasAdd == false)
        {
            OreWithCount ore = new OreWithCount
            {
                oreCount = 1,
                oreDataSO = _oreDataSO
            };

            oreWithCountList.Add(ore);
        }
    }
    
    private OreDataSO GetOreDataSOWithType(OreDataSO.OreType targetType)
    {
        // Loads every ore asset on each call and returns the first one whose type matches, or null
        // when none matches.
        OreDataSO[] oreDataSOArray = Resources.LoadAll<OreDataSO>("OreDataSOs");
        foreach (var oreDataSO in oreDataSOArray)
        {
            if (oreDataSO.thisOreType == targetType)
            {
                return oreDataSO;
            }
        }
        return null;
    }
    
    public void ShowOreCountContainers()
    {
        // The prefab acts as a hidden template inside the layout. Old clones are destroyed and new
        // ones are created under the same parent, one per ore entry.
        oreCountContainerPrefab.gameObject.SetActive(false);
        foreach (var container in oreCountContainerList)
        {
            if (container != null)
            {
                Destroy(container.gameObject);
            }
        }
        oreCountContainerList = new List<OreCountContainer>();
        foreach (var oreWithCount in oreWithCountList)
        {
            var oreCountContainer =
                Instantiate(oreCountContainerPrefab, oreCountContainerPrefab.transform.parent);
            oreCountContainer.gameObject.SetActive(true);
            oreCountContainer.SetOreWithCount(oreWithCount);
            oreCountContainerList.Add(oreCountContainer);
        }
    }

    public void GetOreButtonClick()
    {
        // The round is marked passed and saved before the ore is collected. ShowContainer then
        // redraws the button in its claimed, disabled state.
        GameFileManager.instance.currentGameFile.gameRoundPassedList.Add(gameRoundDataSO.name);
        GameFileManager.instance.SaveGameFile();
        GameFileManager.instance.CollectOre(oreWithCountList);
        ShowContainer();
    }

    public void ReGetOreButtonClick()
    {
        // Collects the same ore list again without checking or changing roundPassed.
        GameFileManager.instance.CollectOre(oreWithCountList);
    }

    public void TrySetOre()
    {
        if (setOreList)
        {
            return;
        }
        setOreList = true;
        
        oreWithCountList = new List<OreWithCount>();
        // Scales the count to 33 percent, rounded to the nearest integer. For example, 20 monsters
        // give RoundToInt(6.6) = 7 ore rolls, and 0 monsters leave the list empty.
        monsterCountTotal = Mathf.RoundToInt(monsterCountTotal * 0.33f);
        for (int i = 0; i < monsterCountTotal; i++)
        {
            // Each roll picks an ore type from the planet level's drop table and tallies the
            // matching ore asset.
            OreDataSO.OreType targetoreType = gameRoundDataSO.planetLevelDataSO.GetRandomDropOreType();
            OreDataSO oreDataSO = GetOreDataSOWithType(targetoreType);
            AddOre(oreDataSO);
        }
    }
}
