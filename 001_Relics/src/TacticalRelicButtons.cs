/*
 * Builds five tactical relic buttons at runtime and, each frame, shows or hides them, writes their
 * status text, sets whether they can be pressed, and fills their progress bars. Slots 0–2 hold the
 * relics named in keys, slot 3 the relic copied by the Copy Joker, and slot 4 the blueprint relic.
 * A click goes to Activate: it starts a timed effect, levitates walkers near the base, or opens
 * airdrop targeting. Update reads that targeting state, places the strike from a pointer press,
 * and drives the base tint, the crowbar ring and the airdrop curtains. Those ring and curtain
 * objects are created on first use and destroyed in OnDestroy.
 */
using Outpost4.Relics;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Touch controls for active tactical relics.
/// </summary>
public sealed class TacticalRelicButtons : MonoBehaviour
{
    /// <summary>
    /// Order matters: a relic's position in this array is the ability number returned by Ability,
    /// with 0 for the timed effect, 1 for airdrop targeting and 2 for levitation.
    /// </summary>
    readonly string[] keys = { "ironCurtain", "airdropBeacon", "gravitySwitch" };
    /// <summary>
    /// Five slots: 0–2 for the keyed relics, 3 for the copied relic, 4 for the blueprint relic.
    /// </summary>
    readonly Button[] buttons = new Button[5];
    readonly Text[] labels = new Text[5];
    readonly ActiveRelicButtonVisual[] visuals = new ActiveRelicButtonVisual[5];
    Image copiedIcon;
    Text copiedBadge;
    LineRenderer targetRing, shieldRing, crowbarRing;
    LineRenderer copiedTargetRing;
    Material ringMaterial;
    /// <summary>
    /// Activate opens targeting and Update reads it. selectionFrame is the frame targeting opened,
    /// and selectingIndex is the slot that opened it.
    /// </summary>
    bool selecting;
    int selectionFrame = -1;
    int selectingIndex;

