/*
 * Builds five in-run ability buttons for relic effects, plus a paged picker overlay for the
 * blueprint relic. Start creates the buttons hidden. Update runs on a throttle and shows each
 * button only while a matching relic exists, setting its label, usability and charge from
 * RelicManager state. A click goes to Activate, which either fires the pandora or nuke effect
 * directly or, for slot 0, pauses the game and opens the picker that ShowPage builds. ClosePicker
 * removes the overlay and lifts the pause only when the picker put the game into the choosing
 * state.
 */
using System.Collections.Generic;
using Outpost4.Relics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Small in-run controls for blueprint/pandora/nuke.</summary>
public sealed class SpecialRelicButtons : MonoBehaviour
{
    /// <summary>
    /// True only between Activate opening the blueprint picker and ClosePicker; static so other
    /// code can read it without a reference to this component.
    /// </summary>
    public static bool IsChoosing { get; private set; }
    static string L(string key) => LocalizationManager.Instance.Get(key);
    /// <summary>
    /// Falls back to the built-in Arial font when no WaveTimerPanel instance exists, so labels
    /// still render.
    /// </summary>
    Font Font => WaveTimerPanel.instance ? WaveTimerPanel.instance.waveIndexText.font : Resources.GetBuiltinResource<Font>("Arial.ttf");
    /// <summary>
    /// Slot order matters: 0 opens the blueprint picker, 1 is pandora, 2 is the nuke, and 3 and 4
    /// show the relics that blueprint and copyJoker resolve to.
    /// </summary>
    readonly string[] keys = { "blueprint", "pandoraBox", "nuclearBomb", "blueprint", "copyJoker" };
    readonly Button[] buttons = new Button[5];
    readonly Text[] labels = new Text[5];
    readonly ActiveRelicButtonVisual[] visuals = new ActiveRelicButtonVisual[5];
    GameObject picker;
    List<RelicDataSO> choices;
    int page; float nextRefresh;

