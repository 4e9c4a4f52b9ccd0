/*
 * Runs the game's own choices for the player when a debug flag allows it and the player has
 * switched it on with an overlay button. Each Update picks at most one pending choice in a fixed
 * order: event confirm, recycling skip, relic, weapon, then mining device. Once that choice's
 * one-second countdown and any manual-click grace have passed, it runs the choice. With no choice
 * open, it buys an upgrade on a 1.25-second timer. Threat comes from base health and
 * `recentDamageFraction`, and it changes the scoring. Every automated action goes through
 * `ExecuteAutomatic`, so `Executing` and `ActionReason` are set only while that action runs.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class RunAutoPlay : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and read by `EnabledNow`; if several components exist, the last one to wake
    /// wins.
    /// </summary>
    private static RunAutoPlay instance;
    /// <summary>
    /// Only read here, through `Threat`; this class never writes it.
    /// </summary>
    public static float recentDamageFraction;
    /// <summary>
    /// Unscaled time at which the next `RecordSample` is due.
    /// </summary>
    float nextSample;
    bool enabledByPlayer;
    Canvas hud;
    Text caption;
    /// <summary>
    /// The choice whose countdown is running; any change of owner restarts the one-second deadline.
    /// </summary>
    Object pendingOwner;
    float deadline;
    float nextPurchase;
    /// <summary>
    /// Grace period after a manual click; no automated choice or purchase runs before it ends.
    /// </summary>
    float manualUntil;
    /// <summary>
    /// Round-robin counter for `BuyUpgrade`; it rises once per purchase attempt that reaches branch
    /// selection.
    /// </summary>
    int upgradeStep;
    static bool FeatureEnabled => DebugManager.instance && DebugManager.instance.enableAutoPlay;
    void Awake() { instance = this; }
    /// <summary>
    /// Repeats the running-game checks from Update and adds the player's toggle, so other code can
    /// ask whether automation is live.
    /// </summary>
    public static bool EnabledNow => FeatureEnabled && instance && instance.enabledByPlayer
        && GameManager.instance && GameCanvas.instance && GameCanvas.instance.gameObject.activeInHierarchy
        && GameManager.instance.thisGamePlayingState != GameManager.GamePlayingState.GameOver;
    public static void PickMeteor(OreRainDropSingle drop)
    {
        // The `Picked` call is tagged through `ExecuteAutomatic`, so `Executing` is true while the
        // pickup runs.
        if (drop) ExecuteAutomatic(drop.Picked, "auto_meteor_pickup");
    }
    public static bool ShouldRefreshWeapon(bool preferredAvailable, int remaining)
    {
        // Refresh only when no offered card is preferred and refreshes remain: (false, 2) gives
        // true, (true, 2) gives false, (false, 0) gives false.
        return !preferredAvailable && remaining > 0;
    }
    public static bool Executing { get; private set; }
    public static string ActionReason { get; private set; }
    static void ExecuteAutomatic(System.Action action, string reason)
    {
        // The finally block clears both flags even when the action throws, so a failed action
        // never leaves `Executing` stuck on.
        Executing = true;
        ActionReason = reason;
        try { action.Invoke(); }
        finally { Executing = false; ActionReason = null; }
    }
    bool Zh => LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
    public static bool IsHighThreat(float healthFraction, float damageFraction)
    {
        // For example, health 0.70 with damage 0.05 gives false, health 0.60 gives true, and
        // damage exactly 0.10 gives true.
        return healthFraction < 0.65f || damageFraction >= 0.10f;
    }
    /// <summary>
    /// False whenever there is no base, so the low-threat strategy is then used.
    /// </summary>
    bool Threat => TheBase.instance && IsHighThreat(TheBase.instance.lifePercent(), recentDamageFraction);
    void Build()
    {
        // Built lazily from Update after `GameManager.instance` has been checked, because the
        // caption font is read from its title canvas.
        var canvasObject = new GameObject("Auto play control", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        // The overlay canvas is a separate root object with a high sorting order, so it draws
        // above canvases with lower orders.
        hud = canvasObject.GetComponent<Canvas>(); hud.renderMode = RenderMode.ScreenSpaceOverlay; hud.sortingOrder = 4000;
        var scaler = canvasObject.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1600, 900); scaler.matchWidthOrHeight = .5f;
        var buttonObject = new GameObject("Toggle auto play", typeof(RectTransform), typeof(Image), typeof(Button)); buttonObject.transform.SetParent(canvasObject.transform, false);
        // The button is anchored and pivoted at the top-right corner and then pushed 20 units
        // inward on both axes.
        var buttonRect = (RectTransform)buttonObject.transform; buttonRect.anchorMin = buttonRect.anchorMax = Vector2.one; buttonRect.pivot = Vector2.one;
        buttonRect.anchoredPosition = new Vector2(-20, -20); buttonRect.sizeDelta = new Vector2(420, 90);
        buttonObject.GetComponent<Image>().color = new Color(.03f, .15f, .19f, .96f);
        // A toggle logs the decision, drops any running countdown, and blocks automation for one
        // second so the click itself does not trigger a choice.
        buttonObject.GetComponent<Button>().onClick.AddListener(() => { enabledByPlayer = !enabledByPlayer; EndlessRunExport.CompleteDecision(EndlessRunExport.BeginDecision("auto_play_toggle", enabledByPlayer ? "on" : "off", null)); pendingOwner = null; manualUntil = Time.unscaledTime + 1f; });
        var textObject = new GameObject("Status", typeof(RectTransform), typeof(Text)); textObject.transform.SetParent(buttonRect, false);
        var textRect = (RectTransform)textObject.transform; textRect.anchorMin = Vector2.zero; textRect.anchorMax = Vector2.one; textRect.offsetMin = new Vector2(8, 5); textRect.offsetMax = new Vector2(-8, -5);
        caption = textObject.GetComponent<Text>(); caption.font = GameManager.instance.titleCanvas.versionText.font; caption.fontSize = 21; caption.resizeTextForBestFit = true; caption.resizeTextMinSize = 14; caption.resizeTextMaxSize = 21; caption.color = Color.white; caption.alignment = TextAnchor.MiddleCenter; caption.raycastTarget = false;
    }
    void Update()
    {
        var manager = GameManager.instance;
        // With no game running, or after game over, the HUD is hidden and any countdown is
        // dropped.
        if (!manager || !GameCanvas.instance || !GameCanvas.instance.gameObject.activeInHierarchy || manager.thisGamePlayingState == GameManager.GamePlayingState.GameOver)
        { if (hud) hud.gameObject.SetActive(false); pendingOwner = null; return; }
        if (Time.unscaledTime >= nextSample)
        {
            // One sample per second of unscaled time, taken even while automation is off; the flag
            // records whether it was active.
            nextSample = Time.unscaledTime + 1.0f;
            EndlessRunExport.RecordSample(FeatureEnabled && enabledByPlayer);
        }
        // When the debug flag is off, the toggle is forced off, so automation starts off when the
        // flag comes back.
        if (!FeatureEnabled) { enabledByPlayer = false; pendingOwner = null; if (hud) hud.gameObject.SetActive(false); return; }
        if (!hud) Build(); hud.gameObject.SetActive(true);
        // Any left click pauses automation for 0.5 s and pushes the current deadline a full second
        // out.
        if (Input.GetMouseButtonDown(0)) { manualUntil = Time.unscaledTime + .5f; deadline = Time.unscaledTime + 1f; }
        string strategy = Zh ? (Threat ? "高威胁 · 优先战斗" : "低威胁 · 优先挖矿") : (Threat ? "High threat · combat priority" : "Low threat · mining priority");
        if (!enabledByPlayer) { caption.text = Zh ? "自动游玩：关闭\n点击开启 · 选择前保留 1 秒" : "AUTO PLAY: OFF\nClick to enable · 1-second choices"; pendingOwner = null; return; }
        caption.text = (Zh ? "自动游玩：开启 · 点击关闭\n" : "AUTO PLAY: ON · Click to stop\n") + strategy;
        // The else-if chain sets priority; only the first open choice gets an owner and an action.
        Object owner = null; System.Action action = null; string label = "";
        var confirm = WaveReportFlow.AutoConfirmButton;
        if (confirm && confirm.isActiveAndEnabled && confirm.interactable)
        {
            // The action checks again at run time, because it fires a second or more after it was
            // captured.
            owner = confirm; action = () => { if (confirm && confirm.interactable) confirm.onClick.Invoke(); }; label = Zh ? "确认事件" : "Confirm event";
        }
        else if (EndlessRecycleUI.IsOpen)
        {
            owner = EndlessRecycleUI.AutoOwner; action = EndlessRecycleUI.AutoSkip;
            label = Zh ? "跳过回收（可手动选择）" : "Skip recycling (manual choice available)";
        }
        else if (RelicChoosePanel.instnace && RelicChoosePanel.instnace.isActiveAndEnabled && !RelicChoosePanel.instnace.SelectionMade)
        {
            // Takes the highest `RelicScore`; on ties the earlier container is kept.
            var panel = RelicChoosePanel.instnace; RelicChooseContainer best = null; float bestScore = float.MinValue;
            foreach (var item in panel.contianerList) if (item && item.isActiveAndEnabled && item.currentRelicDataSO) { float score = RelicScore(item.currentRelicDataSO); if (score > bestScore) { bestScore = score; best = item; } }
            // `SelectionMade` is checked again so a manual pick during the countdown is not
            // doubled.
            if (best) { var selected = best; owner = panel; label = LocalizationManager.Instance.Get(selected.currentRelicDataSO.relicName); action = () => { if (panel && !panel.SelectionMade && selected) panel.ChooseContainer(selected); }; }
        }
        else if (WeaponChoosePanel.instance && WeaponChoosePanel.instance.isActiveAndEnabled)
        {
            var panel = WeaponChoosePanel.instance; WeaponChooseContainer best = null; float bestScore = float.MinValue;
            foreach (var item in panel.containerList)
            {
                if (!item || !item.isActiveAndEnabled || !item.currentWeaponDataSO) continue;
                var data = item.currentWeaponDataSO;
                // Example: a level-2 Energy weapon scores 30 + 25 = 55. It gains 12 if no owned
                // weapon has its type, and 8 more under threat, for 75.
                float score = data.weaponLevel * 15 + (Preferred(data.thisBulletType) ? 25 : 0);
                if (!WeaponManager.instance.weaponsList.Exists(weapon => weapon && weapon.currentWeaponType == data.thisWeaponType)) score += 12;
                if (Threat && (data.thisBulletType == Bullet.BulletType.Energy || data.thisBulletType == Bullet.BulletType.Explosive)) score += 8;
                if (score > bestScore) { bestScore = score; best = item; }
            }
            bool hasPreferred = panel.containerList.Exists(c => c && c.currentWeaponDataSO && Preferred(c.currentWeaponDataSO.thisBulletType));
            // Refresh takes priority over picking whenever `ShouldRefreshWeapon` allows it; `best`
            // only has to exist.
            if (best && ShouldRefreshWeapon(hasPreferred, panel.canRefreshTime)) { owner = panel; label = Zh ? "刷新武器：寻找子弹类 / 能量类" : "Refresh weapons: seek bullet / energy"; action = () => { if (panel && panel.canRefreshTime > 0) panel.RefreshButtonClick(); }; }
            else if (best)
            {
                var selected = best;
                owner = panel;
                label = LocalizationManager.Instance.Get(GameEngine.FirstCharacterLow(selected.currentWeaponDataSO.thisWeaponType.ToString()));
                action = () => { if (panel && selected) panel.ChooseContainer(selected); };
            }
        }
        else if (MiningDeviceChoosePanel.instance && MiningDeviceChoosePanel.instance.isActiveAndEnabled)
        {
            var panel = MiningDeviceChoosePanel.instance; MiningDeviceChooseContainer selected = null;
            // The first active card is taken, then replaced by any card whose key matches the
            // threat target. With several matches the last wins, and with none the first active
            // card stays.
            foreach (var item in panel.containerList) if (item && item.isActiveAndEnabled && (!selected || item.miningDeviceDataSO.deviceKey == (Threat ? "missileDrone" : "robot"))) selected = item;
            if (selected) { var choice = selected; owner = panel; label = Zh ? "选择挖矿装置" : "Choose mining device"; action = () => { if (panel && choice) panel.ChooseContainer(choice); }; }
        }
        if (owner && action != null)
        {
            if (pendingOwner != owner) { pendingOwner = owner; deadline = Time.unscaledTime + 1f; }
            // `CeilToInt` rounds up, so 0.3 s left shows as "1s" and exactly 0 shows "0s".
            caption.text = (Zh ? "自动选择 " : "Auto select ") + Mathf.CeilToInt(Mathf.Max(0, deadline - Time.unscaledTime)) + "s · " + label + "\n" + (Zh ? "可手动选择 · 点击此处关闭自动" : "Choose manually · Click here to stop auto");
            if (Time.unscaledTime >= deadline && Time.unscaledTime >= manualUntil)
            { pendingOwner = null; nextPurchase = Time.unscaledTime + 1f; ExecuteAutomatic(action, strategy + "; choice=" + label); }
            // Returns while any choice is pending, so upgrades are never bought under an open
            // choice panel.
            return;
        }
        pendingOwner = null;
        if (WaveReportFlow.ModalOpen || manager.paused || manager.toDoEventList.Count > 0 || Time.unscaledTime < manualUntil || Time.unscaledTime < nextPurchase) return;
        // The 1.25-second gap is counted even if `BuyUpgrade` returns without buying.
        nextPurchase = Time.unscaledTime + 1.25f;
        BuyUpgrade();
    }
    static bool Preferred(Bullet.BulletType type) => type == Bullet.BulletType.Bullet || type == Bullet.BulletType.Energy;
    float RelicScore(RelicDataSO data)
    {
        // Rarity is cast to its integer value and weighted by 8 per step.
        float score = (int)data.thisStuffRarity * 8;
        if (data.affectAllWeapon) score += 22;
        if (data.affectedBulletTypeList != null) foreach (var type in data.affectedBulletTypeList)
        {
            // Each listed type adds 30 if preferred and 10 if an owned weapon fires it; a repeated
            // type counts again.
            if (Preferred(type)) score += 30;
            if (WeaponManager.instance.weaponsList.Exists(weapon => weapon && weapon.currentBulletType == type)) score += 10;
        }
        // These are plain substring tests on the lowered name, so "min" also matches any name that
        // merely contains those letters.
        string key = data.relicName.ToLowerInvariant();
        if (key.Contains("bullet") || key.Contains("energy")) score += 15;
        if (!Threat && (key.Contains("min") || key.Contains("gold") || key.Contains("ore"))) score += 8;
        return score;
    }
    void BuyUpgrade()
    {
        var panel = UpgradePanel.instance;
        if (!panel || !panel.isActiveAndEnabled) return;
        var combat = new System.Collections.Generic.List<UpgradeBranchDataSO>(); var economy = new System.Collections.Generic.List<UpgradeBranchDataSO>();
        foreach (var branch in UpgradeManager.instance.currentGotBranchDataSOsList) if (branch)
        {
            bool mining = branch.thisUpgradeBranchType == UpgradeBranchType.MiningDevice;
            bool weapon = branch.thisUpgradeBranchType == UpgradeBranchType.Weapon;
            // The first list gets weapon branches under threat and mining branches otherwise.
            // Under threat it also gets Base weapon branches when base health is below 40%.
            if ((Threat && weapon) || (!Threat && mining) || (Threat && TheBase.instance.lifePercent() < .4f && branch.thisWeaponType == WeaponType.Base)) combat.Add(branch);
            else economy.Add(branch);
        }
        upgradeStep++;
        // Steps not divisible by 4 use the first list when it has entries; every fourth step uses
        // the second list. Each side falls back to the other when empty.
        var branches = upgradeStep % 4 != 0 && combat.Count > 0 ? combat : (economy.Count > 0 ? economy : combat);
        if (branches.Count == 0) return;
        // Steps 1–3 use index 0 and steps 4–7 index 1; with 3 branches, steps 12–15 wrap back to
        // index 0.
        var branchData = branches[(upgradeStep / 4) % branches.Count];
        // The containers are refreshed after the branch is set, so `containerList` shows the
        // chosen branch.
        panel.SetUpgradeBranch(branchData); panel.RefreshContainers();
        UpgradeDataContainer best = null; float bestScore = float.MinValue;
        // Skips maxed or unaffordable upgrades, and skips repair while base health is at 90% or
        // more.
        foreach (var container in panel.containerList) if (container && container.isActiveAndEnabled && container.currentLevel < container.levelMax && container.price <= MoneyManager.instance.goldCount && !(container.upgradeNameString == "baseRepair" && TheBase.instance.lifePercent() >= .9f))
        {
            // Cheaper scores higher: price 0 gives 100, price 9 gives 10, price 99 gives 1.
            float score = 100f / (1 + Mathf.Max(0, container.price));
            // Below 40% health, repair gains 100 points and so outranks any priced upgrade.
            if (container.upgradeNameString == "baseRepair" && TheBase.instance.lifePercent() < .4f) score += 100;
            if (score > bestScore) { bestScore = score; best = container; }
        }
        if (best) ExecuteAutomatic(() => best.OnClickDown(), Threat ? "high_threat_combat_or_repair" : "low_threat_mining_priority");
    }
    /// <summary>
    /// The HUD canvas is a root object, not a child of this component, so it has to be destroyed
    /// explicitly.
    /// </summary>
    void OnDestroy() { if (hud) Destroy(hud.gameObject); }
}