    void Start()
    {
        // One material is shared by every ring and curtain and is destroyed in OnDestroy.
        ringMaterial = new Material(Shader.Find("Sprites/Default"));
        for (int i = 0; i < 5; ++i)
        {
            // A per-iteration copy, so each click listener keeps its own slot number rather than
            // the final loop value.
            int index = i;
            var go = new GameObject(
                i < 3 ? keys[i] : "Copied active relic",
                typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(transform, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 0.5f);
            rt.pivot = new Vector2(1f, 0.5f);
            rt.sizeDelta = new Vector2(220f, 66f);
            go.GetComponent<Image>().color = new Color(0.07f, 0.16f, 0.22f, 0.95f);
            var button = buttons[i] = go.GetComponent<Button>();
            button.onClick.AddListener(() => Activate(index));

            var text = new GameObject("Status", typeof(RectTransform), typeof(Text));
            text.transform.SetParent(rt, false);
            labels[i] = text.GetComponent<Text>();
            labels[i].rectTransform.anchorMin = Vector2.zero;
            labels[i].rectTransform.anchorMax = Vector2.one;
            labels[i].rectTransform.offsetMin = new Vector2(6, 3);
            labels[i].rectTransform.offsetMax = new Vector2(-6, -3);
            // Falls back to the built-in Arial font when no WaveTimerPanel exists.
            labels[i].font = WaveTimerPanel.instance
                ? WaveTimerPanel.instance.waveIndexText.font
                : Resources.GetBuiltinResource<Font>("Arial.ttf");
            labels[i].fontSize = 19;
            labels[i].resizeTextForBestFit = true;
            labels[i].resizeTextMinSize = 13;
            labels[i].resizeTextMaxSize = 19;
            labels[i].alignment = TextAnchor.MiddleCenter;
            labels[i].color = new Color(0.75f, 0.92f, 1f);
            labels[i].raycastTarget = false;

            // Slot 3 gets the bottom-left card layout; slot 4 takes the else branch like slots 0–2
            // and is registered under number 5.
            if (i == 3) ConfigureCopySlot(rt);
            else
            {
                rt.sizeDelta = new Vector2(280f, 84f);
                ActiveRelicButtonLayout.Register(rt, i + 1);
            }

            // Slot 0 is cyan, slot 1 orange, and slots 2–4 purple; the last Build argument marks
            // the card-styled slot 3.
            Color tint = i == 0 ? new Color(0.3f, 0.82f, 1f) : i == 1
                ? new Color(1f, 0.61f, 0.22f)
                : new Color(0.75f, 0.48f, 1f);
            visuals[i] = go.AddComponent<ActiveRelicButtonVisual>();
            visuals[i].Build(button, labels[i], tint, i == 3);
            // Every button starts hidden; Update decides visibility.
            go.SetActive(false);
        }
    }

    static string L(string key)
    {
        return LocalizationManager.Instance.Get(key);
    }

    /// <summary>
    /// Must run after labels[3] exists, because it copies that label's font and moves it; Start
    /// calls it only after the label is built.
    /// </summary>
    void ConfigureCopySlot(RectTransform rect)
    {
        rect.name = "Copy Joker slot";
        rect.anchorMin = rect.anchorMax = Vector2.zero;
        rect.pivot = Vector2.zero;
        rect.anchoredPosition = new Vector2(24f, 24f);
        rect.sizeDelta = new Vector2(300f, 112f);
        rect.GetComponent<Image>().color = new Color(0.12f, 0.07f, 0.2f, 0.96f);
        var outline = rect.gameObject.AddComponent<Outline>();
        outline.effectColor = new Color(0.72f, 0.42f, 1f, 0.95f);
        outline.effectDistance = new Vector2(2f, -2f);
        buttons[3].transition = Selectable.Transition.None;

        // Deliberately offset back cards make this tactical button read as a
        // layered playable card instead of another rectangle.
        for (int i = 0; i < 2; ++i)
        {
            var back = new GameObject("Copy card outline " + i,
                typeof(RectTransform), typeof(Image), typeof(Outline));
            back.transform.SetParent(rect, false);
            var shape = (RectTransform)back.transform;
            shape.anchorMin = shape.anchorMax = new Vector2(0f, 0.5f);
            // The two back cards step 6 px right and down, at (53, 5) then (59, -1), so they peek
            // out behind the icon at (59, 0).
            shape.anchoredPosition = new Vector2(53f + i * 6f, 5f - i * 6f);
            shape.sizeDelta = new Vector2(68f, 72f);
            back.GetComponent<Image>().color = new Color(0.18f, 0.1f, 0.29f, 1f);
            back.GetComponent<Image>().raycastTarget = false;
            back.GetComponent<Outline>().effectColor = new Color(0.73f, 0.46f, 1f);
            back.GetComponent<Outline>().effectDistance = new Vector2(1.5f, -1.5f);
        }
        var icon = new GameObject("Copied relic icon", typeof(RectTransform), typeof(Image));
        icon.transform.SetParent(rect, false);
        copiedIcon = icon.GetComponent<Image>();
        copiedIcon.rectTransform.anchorMin = copiedIcon.rectTransform.anchorMax = new Vector2(0f, 0.5f);
        copiedIcon.rectTransform.anchoredPosition = new Vector2(59f, 0f);
        copiedIcon.rectTransform.sizeDelta = new Vector2(58f, 58f);
        copiedIcon.preserveAspect = true;
        copiedIcon.raycastTarget = false;
        var badge = new GameObject("Copy badge", typeof(RectTransform), typeof(Image));
        badge.transform.SetParent(rect, false);
        var badgeRect = (RectTransform)badge.transform;
        badgeRect.anchorMin = badgeRect.anchorMax = Vector2.zero;
        badgeRect.pivot = Vector2.zero;
        badgeRect.anchoredPosition = new Vector2(18f, 8f);
        badgeRect.sizeDelta = new Vector2(80f, 25f);
        badge.GetComponent<Image>().color = new Color(0.55f, 0.25f, 0.82f, 1f);
        badge.GetComponent<Image>().raycastTarget = false;
        var textGo = new GameObject("Copy badge label", typeof(RectTransform), typeof(Text));
        textGo.transform.SetParent(badgeRect, false);
        copiedBadge = textGo.GetComponent<Text>();
        copiedBadge.rectTransform.anchorMin = Vector2.zero;
        copiedBadge.rectTransform.anchorMax = Vector2.one;
        copiedBadge.rectTransform.offsetMin = copiedBadge.rectTransform.offsetMax = Vector2.zero;
        copiedBadge.font = labels[3].font;
        copiedBadge.fontSize = 17;
        copiedBadge.fontStyle = FontStyle.Bold;
        copiedBadge.alignment = TextAnchor.MiddleCenter;
        copiedBadge.color = Color.white;
        copiedBadge.raycastTarget = false;
        // The 111 px left inset keeps the text clear of the card stack and icon.
        labels[3].rectTransform.offsetMin = new Vector2(111f, 10f);
        labels[3].rectTransform.offsetMax = new Vector2(-12f, -10f);
        labels[3].alignment = TextAnchor.UpperLeft;
        labels[3].color = new Color(0.92f, 0.84f, 1f);
    }

    /// <summary>
    /// Returns null when there is no RelicManager. Slot 4 returns the blueprint relic only if its
    /// name is one of the keys. Slot 3 returns whatever was copied, so Ability can be -1 for it.
    /// </summary>
    RelicInstance Relic(int index)
    {
        if (!RelicManager.instance) return null;
        if (index < 3) return RelicManager.instance.GetModularRelic(keys[index]);
        if (index == 4)  // blueprint tactical relic
        {
            var blueprint = RelicManager.instance.BlueprintRelic;
            return Ability(blueprint) < 0 ? null : blueprint;
        }
        return RelicManager.instance.CopiedRelic;
    }
    int Ability(RelicInstance relic)
    {
        // Gives -1 for null or for a name not in keys, so callers can reject both with one check.
        return relic == null ? -1 : System.Array.IndexOf(keys, relic.Data.relicName);
    }

    public void Activate(int index)
    {
        // Needs combat, a config for the relic and a known ability; otherwise the click does
        // nothing.
        if (!RelicTacticalEffect.Combat) return;
        var relic = Relic(index);
        var config = RelicTacticalEffect.Config(relic);
        if (!config) return;
        int ability = Ability(relic);
        if (ability < 0) return;
        int wave = GameManager.instance.waveIndex;

        if (ability == 1)
        {
            if (relic.GetTimer("airCooldown") > 0f || relic.GetCounter("airPending") != 0
                || !RelicExpansionEffect.StrongestWeapon()) return;
            // Toggles targeting: pressing the slot that opened it cancels it, while pressing
            // another airdrop slot switches targeting to that slot.
            selecting = !(selecting && selectingIndex == index);
            selectingIndex = index;
            // Update ignores presses from this frame, so the click that opened targeting does not
            // also place the target.
            selectionFrame = Time.frameCount;
            // No wave cooldown is charged here; the seconds cooldown starts only when Update
            // places the target.
            return;
        }
        // Abilities other than airdrop are gated by the wave cooldown.
        if (!RelicTacticalEffect.WaveReady(relic, wave)) return;

        if (ability == 0)
        {
            // The 0.1 s floor keeps the timer positive even when SingleValue is zero or negative.
            relic.SetTimer("tacticalActive", Mathf.Max(0.1f, relic.SingleValue));
        }
        else
        {
            // Levitation affects only living walkers on the ground within config.radius of the
            // base.
            if (!MonsterManager.instance) return;
            bool affected = false;
            foreach (var monster in MonsterManager.instance.GetMonstersInCircle(
                TheBase.instance.transform.position, config.radius))
            {
                if (monster && !monster.dead && monster.thisMonsterType == Monster.MonsterType.Walker
                    && monster.onGround)
                {
                    RelicLevitation.Apply(monster, relic.SingleValue);
                    affected = true;
                }
            }
            // If nothing was lifted, it returns before any cooldown is recorded, so a miss costs
            // no charge.
            if (!affected) return;
            var effect = DamageRangeDisplayer.NewDamageRangeDisplayer(TheBase.instance.transform.position);
            effect.ShowBaseCircle(config.radius);
        }
        // Stores the total length for the progress bar and the absolute wave when the relic is
        // ready again. For example, at wave 7 with 3 cooldown waves it becomes ready at wave 10.
        int cooldownWaves = RelicWaveCooldown.ForNewActivation(config.cooldownWaves);
        relic.SetCounter("tacticalDuration", cooldownWaves);
        relic.SetCounter("tacticalReadyWave", wave + cooldownWaves);
        RelicDisplayPanel.NotifyTriggered(relic);
        if (AudioManager.instance) AudioManager.instance.PlayClip("click3");
    }

    void Update()
    {
        // The buttons do not exist until Start has built them.
        if (!buttons[0]) return;
        bool combat = RelicTacticalEffect.Combat;
        // Tactical buttons are in-round controls only. Shop / boss-boon /
        // presentation / defeat states must never leave them actionable.
        // The base visual must remain in the same gate: otherwise cards such
        // as Iron Curtain leave its tint behind when combat ends or the panel
        // is hidden.
        bool visible = GameManager.instance
            && GameManager.instance.thisGameState != GameManager.GameState.Title
            && GameManager.instance.thisGamePlayingState
                == GameManager.GamePlayingState.Playing;
        BaseRelicVisual.Refresh(visible);
        // Leaving combat cancels airdrop targeting.
        if (!combat) selecting = false;
        for (int i = 0; i < 5; ++i)
        {
            var relic = Relic(i);
            var copiedCarrier = i == 3 && RelicManager.instance
                ? RelicManager.instance.GetModularRelic("copyJoker") : null;
            // The Copy Joker carrier keeps slot four visible even before it
            // has copied a relic.
            buttons[i].gameObject.SetActive(visible && (i == 3
                ? copiedCarrier != null : relic != null));
            // Before anything is copied, slot 3 shows the carrier's icon and a waiting line and
            // cannot be pressed; because its relic is null, the check below then skips the rest.
            if (i == 3 && visible && copiedCarrier != null)
            {
                bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh
                    || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
                copiedBadge.text = zh ? "复制" : "COPY";
                copiedIcon.sprite = relic != null ? relic.Data.relicIcon : copiedCarrier.Data.relicIcon;
                if (relic == null)
                {
                    labels[i].text = L("copyJoker") + "\n" + (zh ? "等待下波复制"
                        : "Copies next wave");
                    buttons[i].interactable = false;
                    visuals[i].Refresh(copiedCarrier.Data.relicIcon, false, 0f);
                }
            }
            if (!(visible && relic != null)) continue;
            int ability = Ability(relic);
            // Waves left until the ready wave, clamped at 0. For example, ready wave 10 at wave 8
            // shows 2.
            float remaining = Mathf.Max(0, relic.GetCounter("tacticalReadyWave")
                - GameManager.instance.waveIndex);
            string status = remaining > 0 ? string.Format(L("tacticalWaveCooldown"), remaining)
                : L("tacticalReady");
            bool interactable = remaining == 0;
            // While the timed effect runs, its seconds are shown rounded up, so 2.3 s reads 3.
            if (ability == 0 && relic.GetTimer("tacticalActive") > 0f)
                status = string.Format(L("tacticalSeconds"),
                    Mathf.CeilToInt(relic.GetTimer("tacticalActive")));
            // Airdrop ignores the wave counters. In order of precedence, it shows the targeting
            // prompt, the impact countdown, the seconds left on cooldown, or ready.
            if (ability == 1)
            {
                float cooldown = relic.GetTimer("airCooldown");
                interactable = cooldown <= 0f && relic.GetCounter("airPending") == 0
                    && RelicExpansionEffect.StrongestWeapon();
                status = selecting && selectingIndex == i ? L("airdropSelectPosition")
                    : relic.GetCounter("airPending") != 0
                    ? string.Format(L("airdropImpactCountdown"), Mathf.CeilToInt(relic.GetTimer("airDelay")))
                    : cooldown > 0f ? string.Format(L("tacticalSeconds"), Mathf.CeilToInt(cooldown))
                    : L("tacticalReady");
            }
            // A copied relic outside keys gets an automatic-effect line and stays disabled because
            // its ability is below 0.
            if (i == 3 && ability < 0)
                status = LocalizationManager.Instance.CurrentLang == Lang.zh
                    || LocalizationManager.Instance.CurrentLang == Lang.zhTW
                    ? "复制效果 · 自动触发"
                    : "Copied effect · Automatic";
            labels[i].text = (i == 4 ? L("blueprint") + " · " : "")
                + L(relic.Data.relicName) + "\n" + status;
            buttons[i].interactable = combat && interactable && ability >= 0;
            var config = RelicTacticalEffect.Config(relic);
            // For airdrop, progress is 1 minus the cooldown left over its full length (20 s
            // without a config), so 5 s left of 20 gives 0.75. For waves, the denominator is
            // tacticalDuration when positive, otherwise the config's waves or 3, and at least 1; 2
            // of 3 waves left gives about 0.33.
            float progress = ability == 1
                ? 1f - relic.GetTimer("airCooldown")
                    / Mathf.Max(0.01f, config ? config.cooldownSeconds : 20f)
                : 1f - remaining / Mathf.Max(1f, relic.GetCounter("tacticalDuration") > 0
                    ? relic.GetCounter("tacticalDuration") : (config ? config.cooldownWaves : 3));
            visuals[i].Refresh(relic.Data.relicIcon, buttons[i].interactable, progress);
            // Localize the fixed action phrase instead of relying on the
            // English data field. Selection mode deliberately keeps its own
            // longer instruction.
            if (buttons[i].interactable && (ability != 1 || !selecting || selectingIndex != i))
            {
                bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh
                    || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
                labels[i].text = (i == 4 ? L("blueprint") + " · " : "")
                    + L(relic.Data.relicName) + "\n<size=16>"
                    + (zh ? "点击释放" : "ACTIVATE") + "</size>";
            }
        }
        // The base tint follows slot 0 unless a copied or blueprint timed effect is running, in
        // which case that one wins.
        var active = Relic(0);
        var copied = Relic(3);
        if (copied != null && Ability(copied) == 0 && copied.GetTimer("tacticalActive") > 0f)
            active = copied;
        var blueprint = RelicManager.instance ? RelicManager.instance.BlueprintRelic : null;
        // Ability returns -1 for null, so a missing blueprint never reaches GetTimer.
        if (Ability(blueprint) == 0 && blueprint.GetTimer("tacticalActive") > 0f)
            active = blueprint;
        IronCurtainBaseVisual.SetActive(visible && active != null
            && active.GetTimer("tacticalActive") > 0f);

        // Crowbar's existing own-base special range is shown permanently.
        bool showCrowbarRange = visible && TheBase.instance && RelicManager.instance
            && (RelicManager.instance.GetRelicCount("crowbar") > 0
                || (copied != null && copied.Data.relicName == "crowbar"));
        // Radius 3 with an alpha pulse of 0.55-0.85, three radians per second of unscaled time.
        ShowRing(ref crowbarRing, showCrowbarRange, BaseGroundVfx.Center, 3f,
            new Color(1f, 0.58f, 0.12f, 0.7f + 0.15f * Mathf.Sin(Time.unscaledTime * 3f)));
        // Overrides the 0.045 width that ShowRing sets on creation.
        if (crowbarRing) crowbarRing.startWidth = crowbarRing.endWidth = 0.065f;

        // Airdrop has no long-lived range display. Pick one target, then
        // schedule the beacon to strike it after its visible delay.
        var relicForAir = selecting ? Relic(selectingIndex) : Relic(1);
        var airConfig = RelicTacticalEffect.Config(relicForAir);
        bool airPending = visible && relicForAir != null && relicForAir.GetCounter("airPending") != 0;
        // Cancels targeting if the relic has gone or is no longer an airdrop relic.
        if (selecting && (relicForAir == null || Ability(relicForAir) != 1)) selecting = false;
        if (selecting && (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1)))
            selecting = false;
        Vector3 curtainCenter = Vector3.zero;
        if (selecting && Camera.main)
        {
            // Uses the first touch when there is one, otherwise the mouse, and projects it onto
            // the z = 0 plane. If the ray misses the plane, the centre stays at the origin.
            Vector3 screen = Input.mousePosition;
            if (Input.touchCount > 0) screen = Input.GetTouch(0).position;
            var ray = Camera.main.ScreenPointToRay(screen);
            var plane = new Plane(Vector3.forward, Vector3.zero);
            if (plane.Raycast(ray, out float enter)) curtainCenter = ray.GetPoint(enter);
            // A mouse click counts only when no touches are active, so a touch is not read twice.
            bool pressed = (Input.touchCount > 0
                    && Input.GetTouch(0).phase == TouchPhase.Began)
                || (Input.touchCount == 0 && Input.GetMouseButtonDown(0));
            // Presses over any UI element do not place the target.
            bool overButton = EventSystem.current
                && (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began
                    ? EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)
                    : EventSystem.current.IsPointerOverGameObject());
            // Ignore input from the very frame that opened this mode,
            // otherwise the opening press would place the target immediately.
            if (Time.frameCount > selectionFrame && pressed && !overButton)
            {
                var strongest = RelicExpansionEffect.StrongestWeapon();
                // Stores the strike in the relic's timers. Damage is the strongest weapon's
                // attackDamage times SingleValue, each clamped at 0, so 40 × 1.5 gives 60. The
                // delay is at least 0.01 s, and the seconds cooldown starts now.
                if (relicForAir != null && airConfig && strongest)
                {
                    relicForAir.SetTimer("airX", curtainCenter.x);
                    relicForAir.SetTimer("airY", curtainCenter.y);
                    relicForAir.SetTimer("airDamage",
                        Mathf.Max(0f, strongest.attackDamage) * Mathf.Max(0f, relicForAir.SingleValue));
                    relicForAir.SetTimer("airDelay", Mathf.Max(0.01f, airConfig.delay));
                    relicForAir.SetCounter("airPending", 1);
                    relicForAir.SetTimer("airCooldown", Mathf.Max(0f, airConfig.cooldownSeconds));
                    RelicDisplayPanel.NotifyTriggered(relicForAir);
                }
                // Targeting closes on any valid press, even if the placement check above failed.
                selecting = false;
                airPending = true;
            }
        }
        if (airPending) curtainCenter = new Vector3(relicForAir.GetTimer("airX"),
            relicForAir.GetTimer("airY"), 0f);
        // Because && binds tighter than |, this reads selecting | (airPending && airConfig), so
        // targeting shows the curtain even without a config, with a radius of 1.
        ShowCurtain(ref targetRing, selecting | airPending && airConfig, curtainCenter,
            airConfig ? airConfig.radius : 1f, new Color(1f, 0.4f, 0.15f, 0.8f));

