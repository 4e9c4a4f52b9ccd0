/*
 * Builds the upgrade screen: a row of page marks, one per unlocked upgrade branch set, and a list
 * of cards, one per visible branch of the selected set. Each card shows its level points,
 * description and final price. Clicking a mark calls UpgradePanel.SetUpgradeBranch, which destroys
 * and rebuilds the cards and restyles the marks. Clicking a card checks level and gold, spends the
 * gold, levels up through DataManager, runs UpgradeEvent and has the panel refresh every card.
 * UpgradeStateFrame and WeaponTypeGlyph are drawn meshes found or created by child name, so
 * repeated refreshes reuse them. Cards read UpgradePanel.instance, so the panel's Awake must run
 * before any card is set up.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// One purchasable branch card. SetBranch must run first: it fixes upgradeNameString, the key that
/// DataManager, TempDataManager and the "baseRepair" special cases all use.
/// </summary>
public class UpgradeDataContainer : ContainerBase
{
    public UpgradeBranch currentUpgradeBranch;
    public string upgradeNameString;
    public Image iconImage;
    public Text contentText;
    public int currentLevel;
    /// <summary>
    /// Number of branch values plus GameFileManager.additionalMaxLevel, so it can exceed the values
    /// the branch defines.
    /// </summary>
    public int levelMax;
    public float currentValue;
    public float nextValue;
    /// <summary>
    /// Final price after every multiplier and coupon; OnClickDown and CheckCanBuyColor both test
    /// affordability against this value.
    /// </summary>
    public int price;
    public Text priceText;

    public Image levelPointPrefab;
    /// <summary>
    /// Points are only ever added, so after a refresh with a smaller levelMax the list keeps its
    /// larger count.
    /// </summary>
    public List<Image> levelPointList = new List<Image>();

    public GameObject discountCouponEffectImage;
    public GameObject discountEffectImage;
    public Text discountEffectText;
    public UnityEngine.UI.HorizontalLayoutGroup horizontalLayoutGroup;
    /// <summary>
    /// Next unscaled time at which Update re-checks affordability.
    /// </summary>
    private float nextStateRefresh;

    private void Update()
    {
        // Uses unscaled time so the 0.1 s re-check keeps running while the game is paused. It
        // skips cards that SetBranch has not named yet.
        if (Time.unscaledTime < nextStateRefresh || string.IsNullOrEmpty(upgradeNameString) || !MoneyManager.instance) return;
        nextStateRefresh = Time.unscaledTime + .1f;
        CheckCanBuyColor();
    }

    //=======================================================

    public void SetBranch(UpgradeBranch upgradeBranch)
    {
        currentUpgradeBranch = upgradeBranch;
        // Joins the weapon type, first letter lowered, with the branch type, first letter raised.
        // For example, weapon Base with typeString "repair" gives the "baseRepair" key tested
        // below.
        upgradeNameString = GameEngine.FirstCharacterLow(UpgradePanel.instance.currentUpgradeBranchDataSO.thisWeaponType.ToString()) + GameEngine.FirstCharacterUp(currentUpgradeBranch.typeString);
        ShowContainer();
        // The repair card redraws whenever base life changes, so its "(current/max)" text and its
        // blocked state stay current.
        if(upgradeNameString == "baseRepair") TheBase.instance.OnLifeValueChange += ShowContainer;
    }

    private void OnDisable()
    {
        // Mirrors the subscription in SetBranch; other cards never subscribed, so they skip this
        // step.
        if (upgradeNameString == "baseRepair") TheBase.instance.OnLifeValueChange -= ShowContainer;
    }

    public void ShowContainer()
    {
        if (currentUpgradeBranch.upgradeBranchIcon)
        {
            iconImage.sprite = currentUpgradeBranch.upgradeBranchIcon;
            if (iconImage.sprite)
            {
                GameEngine.FixImageWithSize(iconImage, 70);
            }
        }

        levelMax = currentUpgradeBranch.valueList.Count;
        levelMax += (int)GameFileManager.instance.additionalMaxLevel;

        // Read from DataManager on every refresh, so the card reflects levels bought elsewhere as
        // well.
        currentLevel = DataManager.instance.GetLevel(upgradeNameString);

        string contentString = currentUpgradeBranch.GetDesc();
        contentString = GameEngine.FirstCharacterUp(contentString);
        contentText.text = contentString;
        // The upgrade text for the current level is appended after the capitalised description.
        contentText.text += currentUpgradeBranch.GetUpgradeString(currentLevel);

        // Worked example: branch price 10 with priceMultiplier 1.5 rounds to 15; with
        // goldForDamageTime 2 the loop doubles it twice to 60.
        price = Mathf.RoundToInt(currentUpgradeBranch.GetPrice(currentLevel) * UpgradePanel.instance.currentUpgradeBranchDataSO.priceMultiplier);
        for (int i = 0; i < GameFileManager.instance.goldForDamageTime; i++) price *= 2;

        // Debug override: the price falls back to the bare branch price, dropping the set
        // multiplier and the doublings. The later reductions below still apply.
        if (DebugManager.instance.weaponsEqualityDamage) price = Mathf.RoundToInt(currentUpgradeBranch.GetPrice(currentLevel));

        if (upgradeNameString == "baseRepair")
        {
            contentText.text = GameEngine.FirstCharacterUp(LocalizationManager.Instance.Get("repair")) + " (" + GameEngine.FloatToString(TheBase.instance.lifeCurrent) + "/" + TheBase.instance.lifeMax.ToString() + ")";
            contentText.text += " +" + TheBase.instance.repairValue.ToString();
            // Each repair already bought adds 2 gold; UpgradeEvent increments repairTime after
            // each repair.
            price += TempDataManager.instance.repairTime * 2;
        }

        // Both reductions round up, so a positive price never rounds down to 0. For example, 60
        // with a 10 % reduction gives 54; a retrofit multiplier of 0.9 then gives ceil(48.6) = 49.
        price = Mathf.CeilToInt(price * (1 - GameFileManager.instance.levelUpReducePricePercent));
        price = Mathf.CeilToInt(price * BaseRetrofit.UpgradePriceMultiplier(UpgradePanel.instance.currentUpgradeBranchDataSO));
        // Price before coupons, kept so CouponPriceVisual can show the undiscounted figure next to
        // the paid one.
        int listedPrice = price;

        discountCouponEffectImage.gameObject.SetActive(false);
        // A free-upgrade entry makes the card cost nothing. Because the discount branch below
        // needs price > 0, a free entry also overrides any percentage discount.
        if (TempDataManager.instance.freeUpgradeList.Contains(upgradeNameString))
        {
            price = 0;
            discountCouponEffectImage.gameObject.SetActive(true);
            discountEffectText.text = "-100%";
        }

        // Worked example: multiplier 0.75 on 60 gives 45, and the badge reads "-25%".
        if (price > 0 && TempDataManager.instance.GetUpgradePriceMultiplier(upgradeNameString) < 1)
        {
            float discountDecimal = TempDataManager.instance.GetUpgradePriceMultiplier(upgradeNameString);
            price = Mathf.RoundToInt(price * discountDecimal);
            discountCouponEffectImage.gameObject.SetActive(true);
            discountEffectText.text = "-" + Mathf.RoundToInt((1 - discountDecimal) * 100).ToString() + "%";
        }

        priceText.text = price.ToString();
        CouponPriceVisual.Refresh(this, listedPrice);

        // Spawn first so the points exist before ShowLevelPoints sizes and colours them.
        SpawnLevelPoints();
        ShowLevelPoints();

        CheckCanBuyColor();
        CheckMedalGet();
    }

    private void SpawnLevelPoints()
    {
        levelPointPrefab.gameObject.SetActive(false);
        // Only a positive difference creates points; a negative one leaves the list unchanged.
        int needCreate = levelMax - levelPointList.Count;
        for (int i = 0; i < needCreate; i++)
        {
            Image newImage = Instantiate(levelPointPrefab, levelPointPrefab.transform.parent);
            newImage.gameObject.SetActive(true);
            levelPointList.Add(newImage);
        }
    }

    private void ShowLevelPoints()
    {
        Vector2 pointSize = levelPointPrefab.GetComponent<RectTransform>().sizeDelta;
        if (levelPointList.Count == 0)
            return;
        // The points share a 280-unit width, with spacing set to a seventh of each point's width.
        // With 7 points each is 40 wide and spacing is about 5.7.
        Vector2 sizeDelta = new Vector2(280f / levelPointList.Count, 10);
        horizontalLayoutGroup.spacing = sizeDelta.x / 7;
        for (int i = 0; i < levelPointList.Count; i++)
        {
            levelPointList[i].GetComponent<RectTransform>().sizeDelta = sizeDelta;
            levelPointList[i].color = new Color(0.38f, 0.44f, 0.48f);
            // Points with index below currentLevel are lit; for example, level 3 of 7 lights
            // points 0 to 2.
            if (i < currentLevel)
            {
                levelPointList[i].color = new Color(0.28f, 0.88f, 0.78f);
            }
        }
    }

    public override void OnClickDown()
    {
        base.OnClickDown();

        // Same conditions as CheckCanBuyColor: a full-life base cannot be repaired, the price must
        // be affordable and the level must be below levelMax. A refused click only plays the
        // denied feedback.
        if ((upgradeNameString == "baseRepair" && TheBase.instance.lifePercent() >= 1) || !MoneyManager.instance.CanAffordUpgrade(price) || currentLevel >= levelMax)
        {
            UpgradeCardFeedback.For(this).Denied(this);
            return;
        }

        // The decision records the price before spending. A null result means no export is
        // running, so the level fields are only filled when a decision exists.
        EndlessRunExport.Decision decision = EndlessRunExport.BeginDecision("upgrade", upgradeNameString, null, price);
        if (decision != null)
            decision.upgradeLevelBefore = currentLevel;
        int previousLevel = currentLevel;
        var upgradedWeapon = UpgradePanel.instance.currentUpgradeBranchDataSO.thisWeaponType;
        // If spending fails, the method leaves before any level or event changes.
        if (!MoneyManager.instance.TrySpendUpgradeGold(price))
            return;

        // Unlimited branches stay purchasable because their stored level never rises toward
        // levelMax.
        if (!currentUpgradeBranch.unlimited)
        {
            DataManager.instance.LevelUp(upgradeNameString);
        }

        // The card is redrawn before UpgradeEvent, so the new level and price are in place when
        // the purchase effects run.
        ShowContainer();
        UpgradeEvent();
        
        // A purchase changes state that other cards' prices and levels read, so the panel
        // refreshes all of them.
        GetComponentInParent<UpgradePanel>().BuyUpgrade();

        if (decision != null)
            decision.upgradeLevelAfter = currentLevel;
        EndlessRunExport.CompleteDecision(decision);

        // Unity's bool check catches a card destroyed during the calls above; isActiveAndEnabled
        // skips feedback on a hidden card.
        if (this && isActiveAndEnabled)
            UpgradeCardFeedback.For(this).Success(this, previousLevel, upgradedWeapon);
    }

    /// <summary>
    /// Applies a purchase to the running game. Base branches reload or repair TheBase, and a few
    /// weapon types re-check their controllers. Every purchase then refreshes weapons, records the
    /// upgrade, raises the relic event and refreshes buffs.
    /// </summary>
    public void UpgradeEvent()
    {
        switch (UpgradePanel.instance.currentUpgradeBranchDataSO.thisWeaponType)
        {
            case WeaponType.Base:
                if (currentUpgradeBranch.typeString == "lifeMax")
                {
                    TheBase.instance.LoadData();
                }
                if (currentUpgradeBranch.typeString == "restore")
                {
                    TheBase.instance.LoadData();
                }
                // Repair acts at once; repairTime feeds the +2 gold per repair added in
                // ShowContainer.
                if (currentUpgradeBranch.typeString == "repair")
                {
                    TheBase.instance.Repair();
                    TempDataManager.instance.repairTime += 1;
                }
                break;
            case WeaponType.Mining:
                RobotManager.instance.CheckRobots();
                break;
            case WeaponType.GoldRush:
                GoldRushController.instance.LoadData();
                break;
            case WeaponType.MissileDrone:
                MissileDroneMiningController.instance.CheckDrones();
                break;
            case WeaponType.Gun:
                break;
            case WeaponType.Sniper:
                break;
            case WeaponType.ShotGun:
                break;
            case WeaponType.AntiAirCannon:
                break;
            case WeaponType.PlasmaGun:
                break;
            case WeaponType.Laser:
                break;
            case WeaponType.Missile:
                break;
            case WeaponType.Bomb:
                break;
            case WeaponType.Landmine:
                break;
            case WeaponType.ShrapnelBomb:
                break;
            case WeaponType.Nuke:
                break;
        }

        WeaponManager.instance.CheckWeapons();
        TempDataManager.instance.GotNewUpgrade(upgradeNameString);

        WeaponManager.instance.WeaponUpgrade(UpgradePanel.instance.currentUpgradeBranchDataSO.thisWeaponType);
        // The captured context is passed by ref, so relic handlers read and can modify the same
        // struct.
        var purchaseContext = Outpost4.Relics.RelicContext.Capture();
        purchaseContext.upgradeName = upgradeNameString; purchaseContext.upgradedBranch = UpgradePanel.instance.currentUpgradeBranchDataSO;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.AfterWeaponPropertyPurchased, ref purchaseContext);
        BuffsPanel.instance.CheckBuffs();

        GameManager.instance.UpgradeEvent();
        AudioManager.instance.PlayClip("upgrade");
    }

    public void CheckCanBuyColor()
    {
        // The manager and base checks let this run safely before those singletons exist, because
        // Update calls it every 0.1 s.
        bool available = MoneyManager.instance && MoneyManager.instance.CanAffordUpgrade(price) && currentLevel < levelMax && !(upgradeNameString == "baseRepair" && TheBase.instance && TheBase.instance.lifePercent() >= 1);
        UpgradeStateFrame.For(transform, false).SetState(available);
        if (priceText)
        {
            // When the price sits inside its own holder, that holder gets a frame too, in the same
            // state as the card.
            if (priceText.transform.parent != transform) UpgradeStateFrame.For(priceText.transform.parent, false).SetState(available);
            priceText.color = available ? ReportUITheme.Accent : ReportUITheme.Muted;
            priceText.fontStyle = available ? FontStyle.Bold : FontStyle.Normal;
        }
    }

    private void CheckMedalGet()
    {
        // Compares against the branch's own value count, not levelMax, so the medal can trigger
        // before the extra levels from additionalMaxLevel are bought. TempDataManager decides
        // whether it fires.
        if (currentLevel >= currentUpgradeBranch.valueList.Count && TempDataManager.instance.UpgradeContainerReachedMaxLevel(upgradeNameString))
        {
            GetGoldEffect newGetGoldEffect = GetGoldEffect.NewGetGoldEffect(Camera.main.ScreenToWorldPoint(transform.position), 1);
            newGetGoldEffect.thisOreType = OreDataSO.OreType.Medal;
            newGetGoldEffect.remind = true;
            AudioManager.instance.PlayClip("medal");
        }
    }
}

/// <summary>
/// Upgrade Page Mark - Changes when switching between upgrade categories
/// </summary>
public class UpgradePageMark : ContainerBase
{
    public UpgradeBranchDataSO currentUpgradeBranchDataSO;
    public Text nameText;
    public Image upgradePageIconImage;
    /// <summary>
    /// The running scale tween, kept so a new selection can stop the old one.
    /// </summary>
    private Tween selectionMotion;

    //=======================================================

    public void SetSelected(bool selected)
    {
        // Killing without completing stops the previous tween where it is, so quick tab switches
        // do not fight over the scale.
        selectionMotion?.Kill(false);
        // Selected marks grow taller (1.04 by 1.16) and unselected ones shrink to 0.96.
        // SetUpdate(true) lets the tween run while timeScale is 0, and SetLink ends it with the
        // GameObject.
        selectionMotion = transform.DOScale(selected ? new Vector3(1.04f, 1.16f, 1f) : new Vector3(0.96f, 0.96f, 1f), .22f).SetEase(Ease.OutCubic).SetUpdate(true).SetLink(gameObject);
        UpgradeStateFrame.For(transform, true).SetState(selected);
        if (nameText) { nameText.fontStyle = selected ? FontStyle.Bold : FontStyle.Normal; nameText.color = selected ? ReportUITheme.Accent : ReportUITheme.Muted; }
    }

    public void SetUpgradeBrancgDataSO(UpgradeBranchDataSO _upgradeBranchDataSO)
    {
        currentUpgradeBranchDataSO = _upgradeBranchDataSO;
        ShowContainer();
    }

    public void ShowContainer()
    {
        nameText.text = currentUpgradeBranchDataSO.GetDesc();
        upgradePageIconImage.sprite = currentUpgradeBranchDataSO.GetUpgradeBranchIcon();
        GameEngine.FixImageWithSize(upgradePageIconImage, 85);
        // Removes any leftover rarity background object left by earlier styling.
        ApplyRarityBackground();
        ApplyWeaponTagDetails();
        UpgradeDamageReadout.Bind(this);
    }

    private void ApplyWeaponTagDetails()
    {
        WeaponDataSO weapon = currentUpgradeBranchDataSO.currentWeaponDataSO;
        // Only weapon branch sets with a weapon asset get the strip and badge.
        if (!weapon || currentUpgradeBranchDataSO.thisUpgradeBranchType != UpgradeBranchType.Weapon) return;
        // Rarity colours are indexed by weaponLevel clamped into range, so level 7 uses the last
        // colour and a negative level uses the first.
        Color[] rarity = { new Color(.25f,.65f,.68f), new Color(.12f,.6f,.95f), new Color(.68f,.35f,.9f), new Color(1f,.74f,.22f), new Color(.95f,.36f,.22f) };
        var strip = TagImage("Weapon tag rarity strip");
        // The strip stretches along the bottom edge, inset 8 units on each side (sizeDelta -16), 3
        // units tall and raised 2.
        var stripRect = strip.rectTransform; stripRect.anchorMin=Vector2.zero; stripRect.anchorMax=new Vector2(1,0); stripRect.pivot=new Vector2(.5f,0); stripRect.anchoredPosition=new Vector2(0,2); stripRect.sizeDelta=new Vector2(-16,3); strip.color=rarity[Mathf.Clamp(weapon.weaponLevel,0,rarity.Length-1)];
        var badge = TagImage("Weapon tag type badge");
        // A 22 by 22 badge pinned to the bottom-right corner, 8 units in and 9 up.
        var badgeRect = badge.rectTransform; badgeRect.anchorMax=badgeRect.anchorMin=new Vector2(1,0); badgeRect.pivot=new Vector2(1,0); badgeRect.anchoredPosition=new Vector2(-8,9); badgeRect.sizeDelta=new Vector2(22,22);
        // The colour is set to white before WeaponTypeGlyph.Apply, whose grayscale test then picks
        // the accent colour for the glyph.
        badge.sprite=SpriteManager.instance.GetWeaponTypeSprite(weapon.thisBulletType); badge.preserveAspect=true; badge.color=Color.white; badge.gameObject.SetActive(true);
        WeaponTypeGlyph.Apply(badge, weapon.thisBulletType);
    }

    private Image TagImage(string objectName)
    {
        // Find-or-create by child name, so repeated ShowContainer calls reuse one strip and one
        // badge.
        Transform existing=transform.Find(objectName); if(existing) return existing.GetComponent<Image>();
        var holder=new GameObject(objectName,typeof(RectTransform),typeof(Image),typeof(LayoutElement)); holder.transform.SetParent(transform,false);
        // ignoreLayout keeps the parent's layout group from positioning it; raycastTarget false
        // lets clicks fall through to the mark.
        holder.GetComponent<LayoutElement>().ignoreLayout=true; var image=holder.GetComponent<Image>(); image.raycastTarget=false; return image;
    }

    private void ApplyRarityBackground()
    {
        if (!upgradePageIconImage) return;
        Transform old = upgradePageIconImage.transform.parent.Find("Report theme weapon rarity");
        // Deactivating first hides it at once, because Destroy only takes effect at the end of the
        // frame.
        if (old) { old.gameObject.SetActive(false); Destroy(old.gameObject); }
    }

    private void OnDisable() { selectionMotion?.Kill(false); }
    public override void OnClickDown()
    {
        base.OnClickDown();

        // The panel ignores a click on the mark that is already selected.
        UpgradePanel.instance.SetUpgradeBranch(currentUpgradeBranchDataSO);
    }
}

/// <summary>
/// Background and border drawn behind an upgrade card or tab, highlighted when active
/// </summary>
public class UpgradeStateFrame : MaskableGraphic
{
    private const string FrameName = "Report theme upgrade state";
    private bool highlighted;
    private bool tab;

    /// <summary>
    /// Find-or-create by name under the parent, so callers can ask for a frame on every refresh
    /// without adding copies. The tab flag is only applied when the frame is first created.
    /// </summary>
    public static UpgradeStateFrame For(Transform parent, bool tab)
    {
        Transform existing = parent.Find(FrameName);
        if (existing) return existing.GetComponent<UpgradeStateFrame>();

        var holder = new GameObject(FrameName, typeof(RectTransform), typeof(CanvasRenderer), typeof(LayoutElement), typeof(UpgradeStateFrame));
        var rect = (RectTransform)holder.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        // First sibling makes it draw behind the parent's other children. It stretches to the
        // parent's full rectangle.
        rect.SetAsFirstSibling();
        holder.GetComponent<LayoutElement>().ignoreLayout = true;

        var frame = holder.GetComponent<UpgradeStateFrame>();
        frame.tab = tab;
        frame.raycastTarget = false;
        frame.SetVerticesDirty();
        return frame;
    }

    public void SetState(bool value)
    {
        // Skipping unchanged states avoids rebuilding the mesh on each of the card's 0.1 s checks.
        if (highlighted == value) return;
        highlighted = value;
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear();
        Rect area = rectTransform.rect;

        Color fill;
        // Tabs and cards use different fills; highlighting brightens both.
        if (tab) fill = highlighted ? new Color(0.055f, 0.3f, 0.36f, 1f) : new Color(0.1f, 0.23f, 0.29f, 1f);
        else fill = highlighted ? new Color(0.1f, 0.34f, 0.4f, 1f) : new Color(0.12f, 0.19f, 0.25f, 1f);
        Quad(mesh, area, fill);

        Color border = highlighted ? ReportUITheme.Accent : new Color(0.2f, 0.3f, 0.36f, 1f);
        // Borders are 3 units when highlighted and 1 otherwise. Four strips along the edges form
        // the outline.
        float thickness = highlighted ? 3 : 1;
        Quad(mesh, new Rect(area.xMin, area.yMin, area.width, thickness), border);
        Quad(mesh, new Rect(area.xMin, area.yMax - thickness, area.width, thickness), border);
        Quad(mesh, new Rect(area.xMin, area.yMin, thickness, area.height), border);
        Quad(mesh, new Rect(area.xMax - thickness, area.yMin, thickness, area.height), border);

        // The extra accent bar is drawn only when highlighted: a 4-unit underline inset 8 on tabs,
        // or a 3-unit bar 5 in from the left edge on cards, stopping 10 short of each end.
        if (!highlighted) return;
        if (tab) Quad(mesh, new Rect(area.xMin + 8, area.yMin + 5, area.width - 16, 4), border);
        else Quad(mesh, new Rect(area.xMin + 5, area.yMin + 10, 3, area.height - 20), border);
    }

    private static void Quad(VertexHelper mesh, Rect r, Color c)
    {
        // Indices are offset from the current vertex count so each quad's two triangles (0-1-2 and
        // 0-2-3) refer to its own four corners.
        int start = mesh.currentVertCount;
        mesh.AddVert(new Vector2(r.xMin, r.yMin), c, Vector4.zero);
        mesh.AddVert(new Vector2(r.xMin, r.yMax), c, Vector4.zero);
        mesh.AddVert(new Vector2(r.xMax, r.yMax), c, Vector4.zero);
        mesh.AddVert(new Vector2(r.xMax, r.yMin), c, Vector4.zero);
        mesh.AddTriangle(start, start + 1, start + 2);
        mesh.AddTriangle(start, start + 2, start + 3);
    }
}

/// <summary>
/// Line-drawn icon for a weapon's bullet type, replacing the badge sprite
/// </summary>
public class WeaponTypeGlyph : MaskableGraphic
{
    private const string GlyphName = "Weapon type glyph";
    /// <summary>
    /// Bullet type chosen by Apply; OnPopulateMesh picks the shape from it.
    /// </summary>
    private Bullet.BulletType kind;

    /// <summary>
    /// Finds or creates one glyph child under the image, stretches it over the image and hides the
    /// image. The image component is disabled but the child object stays active, so only the glyph
    /// shows.
    /// </summary>
    public static void Apply(Image image, Bullet.BulletType kind)
    {
        if (!image) return;

        Transform glyphTransform = image.transform.Find(GlyphName);
        if (!glyphTransform)
        {
            // The glyph takes the image's layer so it renders with the same cameras and canvases.
            glyphTransform = new GameObject(GlyphName, typeof(RectTransform), typeof(WeaponTypeGlyph)) { layer = image.gameObject.layer }.transform;
            glyphTransform.SetParent(image.transform, false);
        }

        var rect = (RectTransform)glyphTransform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        var glyph = glyphTransform.GetComponent<WeaponTypeGlyph>();
        glyph.kind = kind;
        // Near-black source images get a dark glyph, and any other colour gets the accent colour.
        glyph.color = image.color.grayscale < 0.1f ? new Color(0.18f, 0.27f, 0.3f) : ReportUITheme.Accent;
        glyph.raycastTarget = false;
        image.enabled = false;
        glyph.SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear();
        switch (kind)
        {
            case Bullet.BulletType.Bullet:
                Line(mesh, new Vector2(-0.25f, -0.7f), new Vector2(-0.25f, 0.35f));
                Line(mesh, new Vector2(0.25f, -0.7f), new Vector2(0.25f, 0.35f));
                Line(mesh, new Vector2(-0.25f, 0.35f), new Vector2(0f, 0.72f));
                Line(mesh, new Vector2(0f, 0.72f), new Vector2(0.25f, 0.35f));
                Line(mesh, new Vector2(-0.25f, -0.7f), new Vector2(0.25f, -0.7f));
                Line(mesh, new Vector2(-0.25f, -0.4f), new Vector2(0.25f, -0.4f));
                break;
            case Bullet.BulletType.Energy:
                Line(mesh, new Vector2(0.25f, 0.8f), new Vector2(-0.4f, -0.05f));
                Line(mesh, new Vector2(-0.4f, -0.05f), new Vector2(0.4f, 0.05f));
                Line(mesh, new Vector2(0.4f, 0.05f), new Vector2(-0.25f, -0.8f));
                break;
            case Bullet.BulletType.Mechanical:
                // Mechanical: an outer ring, a hub and eight teeth 45° apart, each reaching from
                // 0.43 to 0.72.
                Ring(mesh, Vector2.zero, 0.46f, 12);
                Ring(mesh, Vector2.zero, 0.15f, 10);
                for (int tooth = 0; tooth < 8; tooth++)
                {
                    float angle = tooth * Mathf.PI / 4f;
                    Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                    Line(mesh, direction * 0.43f, direction * 0.72f);
                }
                break;
            case Bullet.BulletType.BioChamical:
                Ring(mesh, Vector2.zero, 0.17f, 10);
                for (int lobe = 0; lobe < 3; lobe++)
                {
                    // Lobes sit at 90°, 210° and 330°, each joined to the centre ring by a short
                    // spoke.
                    float angle = lobe * Mathf.PI * 2f / 3f + Mathf.PI / 2f;
                    Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                    Line(mesh, direction * 0.15f, direction * 0.38f);
                    Ring(mesh, direction * 0.5f, 0.22f, 12);
                }
                break;
            default:
                Ring(mesh, Vector2.zero, 0.2f, 8);
                for (int ray = 0; ray < 8; ray++)
                {
                    float angle = ray * Mathf.PI / 4f;
                    Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                    // Even rays reach 0.78 and odd rays 0.6, so long and short rays alternate.
                    Line(mesh, direction * 0.35f, direction * (ray % 2 == 0 ? 0.78f : 0.6f));
                }
                break;
        }
    }

    /// <summary>
    /// Approximates a circle with the given number of straight segments; for example, 12 steps
    /// gives a 12-sided outline.
    /// </summary>
    private void Ring(VertexHelper mesh, Vector2 center, float radius, int steps)
    {
        for (int i = 0; i < steps; i++)
        {
            float from = i * Mathf.PI * 2f / steps;
            float to = (i + 1) * Mathf.PI * 2f / steps;
            Line(mesh, center + new Vector2(Mathf.Cos(from), Mathf.Sin(from)) * radius, center + new Vector2(Mathf.Cos(to), Mathf.Sin(to)) * radius);
        }
    }

    private void Line(VertexHelper mesh, Vector2 from, Vector2 to)
    {
        // Shape points are given in units of about -1 to 1 and scaled by 0.46 of the shorter side.
        // On a 22 by 22 badge, 0.72 lands about 7.3 units from the centre.
        Rect area = rectTransform.rect;
        float size = Mathf.Min(area.width, area.height);
        from = area.center + from * size * 0.46f;
        to = area.center + to * size * 0.46f;

        Vector2 delta = to - from;
        // Half-width along the segment's normal. Width is 5.5 % of the size but at least 1.2, so a
        // 22-unit badge draws lines about 1.21 wide.
        Vector2 offset = new Vector2(-delta.y, delta.x).normalized * Mathf.Max(1.2f, size * 0.055f) * 0.5f;

        int start = mesh.currentVertCount;
        mesh.AddVert(from - offset, color, Vector4.zero);
        mesh.AddVert(from + offset, color, Vector4.zero);
        mesh.AddVert(to + offset, color, Vector4.zero);
        mesh.AddVert(to - offset, color, Vector4.zero);
        mesh.AddTriangle(start, start + 1, start + 2);
        mesh.AddTriangle(start, start + 2, start + 3);
    }
}

public class UpgradePanel : MonoBehaviour
{
    /// <summary>
    /// The most recently woken panel; cards and marks call back through it.
    /// </summary>
    public static UpgradePanel instance;

    [Range(0.7f, 1f)]
    public float compactScale = 1f;
    Tween detailMotion;
    /// <summary>
    /// +1 or -1 depending on whether the new page's mark lies right or left of the old one; passed
    /// to the card entry animation.
    /// </summary>
    int pageDirection = 1;

    //标记
    public UpgradePageMark pageMarkPrefab;
    public List<UpgradePageMark> markList;
    public float markDistance = 200;

    //分支容器
    public UpgradeDataContainer containerPrefab;
    public List<UpgradeDataContainer> containerList;
    public float containerDistance = 150;

    public UpgradeBranchDataSO currentUpgradeBranchDataSO;

    public Image containersBgImage;

    //显示和隐藏详细按钮
    //是否隐藏
    public bool hideUpgradeDetail;
    public Button showOrHideDetailButton;

    UpgradePanel previousInstance;

    private void Awake()
    {
        // The last panel to wake is reachable through instance; closing it hands back the one before.
        previousInstance = instance;
        instance = this;
        RefreshShowOrHideUpgradeDetailButton();
    }

    public void Start()
    {
        // Adds the motion component if the prefab lacks one and hands it the compact scale.
        UpgradePanelMotion motion = GetComponent<UpgradePanelMotion>();
        if (!motion) motion = gameObject.AddComponent<UpgradePanelMotion>();
        motion.Configure(compactScale);
        RefreshPanel();
    }

    void OnEnable()
    {
        // A language change rebuilds the whole panel so every text is fetched again in the new
        // language.
        LocalizationManager.Instance.OnLanguageChanged += RefreshPanel;
    }

    public void OnDisable()
    {
        LocalizationManager.Instance.OnLanguageChanged -= RefreshPanel;
    }


    //的的刷新，包括生产容器，显示标记
    public void RefreshPanel()
    {

        //不显示标记
        pageMarkPrefab.gameObject.SetActive(false);

        //不显示容器
        containerPrefab.gameObject.SetActive(false);

        //生成标记
        SpawnPageMarks();


        //显示大页面(第一个)(显示容器)
        if (TempDataManager.instance.currentUpgradeBranchDataSO)
        {
            //切换回上次的
            currentUpgradeBranchDataSO = TempDataManager.instance.currentUpgradeBranchDataSO;
        }
        else if (UpgradeManager.instance.currentGotBranchDataSOsList.Count > 0)
        {
            // Without a remembered page, the first unlocked set is shown. If neither exists, the
            // field keeps its previous value and ShowBranch stops early when that is null.
            currentUpgradeBranchDataSO = UpgradeManager.instance.currentGotBranchDataSOsList[0];
        }

        // Cards are built before marks are styled, so ShowPageMarks can compare against the chosen
        // set.
        ShowBranch();

        ShowPageMarks();

        // The detail button is reset again 0.25 s later so the layout has settled first; Invoke
        // counts scaled time, so while the game is paused (timeScale 0) the call waits until play
        // resumes.
        Invoke(nameof(FixShowOrHideDetailButtonPos), 0.25f);
    }

    void FixShowOrHideDetailButtonPos()
    {
        RefreshShowOrHideUpgradeDetailButton();
    }

    //生产标记
    void SpawnPageMarks()
    {
        //先显示,再设置大小
        //获取HorizontalLayoutGroup给下面的组件设置大小

        //首先砍掉之前的走人
        foreach(var mark in markList)
        {
            if (mark)
            {
                // Deactivating first removes the old marks from the layout this frame, because
                // Destroy is deferred until the end of the frame.
                mark.gameObject.SetActive(false);
                Destroy(mark.gameObject);
            }
        }
        //申请新空间
        markList = new List<UpgradePageMark>();
        //生产标记
        foreach (var upgradeBranch in UpgradeManager.instance.currentGotBranchDataSOsList)
        {
            // Clones share the prefab's parent, so the row's layout group arranges them.
            UpgradePageMark mark = Instantiate(pageMarkPrefab, pageMarkPrefab.transform.parent);
            mark.SetUpgradeBrancgDataSO(upgradeBranch);
            mark.gameObject.SetActive(true);
            markList.Add(mark);
        }
        var parentLayout = pageMarkPrefab.transform.parent.GetComponent<HorizontalLayoutGroup>();
        if (parentLayout)
        {
            parentLayout.spacing = 14;
        }

        // Each mark is at most 200 wide and the row fits 1500 with 14 spacing; e.g. 10 marks give
        // (1500 - 126) / 10 = 137 in integer division. Max(1, ...) avoids dividing by zero when no
        // branch is unlocked.
        float markWidth = Mathf.Min(200, (1500 - 14 * Mathf.Max(0, markList.Count - 1)) / Mathf.Max(1, markList.Count));
        Vector2 markSize = new Vector2(markWidth, 100);
        foreach (var mark in markList)
        {
            mark.GetComponent<RectTransform>().sizeDelta = markSize;
        }


    }

    //调整位置
    void SortPageMarks()
    {
        // Centres the marks around the current position; for example, 3 marks with distance 200
        // are shifted by -200, 0 and 200.
        float beginPosOff = -(markList.Count - 1) * 0.5f * markDistance;
        for (int i = 0; i < markList.Count; i++)
        {
            markList[i].transform.localPosition += new Vector3(beginPosOff + i * markDistance, 0, 0);
        }
    }

    //显示分支
    public void ShowBranch()
    {
        //把老家伙砍了
        foreach(var upgradeContainer in containerList)
        {
            if (upgradeContainer)
            {
                upgradeContainer.gameObject.SetActive(false);
                Destroy(upgradeContainer.gameObject);
            }
        }

        //申请新空间
        containerList = new List<UpgradeDataContainer>();

        // With no selected set the card list stays empty.
        if(currentUpgradeBranchDataSO == null)
        {
            return;
        }

        //生产容器
        foreach (UpgradeBranch upgradeBranch in currentUpgradeBranchDataSO.upgradeBranches)
        {
            // Hidden branches get no card.
            if (!upgradeBranch.hide)
            {
                UpgradeDataContainer container = Instantiate(containerPrefab, containerPrefab.transform.parent);
                container.gameObject.SetActive(true);
                container.SetBranch(upgradeBranch);
                containerList.Add(container);
            }
        }

        //排列容器(排列是父容器干的事)
        SortContainers();

        // 强制布局刷新
        Canvas.ForceUpdateCanvases();

        // Runs after ForceUpdateCanvases, so the card rect widths it reads come from the finished
        // layout.
        FitContainersBg();

        for (int index = 0; index < containerList.Count; index++)
        {
            // The index staggers each card's entry, and pageDirection sets the side it enters
            // from.
            UpgradeCardFeedback.For(containerList[index]).Enter(index, pageDirection);
        }
    }

    void FitContainersBg()
    {
        if (!containersBgImage) return;

        RectTransform bgRect = containersBgImage.rectTransform;
        int cardCount = containerList.Count;
        containersBgImage.enabled = cardCount > 0;
        if (cardCount == 0) return;

        float cardWidth = 0f;
        foreach (var container in containerList) if (container) cardWidth = Mathf.Max(cardWidth, ((RectTransform)container.transform).rect.width);
        // Before the first layout pass the cards may report zero width, so the prefab's width is
        // used instead.
        if (cardWidth <= 0f) cardWidth = ((RectTransform)containerPrefab.transform).rect.width;

        var parentLayout = containerPrefab.transform.parent.GetComponent<HorizontalLayoutGroup>();
        float spacing = parentLayout ? parentLayout.spacing : 0f;

        const float padding = 32f;
        const float maxHeight = 350f;
        // Worked example: 3 cards 200 wide with spacing 10 give 600 + 20 + 32 = 652 wide. The
        // height is fixed at 350.
        bgRect.sizeDelta = new Vector2(cardCount * cardWidth + (cardCount - 1) * spacing + padding, maxHeight);
    }

    //调整分支位置
    void SortContainers()
    {
        //竖着摆:
        for (int i = 0; i < containerList.Count; i++)
        {
            // Each card moves down by its index times containerDistance in world units; for
            // example, the third card moves 300 lower.
            containerList[i].transform.position += new Vector3(0, i, 0) * -containerDistance;
        }
    }

    public void SetUpgradeBranch(UpgradeBranchDataSO upgradeBranchDataSO)
    {
        // Reselecting the current set does nothing, so its cards are not rebuilt.
        if (currentUpgradeBranchDataSO == upgradeBranchDataSO)
        {
            return;
        }

        int currentMarkIndex = markList.FindIndex(mark => mark.currentUpgradeBranchDataSO == currentUpgradeBranchDataSO);
        int targetMarkIndex = markList.FindIndex(mark => mark.currentUpgradeBranchDataSO == upgradeBranchDataSO);
        // FindIndex returns -1 for a missing mark, so an unknown current page always counts as
        // moving right.
        pageDirection = targetMarkIndex >= currentMarkIndex ? 1 : -1;

        currentUpgradeBranchDataSO = upgradeBranchDataSO;
        ShowBranch();
        // Remembered so RefreshPanel reopens this page next time.
        TempDataManager.instance.currentUpgradeBranchDataSO = upgradeBranchDataSO;

        ShowPageMarks();
    }

    public void CloseButtonClick()
    {
        Destroy(gameObject);
        // Destroy is deferred, so the previous panel is restored right away, and only if this
        // panel is still the current one.
        if (instance == this) instance = previousInstance;
        GameManager.instance.GameUnPause();
    }

    //购买升级
    public void BuyUpgrade()
    {
        //为了刷新1.
        //直接让每个容器刷新即可
        foreach(var container in containerList)
        {
            // ShowContainer recomputes each card's level, price and coupon state.
            container.ShowContainer();
        }
    }

    public void RefreshContainers()
    {
        foreach (var container in containerList)
        {
            container.ShowContainer();
        }
    }

    //显示标记：just文字放大
    public void ShowPageMarks()
    {
        foreach (var mark in markList)
        {
            var markImage = mark.GetComponent<Image>();
            // Stops tweens on the mark's Image; SetSelected stops its own scale tween.
            if (markImage) markImage.DOKill();
            mark.SetSelected(mark.currentUpgradeBranchDataSO == currentUpgradeBranchDataSO);
        }

    }

    public void ShowOrHideUpgradeDetailButtonClick()
    {
        RefreshShowOrHideUpgradeDetailButton();
    }

    void RefreshShowOrHideUpgradeDetailButton()
    {
        // Whatever state it starts in, the panel ends up with details shown, any detail tween
        // killed, its local y reset to 0 and the toggle button hidden.
        hideUpgradeDetail = false;
        detailMotion?.Kill();
        var position = transform.localPosition;
        position.y = 0;
        transform.localPosition = position;
        if (showOrHideDetailButton) showOrHideDetailButton.gameObject.SetActive(false);
    }

}
