/*
 * Runs one relic supply visit. It draws the offers, lets the player ban, reroll or pick, and then
 * ends the game event. Start reads refresh counts and the offer count from the save and the
 * GameEvents listeners, then calls SpawnContainers. SpawnContainers rebuilds every card from the
 * unlocked, unbanned and unmaxed relics. Bans, free rerolls and paid rerolls all lead back to
 * SpawnContainers. A pick goes through ChooseContainer, which may grant one extra pick before
 * FinishSupply. FinishSupply destroys the panel and calls GameManager.EventOver. SelectionMade and
 * supplyFinished make sure a visit ends only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RelicChoosePanel : MonoBehaviour {
    public bool forceThreeChoices;
    /// <summary>
    /// bansUsed and preservedOffers count this visit's bans and keep the unbanned offers for the
    /// next spawn.
    /// </summary>
    private int bansUsed;
    private List<RelicDataSO> preservedOffers;
    /// <summary>
    /// Set once an extra pick has been granted. It blocks rerolls, bans and any further extra pick.
    /// </summary>
    private bool extraChoicePending;
    private bool supplyFinished;

    public bool SelectionMade { get; private set; }

    /// <summary>
    /// With BanLimit 2 and one ban used, another ban is allowed until a pick is made or an extra
    /// pick is pending.
    /// </summary>
    public bool CanBanCandidate { get { return bansUsed < RelicD3135.BanLimit && SelectionMade == false && extraChoicePending == false; } }

    /// <summary>
    /// Ignores a relic that is not on a current card, is already banned, or is refused by TryBan.
    /// No ban is counted in those cases.
    /// </summary>
    public void BanCandidate(RelicDataSO data) {
        if (CanBanCandidate == false || data == null || RelicD3135.IsBanned(data) || contianerList.Exists(
                c => c != null && c.currentRelicDataSO == data) == false || RelicD3135.TryBan(data) == false) return;
        bansUsed++;
        // The other cards are kept, so the respawn replaces only the banned card. For example,
        // banning one of three cards keeps two and rolls one new relic.
        preservedOffers = new List<RelicDataSO>();
        foreach (RelicChooseContainer c in contianerList) {
            if (c != null && c.currentRelicDataSO != data) preservedOffers.Add(c.currentRelicDataSO);
        }
        SpawnContainers();
    }

    /// <summary>
    /// Builds the ban button in code under the card, and only while a ban is still allowed. Each
    /// respawn builds it again, so the count it shows stays current.
    /// </summary>
    private void AddBanButton(RelicChooseContainer card) {
        if (CanBanCandidate == false) return;
        GameObject ban = new GameObject("Ban for this run", typeof(RectTransform), typeof(Image), typeof(Button));
        RectTransform rt = (RectTransform)ban.transform;
        rt.SetParent(card.transform, false);
        // Anchored to the card's bottom centre with a top pivot, so the 240x54 button hangs 8
        // units below the card.
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.anchoredPosition = new Vector2(0f, -8f);
        rt.sizeDelta = new Vector2(240f, 54f);
        Image image = ban.GetComponent<Image>();
        image.color = new Color(0.4f, 0.12f, 0.2f, 0.98f);
        Button button = ban.GetComponent<Button>();
        button.targetGraphic = image;
        // The lambda reads card.currentRelicDataSO when clicked, not when the button is built.
        button.onClick.AddListener(() => BanCandidate(card.currentRelicDataSO));
        GameObject labelObject = new GameObject("Label", typeof(RectTransform), typeof(Text));
        Text label = labelObject.GetComponent<Text>();
        label.rectTransform.SetParent(rt, false);
        label.rectTransform.anchorMin = Vector2.zero;
        label.rectTransform.anchorMax = Vector2.one;
        label.rectTransform.offsetMin = label.rectTransform.offsetMax = Vector2.zero;
        // Copies the font from card.nameText, so the card must have nameText assigned here, unlike
        // in ShowContainer.
        label.font = card.nameText.font;
        label.fontSize = 24;
        label.color = Color.white;
        label.alignment = TextAnchor.MiddleCenter;
        label.raycastTarget = false;
        // Shows the bans left, so BanLimit 3 with one ban used shows "(3 - 1)", that is 2.
        label.text = LocalizationManager.Instance.Get("forbiddenIndexBan") + " (" + (RelicD3135.BanLimit - bansUsed) + ")";
    }

    public static RelicChoosePanel instnace;
    public enum ChooseType {
        Random, Duplicate
    }

    public ChooseType currentChooseType;
    public RelicChooseContainer containerPrefab;
    public List<RelicChooseContainer> contianerList;
    public float containerDistance = 500f;
    public int refreshTime;
    public Text refreshTimeText;
    public Button refreshButton;
    public int tradeRefreshTime;
    public Text tradeRefreshTimeText;
    public Button tradeRefreshButton;
    private int tradeRefreshPrice = 5;
    public int relicContainerCountMax = 2;
    public Text relicAppearWaveText;

    private void Awake() {
        instnace = this;
    }

    private void Start() {
        // The prefab stays in the layout as a hidden template, and every card is cloned under its
        // parent.
        containerPrefab.gameObject.SetActive(false);
        this.refreshTime = 0;
        this.refreshTime += (int)GameFileManager.instance.relicSupplyRefreshTime;

        this.tradeRefreshTime = 0;

        Outpost4.Relics.RelicContext supply = Outpost4.Relics.RelicContext.Capture();
        supply.supplyType = ToDoEventType.relicChoose;
        supply.freeRefreshes = this.refreshTime;
        supply.initialSupply = currentChooseType == ChooseType.Random;
        supply.refreshPrice = this.tradeRefreshPrice;
        // Listeners may change the free refreshes, paid refreshes and reroll price through the ref
        // context, and all three are read back.
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.CalculateSupplyRefresh, ref supply);
        this.refreshTime = supply.freeRefreshes;
        this.tradeRefreshTime = supply.paidRefreshes;
        this.tradeRefreshPrice = supply.refreshPrice;

        // Two offers plus the save's bonus, for example 2 + 1 = 3. Endless levels and
        // forceThreeChoices override this to exactly 3. It must be set before SpawnContainers
        // reads it.
        relicContainerCountMax = 2 + (int)GameFileManager.instance.relicSupplyAdditionalChooseCount;
        if (GameManager.instance.currentPlanetDataSO.endlessLevel) relicContainerCountMax = 3;
        if (forceThreeChoices) relicContainerCountMax = 3;

        SpawnContainers();
        ShowRefreshButton();
        ShowRelicAppearWaveText();
    }

    public void SpawnContainers() {
        // Stops any earlier ShowContainersIE before the old cards are destroyed.
        StopAllCoroutines();
        foreach (RelicChooseContainer container in contianerList) {
            // Destroy takes effect at the end of the frame, so each card is deactivated first and
            // disappears at once.
            if (container) { container.gameObject.SetActive(false); Destroy(container.gameObject); }
        }
        contianerList = new List<RelicChooseContainer>();
        List<RelicDataSO> relicDataSOCandidates = new List<RelicDataSO>();
        RelicDataSO[] relicDataSOs = Resources.LoadAll<RelicDataSO>("RelicDataSOs");

        List<RelicDataSO> tempRelicDataSOs = new List<RelicDataSO>();
        foreach (RelicDataSO data in relicDataSOs) {
            bool unlocked = false;
            // A relic is eligible only if it is unlocked, absent from the save's banRelicList, and
            // not reported by RelicD3135.IsBanned.
            if (GameFileManager.instance.currentGameFile.unlockedRelicList.Contains(data.name) && !GameFileManager.instance.currentGameFile.banRelicList.Contains(data.name) && !RelicD3135.IsBanned(data)) {
                unlocked = true;
            }
            if (unlocked) {
                tempRelicDataSOs.Add(data);
            }
        }
        relicDataSOs = tempRelicDataSOs.ToArray();

        int pool = relicContainerCountMax;
        switch (currentChooseType) {
            case ChooseType.Random:
                relicDataSOCandidates.AddRange(relicDataSOs);
                pool = relicContainerCountMax;
                break;
            case ChooseType.Duplicate:
                foreach (RelicDataSO data in relicDataSOs) {
                    // A Duplicate supply offers one relic the player already owns.
                    if (RelicManager.instance.GetRelicCount(data.relicName) > 0) {
                        relicDataSOCandidates.Add(data);
                    }
                }
                pool = 1;
                break;
        }
        List<RelicDataSO> offers = new List<RelicDataSO>();
        // Drops null entries and relics already at maxCount. Both supply types are filtered this
        // way, and preserved offers are filtered too.
        relicDataSOCandidates.RemoveAll(relic =>
            relic == null || RelicManager.instance.GetRelicCount(relic.relicName) >= relic.maxCount);
        if (preservedOffers != null) {
            foreach (RelicDataSO data in preservedOffers) {
                // A preserved offer returns only if it is still a candidate. Removing it from the
                // candidates keeps it from being rolled a second time.
                if (relicDataSOCandidates.Remove(data)) offers.Add(data);
            }
            preservedOffers = null;
        }
        // Rolls only the slots left after the preserved offers. It stops early when the candidates
        // run out, so fewer cards than pool can appear.
        for (int i = offers.Count; i < pool && relicDataSOCandidates.Count > 0; i++) {
            RelicDataSO data = RollRelic(relicDataSOCandidates, currentChooseType == ChooseType.Duplicate);
            relicDataSOCandidates.Remove(data);
            offers.Add(data);
        }
        for (int i = 0; i < offers.Count; i++) {
            RelicChooseContainer container = Instantiate(containerPrefab, containerPrefab.transform.parent);
            container.rootRelicChoosePanel = this;
            container.SetRelicDataSO(offers[i]);
            AddBanButton(container);
            contianerList.Add(container);
        }
        // With no eligible relic at all, the visit ends at once.
        if (contianerList.Count == 0) {
            FinishSupply();
            return;
        }
        StartCoroutine(ShowContainersIE());
    }

    private const float MythOfferChance = 0.02f;

    /// <summary>
    /// Duplicate supplies pick uniformly. Otherwise a myth relic is drawn with a 2% chance when
    /// both kinds are left, and with certainty when only myths remain.
    /// </summary>
    private static RelicDataSO RollRelic(List<RelicDataSO> candidates, bool duplicate) {
        if (duplicate) return candidates[UnityEngine.Random.Range(0, candidates.Count)];
        int myth = 0;
        foreach (RelicDataSO candidate in candidates) {
            if (candidate.thisStuffRarity == StuffRarity.myth) myth++;
        }
        // Myth relics are rolled apart from the others, through a small
        // separate chance, unless nothing else is left.
        bool pickMyth = myth == candidates.Count ||
                     (myth > 0 && UnityEngine.Random.value < MythOfferChance);
        // Example: 10 candidates with 2 myths. Without a myth roll, target is 0 to 7 and counts
        // down through the 8 non-myth entries only. The entry reached when target is 0 is
        // returned.
        int target = UnityEngine.Random.Range(0, pickMyth ? myth : candidates.Count - myth);
        foreach (RelicDataSO candidate in candidates) {
            if ((candidate.thisStuffRarity == StuffRarity.myth) != pickMyth) continue;
            if (target-- == 0) return candidate;
        }
        return candidates[candidates.Count - 1];
    }

    private void SortContainers() {
        // Centres the row on the second card. With a distance of 500, cards go to -500, 0 and 500.
        float startX = -1 * containerDistance;
        for (int i = 0; i < contianerList.Count; i++) {
            contianerList[i].transform.localPosition = new Vector3(startX + i * containerDistance, 0);
        }
    }

    public void ChooseContainer(RelicChooseContainer container) {
        // The guard drops a second pick, a pick after the visit has ended, and a null card.
        if (SelectionMade || supplyFinished || container == null) return;
        SelectionMade = true;
        List<string> offers = new List<string>();
        // Records the offer names before the chosen relic is added and its card removed.
        foreach (RelicChooseContainer c in contianerList) {
            if (c != null && c.currentRelicDataSO != null) offers.Add(c.currentRelicDataSO.name);
        }
        EndlessRunExport.Decision log = EndlessRunExport.BeginDecision("relic_supply",
            container.currentRelicDataSO.name, offers, 0);
        // Checked before the relic is added. Any card that reaches its cap after the add is pruned
        // below.
        bool viableCardRemains = contianerList.Exists(c => c != null && c != container &&
            RelicManager.instance.GetRelicCount(c.currentRelicDataSO.relicName) <
                c.currentRelicDataSO.maxCount);
        // An extra pick is rolled at most once per visit, and only when another offer could still
        // be taken.
        bool extraChoice = extraChoicePending == false && viableCardRemains &&
            Outpost4.Relics.RelicExpansionEffect.RollExtraSupplyChoice();
        RelicManager.instance.AddRelicDataSO(container.currentRelicDataSO, false);
        // The chosen card leaves the list but is not destroyed here, because OnClickDown moved it
        // to the canvas for its feedback.
        contianerList.Remove(container);
        // Walks backwards so RemoveAt does not skip entries. This drops cards that the pick
        // capped, for example a second card showing the same relic.
        for (int i = contianerList.Count - 1; i >= 0; i--) {
            RelicChooseContainer candidate = contianerList[i];
            if (candidate == null || CanClaim(candidate.currentRelicDataSO) == false) {
                contianerList.RemoveAt(i);
                if (candidate != null) { candidate.gameObject.SetActive(false); Destroy(candidate.gameObject); }
            }
        }
        // The extra pick is cancelled if pruning left no card.
        extraChoice = extraChoice && contianerList.Count > 0;
        if (extraChoice) {
            extraChoicePending = true;
            // Reopens picking for the remaining cards. The rerolls are locked, and ban buttons do
            // nothing because CanBanCandidate checks extraChoicePending.
            SelectionMade = false;
            refreshButton.interactable = false;
            tradeRefreshButton.interactable = false;
            Outpost4.Relics.RelicExpansionEffect.ShowExtraChoice();
        }
        EndlessRunExport.CompleteDecision(log);
        // Without an extra pick, the visit ends now. After an extra pick, the next ChooseContainer
        // call ends it.
        if (gameObject != null && extraChoice == false) FinishSupply();
    }

    /// <summary>
    /// Nothing is awaited, so StartCoroutine runs this whole body at once. It activates the cards
    /// and starts each entrance animation with the card's index.
    /// </summary>
    private IEnumerator ShowContainersIE() {
        for (int i = 0; i < contianerList.Count; i++) {
            RelicChooseContainer container = contianerList[i];
            container.gameObject.SetActive(true);
            ChoiceCardEntrance.Play(container, i);
        }
        Canvas.ForceUpdateCanvases();
        yield break;
    }

    public void CloseButtonClick() {
        if (supplyFinished) return;
        // A skip is logged as its own decision and then ends the visit like a pick.
        EndlessRunExport.CompleteDecision(EndlessRunExport.BeginDecision("relic_supply_skip", "skip", null, 0));
        FinishSupply();
    }

    /// Whether an offer can still be taken this visit. An offer that has since
    /// reached its maximum count, or has been banned, is pulled from the stall.
    public static bool CanClaim(RelicDataSO data) {
        return data != null && RelicD3135.IsBanned(data) == false &&
            RelicManager.instance.GetRelicCount(data.relicName) < data.maxCount;
    }

    private void FinishSupply() {
        // Only the first call does anything. It also sets SelectionMade so later card clicks are
        // ignored before the panel is gone.
        if (supplyFinished) return;
        supplyFinished = true;
        SelectionMade = true;
        gameObject.SetActive(false);
        Destroy(gameObject);
        GameManager.instance.EventOver();
    }

    public void RefreshButtonClick() {
        if (extraChoicePending) return;
        // Works while this visit has free refreshes or TempDataManager holds spare ones.
        if (this.refreshTime <= 0 && TempDataManager.instance.canUseRefreshTime <= 0) { return; }
        EndlessRunExport.Decision log = EndlessRunExport.BeginDecision("relic_reroll", "refresh",
            contianerList.FindAll(c => c != null && c.currentRelicDataSO != null).
                ConvertAll(c => c.currentRelicDataSO.name), 0);
        // Uses this visit's own refreshes first. For example, with refreshTime 0 and
        // canUseRefreshTime 2, the spare count drops to 1.
        if (this.refreshTime > 0) this.refreshTime--;
        else if (TempDataManager.instance.canUseRefreshTime > 0) TempDataManager.instance.canUseRefreshTime--;
        Outpost4.Relics.RelicContext reroll = Outpost4.Relics.RelicContext.Capture();
        reroll.supplyType = ToDoEventType.relicChoose;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.SupplyRerolled, ref reroll);
        // A SupplyRerolled listener can grant free refreshes back.
        this.refreshTime += reroll.freeRefreshes;
        // preservedOffers is normally null here, so every offer is rolled again.
        SpawnContainers();
        ShowRefreshButton();
        TempDataManager.instance.RefreshRelic();
        if (log != null) log.candidatesAfter = contianerList.FindAll(c => c != null && c.currentRelicDataSO != null).
            ConvertAll(c => c.currentRelicDataSO.name);
        EndlessRunExport.CompleteDecision(log);
    }

    public void TradeRefreshButtonClick() {
        if (extraChoicePending) return;
        // Needs a paid refresh left and enough gold for the current price.
        if (tradeRefreshTime <= 0) return;
        if (MoneyManager.instance.goldCount < tradeRefreshPrice) return;
        EndlessRunExport.Decision log = EndlessRunExport.BeginDecision("relic_paid_reroll", "refresh",
            contianerList.FindAll(c => c != null && c.currentRelicDataSO != null).
                ConvertAll(c => c.currentRelicDataSO.name), tradeRefreshPrice);
        MoneyManager.instance.SpentGold(tradeRefreshPrice);
        this.tradeRefreshTime--;
        Outpost4.Relics.RelicContext reroll = Outpost4.Relics.RelicContext.Capture();
        reroll.supplyType = ToDoEventType.relicChoose;
        reroll.paidReroll = true;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.SupplyRerolled, ref reroll);
        this.refreshTime += reroll.freeRefreshes;
        // Listeners get the price and the remaining paid refreshes again after each paid reroll.
        // The price and count they return apply to the next one.
        Outpost4.Relics.RelicContext escalation = Outpost4.Relics.RelicContext.Capture();
        escalation.supplyType = ToDoEventType.relicChoose;
        escalation.refreshPrice = this.tradeRefreshPrice;
        escalation.paidRefreshes = this.tradeRefreshTime;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.CalculateSupplyRefresh, ref escalation);
        this.tradeRefreshPrice = escalation.refreshPrice;
        this.tradeRefreshTime = escalation.paidRefreshes;
        SpawnContainers();
        ShowRefreshButton();
        TempDataManager.instance.RefreshRelic();
        if (log != null) log.candidatesAfter = contianerList.FindAll(c => c != null && c.currentRelicDataSO != null).
            ConvertAll(c => c.currentRelicDataSO.name);
        EndlessRunExport.CompleteDecision(log);
    }

    public void ShowRefreshButton() {
        // The free button counts spare refreshes as available. The paid button also needs enough
        // gold.
        ChoiceRefreshStyle.Apply(refreshButton, refreshTimeText, this.refreshTime > 0 || TempDataManager.instance.canUseRefreshTime > 0);
        ChoiceRefreshStyle.Apply(tradeRefreshButton, tradeRefreshTimeText, this.tradeRefreshTime > 0 && !(MoneyManager.instance.goldCount < tradeRefreshPrice));

        refreshTimeText.text = (this.refreshTime).ToString();
        refreshTimeText.color = Color.white;
        // When the visit's own refreshes are used up, the label shows the spare count in green.
        if (this.refreshTime == 0 && TempDataManager.instance.canUseRefreshTime > 0) {
            refreshTimeText.text = (TempDataManager.instance.canUseRefreshTime).ToString();
            refreshTimeText.color = Color.green;
        }
        // The button image greys out once the visit's own refreshes are gone, even when spare ones
        // remain.
        if (this.refreshTime > 0) {
            refreshButton.GetComponent<Image>().color = Color.white;
        }
        else {
            refreshButton.GetComponent<Image>().color = Color.gray;
        }

        // The count label shows "∞", and the price goes into the child Text whose parent is named
        // "Image".
        tradeRefreshTimeText.text = "∞";
        foreach (Text childText in tradeRefreshButton.GetComponentsInChildren<Text>(true)) {
            if (childText == tradeRefreshTimeText) continue;
            if (childText.transform.parent.name != "Image") continue;
            childText.text = tradeRefreshPrice.ToString();
            childText.resizeTextForBestFit = true;
            childText.resizeTextMinSize = 12;
            childText.resizeTextMaxSize = 40;
        }
        tradeRefreshTimeText.color = MoneyManager.instance.goldCount >= tradeRefreshPrice ? Color.white : Color.gray;
        // The paid button is hidden, not disabled, once its refreshes run out.
        if (this.tradeRefreshTime > 0) {
            tradeRefreshButton.gameObject.SetActive(true);
        }
        else {
            tradeRefreshButton.gameObject.SetActive(false);
        }
    }


    public void ShowRelicAppearWaveText() {
        // Endless levels show a countdown formatted by SupplyCountdown. Other levels list the
        // waves from RelicD3135.VisibleSupplySchedule.
        if (GameManager.instance.currentPlanetDataSO.endlessLevel) {
            relicAppearWaveText.text = SupplyCountdown.Format(false,
                TempDataManager.instance.relicSupplyWaveList, GameManager.instance.waveIndex);
            return;
        }
        string totalString = LocalizationManager.Instance.Get("relicAppearWave") + " ";
        foreach (var wave in RelicD3135.VisibleSupplySchedule(TempDataManager.instance.relicSupplyWaveList,
                     GameManager.instance.waveIndex)) {
            totalString += wave.ToString() + "  ";
        }
        relicAppearWaveText.text = totalString;
    }
}
