/*
 * Shows up to nine buttons, one per utility relic slot. Start builds them hidden, and Update
 * re-checks each slot against Relic(i) every 0.15 unscaled seconds to set visibility, label and
 * readiness. A click goes to Activate, which does one of three things: runs an effect directly,
 * toggles sticky-bomb targeting (resolved each frame in UpdateStickyTargeting), or fills `choices`
 * and opens a paged picker that pauses the game. ShowPage rebuilds the whole picker on every page
 * change or failed pick. Close tears it down and undoes the pause, and the static IsOpen reports
 * whether a picker is showing.
 */
using System.Collections.Generic;
using DG.Tweening;
using Outpost4.Relics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class UtilityRelicButtons : MonoBehaviour
{
    /// <summary>
    /// All three arrays are indexed by slot (0–8); what each slot means is decided only by
    /// Relic(index).
    /// </summary>
    private readonly Button[] buttons = new Button[9];
    private readonly Text[] labels = new Text[9];
    private readonly ActiveRelicButtonVisual[] visuals = new ActiveRelicButtonVisual[9];
    /// <summary>
    /// Activate(8) toggles stickySelecting. The recorded frame stops the same click that toggled it
    /// from also being taken as a target.
    /// </summary>
    private bool stickySelecting;
    private int stickySelectionFrame;
    private GameObject picker;
    /// <summary>
    /// Relic whose picker is open; ShowPage reads its relicName to choose the heading and the
    /// action each choice runs.
    /// </summary>
    private RelicInstance selectionOwner;
    /// <summary>
    /// Current picker list, shown six per page, with `page` counting from 0.
    /// </summary>
    private List<RelicDataSO> choices;
    private int page;
    private float nextRefresh;
    /// <summary>
    /// Message shown under the choices after a failed pick; Activate clears it when a new picker
    /// opens.
    /// </summary>
    private string notice;
    public static bool IsOpen { get; private set; }
    private static string L(string key) => LocalizationManager.Instance.Get(key);

    /// <summary>
    /// Falls back to the built-in Arial font when there is no wave timer panel to borrow one from.
    /// </summary>
    private Font Font => WaveTimerPanel.instance ? WaveTimerPanel.instance.waveIndexText.font : Resources.GetBuiltinResource<Font>("Arial.ttf");
    private bool Available => GameManager.instance && !GameManager.instance.paused && GameManager.instance.thisGamePlayingState != GameManager.GamePlayingState.GameWin &&
        GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.Playing;

    /// <summary>
    /// Slot map: 0 reassembler, 1 pandoraReset, 2 blueprint copy, 3 copied relic, 4 clone sheep, 5
    /// moonlightBox, 6 recycleBin, 7 godTrial, 8 stickyBomb. Returns null when the slot has nothing
    /// to show.
    /// </summary>
    private RelicInstance Relic(int index)
    {
        var manager = RelicManager.instance;
        if (!manager) return null;
        if (index == 8) return manager.GetEffectRelic("stickyBomb");
        if (index == 6) return manager.GetEffectRelic("recycleBin");
        if (index == 7) return manager.GetEffectRelic("godTrial");
        // While clone-sheep waves are running, slot 4 shows the owned modular relic whose asset
        // name matches the sheep's target. If no owned relic matches, it falls through to the
        // cloneSheep relic itself, but only while its sheepUsed counter is still 0.
        if (index == 4)
        {
            var controller = TempDataManager.instance;
            if (controller && controller.cloneSheepWaves > 0)
                foreach (var card in manager.relicWithCountList)
                    if (card.relicDataSO && card.relicDataSO.name == controller.cloneSheepTargetAsset)
                        return manager.GetModularRelic(card.relicDataSO);
            var sheep = manager.GetEffectRelic("cloneSheep");
            return sheep != null && sheep.GetCounter("sheepUsed") == 0 ? sheep : null;
        }
        if (index == 5) return manager.GetEffectRelic("moonlightBox");
        if (index < 2) return manager.GetModularRelic(index == 0 ? "reassembler" : "pandoraReset");
        // Slots 2 and 3 appear only when the blueprint or copied relic is itself a reassembler or
        // pandoraReset.
        var copied = index == 2 ? manager.BlueprintRelic : manager.CopiedRelic;
        return copied?.Data.relicName == "reassembler" || copied?.Data.relicName == "pandoraReset" ? copied : null;
    }

    private void Start()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            // Copy taken per iteration so each listener captures its own slot instead of the
            // shared loop variable.
            int index = i;
            var go = new GameObject("Utility relic " + i, typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(transform, false);
            var rect = (RectTransform)go.transform;
            rect.sizeDelta = new Vector2(280, 84);
            buttons[i] = go.GetComponent<Button>();
            buttons[i].onClick.AddListener(() => Activate(index));
            labels[i] = Label(rect, "", Vector2.zero, Vector2.one);
            ActiveRelicButtonLayout.Register(rect, 20 + i);
            visuals[i] = go.AddComponent<ActiveRelicButtonVisual>();
            visuals[i].Build(buttons[i], labels[i], new Color(.42f, .95f, .65f), false);
            // Buttons start hidden; the first Update refresh decides which ones to show.
            go.SetActive(false);
        }
    }

    private void Update()
    {
        // Targeting is checked every frame, before the manager checks and before the refresh
        // throttle, so clicks are not missed.
        UpdateStickyTargeting();
        if (!GameManager.instance || !RelicManager.instance) return;
        bool playing = GameManager.instance.thisGamePlayingState != GameManager.GamePlayingState.GameWin &&
            GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.Playing;
        // The picker closes when play leaves the Playing state, when the owning relic is no longer
        // owned, or when Escape is pressed.
        if (picker && (!playing || !RelicManager.instance.OwnsEffect(selectionOwner) || Input.GetKeyDown(KeyCode.Escape))) Close();
        // Throttle on unscaled time, which keeps advancing regardless of Time.timeScale.
        if (Time.unscaledTime < nextRefresh) return;
        nextRefresh = Time.unscaledTime + .15f;
        for (int i = 0; i < buttons.Length; i++)
        {
            if (!buttons[i]) continue;
            var relic = Relic(i);
            // Slots 0–3 vanish once their relic's utilityUsed counter is nonzero; slots 4–8 stay
            // while the relic exists.
            bool visible = playing && relic != null && (i >= 4 || relic.GetCounter("utilityUsed") == 0);
            buttons[i].gameObject.SetActive(visible);
            if (!visible) continue;
            bool sheep = i == 4 && TempDataManager.instance && TempDataManager.instance.cloneSheepWaves > 0;
            // Readiness per slot: 8 needs the cooldown at or below 0; 7 needs no trial running and
            // godUsed at 0; 5 defers to MoonlightRewind.CanUse; the others need a non-empty choice
            // list. Slot 4 is never ready while sheep waves run.
            bool ready = Available && (i == 8 ? relic.GetTimer("stickyCooldown") <= 0 :
                i == 7 ? TempDataManager.instance && TempDataManager.instance.godTrialRemaining <= 0 && relic.GetCounter("godUsed") == 0 :
                i == 6 ? RelicManager.instance.RecycleBinChoices().Count > 0 : i == 5 ? MoonlightRewind.CanUse :
                i == 4 ? !sheep && RelicManager.instance.SheepChoices().Count > 0 : RelicManager.instance.ReassemblerChoices(relic).Count > 0);
            // Base label, which the special cases below may overwrite. For example, slot 2 reads
            // "blueprint · relic name" with an activate or no-target hint underneath.
            labels[i].text = (i == 2 || i == 3 ? L(i == 2 ? "blueprint" : "copyJoker") + " · " : "") + L(relic.Data.relicName) + "\n<size=16>" + L(ready ? "specialActivate" : "relicExchangeNoTarget") + "</size>";
            if (sheep) labels[i].text = L("cloneSheep") + " · " + L(relic.Data.relicName) + "\n" + string.Format(L("cloneSheepRemaining"), TempDataManager.instance.cloneSheepWaves);
            if (i == 5 && !ready) labels[i].text = L("moonlightBox") + "\n" + L(MoonlightRewind.Used ? "infinitySnapUsed" : "moonlightNoHistory");
            // Remaining trial time is rounded up, so 12.3 s shows as "13s".
            if (i == 7 && !ready) labels[i].text = L("godTrial") + "\n" + (TempDataManager.instance.godTrialRemaining > 0
                ? Mathf.CeilToInt(TempDataManager.instance.godTrialRemaining) + "s" : L("infinitySnapUsed"));
            if (i == 8) labels[i].text = L("stickyBomb") + "\n" + (stickySelecting ? L("stickyBombTarget") : relic.GetTimer("stickyCooldown") > 0
                ? Mathf.CeilToInt(relic.GetTimer("stickyCooldown")) + "s" : L("specialActivate"));
            // Activate repeats the Available check because it is public and can be called without
            // the button.
            buttons[i].interactable = ready;
            visuals[i].Refresh(relic.Data.relicIcon, ready, 1);
        }
    }

    public void Activate(int index)
    {
        if (!Available) return;
        if (index == 8)
        {
            var sticky = Relic(8);
            if (sticky != null && sticky.GetTimer("stickyCooldown") <= 0)
            {
                // A second click while selecting cancels targeting.
                stickySelecting = !stickySelecting;
                stickySelectionFrame = Time.frameCount;
            }
            return;
        }
        if (index == 5) { MoonlightRewind.Use(); return; }
        if (index == 7) { RelicManager.instance.UseGodTrial(); return; }
        // Slot 4 does nothing while sheep waves are running, even though a relic is shown there.
        if (index == 4 && TempDataManager.instance.cloneSheepWaves > 0) return;
        var relic = Relic(index);
        if (relic == null) return;
        // pandoraReset commits immediately without a picker; a refused exchange shows floating
        // text instead.
        if (relic.Data.relicName == "pandoraReset")
        {
            if (!RelicManager.instance.CommitExchange(RelicManager.instance.PlanPandoraReset(relic)))
                EventTextEffect.NewEventTextEffect().ShowText(L("relicExchangeUnavailable"));
            return;
        }
        choices = index == 6 ? RelicManager.instance.RecycleBinChoices() : index == 4 ? RelicManager.instance.SheepChoices() : RelicManager.instance.ReassemblerChoices(relic);
        if (choices.Count == 0) return;
        // Page and notice are reset before pausing and building the first page.
        selectionOwner = relic; page = 0; notice = ""; IsOpen = true;
        GameManager.instance.GamePause();
        ShowPage();
    }

    /// <summary>
    /// Stretches between the given anchors with an 8×4 px inset, and best-fit sizes the text
    /// between 14 and 22.
    /// </summary>
    private Text Label(RectTransform parent, string text, Vector2 min, Vector2 max)
    {
        var go = new GameObject("Label", typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        var label = go.GetComponent<Text>();
        label.font = Font; label.text = text; label.color = Color.white; label.fontSize = 22;
        label.resizeTextForBestFit = true; label.resizeTextMinSize = 14; label.resizeTextMaxSize = 22;
        label.alignment = TextAnchor.MiddleCenter; label.raycastTarget = false;
        label.rectTransform.anchorMin = min; label.rectTransform.anchorMax = max; label.rectTransform.offsetMin = new Vector2(8,4); label.rectTransform.offsetMax = new Vector2(-8,-4);
        return label;
    }

    /// <summary>
    /// Clickable panel with a centred label, laid out with the same anchors and inset as Label.
    /// </summary>
    private Button Choice(RectTransform root, string text, Vector2 min, Vector2 max, UnityEngine.Events.UnityAction action)
    {
        var go = new GameObject("Choice", typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(root, false);
        var rect = (RectTransform)go.transform;
        rect.anchorMin = min; rect.anchorMax = max; rect.offsetMin = new Vector2(8,4); rect.offsetMax = new Vector2(-8,-4);
        go.GetComponent<Image>().color = new Color(.09f,.24f,.2f,1);
        var button = go.GetComponent<Button>();
        button.onClick.AddListener(action);
        Label(rect, text, Vector2.zero, Vector2.one);
        return button;
    }

    private void ShowPage()
    {
        // Deactivating first hides the old picker at once, because Object.Destroy only takes
        // effect at the end of the frame.
        if (picker) { picker.SetActive(false); Object.Destroy(picker); }
        picker = new GameObject("Reassembler selection", typeof(RectTransform), typeof(Image));
        var rect = (RectTransform)picker.transform; rect.SetParent(transform,false); rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = rect.offsetMax = Vector2.zero;
        picker.GetComponent<Image>().color = new Color(.015f,.035f,.025f,.98f);
        Label(rect, L(selectionOwner.Data.relicName == "recycleBin" ? "recycleBinChoose" : selectionOwner.Data.relicName == "cloneSheep" ? "cloneSheepChoose" : "reassemblerChoose"),
            new Vector2(.15f,.88f), new Vector2(.85f,.98f));
        // Six choices per page. With 14 choices, page 1 shows indices 6–11.
        for (int slot = 0; slot < 6 && page * 6 + slot < choices.Count; slot++)
        {
            var data = choices[page * 6 + slot];
            // Rows step down by 0.11 of the height from 0.86, and each row is 0.1 tall.
            var y = .86f - slot * .11f;
            // A successful use or exchange closes the picker; a failure keeps the same page open
            // and shows the notice.
            var button = Choice(rect, data.GetDesc(), new Vector2(.2f,y-.1f), new Vector2(.8f,y), () =>
            {
                if (selectionOwner.Data.relicName == "recycleBin" ? RelicManager.instance.UseRecycleBin(data) :
                    selectionOwner.Data.relicName == "cloneSheep" ? RelicManager.instance.UseCloneSheep(data) :
                    RelicManager.instance.CommitExchange(RelicManager.instance.PlanReassembly(selectionOwner, data, Random.value)))
                    Close();
                else { notice = L("relicExchangeUnavailable"); ShowPage(); }
            });
            // Text is pushed 80 px right to leave room for the 60×60 icon centred 42 px from the
            // left edge.
            var text = button.GetComponentInChildren<Text>(); text.alignment = TextAnchor.MiddleLeft; text.rectTransform.offsetMin = new Vector2(80,4);
            var iconObject = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            iconObject.transform.SetParent(button.transform,false);
            var icon = iconObject.GetComponent<Image>(); icon.sprite = data.relicIcon; icon.preserveAspect = true;
            icon.raycastTarget = false;
            icon.rectTransform.anchorMin = icon.rectTransform.anchorMax = new Vector2(0,.5f);
            icon.rectTransform.anchoredPosition = new Vector2(42,0); icon.rectTransform.sizeDelta = new Vector2(60,60);
        }
        Label(rect, notice, new Vector2(.2f,.13f), new Vector2(.8f,.2f));
        var previous = Choice(rect, "‹", new Vector2(.2f,.04f), new Vector2(.3f,.12f), () => { page--; ShowPage(); });
        previous.interactable = page > 0;
        Choice(rect, L("specialCancel"), new Vector2(.35f,.04f), new Vector2(.65f,.12f), Close);
        var next = Choice(rect, "›", new Vector2(.7f,.04f), new Vector2(.8f,.12f), () => { page++; ShowPage(); });
        // Next is enabled only if choices remain past this page. With 14 choices, page 1 gives 12
        // < 14 (enabled) and page 2 gives 18 < 14 (disabled).
        next.interactable = (page+1) * 6 < choices.Count;
    }

    private void Close()
    {
        if (picker) { picker.SetActive(false); Object.Destroy(picker); picker = null; }
        // Close also runs from Update and OnDisable when no picker is open; wasOpen stops those
        // calls from undoing a pause this class never made.
        bool wasOpen = IsOpen;
        IsOpen = false;
        selectionOwner = null;
        // Unpauses only while the game is still paused.
        if (wasOpen && GameManager.instance &&
            GameManager.instance.paused) GameManager.instance.GameUnPause();
    }

    private void UpdateStickyTargeting()
    {
        if (!stickySelecting) return;
        // Targeting is cancelled if play stops, the relic is gone, Escape is pressed or the right
        // mouse button is clicked.
        if (!Available || Relic(8) == null || Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1)) { stickySelecting = false; return; }
        if (Time.frameCount <= stickySelectionFrame || !Camera.main || !MonsterManager.instance) return;
        bool touch = Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began;
        // Accepts only a new first touch, or a left mouse press when no fingers are down.
        if (!touch && (Input.touchCount != 0 || !Input.GetMouseButtonDown(0))) return;
        // Clicks over UI, including this class's own buttons, are ignored.
        if (EventSystem.current && (touch ? EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) : EventSystem.current.IsPointerOverGameObject())) return;

        var screenPoint = touch ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
        var ray = Camera.main.ScreenPointToRay(screenPoint);
        // The click is projected onto the z = 0 plane, where monster positions are compared.
        var plane = new Plane(Vector3.forward, Vector3.zero);
        if (!plane.Raycast(ray, out float distance)) return;
        var point = ray.GetPoint(distance);
        Monster target = null;
        float best = float.MaxValue;
        foreach (var monster in MonsterManager.instance.monsterList)
        {
            if (!monster || monster.dead || !monster.isActiveAndEnabled) continue;
            var offset = monster.MonsterCenterPos() - point;
            bool hitsSprite = monster.monsterSprite &&
                monster.monsterSprite.bounds.SqrDistance(new Vector3(point.x, point.y, monster.monsterSprite.bounds.center.z)) < .15f;
            // A monster qualifies if the point lies near its sprite bounds (squared distance <
            // 0.15) or within 0.8 units of its centre (0.64 = 0.8²). Among those, the nearest
            // centre wins.
            if ((hitsSprite || offset.sqrMagnitude < .64f) && offset.sqrMagnitude < best)
            {
                target = monster;
                best = offset.sqrMagnitude;
            }
        }
        // Targeting stays on after a miss or a refused attach, so the player can click again.
        if (target && RelicD2630.AttachStickyBomb(target)) stickySelecting = false;
    }

    /// <summary>
    /// Disabling clears targeting and closes any open picker, which also releases the pause.
    /// </summary>
    private void OnDisable() { stickySelecting = false; Close(); }
}
