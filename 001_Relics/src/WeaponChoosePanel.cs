/*
 * Runs the weapon supply choice panel. On start it builds weapon cards from the loaded weapon
 * assets, filtered by supply level, unlock state and ownership, and lets relic events set the
 * number of free rerolls. Picking a card grants the weapon and raises a supply-received event. The
 * panel then either closes and ends the event, or stays open for one extra pick from the remaining
 * cards when a relic roll succeeds. A reroll spends a refresh, adds back whatever the reroll event
 * reports, and rebuilds the cards. SupplyCountdown formats the "next supply" text in English,
 * simplified or traditional Chinese.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class SupplyCountdown
{
    /// <summary>
    /// Returns how many waves remain until the smallest scheduled wave strictly after currentWave,
    /// or -1 if there is none; for schedule {3, 6, 9} and current wave 6 it returns 3, and for
    /// current wave 9 it returns -1.
    /// </summary>
    public static int WavesUntilNext(IEnumerable<int> schedule, int currentWave)
    {
        var next = int.MaxValue;
        foreach (var wave in schedule)
        {
            if (wave > currentWave && wave < next) next = wave;
        }
        return next == int.MaxValue ? -1 : next - currentWave;
    }

    public static string Format(bool weapon, IEnumerable<int> schedule, int currentWave)
    {
        // Weapon schedules are used as given, while relic schedules first pass through
        // RelicD3135.VisibleSupplySchedule with the current wave.
        var visible = weapon ? schedule : RelicD3135.VisibleSupplySchedule(schedule, currentWave);
        var waves = WavesUntilNext(visible, currentWave);
        var lang = LocalizationManager.Instance.CurrentLang;
        // Both Chinese variants share the Chinese branch; every other language gets the English
        // text.
        var chinese = lang == Lang.zh || lang == Lang.zhTW;
        var kind = weapon ? "weapon" : "relic";
        if (!chinese)
        {
            return waves >= 0 ? "Next " + kind + " supply in " + waves + " waves" : "No further " + kind + " supplies this run";
        }
        // A negative count from WavesUntilNext selects the "no further supplies" wording in every
        // language.
        if (lang == Lang.zhTW)
        {
            return waves >= 0 ? "距下次" + (weapon ? "武器" : "遺物") + "補給還有 " + waves + " 波" : "本局" + (weapon ? "武器" : "遺物") + "補給已結束";
        }
        return waves >= 0 ? "距下次" + (weapon ? "武器" : "遗物") + "补给还有 " + waves + " 波" : "本局" + (weapon ? "武器" : "遗物") + "补给已结束";
    }
}

public class WeaponChoosePanel : MonoBehaviour
{
    public static WeaponChoosePanel instance;

    /// <summary>
    /// Set once a card is taken or no cards could be offered; it blocks further picks and
    /// refreshes, and tells Start to skip refresh setup.
    /// </summary>
    bool selectionMade = false;

    /// <summary>
    /// True while the single bonus pick is open; it stops a second bonus roll and blocks rerolls.
    /// </summary>
    bool extraChoicePending;

    public WeaponChooseContainer containerPrefab;

    public List<WeaponChooseContainer> containerList;

    public WeaponDataSO[] weaponDataSOs;

    public float containerDistance = 500f;

    public int canRefreshTime;
    public Text refreshTimeText;
    public Button refreshButton;

    public Text weaponAppearWaveText;

    /// <summary>
    /// Reset on every spawn, given an offer for each allowed card as cards appear, and given the
    /// chosen type on selection.
    /// </summary>
    readonly OutpostWeaponChoiceAnalytics choiceAnalytics =
        new OutpostWeaponChoiceAnalytics(OutpostAnalytics.RecordWeapon);

    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        SpawnContainers();

        // When no cards were available, SpawnContainers has already destroyed the panel and ended
        // the event, so nothing more is set up.
        if (selectionMade) return;

        // Starts from one free refresh; CalculateSupplyRefresh handlers can change freeRefreshes
        // in the context passed by ref, and that value replaces the count.
        canRefreshTime = 1;

        var supplyContext = Outpost4.Relics.RelicContext.Capture();
        supplyContext.supplyType = ToDoEventType.weaponChoose;
        supplyContext.freeRefreshes = canRefreshTime;
        supplyContext.initialSupply = true;
        Outpost4.Relics.GameEvents.Raise(
            Outpost4.Relics.RelicEventType.CalculateSupplyRefresh,
            ref supplyContext);
        canRefreshTime = supplyContext.freeRefreshes;

        if (DebugManager.instance.noLimitRefresh)
        {
            canRefreshTime = 99;
        }

        ShowRefreshText();
        ShowWeaponAppearWaveText();
    }

    public void SpawnContainers()
    {
        // Stops a previous ShowContainersIE so a reroll cannot animate cards that are about to be
        // destroyed.
        StopAllCoroutines();
        choiceAnalytics.Reset();

        List<int> supplyList = new List<int>();
        supplyList.Add(0);
        supplyList.Add(1);
        supplyList.Add(2);
        supplyList.Add(3);
        supplyList.Add(4);

        // The supply level is the number of weapons already taken. Endless levels advance one
        // level per two supplies, clamped at the table end: a count of 5 gives level 2, and any
        // count of 9 or more gives 4.
        int currentGotWeaponLevel = UpgradeManager.instance.weaponGotCount;

        if (GameManager.instance.currentPlanetDataSO.endlessLevel)
        {
            List<int> supplyListEndless = new List<int> { 0, 0, 1, 1, 2, 2, 3, 3, 4, 4 };
            currentGotWeaponLevel = supplyListEndless[Mathf.Clamp(UpgradeManager.instance.weaponGotCount, 0, supplyListEndless.Count - 1)];
        }

        if (GameManager.instance.currentPlanetDataSO.additionalWeaponLevelAdd > 0)
        {
            currentGotWeaponLevel += GameManager.instance.currentPlanetDataSO.additionalWeaponLevelAdd;
        }

        // Unity's bool check skips entries already destroyed; old cards are hidden at once because
        // Destroy only takes effect later in the frame.
        foreach (var container in containerList)
        {
            if (container)
            {
                container.gameObject.SetActive(false);
                Destroy(container.gameObject);
            }
        }

        containerList = new List<WeaponChooseContainer>();

        weaponDataSOs = Resources.LoadAll<WeaponDataSO>("WeaponDataSOs");

        List<WeaponDataSO> weaponDataSOsThisLevel = new List<WeaponDataSO>();
        foreach (var item in weaponDataSOs)
        {
            // A weapon enters the level pool only on an exact level match and when it is unlocked
            // in the save, unlocked by the planet, or the level is endless.
            if (item.weaponLevel == currentGotWeaponLevel)
            {
                if (GameFileManager.instance.currentGameFile.unlockedWeaponList.Contains(item.name) || GameManager.instance.currentPlanetDataSO.customUnlockWeaponDataSOList.Contains(item) || GameManager.instance.currentPlanetDataSO.endlessLevel)
                {
                    weaponDataSOsThisLevel.Add(item);
                }
            }
        }

        // The debug flag adds every weapon of every level; the type filter below removes the
        // repeats.
        if (DebugManager.instance.freeToGetAllWeapons)
        {
            weaponDataSOsThisLevel.AddRange(weaponDataSOs);
        }

        var ownedTypes = new HashSet<WeaponType>();
        foreach (var branch in UpgradeManager.instance.currentGotBranchDataSOsList)
        {
            if (branch) ownedTypes.Add(branch.thisWeaponType);
        }

        var uniqueTypes = new HashSet<WeaponType>();
        // Short-circuiting means uniqueTypes.Add runs only for entries that passed the earlier
        // checks, so the first surviving weapon of each type is kept and later ones with the same
        // type are dropped.
        weaponDataSOsThisLevel.RemoveAll(data => !data ||
            WeaponManager.instance.IsWeaponDestroyed(data.thisWeaponType) ||
            ownedTypes.Contains(data.thisWeaponType) ||
            !uniqueTypes.Add(data.thisWeaponType));
        // Promotion candidates come from all levels and keep one weapon per type, using the same
        // ownership, destruction and unlock rules plus the debug flag.
        var promotionCandidates = new List<WeaponDataSO>();
        var seenPromotionTypes = new HashSet<WeaponType>();
        foreach (var weaponData in weaponDataSOs)
        {
            if (weaponData == null ||
                ownedTypes.Contains(weaponData.thisWeaponType) ||
                WeaponManager.instance.IsWeaponDestroyed(weaponData.thisWeaponType))
                continue;
            if (DebugManager.instance.freeToGetAllWeapons ||
                GameManager.instance.currentPlanetDataSO.endlessLevel ||
                GameFileManager.instance.currentGameFile.unlockedWeaponList.Contains(weaponData.name) ||
                GameManager.instance.currentPlanetDataSO.customUnlockWeaponDataSOList.Contains(weaponData))
            {
                if (seenPromotionTypes.Add(weaponData.thisWeaponType))
                    promotionCandidates.Add(weaponData);
            }
        }

        var weaponDataSOsThisLevelForSpawn = WeaponSupplySelection.Select(
            weaponDataSOsThisLevel,
            promotionCandidates,
            currentGotWeaponLevel,
            MobileWeaponAccess.RestrictionsApply,
            data => MobileWeaponAccess.IsAllowed(data),
            BaseRetrofit.SupplyWeight);

        // With nothing to offer, the panel closes itself and ends the event instead of showing an
        // empty choice.
        if (weaponDataSOsThisLevelForSpawn.Count == 0)
        {
            selectionMade = true;
            Destroy(gameObject);
            GameManager.instance.EventOver();
            return;
        }

        // The prefab stays hidden as a template; clones share its parent and become visible in
        // ShowContainersIE.
        containerPrefab.gameObject.SetActive(false);
        for (int i = 0; i < weaponDataSOsThisLevelForSpawn.Count; i++)
        {
            WeaponChooseContainer container = Instantiate(containerPrefab, containerPrefab.transform.parent);
            container.SetWeaponDataSO(weaponDataSOsThisLevelForSpawn[i]);

            containerList.Add(container);
        }

        StartCoroutine(ShowContainersIE());
    }

    void SortContainers()
    {
        // Cards are spaced containerDistance apart starting left of centre; with the default 500
        // and three cards they sit at -500, 0 and 500.
        float startX = -containerDistance;
        for (int i = 0; i < containerList.Count; i++)
        {
            containerList[i].transform.localPosition = new Vector3(startX + containerDistance * i, 0, 0);
        }
    }

    public void ChooseContainer(WeaponChooseContainer container)
    {
        if (selectionMade || !container || !container.currentWeaponDataSO) return;

        // A disallowed card only triggers the unavailable notice and stays open to another pick.
        if (!MobileWeaponAccess.IsAllowed(container.currentWeaponDataSO))
        {
            MobileWeaponAccess.NotifyUnavailable(container.descText ? container.descText.font : null);
            return;
        }

        selectionMade = true;
        StopAllCoroutines();
        // The chosen card is reparented to the game canvas with its world position kept, so its
        // feedback effect outlives this panel's destruction.
        if (GameCanvas.instance)
        {
            container.transform.DOKill();
            container.transform.SetParent(GameCanvas.instance.transform, true);
            container.transform.SetAsLastSibling();
            container.enabled = false;
            container.gameObject.AddComponent<WeaponSelectionFeedback>().Play(container.iconImage, container.currentWeaponDataSO);
        }

        // Names are gathered before the chosen card is removed, so the export's candidate list
        // includes it.
        var weaponCandidateNames = new List<string>();
        foreach (var candidate in containerList)
        {
            if (candidate && candidate.currentWeaponDataSO)
                weaponCandidateNames.Add(candidate.currentWeaponDataSO.name);
        }
        var weaponExport = EndlessRunExport.BeginDecision(
            "weapon_supply",
            container.currentWeaponDataSO.name,
            weaponCandidateNames);
        // The relic roll happens only when no bonus is pending and at least one other allowed card
        // remains, because && stops evaluating at the first false condition.
        bool extraChoice = !extraChoicePending && containerList.Exists(c =>
            c && c != container && MobileWeaponAccess.IsAllowed(c.currentWeaponDataSO)) &&
            Outpost4.Relics.RelicExpansionEffect.RollExtraSupplyChoice();
        UpgradeManager.instance.AddWeapon(container.currentWeaponDataSO);
        choiceAnalytics.Select(container.currentWeaponDataSO.thisWeaponType.ToString());
        // Removing the chosen card leaves only the other cards as options for a possible bonus
        // pick.
        containerList.Remove(container);

        var supplyContext = Outpost4.Relics.RelicContext.Capture();
        supplyContext.supplyType = ToDoEventType.weaponChoose;
        Outpost4.Relics.GameEvents.Raise(
            Outpost4.Relics.RelicEventType.SupplyReceived,
            ref supplyContext);

        if (!extraChoice)
        {
            // Destroy is deferred, so the unlock, weapon count and export completion below still
            // run.
            Destroy(this.gameObject);
            GameManager.instance.EventOver();
        }
        else
        {
            // Reopens selection for exactly one more pick, with rerolls disabled.
            extraChoicePending = true;
            selectionMade = false;
            refreshButton.interactable = false;
            Outpost4.Relics.RelicExpansionEffect.ShowExtraChoice();
        }

        GameFileManager.instance.UnlockedWeapon(container.currentWeaponDataSO);

        GameManager.instance.AddWeapon();

        EndlessRunExport.CompleteDecision(weaponExport);
    }

    public void RefreshButtonClick()
    {
        if (extraChoicePending) return;
        if (selectionMade || canRefreshTime <= 0) return;
        var weaponCandidateNames = containerList.FindAll(c => c && c.currentWeaponDataSO).ConvertAll(c => c.currentWeaponDataSO.name);
        var weaponExport = EndlessRunExport.BeginDecision(
            "weapon_reroll",
            "refresh",
            weaponCandidateNames);
        // One refresh is spent, then whatever SupplyRerolled handlers leave in freeRefreshes is
        // added back; with 1 refresh and a refund of 1, the count stays at 1.
        canRefreshTime -= 1;
        var rerollContext = Outpost4.Relics.RelicContext.Capture();
        rerollContext.supplyType = ToDoEventType.weaponChoose;
        Outpost4.Relics.GameEvents.Raise(
            Outpost4.Relics.RelicEventType.SupplyRerolled,
            ref rerollContext);
        canRefreshTime += rerollContext.freeRefreshes;
        TempDataManager.instance.RefreshRelic();
        ShowRefreshText();
        SpawnContainers();
        // The export records the cards rebuilt by SpawnContainers as the after-reroll candidates.
        if (weaponExport != null)
        {
            weaponExport.candidatesAfter = containerList.FindAll(c => c && c.currentWeaponDataSO).ConvertAll(c => c.currentWeaponDataSO.name);
        }

        EndlessRunExport.CompleteDecision(weaponExport);
    }

    public void CloseButtonClick()
    {
        // Skipping records the decision and ends the event without granting a weapon.
        EndlessRunExport.CompleteDecision(EndlessRunExport.BeginDecision(
            "weapon_supply_skip",
            "skip"));
        Destroy(this.gameObject);
        GameManager.instance.EventOver();
    }

    /// <summary>
    /// Finishes in a single step: each card is activated and animated by its index, and only
    /// allowed weapons are reported as offers.
    /// </summary>
    IEnumerator ShowContainersIE()
    {
        for (int i = 0; i < containerList.Count; i++)
        {
            var container = containerList[i];
            container.gameObject.SetActive(true);
            ChoiceCardEntrance.Play(container, i);
            var weaponData = container.currentWeaponDataSO;
            if (weaponData && MobileWeaponAccess.IsAllowed(weaponData))
            {
                choiceAnalytics.Offer(
                    weaponData.thisWeaponType.ToString(),
                    weaponData.weaponLevel);
            }
        }
        // Forces a canvas layout update so the newly activated cards are laid out at once.
        Canvas.ForceUpdateCanvases();
        yield break;
    }

    void ShowRefreshText()
    {
        refreshTimeText.text = canRefreshTime.ToString();
        ChoiceRefreshStyle.Apply(refreshButton, refreshTimeText, canRefreshTime > 0);
        // The refresh button is enabled and white only while refreshes remain; otherwise it is
        // disabled and grey.
        if (canRefreshTime > 0)
        {
            refreshButton.enabled = true;
            refreshButton.GetComponent<Image>().color = Color.white;
        }
        else
        {
            refreshButton.enabled = false;
            refreshButton.GetComponent<Image>().color = Color.gray;
        }
    }

    void ShowWeaponAppearWaveText()
    {
        // Endless levels show a countdown to the next weapon supply; other levels list every
        // supply wave and highlight the current one in yellow rich text.
        if (GameManager.instance.currentPlanetDataSO.endlessLevel)
        {
            weaponAppearWaveText.text = SupplyCountdown.Format(
                true,
                TempDataManager.instance.weaponSupplyWaveList,
                GameManager.instance.waveIndex);

            return;
        }

        string waveText = "";
        waveText += LocalizationManager.Instance.Get("weaponAppearWave") + " : ";
        foreach (int waveNum in TempDataManager.instance.weaponSupplyWaveList)
        {
            string nowWaveText = waveNum.ToString() + "   ";

            if (GameManager.instance.waveIndex == waveNum)
            {
                nowWaveText = "<color=yellow>" + nowWaveText + "</color>";
            }

            waveText += nowWaveText;
        }

        weaponAppearWaveText.text = waveText;
    }
}