    void Start()
    {
        for (int i = 0; i < keys.Length; i++)
        {
            int index = i;
            // index is a per-iteration copy, so each listener activates its own slot rather than
            // the final loop value.
            var go = new GameObject(keys[i] + " ability", typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(transform, false);
            RectTransform r = (RectTransform)go.transform;
            r.sizeDelta = new Vector2(280, 84);
            buttons[i] = go.GetComponent<Button>();
            buttons[i].onClick.AddListener(() => Activate(index));
            labels[i] = Label(r, "", Vector2.zero, Vector2.one);
            // Layout slots start at 10, so these buttons take slots 10 to 14.
            ActiveRelicButtonLayout.Register(r, 10 + i);

            visuals[i] = go.AddComponent<ActiveRelicButtonVisual>();
            // Slot 2 gets an orange tint and every other slot gets blue.
            visuals[i].Build(buttons[i], labels[i],
                i == 2 ? new Color(1f, 0.5f, 0.15f) : new Color(0.4f, 0.75f, 1f), false);
            // Buttons start hidden; Update shows them once a matching relic is found.
            go.SetActive(false);
        }
    }

    bool Available => GameManager.instance && !GameManager.instance.paused
        && GameManager.instance.thisGameState != GameManager.GameState.Title
        && GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.Playing;

    RelicInstance Relic(int index)
    {
        // Slots 0 to 2 look the relic up directly by key.
        if (index < 3) return RelicManager.instance.GetModularRelic(keys[index]);
        var r = index == 3 ? RelicManager.instance.BlueprintRelic : RelicManager.instance.CopiedRelic;
        // Slots 3 and 4 count only when the blueprint or copied relic is a nuclearBomb or
        // pandoraBox; any other target returns null, which keeps the button hidden.
        return r?.Data.relicName == "nuclearBomb" || r?.Data.relicName == "pandoraBox" ? r : null;
    }

    void Update()
    {
        if (!RelicManager.instance || !GameManager.instance) return;
        bool playing = GameManager.instance.thisGameState != GameManager.GameState.Title
            && GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.Playing;

        // Closes the picker if play stops or the blueprint relic is gone, and on Escape.
        if (picker && (!playing || RelicManager.instance.GetRelicCount("blueprint") == 0)) ClosePicker();
        if (picker && Input.GetKeyDown(KeyCode.Escape)) ClosePicker();
        // Refreshes at most every 0.15 s of unscaled time, so the buttons keep updating whatever
        // the time scale is.
        if (Time.unscaledTime < nextRefresh) return;
        nextRefresh = Time.unscaledTime + .15f;

        for (int i = 0; i < keys.Length; i++)
        {
            if (!buttons[i]) continue;
            var relic = Relic(i);
            buttons[i].gameObject.SetActive(playing && relic != null);
            if (!playing || relic == null) continue;

            bool canUse = Available; string t = L("specialActivate");
            float charge = 1f;
            if (i == 0)
            {
                t += " · " + RelicManager.instance.BlueprintSelectionsRemaining;
                // With no blueprint targets, the button is disabled and shows a no-target message
                // instead of the counter.
                if (RelicManager.instance.BlueprintChoices().Count == 0) { canUse = false; t = L("blueprintNoTarget"); }
            }
            if (i == 0 && RelicManager.instance.BlueprintSelectionsRemaining == 0)
            {
                canUse = false;
                // Once all selections are spent, the label shows the chosen relic's name, or the
                // no-target text if none is set.
                t = RelicManager.instance.BlueprintRelic != null ? L(RelicManager.instance.BlueprintRelic.Data.relicName) : L("blueprintNoTarget");
            }
            if (relic.Data.relicName == "pandoraBox")
            {
                // Pandora is usable only while its pandoraUsed counter is zero and RelicManager
                // allows it.
                canUse &= relic.GetCounter("pandoraUsed") == 0;
                if (!RelicManager.instance.CanUsePandora(relic)) { canUse = false; t = L("pandoraNoReward"); }
            }
            if (relic.Data.relicName == "nuclearBomb")
            {
                int remaining = relic.GetCounter("nukeRemaining");
                canUse &= RelicTacticalEffect.Combat && remaining == 0 && RelicExpansionEffect.StrongestWeapon();
                if (remaining > 0) t = string.Format(L("nukeCooldown"), remaining);
                // Charge fills as the cooldown drops, using 7 when nukeDuration is not positive;
                // for example, remaining 3 with no duration gives 1 - 3/7 ≈ 0.57.
                charge = 1f - remaining / (float)Mathf.Max(1, relic.GetCounter("nukeDuration") > 0 ? relic.GetCounter("nukeDuration") : 7);
            }
            buttons[i].interactable = canUse;
            labels[i].text = L(keys[i]) + (i >= 3 ? " · " + L(relic.Data.relicName) : "") + "\n<size=16>" + t + "</size>";
            visuals[i].Refresh(relic.Data.relicIcon, canUse, charge);
        }
    }

    public void Activate(int index)
    {
        if (!Available) return;
        // Slots 2 to 4 act on whatever Relic returns: pandora when the name matches, otherwise the
        // nuke.
        if (index >= 2) { var relic = Relic(index); if (relic?.Data.relicName == "pandoraBox") RelicManager.instance.UsePandora(relic); else RelicSpecialEffect.LaunchNuke(relic); return; }
        if (index == 1) { RelicManager.instance.UsePandora(null); return; }
        choices = RelicManager.instance.BlueprintChoices();
        // The picker opens only with selections left and at least one choice; it then pauses the
        // game and starts on page 0.
        if (RelicManager.instance.BlueprintSelectionsRemaining == 0 || choices.Count == 0) return;
        page = 0; IsChoosing = true; GameManager.instance.GamePause(); ShowPage();
    }

    Text Label(RectTransform parent, string value, Vector2 min, Vector2 max)
    {
        var go = new GameObject("Label", typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        var t = go.GetComponent<Text>(); t.font = Font; t.fontSize = 22; t.alignment = TextAnchor.MiddleCenter; t.color = Color.white; t.raycastTarget = false; t.text = value;
        // Best-fit shrinks text from 22 down to 14 to fit the 8 by 4 pixel inset.
        t.resizeTextForBestFit = true; t.resizeTextMinSize = 14; t.resizeTextMaxSize = 22;
        t.rectTransform.anchorMin = min; t.rectTransform.anchorMax = max; t.rectTransform.offsetMin = new Vector2(8, 4); t.rectTransform.offsetMax = new Vector2(-8, -4);
        return t;
    }
    Button Choice(RectTransform parent, string name, Vector2 min, Vector2 max, UnityEngine.Events.UnityAction action)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(parent, false);
        RectTransform r = (RectTransform)go.transform; r.anchorMin = min; r.anchorMax = max; r.offsetMin = new Vector2(10, 5); r.offsetMax = new Vector2(-10, -5);
        go.GetComponent<Image>().color = new Color(.12f, .21f, .3f, 1);
        var b = go.GetComponent<Button>(); b.onClick.AddListener(action);
        Label(r, name, Vector2.zero, Vector2.one);
        return b;
    }

    void ShowPage()
    {
        // Hiding comes before Destroy, which only takes effect at the end of the frame, so the old
        // page can't be drawn or clicked alongside the new one.
        if (picker) { picker.SetActive(false); Destroy(picker); }
        picker = new GameObject("Blueprint relic selection", typeof(RectTransform), typeof(Image));
        RectTransform root = (RectTransform)picker.transform; root.SetParent(transform, false); root.anchorMin = Vector2.zero; root.anchorMax = Vector2.one; root.offsetMin = root.offsetMax = Vector2.zero;
        picker.GetComponent<Image>().color = new Color(.015f, .025f, .045f, .98f);
        Label(root, L("blueprintChoose"), new Vector2(.15f, .87f), new Vector2(.85f, .97f));
        // Six rows per page. Each row is 0.105 tall and steps down 0.115; for example, row 2 spans
        // 0.525 to 0.63.
        for (int i = 0; i < 6 && page * 6 + i < choices.Count; i++)
        {
            var data = choices[page * 6 + i]; float top = .86f - i * .115f;
            // The picker closes only if UseBlueprint reports success; otherwise it stays open.
            var b = Choice(root, L(data.relicName) + "\n<size=16>" + L(data.relicName + "Desc") + "</size>", new Vector2(.2f, top - .105f), new Vector2(.8f, top), () => { if (RelicManager.instance.UseBlueprint(data)) ClosePicker(); });
            // The button text becomes GetDesc, left-aligned with an 80 px inset so it clears the
            // 60 px icon centred at x 42.
            var text = b.GetComponentInChildren<Text>(); text.text = data.GetDesc(); text.alignment = TextAnchor.MiddleLeft; text.rectTransform.offsetMin = new Vector2(80, 5);
            var icon = new GameObject("Relic icon", typeof(RectTransform), typeof(Image)); icon.transform.SetParent(b.transform, false);
            var image = icon.GetComponent<Image>(); image.sprite = data.relicIcon; image.preserveAspect = true; image.raycastTarget = false; image.rectTransform.anchorMin = image.rectTransform.anchorMax = new Vector2(0, .5f); image.rectTransform.anchoredPosition = new Vector2(42, 0); image.rectTransform.sizeDelta = new Vector2(60, 60);
        }
        Choice(root, "‹", new Vector2(.2f, .04f), new Vector2(.3f, .13f), () => { page--; ShowPage(); }).interactable = page > 0;
        Choice(root, L("specialCancel"), new Vector2(.35f, .04f), new Vector2(.65f, .13f), ClosePicker);
        // Next is enabled while later entries exist; for example, with 13 choices, page 1 allows
        // Next because 12 < 13.
        Choice(root, "›", new Vector2(.7f, .04f), new Vector2(.8f, .13f), () => { page++; ShowPage(); }).interactable = (page + 1) * 6 < choices.Count;
    }
    /// <summary>
    /// Unpauses only if the picker was open, so a close from OnDisable or Update leaves a pause
    /// made elsewhere in place.
    /// </summary>
    void ClosePicker() { if (picker) { picker.SetActive(false); Destroy(picker); picker = null; } bool wasChoosing = IsChoosing; IsChoosing = false; if (wasChoosing && GameManager.instance && GameManager.instance.paused) GameManager.instance.GameUnPause(); }
    /// <summary>
    /// Closing on disable keeps the static IsChoosing flag from staying true while the game stays
    /// paused.
    /// </summary>
    void OnDisable() { ClosePicker(); }
}