        var copiedAir = Relic(3);
        var copiedAirConfig = RelicTacticalEffect.Config(copiedAir);
        // A pending copied airdrop gets its own purple curtain, so it can show at the same time as
        // slot 1's.
        bool copiedAirPending = visible && copiedAir != null && Ability(copiedAir) == 1
            && copiedAir.GetCounter("airPending") != 0;
        ShowCurtain(ref copiedTargetRing, copiedAirPending,
            copiedAir == null ? Vector3.zero : new Vector3(copiedAir.GetTimer("airX"),
            copiedAir.GetTimer("airY"), 0f), copiedAirConfig ? copiedAirConfig.radius : 1f,
            new Color(0.8f, 0.4f, 1f, 0.8f));
    }

    // Ring visuals are created once and reused across repeated activations
    // and waves.
    void ShowRing(ref LineRenderer ring, bool show, Vector3 center, float radius, Color color)
    {
        if (!show) { if (ring) ring.gameObject.SetActive(false); return; }
        if (!ring)
        {
            var go = new GameObject("Tactical range indicator");
            ring = go.AddComponent<LineRenderer>();
            ring.sharedMaterial = ringMaterial;
            ring.useWorldSpace = true;
            ring.loop = true;
            ring.positionCount = 48;
            ring.startWidth = ring.endWidth = 0.045f;
            ring.sortingOrder = 30;
        }
        ring.gameObject.SetActive(true);
        ring.startColor = ring.endColor = color;
        for (int j = 0; j < 48; ++j)
        {
            float angle = j * Mathf.PI * 2f / 48f;
            ring.SetPosition(j, BaseGroundVfx.Clip(center
                + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius));
        }
    }
    /// <summary>
    /// Draws a closed four-point rectangle plus an AirdropCurtainVisual that is given the same
    /// bounds. For example, an orthographic camera at y 2 with size 6 gives a top of 8, and radius
    /// 1.2 spans centre ± 1.2.
    /// </summary>
    void ShowCurtain(ref LineRenderer frame, bool show, Vector3 center, float radius, Color color)
    {
        if (!show) { if (frame) frame.gameObject.SetActive(false); return; }
        if (!frame)
        {
            var go = new GameObject("Airdrop rectangular light curtain");
            frame = go.AddComponent<LineRenderer>();
            frame.sharedMaterial = ringMaterial;
            frame.useWorldSpace = true;
            frame.loop = true;
            frame.positionCount = 4;
            frame.startWidth = frame.endWidth = 0.035f;
            frame.sortingOrder = 30;
            go.AddComponent<AirdropCurtainVisual>().Initialize(ringMaterial);
        }
        frame.gameObject.SetActive(true);
        frame.startColor = frame.endColor = color;
        // A bounded floor-to-ceiling wall, not an infinite beam.
        float bottom = -3.5f;
        float top = Camera.main && Camera.main.orthographic
            ? Camera.main.transform.position.y + Camera.main.orthographicSize
            : center.y + 8f;
        // The top is kept at least 2 units above the bottom, at -1.5 or higher, and the half-width
        // is at least 0.5.
        top = Mathf.Max(bottom + 2f, top);
        float halfWidth = Mathf.Max(0.5f, radius);
        frame.SetPosition(0, new Vector3(center.x - halfWidth, bottom, 0f));
        frame.SetPosition(1, new Vector3(center.x - halfWidth, top, 0f));
        frame.SetPosition(2, new Vector3(center.x + halfWidth, top, 0f));
        frame.SetPosition(3, new Vector3(center.x + halfWidth, bottom, 0f));
        var visual = frame.GetComponent<AirdropCurtainVisual>();
        visual.Draw(center.x, halfWidth, bottom, top, color);
    }

    /// <summary>
    /// Hides every indicator and clears both base visuals, so nothing is left on screen while the
    /// panel is off.
    /// </summary>
    void OnDisable()
    {
        selecting = false;
        BaseRelicVisual.Refresh(false);
        IronCurtainBaseVisual.SetActive(false);
        if (crowbarRing) crowbarRing.gameObject.SetActive(false);
        if (copiedTargetRing) copiedTargetRing.gameObject.SetActive(false);
        if (targetRing) targetRing.gameObject.SetActive(false);
        if (shieldRing) shieldRing.gameObject.SetActive(false);
    }
    /// <summary>
    /// The ring objects are created without a parent, so they would outlive this component unless
    /// destroyed here.
    /// </summary>
    void OnDestroy()
    {
        if (crowbarRing) Destroy(crowbarRing.gameObject);
        if (copiedTargetRing) Destroy(copiedTargetRing.gameObject);
        if (targetRing) Destroy(targetRing.gameObject);
        if (shieldRing) Destroy(shieldRing.gameObject);
        if (ringMaterial) Destroy(ringMaterial);
    }
}
