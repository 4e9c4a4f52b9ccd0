/*
 * Displays one lab research node and handles buying it. ShowContainer reads the saved level for
 * labUpgradeDataSO and fetches the ore price for that level. It then fills the texts and icon,
 * sets visibility from the root node's level, and colours the node, outline, price label and
 * reminder effect by affordability and completion. A left click goes from OnPointerClick to
 * TryBuy, which refreshes state, spends ore and calls UpgradeEvent to save the new level and apply
 * type-specific unlocks. labUpgradeDataSO must be set before ShowContainer does anything useful,
 * since almost every member reads it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LabUpgradeContainer : ContainerBase, IPointerClickHandler, IBeginDragHandler, IDragHandler {
	public LabUpgradaDataSO labUpgradeDataSO;

	public Text titleText;
	public Text descText;
	public Image containerImage;
	public Image iconImage;

	/// <summary>
	/// Saved research level, reloaded from the game file on every ShowContainer; endless-research
	/// nodes for planets already in the unlocked list are raised to at least 1.
	/// </summary>
	public int level = 0;
	public Image levelPointPrefab;
	public List<Image> levelPointList;
	/// <summary>
	/// Spacing between level bars; SortLevelPoints overwrites it with the bar width plus 5 before
	/// using it.
	/// </summary>
	public float levelPointDistance = 20f;

	public LabUpgradeContainer lastContainer;

	/// <summary>
	/// When true the node sits at zero scale and ignores clicks, hover and purchases; ShowContainer
	/// compares the old value to decide whether to play the pop-in animation.
	/// </summary>
	public bool hide;

	public GameObject priceContainer;

	/// <summary>
	/// Prerequisite node: while its level is 0 this node stays hidden, unless the debug flag or the
	/// platform-block rule overrides it.
	/// </summary>
	public LabUpgradeContainer rootContainer;

	public Image rootLine;

	/// <summary>
	/// Set when level reaches GetMaxLevel, but never while PlatformBlocked is true.
	/// </summary>
	public bool sellOut;

	public List<OreWithCount> oreWithCountPriceList = new List<OreWithCount>();

	/// <summary>
	/// True only if every ore in the current price is held in at least the required count; forced
	/// false while the platform is blocked.
	/// </summary>
	public bool moneyEnough;

	public LabUpgradeContainerOutline containerOutline;

	public LabUpgradeContainerPriceContainer priceContainerRemind;

	public ImportantRemindEffect currentImportantRemindEffect;

	/// <summary>
	/// True for base-retrofit unlock nodes while the retrofit channel is disabled; such nodes are
	/// greyed out and TryBuy refuses them.
	/// </summary>
	public bool PlatformBlocked => labUpgradeDataSO
		&& labUpgradeDataSO.thisUpgradeDataType == LabUpgradaDataSO.UpgradeDataType.unlockBaseRetrofit
		&& !BaseRetrofit.ChannelEnabled;

	/// <summary>
	/// Label for a blocked node, looked up by key with a Chinese and an English fallback passed
	/// alongside.
	/// </summary>
	public string PlatformLockText => BaseRetrofitCatalog.Text(
		"retrofit_version_unavailable",
		"当前版本不可用",
		"UNAVAILABLE IN THIS VERSION");
	/// <summary>
	/// True when the node unlocks a level whose data is flagged endless; these nodes get the
	/// enlarged round layout and an extra title text.
	/// </summary>
	public bool IsEndlessResearch => labUpgradeDataSO
		&& labUpgradeDataSO.thisTreeDataType == LabUpgradaDataSO.TreeDataType.LevelData
		&& labUpgradeDataSO.levelDataSO
		&& labUpgradeDataSO.levelDataSO.endlessLevel;

	/// <summary>
	/// Colour of the first ore in the price, or a fixed blue-teal when the list is null, empty, or
	/// its first ore asset is unset.
	/// </summary>
	public Color PriceColor => oreWithCountPriceList != null && oreWithCountPriceList.Count > 0 && oreWithCountPriceList[0].oreDataSO
		? oreWithCountPriceList[0].oreDataSO.oreColor
		: new Color(0.35f, 0.7f, 0.8f);

	public void SetLabUpgradeDataSO(LabUpgradaDataSO _labUpgradeDataSO) {
		labUpgradeDataSO = _labUpgradeDataSO;
		ShowContainer();
	}

	public void ShowContainer() {
		if (!labUpgradeDataSO) {
			return;
		}
		level = GameFileManager.instance.GetUpgradeTreeLevel(labUpgradeDataSO.name);
		if (IsEndlessResearch
			&& GameFileManager.instance.currentGameFile.unlockedLevelList.Contains(labUpgradeDataSO.levelDataSO.name)) {
			// Already-saved unlocked planets keep their special research container.
			level = Mathf.Max(level, 1);
		}
		GetPrice();
		titleText.text = labUpgradeDataSO.upgradeNameCH;
		descText.text = labUpgradeDataSO.upgradeDesc;
		// Shows the current and next-level values; in percent mode 0.5 and 0.75 are printed as
		// 50%->75%.
		if (labUpgradeDataSO.percentMode) {
			descText.text += "\n " + (labUpgradeDataSO.GetValueWithLevel(level) * 100f).ToString()
				+ "%->" + (labUpgradeDataSO.GetValueWithLevel(level + 1) * 100f).ToString() + "%";
		} else {
			descText.text += "\n " + labUpgradeDataSO.GetValueWithLevel(level).ToString()
				+ "->" + labUpgradeDataSO.GetValueWithLevel(level + 1).ToString();
		}
		CheckSize();
		ShowIcon();
		ShowLevelPoints();
		// Visibility before recomputation, used below to pop the node in only on a hidden-to-shown
		// change.
		bool alreadyHide = hide;
		if (rootContainer == null) {
			hide = false;
		}
		if (rootContainer) {
			if (rootContainer.level == 0) {
				hide = true;
			} else {
				hide = false;
			}
		}
		if (DebugManager.instance.showAllLabUpgradeContainer) {
			hide = false;
		}
		// Blocked retrofit nodes skip the root rule: they are shown only once the research asset
		// loaded from the base titanium path has a nonzero saved level.
		if (PlatformBlocked) {
			hide = LabUpgradeAvailability.SavedLevel(Resources.Load<LabUpgradaDataSO>(
				"LabUpgradeDataSOs/base/03 titanium")) == 0;
		}
		if (hide) {
			if (PlatformBlocked) {
				// Kills running tweens so a pop-in or shake already in progress cannot scale the
				// node back up after it is zeroed.
				transform.DOKill(false);
			}
			transform.localScale = Vector3.one * 0;
		} else {
			transform.localScale = Vector3.one * 1;
		}
		if (alreadyHide && !hide) {
			ContainerJumpOut();
		}
		sellOut = !PlatformBlocked && level >= GetMaxLevel();
		LabUpgradeFeedback.Refresh(this);
		moneyEnough = true;
		// One ore short makes the whole price unaffordable; an empty price list leaves moneyEnough
		// true.
		foreach (OreWithCount item in oreWithCountPriceList) {
			int oreCount = MoneyManager.instance.GetOreCount(item.oreDataSO);
			if (item.oreCount > oreCount) {
				moneyEnough = false;
			}
		}
		if (PlatformBlocked) {
			moneyEnough = false;
		}
		// Colour priority: blocked grey first, then the ore colour when complete, then white if
		// affordable, else red.
		containerImage = this.GetComponent<Image>();
		if (PlatformBlocked) {
			containerImage.color = new Color(0.35f, 0.38f, 0.42f, 1f);
		} else if (sellOut) {
			containerImage.color = PriceColor;
		} else if (moneyEnough) {
			containerImage.color = Color.white;
		} else {
			containerImage.color = Color.red;
		}
		// The link to the root node shows the ore colour while another level is affordable and
		// black otherwise.
		if (rootLine) {
			if (moneyEnough && level < GetMaxLevel()) {
				rootLine.color = Color.green;
				rootLine.color = PriceColor;
			} else {
				rootLine.color = Color.black;
			}
		}

		// Outline and price label are created only once the node is visible, then reused; each is
		// parented to this node at unit scale.
		if (!hide) {
			if (containerOutline == null) {
				containerOutline = LabUpgradeContainerOutline.NewLabUpgradeContainerOutLine();
				containerOutline.transform.parent = transform;
				containerOutline.transform.localPosition = Vector3.zero;
				containerOutline.transform.localScale = Vector3.one;
				containerOutline.labUpgradeContainer = this;
				if (labUpgradeDataSO.importantRemind) {
					containerOutline.SetSprite(SpriteManager.instance.circleOutLineSprite);
				}
			}
			Color menuOreColor = PriceColor;
			// Unaffordable nodes darken the outline halfway toward black.
			if (!moneyEnough) {
				menuOreColor = Color.Lerp(menuOreColor, Color.black, 0.5f);
			}
			containerOutline.SetColor(menuOreColor);
			if (priceContainerRemind == null) {
				priceContainerRemind = LabUpgradeContainerPriceContainer.NewLabUpgradeContainerPriceContainer();
				priceContainerRemind.transform.parent = transform;
				priceContainerRemind.transform.localPosition = Vector3.zero;
				priceContainerRemind.transform.localPosition = new Vector3(-35, -80f, 0f);
				priceContainerRemind.transform.localScale = Vector3.one;
			}
			// The label shows only the first ore's count, and is hidden when there is no price or
			// the node is complete.
			if (oreWithCountPriceList.Count > 0) {
				priceContainerRemind.ShowText(oreWithCountPriceList[0].oreCount.ToString(), PriceColor);
			} else {
				priceContainerRemind.HideText();
			}
			if (sellOut) {
				priceContainerRemind.HideText();
			}
		}

		// The reminder effect is created on first need and destroyed once the node is complete or
		// unaffordable, so it is rebuilt if the node becomes affordable again.
		if (labUpgradeDataSO.importantRemind && !sellOut && moneyEnough) {
			if (currentImportantRemindEffect == null) {
				currentImportantRemindEffect = ImportantRemindEffect.NewImportRemindEffect();
				currentImportantRemindEffect.transform.parent = transform;
				currentImportantRemindEffect.transform.localPosition = new Vector3(40f, 40f, 0f);
				currentImportantRemindEffect.transform.localScale = Vector3.one;
			}
			currentImportantRemindEffect.gameObject.SetActive(true);
		}
		if (sellOut || !moneyEnough) {
			if (currentImportantRemindEffect) {
				Destroy(currentImportantRemindEffect.gameObject);
			}
		}
		if (labUpgradeDataSO.importantRemind) {
			containerImage.sprite = SpriteManager.instance.circleBgSprite;
			GameEngine.FixImageWithSize(containerImage, 160f);
		}

		// Endless nodes are enlarged to a 240 background and 140 icon, and the outline and
		// feedback ring are scaled by 1.45 to match.
		if (IsEndlessResearch) {
			containerImage.rectTransform.sizeDelta = new Vector2(240f, 240f);
			GameEngine.FixImageWithSize(iconImage, 140f);
			if (containerOutline) {
				containerOutline.SetSprite(SpriteManager.instance.circleOutLineSprite);
				containerOutline.transform.localScale = Vector3.one * 1.45f;
			}
			Transform feedbackRing = transform.Find("Lab upgrade feedback");
			if (feedbackRing) {
				feedbackRing.localScale = Vector3.one * 1.45f;
			}
			// The title child is created once and found by name afterwards, so both uses of the
			// name must match.
			Transform line = transform.Find("Endless milestone title");
			if (!line) {
				GameObject lineObject = new("Endless milestone title", typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
				lineObject.transform.SetParent(transform, false);
				line = lineObject.transform;
				Text text = lineObject.GetComponent<Text>();
				text.font = titleText.font;
				text.fontSize = 23;
				text.fontStyle = FontStyle.Bold;
				text.alignment = TextAnchor.MiddleCenter;
				text.raycastTarget = false;
				text.rectTransform.sizeDelta = new Vector2(260f, 40f);
				text.rectTransform.anchoredPosition = new Vector2(0f, -100f);
			}
			line.GetComponent<Text>().text = LocalizationManager.Instance.Get("labEndlessUnlock");
			line.GetComponent<Text>().color = sellOut
				? LabUpgradeFeedback.CompletedColor(this)
				: new Color(0.75f, 0.95f, 1f);
		}
	}

	/// <summary>
	/// Empty override; OnPointerClick calls the base version itself after its own checks.
	/// </summary>
	public override void OnClickDown() {
	}

	/// <summary>
	/// These empty drag handlers make this object the drag target, so the event system marks drags
	/// here and OnPointerClick can skip them through data.dragging.
	/// </summary>
	public void OnBeginDrag(PointerEventData data) {
	}

	public void OnDrag(PointerEventData data) {
	}

	public void OnPointerClick(PointerEventData data) {
		if (data.button != PointerEventData.InputButton.Left
			|| data.dragging
			|| hide) {
			return;
		}
		// Ignores releases more than 10 pixels from the press (squared distance 100); a move of 6
		// by 8 pixels is exactly 10 and still counts as a click.
		if ((data.position - data.pressPosition).sqrMagnitude > 100f) {
			return;
		}
		base.OnClickDown();
		// In touch-detail mode a tap only opens the buy panel and does not buy.
		if (LabUpgradeBuyPanel.TouchDetails) {
			LabPanel.instance.ShowUpgradeBuyPanel(this);
			return;
		}
		TryBuy();
		// After a purchase attempt, opens the buy panel on this node unless it already shows it;
		// skipped if this node is no longer active.
		if (LabPanel.instance && isActiveAndEnabled) {
			if (!LabPanel.instance.buyPanel.gameObject.activeInHierarchy
				|| LabPanel.instance.buyPanel.currentContainer != this) {
				LabPanel.instance.ShowUpgradeBuyPanel(this);
			}
		}
	}

	/// <summary>
	/// Pops the node from zero to full scale with a short shake; SetUpdate(true) runs both tweens
	/// on unscaled time, so they still play when the time scale is zero.
	/// </summary>
	private void ContainerJumpOut() {
		transform.localScale = Vector3.zero;
		transform.DOScale(1f, 0.15f).SetUpdate(true);
		transform.DOShakeRotation(0.15f, 20f, 5, 20).SetUpdate(true);
	}

	/// <summary>
	/// The level is saved first so that ShowContainer and the panel redraw see the new level and
	/// sellOut, which the impact effect and the full-upgrade sound then read.
	/// </summary>
	private void UpgradeEvent() {
		GameFileManager.instance.UpgradeTree(labUpgradeDataSO.name);
		ShowContainer();
		LabPanel.instance.ShowPanel();
		AudioManager.instance.PlayClip("upgrade");
		LabUpgradeFeedback.Play(this);
		switch (labUpgradeDataSO.thisTreeDataType) {
			case LabUpgradaDataSO.TreeDataType.BaseData:
				break;
			case LabUpgradaDataSO.TreeDataType.WeaponData:
				GameFileManager.instance.UnlockedWeapon(labUpgradeDataSO.weaponDataSO);
				break;
			case LabUpgradaDataSO.TreeDataType.MiningDeviceData:
				break;
			case LabUpgradaDataSO.TreeDataType.FunctionData:
				GameFileManager.instance.UnlockNewFunction(labUpgradeDataSO.functionDataSO);
				break;
			case LabUpgradaDataSO.TreeDataType.LevelData:
				GameFileManager.instance.UnlockNewLevel(labUpgradeDataSO.levelDataSO);
				if (LevelChoosePanel.instance) {
					// Redraws every level chooser entry so a newly unlocked planet shows up there
					// at once.
					foreach (LevelDataContainer item in LevelChoosePanel.instance.containerList) {
						if (item && item.levelDataSO) {
							item.ShowContainer();
						}
					}
				}
				break;
			case LabUpgradaDataSO.TreeDataType.DataUpgrade:
				break;
			default:
				break;
		}
		if (labUpgradeDataSO.unlockWeaponDataSOs.Count > 0) {
			foreach (WeaponDataSO item in labUpgradeDataSO.unlockWeaponDataSOs) {
				GameFileManager.instance.UnlockedWeapon(item);
			}
		}
		if (LabPanel.instance.buyPanel.gameObject.activeInHierarchy
			&& LabPanel.instance.buyPanel.currentContainer == this) {
			LabPanel.instance.buyPanel.SetUpgradeContainer(this);
		}
		LabPanel.instance.PlayUpgradeImpact(sellOut);
		// Commander experience is granted only when ClaimNewLevelExperience returns true for this
		// research name.
		if (LabResearchReset.ClaimNewLevelExperience(
			labUpgradeDataSO.name)) {
			CommanderLevelManager.instance.AddExperiencePointFrom(transform);
		}
		if (sellOut) {
			AudioManager.instance.PlayClip("upgrade full");
		}
	}

	/// <summary>
	/// Rebuilds the level bar row: old bars are destroyed, the hidden prefab is resized so the bars
	/// share 80 units of width, one bar is cloned per max level, and the first level bars take the
	/// ore colour while the rest stay grey.
	/// </summary>
	private void ShowLevelPoints() {
		foreach (Image item in levelPointList) {
			if (item) {
				Destroy(item.gameObject);
			}
		}
		levelPointList = new List<Image>();
		levelPointPrefab.gameObject.SetActive(false);
		int maxLevel = GetMaxLevel();
		Vector2 pointSize = new Vector2(20f, 10f);
		// Max guards against a zero max level; with max level 4 each bar is 20 wide.
		pointSize.x = 80f / Mathf.Max(1, maxLevel);
		levelPointPrefab.GetComponent<RectTransform>().sizeDelta = pointSize;
		levelPointPrefab.transform.parent.transform.localPosition = new Vector3(0f, -50f, 0f);
		for (int i = 0; i < maxLevel; i++) {
			Image point = Instantiate(levelPointPrefab, levelPointPrefab.transform.parent);
			point.gameObject.SetActive(true);
			levelPointList.Add(point);
		}
		SortLevelPoints();
		for (int i = 0; i < levelPointList.Count; i++) {
			levelPointList[i].color = Color.gray;
			if (i < level) {
				levelPointList[i].color = PriceColor;
			}
		}
	}

	/// <summary>
	/// Centres the bars on their parent with a step of bar width plus 5; four 20-wide bars step 25
	/// apart and sit at x -37.5, -12.5, 12.5 and 37.5.
	/// </summary>
	private void SortLevelPoints() {
		levelPointDistance = levelPointPrefab.GetComponent<RectTransform>().sizeDelta.x + 5;
		float startX = -(levelPointList.Count - 1) * 0.5f * levelPointDistance;
		for (int i = 0; i < levelPointList.Count; i++) {
			levelPointList[i].transform.localPosition =
				new Vector3(startX + i * levelPointDistance, 0f, 0f);
		}
	}


	/// <summary>
	/// Hovering a visible node opens the buy panel on it, except in touch-detail mode.
	/// </summary>
	public override void OnClickEnter() {
		if (LabUpgradeBuyPanel.TouchDetails
			|| hide) {
			return;
		}
		base.OnClickEnter();
		LabPanel.instance.ShowUpgradeBuyPanel(this);
	}

	/// <summary>
	/// Leaving the node closes the buy panel only if it is showing this node.
	/// </summary>
	public override void OnClickExit() {
		if (LabUpgradeBuyPanel.TouchDetails) {
			return;
		}
		base.OnClickExit();
		if (LabPanel.instance
			&& LabPanel.instance.buyPanel.currentContainer == this) {
			LabPanel.instance.HideUpgradeBuyPanel();
		}
	}

	private void OnValidate() {
	}

	/// <summary>
	/// Starts from the upgrade's own icon and replaces it with the linked asset's icon for base,
	/// weapon, mining device, function and level types; other types keep the upgrade icon.
	/// </summary>
	private void ShowIcon() {
		iconImage.sprite = labUpgradeDataSO.upgradeIcon;
		switch (labUpgradeDataSO.thisTreeDataType) {
			case LabUpgradaDataSO.TreeDataType.BaseData:
				iconImage.sprite = labUpgradeDataSO.baseDataSO.baseIcon;
				break;
			case LabUpgradaDataSO.TreeDataType.WeaponData:
				iconImage.sprite = labUpgradeDataSO.weaponDataSO.weaponIcon;
				break;
			case LabUpgradaDataSO.TreeDataType.MiningDeviceData:
				iconImage.sprite = labUpgradeDataSO.miningDeviceDataSO.deviceIcon;
				break;
			case LabUpgradaDataSO.TreeDataType.FunctionData:
				iconImage.sprite = labUpgradeDataSO.functionDataSO.functionIcon;
				break;
			case LabUpgradaDataSO.TreeDataType.LevelData:
				iconImage.sprite = labUpgradeDataSO.levelDataSO.levelIcon;
				break;
			case LabUpgradaDataSO.TreeDataType.DataUpgrade:
				break;
			default:
				break;
		}
		GameEngine.FixImageWithSize(iconImage, 100f);
	}

	/// <summary>
	/// Places a line halfway between this node and the root, turned to point at the root and 135
	/// units shorter than their distance.
	/// </summary>
	private void CheckRootLine() {
		if (rootContainer == null) {
			return;
		}
		if (rootLine == null) {
			rootLine = Instantiate(Resources.Load<Image>("Prefab/ui/containerRootLine"), transform);
		}

		Vector2 pos = transform.position;
		Vector2 rootPos = rootContainer.transform.position;
		rootLine.transform.position = (pos + rootPos) / 2f;
		rootLine.GetComponent<RectTransform>().sizeDelta = new Vector2(Vector3.Distance(pos, rootPos) - 135, 10);
		rootLine.transform.right = rootPos - pos;
		rootLine.color = Color.Lerp(Color.black, Color.blue, 0.15f);
	}

	/// <summary>
	/// Resets the background to white at 130 by 130 before ShowContainer recolours it; blocked
	/// nodes whose name matches a retrofit extra node get a black icon.
	/// </summary>
	private void CheckSize() {
		Image image = this.GetComponent<Image>();
		image.color = Color.white;
		iconImage.color = PlatformBlocked
			&& System.Array.Exists(BaseRetrofitResearch.ExtraIds, id =>
				labUpgradeDataSO.name == BaseRetrofitResearch.NodeName(id))
			? Color.black
			: Color.white;
		this.GetComponent<RectTransform>().sizeDelta = new Vector2(130, 130f);
		image.pixelsPerUnitMultiplier = 3.75f;
	}

	/// <summary>
	/// Gates run in order: blocked, hidden or inactive, max level, complete, unaffordable.
	/// ShowContainer runs first so level, price and moneyEnough reflect current ore. The purchase
	/// is recorded before ore is spent and before UpgradeEvent raises the level, so the recorded
	/// list is the price actually paid.
	/// </summary>
	public void TryBuy() {
		if (PlatformBlocked) {
			return;
		}
		if (hide || !isActiveAndEnabled || !labUpgradeDataSO) {
			return;
		}
		ShowContainer();
		if (level >= labUpgradeDataSO.levelMax) {
			return;
		}
		if (sellOut) {
			return;
		}
		if (!moneyEnough) {
			EventTextEffect.NewEventTextEffect().ShowText(LocalizationManager.Instance.Get("notEnoughMoney") + "~");
			return;
		}
		LabResearchReset.RecordPurchase(labUpgradeDataSO, oreWithCountPriceList);
		MoneyManager.instance.SpentOre(oreWithCountPriceList);
		UpgradeEvent();
	}

	/// <summary>
	/// Only DataUpgrade nodes use levelMax; every other type, including unlisted ones, can be
	/// bought once.
	/// </summary>
	public int GetMaxLevel() {
		switch (labUpgradeDataSO.thisTreeDataType) {
			case LabUpgradaDataSO.TreeDataType.DataUpgrade:
				return labUpgradeDataSO.levelMax;
			case LabUpgradaDataSO.TreeDataType.BaseData:
				return 1;
			case LabUpgradaDataSO.TreeDataType.WeaponData:
				return 1;
			case LabUpgradaDataSO.TreeDataType.MiningDeviceData:
				return 1;
			case LabUpgradaDataSO.TreeDataType.OneTimeUnlock:
				return 1;
			case LabUpgradaDataSO.TreeDataType.FunctionData:
				return 1;
			case LabUpgradaDataSO.TreeDataType.LevelData:
				return 1;
			default:
				break;
		}
		return 1;
	}

	/// <summary>
	/// Builds the detail text by tree type; OneTimeUnlock replaces rather than appends, and
	/// unlisted types return an empty string.
	/// </summary>
	public string GetContentString() {
		string desc = "";
		switch (labUpgradeDataSO.thisTreeDataType) {
			case LabUpgradaDataSO.TreeDataType.DataUpgrade:
				desc += labUpgradeDataSO.GetDesc();
				desc += "\n";
				desc += "\n";
				desc += GetValueString();
				break;
			case LabUpgradaDataSO.TreeDataType.BaseData:
				desc += LocalizationManager.Instance.Get("upgradeBase");
				desc += "\n";
				desc += labUpgradeDataSO.baseDataSO.GetDesc();
				break;
			case LabUpgradaDataSO.TreeDataType.WeaponData:
				desc += labUpgradeDataSO.weaponDataSO.GetDesc();
				break;
			case LabUpgradaDataSO.TreeDataType.MiningDeviceData:
				desc += LocalizationManager.Instance.Get("unlockMiningEquipment");
				desc += "\n";
				desc += labUpgradeDataSO.miningDeviceDataSO.GetDesc();
				break;
			case LabUpgradaDataSO.TreeDataType.OneTimeUnlock:
				desc = labUpgradeDataSO.GetDesc();
				break;
			case LabUpgradaDataSO.TreeDataType.FunctionData:
				desc += LocalizationManager.Instance.Get("unlockFunction");
				desc += "\n";
				desc += labUpgradeDataSO.functionDataSO.GetDesc();
				break;
			case LabUpgradaDataSO.TreeDataType.LevelData:
				desc += LocalizationManager.Instance.Get(IsEndlessResearch
					? "labEndlessUnlock"
					: "unlockNewPlanet");
				desc += labUpgradeDataSO.levelDataSO.GetLevelDesc();
				break;
			default:
				break;
		}
		return desc;
	}

	public string GetValueString() {
		return labUpgradeDataSO.GetUpgradeValueStringByLevel(level);
	}

	/// <summary>
	/// Replaces the price list with the one for the current level, so it must run after level is
	/// updated.
	/// </summary>
	public void GetPrice() {
		oreWithCountPriceList = labUpgradeDataSO.GetOreNeedPrice(level);
	}
	/// <summary>
	/// Redraws whenever the node is enabled, so it reflects ore and levels that changed while it
	/// was disabled.
	/// </summary>
	public override void OnEnable() {
		ShowContainer();
	}
	/// <summary>
	/// Context-menu action that snaps the world position to a 180-unit grid; x 250 gives
	/// round(1.39) = 1, so x becomes 180.
	/// </summary>
	[ContextMenu("fix pos")]
	public void FixPos() {
		int upgradeContainerSize = 180;
		int x = Mathf.RoundToInt(transform.position.x / upgradeContainerSize);
		int y = Mathf.RoundToInt(transform.position.y / upgradeContainerSize);
		transform.position = new Vector3(x, y, 0) * upgradeContainerSize;
	}
}
