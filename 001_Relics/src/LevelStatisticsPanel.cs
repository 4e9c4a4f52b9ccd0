/*
 * Builds the end-of-level summary in Start. It writes one line with the wave, duration, kill and
 * gold totals. It spawns one damage row per weapon, with every bar scaled against the largest
 * damage total. It rebuilds the rows for non-gold ores gathered this run, and a coroutine reveals
 * them one by one. Last, it appends a round log entry to the current game file. All waits and
 * tweens run on unscaled time, so a zero time scale does not stall them.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static OreDataSO;

public class LevelStatisticsPanel : MonoBehaviour
{
    public Text dataText;

    public WeaponDamageStatisticsContainer containerPrefab;
    public List<WeaponDamageStatisticsContainer> containerList;

    public OreCountContainer oreCountContainerPrefab;
    public List<OreCountContainer> oreCountContainerList = new List<OreCountContainer>();

    void Start()
    {
        string dataString = "";
        dataString += LocalizationManager.Instance.Get("waves") + ":" + GameManager.instance.waveIndex.ToString() + "/" + GameManager.instance.waveTotal.ToString() + "    ";
        dataString += LocalizationManager.Instance.Get("duration") + ":";
        // Duration is split into whole minutes and leftover seconds. For example, 125.4 s gives
        // minute 2 and a remainder of 5.4, shown as "2m5s". The minute part is left out entirely
        // under one minute.
        int minute = Mathf.FloorToInt(TempDataManager.instance.levelTimer / 60f);
        string minuteString = "";
        if (minute > 0)
        {
            minuteString += minute.ToString("#") + "m";
        }
        minuteString += ((TempDataManager.instance.levelTimer) % 60f).ToString("0") + "s    ";
        dataString += minuteString;
        dataString += LocalizationManager.Instance.Get("kill") + ":" + TempDataManager.instance.levelKillMonsterCount.ToString() + "    ";
        dataString += LocalizationManager.Instance.Get("gold") + ":" + TempDataManager.instance.levelGoldCount.ToString() + "    ";
        dataText.text = dataString;

        EndlessRunExport.AddSettlementButton(dataText);
        EndlessReportLeaderboard.AttachToSettlement(this);
        // The prefab stays in the layout as an inactive template, and each clone is created under
        // the same parent and switched on.
        containerPrefab.gameObject.SetActive(false);
        containerList = new List<WeaponDamageStatisticsContainer>();
        // Starting the maximum at 1 keeps every slider's maxValue at least 1, even when every
        // weapon's total is zero.
        float damageTotalMax = 1;
        foreach (WeaponBase weaponBase in WeaponManager.instance.weaponsList)
        {
            var container = Instantiate(containerPrefab, containerPrefab.transform.parent);
            container.weaponBase = weaponBase;
            container.gameObject.SetActive(true);
            containerList.Add(container);
            if (weaponBase.damageTotal > damageTotalMax)
            {
                damageTotalMax = (float)weaponBase.damageTotal;
            }
        }

        // Ranges are set only after the loop above has found the largest total. The top weapon's
        // bar therefore fills completely and the others are proportional; for example, totals 500
        // and 250 give bars at full and half.
        foreach (var container in containerList)
        {
            container.slider.maxValue = damageTotalMax;
            container.UpdateSlider();
        }

        oreCountContainerPrefab.gameObject.SetActive(false);
        SpawnOreCountContainers();

        GameRoundLogData data = new GameRoundLogData();
        // The index is the log count read before AddLog is called below.
        data.logIndex = GameFileManager.instance.currentGameFile.logDataList.Count;
        data.planetIndex = GameManager.instance.currentPlanetIndex;
        data.waveIndex = GameManager.instance.waveIndex;
        // Stored in minutes with at most one decimal, so 125.4 s becomes "2.1m".
        data.time = (TempDataManager.instance.levelTimer / 60f).ToString("0.#") + "m";
        data.levelDifficultyLevel = GameManager.instance.levelDifficultyIndex;
        foreach (OreWithCount oreWithCount in MoneyManager.instance.oreWithCountListTemp)
        {
            // Gold is left out of the logged ore list, the same filter the visible ore rows use.
            if (oreWithCount.oreDataSO.thisOreType != OreDataSO.OreType.Gold)
            {
                OreStringWithCount oreStringWithCount = new OreStringWithCount
                {
                    oreNameString = oreWithCount.oreDataSO.oreName,
                    oreCount = oreWithCount.oreCount
                };
                data.oreWithCountList.Add(oreStringWithCount);
            }
        }

        GameFileManager.instance.AddLog(data);
    }

    /// <summary>
    /// Destroys any rows from a previous call and rebuilds one row per non-gold ore in the run's
    /// temporary list. It then hides them all, so the reveal coroutine can show them in order.
    /// </summary>
    public void SpawnOreCountContainers()
    {
        foreach (OreCountContainer container in oreCountContainerList)
        {
            // Unity's bool check is false for destroyed objects, so list entries already destroyed
            // elsewhere are skipped.
            if (container)
            {
                Destroy(container.gameObject);
            }
        }


        oreCountContainerList = new List<OreCountContainer>();
        foreach (OreWithCount oreWithCount in MoneyManager.instance.oreWithCountListTemp)
        {
            if (oreWithCount.oreDataSO.thisOreType != OreType.Gold)
            {
                var container = Instantiate(oreCountContainerPrefab, oreCountContainerPrefab.transform.parent);
                container.SetOreWithCount(oreWithCount);
                container.gameObject.SetActive(true);
                oreCountContainerList.Add(container);
            }
        }

        foreach (OreCountContainer container in oreCountContainerList)
        {
            container.gameObject.SetActive(false);
        }

        StartCoroutine(ShowOreCountContainersIE());
    }

    /// <summary>
    /// Waits one second, then reveals rows in list order, one every 0.25 s. Each row pops from zero
    /// scale with a short shake and a sound.
    /// </summary>
    public IEnumerator ShowOreCountContainersIE()
    {
        yield return new WaitForSecondsRealtime(1f);
        foreach (OreCountContainer container in oreCountContainerList)
        {
            yield return new WaitForSecondsRealtime(0.25f);
            container.gameObject.SetActive(true);
            container.transform.localScale = Vector3.zero;
            container.transform.DOScale(1f, 0.25f).SetUpdate(true);
            container.transform.DOShakeRotation(0.25f, 10f).SetUpdate(true);

            AudioManager.instance.PlayClip("sounds/diamond");
        }
    }
}
