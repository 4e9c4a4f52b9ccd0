/*
 * Runs a debug firing range on top of the normal game. The range starts from the title screen with
 * a cloned save. It puts the game manager into a fighting state with the regular game canvas
 * hidden, then adds its own overlay for choosing weapons, targets and stat multipliers. Changing
 * the equipped set rebuilds every weapon through WeaponManager and UpgradeManager. Targets are
 * spawned into numbered slots and topped up from Update. The static Instance links the session to
 * the static hooks, and Ready blocks most calls until StartArena finishes. Exit reloads the scene,
 * and both Exit and OnDestroy put the real save back.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public sealed class TrainingRange : MonoBehaviour
{
	/// <summary>
	/// Selected weapons in equip order, capped at 6 by ToggleWeapon; this order sets both the
	/// AddWeapon order and the order of the upgrade tabs.
	/// </summary>
	public readonly List<WeaponDataSO> Equipped = new List<WeaponDataSO>();
	private readonly List<Button> typeFilters = new List<Button>();
	/// <summary>
	/// The player's real save, kept while currentGameFile points at a clone; Exit and OnDestroy
	/// restore it.
	/// </summary>
	private GameFile originalSave;
	private Font font;
	private Transform ui;
	private Text status;
	private RectTransform arsenalContent;
	private ScrollRect arsenalScroll;
	/// <summary>
	/// Maps each catalog weapon to its arsenal button, for highlighting in RebuildWeapons and
	/// showing or hiding in FilterWeapons.
	/// </summary>
	private readonly Dictionary<WeaponDataSO, Button> choices = new Dictionary<WeaponDataSO, Button>();
	/// <summary>
	/// Maps each spawned target to its slot index from 0 to wanted-1; Refill only spawns into slots
	/// that have no entry here.
	/// </summary>
	private readonly Dictionary<Monster, int> targetSlots = new Dictionary<Monster, int>();
	private Monster walker;
	private Monster flyer;
	private Monster boss;
	/// <summary>
	/// The mode fields are indexes into fixed tables: targetMode 0..3, and toughness, distanceMode,
	/// damageMode and speedMode 0..2; distance starts at 1 (mid).
	/// </summary>
	private int targetMode;
	private int toughness;
	private int distanceMode = 1;
	private int damageMode;
	private int speedMode;
	private int kills;
	private string notice = "";
	/// <summary>
	/// Time.time at which Update next calls Refill.
	/// </summary>
	private float refillAt;
	private bool paused;
	/// <summary>
	/// Set once by Exit; it stops Update and makes the relic panel's close callback do nothing.
	/// </summary>
	private bool leaving;
	private DebugAddRelicPanel relicTestPanel;
	private RectTransform upgradeWindow;
	private WeaponDataSO selectedUpgradeWeapon;
	public static TrainingRange Instance { get; private set; }
	public static bool IsActive => Instance != null;
	public bool Ready { get; private set; }
	public WeaponDataSO[] Catalog { get; private set; }

	/// <summary>
	/// True when no LocalizationManager exists, so Chinese text is the default; L picks zh or en
	/// from this.
	/// </summary>
	private static bool Chinese => !LocalizationManager.Instance || LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW;
	private static string L(string zh, string en) => Chinese ? zh : en;

	/// <summary>
	/// Deep copy made by a JSON round trip, so only fields JsonUtility serializes are carried over.
	/// </summary>
	public static GameFile CloneSave(GameFile save) => JsonUtility.FromJson<GameFile>(JsonUtility.ToJson(save));

	/// <summary>
	/// Builds the entry button only when one with this name is not already found, so repeated calls
	/// do not duplicate it; the label and visibility are refreshed on every call.
	/// </summary>
	public static void ConfigureEntry(TitleCanvas title)
	{
		if (!title || !title.levelChoosePanel) return;
		Transform panel = title.levelChoosePanel.transform;
		Transform old = panel.Find("Report theme training entry");
		if (!old)
		{
			RectTransform rect = Box(panel, "Report theme training entry", new Vector2(344f, 82f), new Color(.055f, .25f, .32f));
			// Pins the button to the panel's bottom-left corner; ignoreLayout keeps any layout
			// group on the panel from moving it.
			rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
			rect.anchoredPosition = new Vector2(38f, 38f);
			rect.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
			Button button = rect.gameObject.AddComponent<Button>(); button.targetGraphic = rect.GetComponent<Image>();
			Text text = Label(rect, title.versionText.font, "靶场测试西瓜", 28); text.fontStyle = FontStyle.Bold; MenuButtonTrim.Attach(button, true);
			button.onClick.AddListener(() => Open(title)); old = rect;
		}
		// Overwrites the placeholder caption set at creation. The button only shows while
		// DebugManager exists and enableTrainingRange is on.
		old.GetComponentInChildren<Text>(true).text = L("靶场  ·  自由试武器", "FIRING RANGE");
		old.gameObject.SetActive(DebugManager.instance && DebugManager.instance.enableTrainingRange);
	}
	public static void Open(TitleCanvas title)
	{
		// Refused when the debug flag is off, a session already exists, or a manager is missing.
		if (!DebugManager.instance || !DebugManager.instance.enableTrainingRange || IsActive || !GameManager.instance || !GameFileManager.instance) return;
		// Instance is set at once, before the coroutine runs, so a second Open in the same frame
		// is rejected by IsActive.
		GameObject go = new GameObject("Training range session"); TrainingRange s = go.AddComponent<TrainingRange>(); Instance = s;
		// From here on, game code writes to the clone and not to the real save.
		s.originalSave = GameFileManager.instance.currentGameFile; GameFileManager.instance.currentGameFile = CloneSave(s.originalSave);
		s.font = title.versionText.font; s.StartCoroutine(s.StartArena());
	}
	private IEnumerator StartArena()
	{
		// Forces planet 1, wave 0, the playing and fighting states, unpaused at normal time scale,
		// with pending events cleared.
		GameManager gm = GameManager.instance; gm.SetPlanetIndex(1); gm.waveIndex = 0;
		gm.thisGamePlayingState = GameManager.GamePlayingState.Playing; gm.thisGameState = GameManager.GameState.Fighting;
		gm.fightning = true; gm.paused = false; gm.toDoEventList.Clear(); Time.timeScale = 1f;
		GameFileManager.instance.SetData(); gm.planetRoot.SetActive(true); gm.gameCanvas.gameObject.SetActive(true); gm.titleCanvas.gameObject.SetActive(false);
		BgManager.instance.LoadPlanet(1); MainCam.instance.TurnToMiningView();
		if (gm.GetComponent<RunAutoPlay>()) gm.GetComponent<RunAutoPlay>().enabled = false;
		// Upgrade and level setup run one frame after the planet and canvases are turned on.
		yield return null; UpgradeManager.instance.GetBaseUpgrades(); DataManager.instance.LevelStart();
		// The game canvas stays active but is made invisible and ignores input, so only the range
		// overlay can be used.
		CanvasGroup group = gm.gameCanvas.GetComponent<CanvasGroup>(); if (!group) group = gm.gameCanvas.gameObject.AddComponent<CanvasGroup>();
		group.alpha = 0f; group.interactable = false; group.blocksRaycasts = false;
		WeaponBase[] prefabs = Resources.LoadAll<WeaponBase>("Prefab/weapon");
		// Keeps only weapon data whose type has a prefab and the first asset of each type, sorted
		// by the enum value; e.g. two assets of one type leave one button.
		Catalog = Resources.LoadAll<WeaponDataSO>("WeaponDataSOs")
			.Where(w => prefabs.Any(p => p.currentWeaponType == w.thisWeaponType)).GroupBy(w => w.thisWeaponType)
			.Select(g => g.First()).OrderBy(w => (int)w.thisWeaponType).ToArray();
		Monster[] monsters = Resources.LoadAll<Monster>("Prefab/monster");
		// Prefers the named prefab; otherwise the first walker with level data that does not
		// split.
		walker = Resources.Load<Monster>("Prefab/monster/zombie") ?? monsters.FirstOrDefault(m => m.thisMonsterType == Monster.MonsterType.Walker && m.levelDatas.Count > 0 && m.splitCount == 0);
		flyer = Resources.Load<Monster>("Prefab/monster/wing") ?? monsters.FirstOrDefault(m => m.thisMonsterType == Monster.MonsterType.Flying && m.levelDatas.Count > 0 && m.splitCount == 0);
		// boss may be null; Refill then uses the walker in single mode. BuildUI needs Catalog, so
		// it runs after the load above.
		boss = Resources.Load<Monster>("Prefab/monster/boss"); BuildUI(); Ready = true;
		// The Tesla coil is equipped by default when present. This comes after Ready = true
		// because ToggleWeapon ignores calls until then. Its ResetTargets already refills, so the
		// later Refill only matters when no fallback exists.
		WeaponDataSO fallback = Catalog.FirstOrDefault(w => w.thisWeaponType == WeaponType.TeslaCoil);
		if (fallback) ToggleWeapon(fallback); Refill();
	}
	/// <summary>
	/// Removing a weapon is always allowed and first zeroes its upgrade levels. Adding one needs
	/// MobileWeaponAccess approval and a free slot. Any successful change rebuilds all weapons and
	/// resets the targets.
	/// </summary>
	public void ToggleWeapon(WeaponDataSO weapon)
	{
		if (!Ready || !weapon) return;
		// Only additions are checked, so a weapon that is already equipped can always be removed.
		if (!Equipped.Contains(weapon) && !MobileWeaponAccess.IsAllowed(weapon))
		{
			MobileWeaponAccess.NotifyUnavailable(font);
			return;
		}
		// Upgrades are reset before Remove, while the weapon's branch entries are still in the got
		// list that ResetWeaponUpgrades searches.
		if (Equipped.Contains(weapon)) { ResetWeaponUpgrades(weapon); Equipped.Remove(weapon); }
		else if (Equipped.Count < 6) { Equipped.Add(weapon); selectedUpgradeWeapon = weapon; }
		else { notice = L("最多同时装备 6 种，请先卸下一种", "Up to 6 weapons. Remove one first."); return; }
		notice = ""; RebuildWeapons(); ResetTargets();
	}
	public void UnequipAllWeapons()
	{
		if (!Ready) return;
		foreach (WeaponDataSO weapon in Equipped) ResetWeaponUpgrades(weapon);
		Equipped.Clear(); selectedUpgradeWeapon = null; notice = ""; RebuildWeapons(); ResetTargets();
	}
	/// <summary>
	/// Clears projectiles first, destroys every weapon instance, drops the weapon branch entries,
	/// then re-adds each equipped weapon in order and reapplies the multipliers. Kills start again
	/// at zero.
	/// </summary>
	public void RebuildWeapons()
	{
		ClearProjectiles();
		// Each weapon is deactivated before Destroy because Destroy only takes effect at the end
		// of the frame.
		foreach (WeaponBase weapon in WeaponManager.instance.weaponsList.ToArray()) if (weapon) { weapon.gameObject.SetActive(false); Destroy(weapon.gameObject); }
		WeaponManager.instance.weaponsList.Clear();
		// WeaponUpgradeBranch later looks up each weapon's branch in this same list.
		UpgradeManager.instance.currentGotBranchDataSOsList.RemoveAll(b => b.thisUpgradeBranchType == UpgradeBranchType.Weapon);
		WeaponDisplayPanel.instance.SpawnContainers();
		foreach (WeaponDataSO data in Equipped) UpgradeManager.instance.AddWeapon(data);
		ApplyTuning();
		foreach (KeyValuePair<WeaponDataSO, Button> choice in choices)
			choice.Value.GetComponent<Image>().color = Equipped.Contains(choice.Key) ? new Color(.06f, .48f, .52f) : new Color(.055f, .13f, .19f);
		kills = 0;
		DrawWeaponUpgrades();
	}
	private void ApplyTuning()
	{
		// Table lookup, e.g. damageMode 2 and speedMode 1 give ×20 damage and ×2 attack speed on
		// the values LoadData sets.
		float damage = new[] { 1f, 5f, 20f }[damageMode], speed = new[] { 1f, 2f, 4f }[speedMode];
		foreach (WeaponBase weapon in WeaponManager.instance.weaponsList) { weapon.LoadData(); weapon.attackDamage *= damage; weapon.damageBeforeRelicStats *= damage; weapon.attackSpeed *= speed; weapon.timer = 1f; }
	}
	/// <summary>
	/// Clears missile barrages and the static VFX stores. Pooled bullets go back to their pool and
	/// unpooled ones are destroyed, along with tesla arcs and missile effects, so nothing in flight
	/// outlives the weapons or targets.
	/// </summary>
	private static void ClearProjectiles()
	{
		foreach (WeaponBase weapon in WeaponManager.instance.weaponsList)
			if (weapon) weapon.ClearMissileBarrage();
		BallisticVfx.Clear();MechanicalVfx.Clear();BioWeaponVfx.Clear();ExplosiveWeaponVfx.Clear();EnergyWeaponVfx.ClearFlashes();
		HandDrawChainLightningVfx.Clear();
		foreach (Bullet bullet in FindObjectsOfType<Bullet>()) { PoolObject pool = bullet.GetComponent<PoolObject>(); if (pool) pool.BackToPool(); else { bullet.gameObject.SetActive(false); Destroy(bullet.gameObject); } }
		foreach (TeslaArcVfx arc in FindObjectsOfType<TeslaArcVfx>()) { arc.gameObject.SetActive(false); Destroy(arc.gameObject); }
		foreach (MissileVfx missile in FindObjectsOfType<MissileVfx>()) { missile.gameObject.SetActive(false); Destroy(missile.gameObject); }
	}
	/// <summary>
	/// Does nothing when no session exists. HP comes from the toughness table (0→100, 1→1000,
	/// 2→10000) and starts full, and the target stands still, deals no damage and never splits.
	/// </summary>
	public static void ConfigureTarget(Monster monster)
	{
		if (!Instance) return;
		monster.lifeMax = new[] { 100f, 1000f, 10000f }[Instance.toughness]; monster.lifeCurrent = monster.lifeMax;
		monster.walkingSpeed = 0f; monster.attackDamage = 0f; monster.splitCount = 0;
	}
	/// <summary>
	/// Counts the kill and frees the target's slot so the next Refill spawns a replacement there.
	/// </summary>
	public static void TargetDefeated(Monster monster)
	{
		if (!Instance) return; Instance.kills++; Instance.targetSlots.Remove(monster); MonsterManager.instance.monsterList.Remove(monster); Destroy(monster.gameObject);
	}
	/// <summary>
	/// Destroys every monster in the manager's list, not only slotted ones, clears slots and kills,
	/// refills at once and zeroes each weapon's damage counters.
	/// </summary>
	public void ResetTargets() { ClearProjectiles(); foreach (Monster m in MonsterManager.instance.monsterList.ToArray()) if (m) { m.gameObject.SetActive(false); Destroy(m.gameObject); } MonsterManager.instance.monsterList.Clear(); targetSlots.Clear(); kills = 0; Refill(); foreach (WeaponBase weapon in WeaponManager.instance.weaponsList) { weapon.damageTotal = 0; weapon.damageThisWave = 0; } }
	private void Refill()
	{
		// Refill spawns targets only into empty slots. It first drops dead or destroyed monsters
		// from both the monster list and the slot map.
		if (!Ready) return;
		List<Monster> monsters = MonsterManager.instance.monsterList;
		monsters.RemoveAll(m => !m || m.dead);
		foreach (Monster monster in targetSlots.Keys.Where(m => !m || m.dead).ToArray()) targetSlots.Remove(monster);
		// Slot count: single 1, group 8, flying 4, mixed 6.
		int wanted = targetMode == 0 ? 1 : targetMode == 1 ? 8 : targetMode == 2 ? 4 : 6;
		Vector3 basePos = TheBase.instance.transform.position;
		// Near 1.5, mid 4, far 6. Mid shrinks to 70% of the shortest equipped range, e.g. a
		// shortest range of 5 gives 3.5. ElectricRing or Spikes cap any mode at 1.5.
		float distance = new[] { 1.5f, 4f, 6f }[distanceMode];
		if (distanceMode == 1 && WeaponManager.instance.weaponsList.Count > 0) distance = Mathf.Min(distance, WeaponManager.instance.weaponsList.Min(w => w.attackRange) * .7f);
		if (Equipped.Any(w => w.thisWeaponType == WeaponType.ElectricRing || w.thisWeaponType == WeaponType.Spikes)) distance = Mathf.Min(distance, 1.5f);
		for (int i = 0; i < wanted; i++) if (!targetSlots.ContainsValue(i))
		{
			// Flying mode makes every slot flying and mixed mode makes odd slots flying; the boss
			// is used only in single mode and only when its prefab loaded.
			bool flying = targetMode == 2 || (targetMode == 3 && i % 2 == 1), boss = targetMode == 0 && this.boss;
			// Without a flyer prefab, flying slots use the walker but keep the raised flying
			// height below.
			Monster source = boss ? this.boss : flying && this.flyer ? this.flyer : walker;
			if (!source) continue;
			Monster monster = Instantiate(source); monster.monsterPrefab = source; monster.splitCount = 0; monster.level = 0;
			// Slots are spread 0.32 apart in x; flying slots alternate heights, e.g. mixed slot 3
			// sits at x = distance + 0.96 and y = 1.85.
			monster.transform.position = basePos + new Vector3(distance + i * .32f, flying ? 1.3f + i % 2 * .55f : 0f, 0f);
			monsters.Add(monster); targetSlots.Add(monster, i);
		}
	}
	private void Update()
	{
		// H toggles the relic panel unless a legacy or TMP text field has focus. Escape closes the
		// panel if it is open and otherwise toggles pause.
		if (!Ready || leaving) return; bool relicKey = Input.GetKeyDown(KeyCode.H);
		GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
		InputField legacyInput = selected ? selected.GetComponentInParent<InputField>() : null;
		TMP_InputField tmpInput = selected ? selected.GetComponentInParent<TMP_InputField>() : null;
		if ((legacyInput && legacyInput.isFocused) || (tmpInput && tmpInput.isFocused)) relicKey = false;
		if (relicTestPanel)
		{
			if (relicKey || Input.GetKeyDown(KeyCode.Escape)) relicTestPanel.CloseButtonClick();
		}
		else if (relicKey) OpenRelicTest();
		else if (Input.GetKeyDown(KeyCode.Escape)) SetPaused(!paused);
		// Dead targets are replaced every 0.6 seconds of scaled game time; while paused no new
		// targets spawn.
		if (!paused && Time.time >= refillAt) { refillAt = Time.time + .6f; Refill(); }
		// The status text is rebuilt every frame; total damage is summed over live weapons and
		// shown without decimals.
		if (status) { double total = WeaponManager.instance.weaponsList.Where(w => w).Sum(w => w.damageTotal); status.text = L("靶场  ·  基地无敌  ·  H 获取遗物  ·  不计入进度", "FIRING RANGE · INVULNERABLE · H: GET RELIC · NO PROGRESSION") + "\n" + L("已装备 ", "Weapons ") + Equipped.Count + "/6    " + L("击杀 ", "Kills ") + kills + "    " + L("总伤害 ", "Damage ") + total.ToString("0") + (paused ? L("  ·  已暂停", " · PAUSED") : "") + "\n" + notice; }
	}
	/// <summary>
	/// Needs the overlay, no open panel and a RelicManager. The panel pauses the range while open,
	/// and its close callback puts back the earlier pause state.
	/// </summary>
	private void OpenRelicTest()
	{
		if (!ui || relicTestPanel || !RelicManager.instance) return;
		DebugAddRelicPanel prefab = Resources.Load<DebugAddRelicPanel>("Prefab/ui/debugAddRelicPanel");
		if (!prefab) return;
		bool wasPaused = paused;
		relicTestPanel = Instantiate(prefab, ui); relicTestPanel.transform.SetAsLastSibling(); relicTestPanel.trainingMode = true;
		// !this catches a destroyed session. Tuning is reapplied on close while still in the
		// range.
		relicTestPanel.closed = () => { relicTestPanel = null; if (!this || leaving) return; ApplyTuning(); SetPaused(wasPaused); };
		SetPaused(true);
	}
	/// <summary>
	/// A time scale of 0 also freezes Time.time, so the refill timer halts with the game.
	/// </summary>
	private void SetPaused(bool value) { paused = value; Time.timeScale = paused ? 0 : 1; }
	/// <summary>
	/// Runs once. It restores the real save, clears backFromFight and reloads the active scene;
	/// OnDestroy then finds Instance == this and restores the save again.
	/// </summary>
	public void Exit()
	{
		if (leaving) return; leaving = true;
		if (GameFileManager.instance && originalSave != null) GameFileManager.instance.currentGameFile = originalSave;
		if (PassSceneTempDataManager.instance) PassSceneTempDataManager.instance.backFromFight = false;
		Time.timeScale = 1f; SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
	}
	/// <summary>
	/// Acts only for the current Instance; it clears it and resets time scale so the normal game
	/// does not stay paused.
	/// </summary>
	private void OnDestroy() { if (Instance == this) { if (GameFileManager.instance && originalSave != null) GameFileManager.instance.currentGameFile = originalSave; Instance = null; Time.timeScale = 1f; } }
	private void BuildUI()
	{
		// Overlay canvas drawn above the game at sorting order 500, scaled from 1920×1080 and
		// matching height.
		GameObject go = new GameObject("Report theme training UI", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster)); go.transform.SetParent(transform, false); ui = go.transform;
		Canvas canvas = go.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 500;
		CanvasScaler scaler = go.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1920,1080); scaler.matchWidthOrHeight = 1f;
		RectTransform left = Box(ui, "Arsenal", new Vector2(440f,0f), new Color(.02f,.045f,.07f,.97f));
		left.anchorMin=new Vector2(0f,0f); left.anchorMax=new Vector2(0f,1f); left.pivot=new Vector2(0f,.5f); left.anchoredPosition=Vector2.zero; left.sizeDelta=new Vector2(440f,0f);
		Place(Label(left, font, L("武器库  ·  点击装备 / 卸下", "ARSENAL · TAP TO EQUIP"), 26).rectTransform, new Vector2(220f,-44f), new Vector2(420f,68f), new Vector2(0f,1f));
		string[] typeNames={L("全部","ALL"),L("子弹","BULLET"),L("能量","ENERGY"),L("机械","MECH"),L("生化","BIO"),L("爆炸","EXPLOSIVE")};
		// type is a fresh local each pass, so each filter button captures its own value: button i
		// filters type i-1, and -1 means all. Buttons sit 3 per row.
		for(int i=0;i<typeNames.Length;i++){ int type=i-1; Button f=MakeButton(left, typeNames[i], new Vector2(80+(i%3)*140,-112-(i/3)*68), new Vector2(132f,60f), ()=>FilterWeapons(type)); f.GetComponentInChildren<Text>().fontSize=21; typeFilters.Add(f); }
		RectTransform listBox = Box(left, "Weapon list", Vector2.zero, new Color(.01f,.025f,.04f)); listBox.anchorMin=Vector2.zero; listBox.anchorMax=Vector2.one; listBox.offsetMin=new Vector2(12f,18f); listBox.offsetMax=new Vector2(-12f,-226f); listBox.gameObject.AddComponent<RectMask2D>();
		ScrollRect scroll = listBox.gameObject.AddComponent<ScrollRect>(); scroll.viewport=listBox; scroll.horizontal=false; scroll.movementType=ScrollRect.MovementType.Clamped; scroll.scrollSensitivity=55f;
		// Scroll height is ceil(n/2) rows of 116; e.g. 7 weapons give 4 rows, 464 units.
		RectTransform content = new GameObject("Weapons", typeof(RectTransform)).GetComponent<RectTransform>(); content.SetParent(listBox,false); content.anchorMin=new Vector2(0f,1f); content.anchorMax=Vector2.one; content.pivot=new Vector2(.5f,1f); content.sizeDelta=new Vector2(0,Mathf.Ceil(Catalog.Length/2f)*116f); scroll.content=content; arsenalContent=content; arsenalScroll=scroll;
		// Two-column grid 204 apart and 116 per row; the fixed icon is preferred over the normal
		// one.
		for(int i=0;i<Catalog.Length;i++){ WeaponDataSO data=Catalog[i]; Button choice=MakeButton(content,Name(data),new Vector2(102+(i%2)*204,-55-(i/2)*116),new Vector2(196f,106f),()=>ToggleWeapon(data)); Text choiceText=choice.GetComponentInChildren<Text>(); choiceText.fontSize=21; choiceText.rectTransform.offsetMin=new Vector2(8f,4f); choiceText.rectTransform.offsetMax=new Vector2(-8f,-55f); choiceText.resizeTextForBestFit=true; choiceText.resizeTextMinSize=14; choiceText.resizeTextMaxSize=21; RectTransform icon=Box(choice.transform,"Icon",new Vector2(48f,48f),Color.white); icon.anchoredPosition=new Vector2(0f,23f); icon.GetComponent<Image>().sprite=data.weaponIconFixed?data.weaponIconFixed:data.weaponIcon; icon.GetComponent<Image>().preserveAspect=true; icon.GetComponent<Image>().raycastTarget=false;
			// Blocked weapons stay clickable but show a smaller icon and a badge; ToggleWeapon is
			// what refuses them.
			if(!MobileWeaponAccess.IsAllowed(data)){ icon.sizeDelta=new Vector2(36f,36f); icon.anchoredPosition=new Vector2(0f,12f); RectTransform badge=Box(choice.transform,"Mobile unavailable badge",new Vector2(196f,22f),new Color(.25f,.12f,.035f,.98f)); badge.pivot=new Vector2(.5f,1f); badge.anchorMax=badge.anchorMin=new Vector2(.5f,1f); badge.anchoredPosition=Vector2.zero; badge.GetComponent<Image>().raycastTarget=false; Text unavailable=Label(badge,font,MobileWeaponAccess.UnavailableLabel,16); unavailable.color=new Color(1f,.8f,.35f); unavailable.resizeTextForBestFit=true; unavailable.resizeTextMinSize=10; unavailable.resizeTextMaxSize=16; unavailable.raycastTarget=false; }
			choices.Add(data, choice);
		}
		FilterWeapons(-1);
		RectTransform right = Box(ui, "Controls", Vector2.zero, new Color(.02f,.045f,.07f,.95f));
		right.anchorMin=new Vector2(0f,1f); right.anchorMax=Vector2.one; right.pivot=new Vector2(.5f,1f); right.offsetMin=new Vector2(456f,-264f); right.offsetMax=new Vector2(-16f,-16f);
		status=Label(right,font,"",24);
		Place(status.rectTransform,new Vector2(480f,-49f),new Vector2(940f,92f),new Vector2(0f,1f));
		// Columns 0 to 4 of cycling buttons. Target, HP and distance changes reset the targets,
		// while damage and rate changes only reapply tuning.
		int col=0; Cycle(right,new[]{L("单体靶","SINGLE"),L("群怪靶","GROUP"),L("飞行靶","FLYING"),L("混合靶","MIXED")},col++,()=>targetMode,v=>{targetMode=v;ResetTargets();});
		Cycle(right,new[]{"HP 100","HP 1000","HP 10000"},col++,()=>toughness,v=>{toughness=v;ResetTargets();});
		Cycle(right,new[]{L("近距离","NEAR"),L("中距离","MID"),L("远距离","FAR")},col++,()=>distanceMode,v=>{distanceMode=v;ResetTargets();});
		Cycle(right,new[]{L("伤害 ×1","DMG ×1"),L("伤害 ×5","DMG ×5"),L("伤害 ×20","DMG ×20")},col++,()=>damageMode,v=>{damageMode=v;ApplyTuning();});
		Cycle(right,new[]{L("攻速 ×1","RATE ×1"),L("攻速 ×2","RATE ×2"),L("攻速 ×4","RATE ×4")},col++,()=>speedMode,v=>{speedMode=v;ApplyTuning();});
		MakeButton(right,L("暂停 / 继续","PAUSE / PLAY"),new Vector2(120,-202),new Vector2(218,64),()=>SetPaused(!paused));
		MakeButton(right,L("重置靶怪","RESET TARGETS"),new Vector2(350,-202),new Vector2(218,64),ResetTargets);
		MakeButton(right,L("卸下全部","UNEQUIP ALL"),new Vector2(580,-202),new Vector2(218,64),UnequipAllWeapons);
		MakeButton(right,L("退出靶场","EXIT RANGE"),new Vector2(810,-202),new Vector2(218,64),Exit);
		DrawWeaponUpgrades();
	}
	/// <summary>
	/// Type -1 shows every weapon, and 0..4 match the weapon's bullet type cast to int; other
	/// values are ignored. Visible buttons are packed into the grid again with no gaps, the list
	/// jumps to the top, and button type+1 is highlighted, e.g. type 2 lights the fourth.
	/// </summary>
	public void FilterWeapons(int type)
	{
		if (!arsenalContent || type < -1 || type > 4) return;
		int count = 0;
		foreach (WeaponDataSO weapon in Catalog)
		{
			Button choice = choices[weapon]; bool visible = type < 0 || (int)weapon.thisBulletType == type;
			choice.gameObject.SetActive(visible);
			if (visible) ((RectTransform)choice.transform).anchoredPosition = new Vector2(102 + count % 2 * 204, -55 - count / 2 * 116);
			if (visible) count++;
		}
		arsenalContent.sizeDelta = new Vector2(0, Mathf.Ceil(count / 2f) * 116f); arsenalScroll.StopMovement(); arsenalContent.anchoredPosition = Vector2.zero; arsenalScroll.verticalNormalizedPosition = 1f;
		for (int i = 0; i < typeFilters.Count; i++) typeFilters[i].GetComponent<Image>().color = i == type + 1 ? new Color(.065f,.43f,.47f) : new Color(.055f,.13f,.19f);
	}
	private void Cycle(Transform parent,string[] labels,int column,System.Func<int> get,System.Action<int> set)
	{
		// The click advances with wraparound, e.g. index 2 of 3 labels goes to 0, then relabels
		// from get(). button is set to null first so the lambda can refer to it.
		Button button=null; button=MakeButton(parent,labels[get()],new Vector2(99+column*187,-126),new Vector2(177f,64f),()=>{set((get()+1)%labels.Length);button.GetComponentInChildren<Text>().text=labels[get()];});
	}
	/// <summary>
	/// Localization key is the enum name with its first letter lowered; the raw enum name is used
	/// when no manager exists.
	/// </summary>
	public static string Name(WeaponDataSO data) { string key=GameEngine.FirstCharacterLow(data.thisWeaponType.ToString()); return LocalizationManager.Instance ? LocalizationManager.Instance.Get(key) : data.thisWeaponType.ToString(); }
	private Button MakeButton(Transform parent,string caption,Vector2 position,Vector2 size,System.Action action)
	{
		RectTransform rect=Box(parent,caption,size,new Color(.055f,.13f,.19f)); Place(rect,position,size,new Vector2(0,1));
		Button button=rect.gameObject.AddComponent<Button>(); button.targetGraphic=rect.GetComponent<Image>(); button.onClick.AddListener(()=>action());
		Text label=Label(rect,font,caption,23); return button;
	}
	private static RectTransform Box(Transform parent,string name,Vector2 size,Color color){ GameObject go=new GameObject(name,typeof(RectTransform),typeof(Image)); RectTransform rect=go.GetComponent<RectTransform>(); rect.SetParent(parent,false); rect.sizeDelta=size; go.GetComponent<Image>().color=color; return rect; }
	/// <summary>
	/// The label stretches over its parent and does not take raycasts, so clicks reach the button
	/// beneath.
	/// </summary>
	private static Text Label(Transform parent,Font font,string value,int size){ GameObject go=new GameObject("Label",typeof(RectTransform),typeof(Text)); go.transform.SetParent(parent,false); Text text=go.GetComponent<Text>(); text.font=font; text.text=value; text.fontSize=size; text.color=Color.white; text.alignment=TextAnchor.MiddleCenter; text.raycastTarget=false; text.rectTransform.anchorMin=Vector2.zero; text.rectTransform.anchorMax=Vector2.one; text.rectTransform.offsetMin=text.rectTransform.offsetMax=Vector2.zero; return text; }
	private static void Place(RectTransform rect,Vector2 pos,Vector2 size,Vector2 anchor){ rect.anchorMin=rect.anchorMax=anchor; rect.pivot=new Vector2(.5f,.5f); rect.anchoredPosition=pos; rect.sizeDelta=size; }
	/// <summary>
	/// The same key names a DataManager level and, in ResetWeaponUpgrades, a DataManager field
	/// found by reflection.
	/// </summary>
	public static string UpgradeKey(WeaponType type, UpgradeBranch branch) => GameEngine.FirstCharacterLow(type.ToString()) + GameEngine.FirstCharacterUp(branch.typeString);
	/// <summary>
	/// Returns null when the weapon has no weapon-type branch in the got list.
	/// </summary>
	public UpgradeBranchDataSO WeaponUpgradeBranch(WeaponDataSO weapon) => UpgradeManager.instance.currentGotBranchDataSOsList.FirstOrDefault(b => b.thisWeaponType == weapon.thisWeaponType && b.thisUpgradeBranchType == UpgradeBranchType.Weapon);
	/// <summary>
	/// Zeroes the int field named after each of the weapon's branches. Missing or non-int fields
	/// are skipped, then DataManager.SetData runs.
	/// </summary>
	private void ResetWeaponUpgrades(WeaponDataSO weapon)
	{
		if (!weapon || !DataManager.instance) return;
		foreach (UpgradeBranchDataSO branchData in UpgradeManager.instance.currentGotBranchDataSOsList.Where(b => b && b.thisUpgradeBranchType == UpgradeBranchType.Weapon && b.thisWeaponType == weapon.thisWeaponType))
			foreach (UpgradeBranch branch in branchData.upgradeBranches)
			{
				FieldInfo field = typeof(DataManager).GetField(UpgradeKey(weapon.thisWeaponType, branch));
				if (field != null && field.FieldType == typeof(int)) field.SetValue(DataManager.instance, 0);
			}
		DataManager.instance.SetData();
	}
	/// <summary>
	/// Returns false unless the session is ready, the weapon is equipped, its branch and index
	/// exist, the branch is neither hidden nor unlimited, and the level is below max.
	/// </summary>
	public bool UpgradeWeaponProperty(WeaponDataSO weapon, int index)
	{
		if (!Ready || !weapon || !Equipped.Contains(weapon)) return false;
		UpgradeBranchDataSO data = WeaponUpgradeBranch(weapon); if (!data || index < 0 || index >= data.upgradeBranches.Length) return false;
		UpgradeBranch branch = data.upgradeBranches[index]; string key = UpgradeKey(weapon.thisWeaponType, branch);
		// max = number of values + additionalMaxLevel, e.g. 5 values and 2 extra give 7.
		int max = branch.valueList.Count + (int)GameFileManager.instance.additionalMaxLevel;
		if (branch.hide || branch.unlimited || DataManager.instance.GetLevel(key) >= max) return false;
		DataManager.instance.LevelUp(key); ApplyTuning(); ResetTargets(); if (AudioManager.instance) AudioManager.instance.PlayClip("upgrade"); DrawWeaponUpgrades(); return true;
	}
	/// <summary>
	/// Destroys and rebuilds the bottom upgrade window on every call. The selection falls back to
	/// the first equipped weapon, and with none equipped only a hint is shown.
	/// </summary>
	private void DrawWeaponUpgrades()
	{
		if (!ui) return;
		if (upgradeWindow) { upgradeWindow.gameObject.SetActive(false); Destroy(upgradeWindow.gameObject); }
		upgradeWindow = Box(ui, "Inline weapon property upgrades", Vector2.zero, new Color(.025f,.055f,.08f,.96f));
		upgradeWindow.anchorMin=Vector2.zero; upgradeWindow.anchorMax=new Vector2(1f,0f); upgradeWindow.pivot=new Vector2(.5f,0f); upgradeWindow.offsetMin=new Vector2(456f,16f); upgradeWindow.offsetMax=new Vector2(-16f,266f);
		Place(Label(upgradeWindow,font,L("武器属性 · 免费升级 · 仅本次靶场生效","WEAPON STATS · FREE · THIS SESSION ONLY"),22).rectTransform,new Vector2(470f,-22f),new Vector2(920f,36f),new Vector2(0f,1f));
		if (!selectedUpgradeWeapon || !Equipped.Contains(selectedUpgradeWeapon)) selectedUpgradeWeapon = Equipped.FirstOrDefault();
		if (!selectedUpgradeWeapon) { Place(Label(upgradeWindow,font,L("从左侧装备武器，即可在这里直接升级","Equip weapons on the left to upgrade here."),25).rectTransform,new Vector2(470f,-140f),new Vector2(920f,80f),new Vector2(0f,1f)); return; }
		// One tab per equipped weapon, 168 apart; clicking a tab selects it and redraws.
		for (int i = 0; i < Equipped.Count; i++) { WeaponDataSO weapon=Equipped[i]; Button button=MakeButton(upgradeWindow,Name(weapon),new Vector2(91+i*168,-72),new Vector2(158,62),()=>{selectedUpgradeWeapon=weapon;DrawWeaponUpgrades();}); Text buttonText=button.GetComponentInChildren<Text>(); buttonText.resizeTextForBestFit=true; buttonText.resizeTextMinSize=15; buttonText.resizeTextMaxSize=22; button.GetComponent<Image>().color= weapon==selectedUpgradeWeapon ? new Color(.065f,.43f,.47f) : new Color(.055f,.13f,.19f); }
		RectTransform scrollBox=Box(upgradeWindow,"Property scroll",Vector2.zero,new Color(.015f,.035f,.055f)); scrollBox.anchorMin=Vector2.zero; scrollBox.anchorMax=Vector2.one; scrollBox.offsetMin=new Vector2(12f,10f); scrollBox.offsetMax=new Vector2(-12f,-112f); scrollBox.gameObject.AddComponent<RectMask2D>();
		ScrollRect scroll=scrollBox.gameObject.AddComponent<ScrollRect>(); scroll.viewport=scrollBox; scroll.vertical=false; scroll.movementType=ScrollRect.MovementType.Clamped; scroll.scrollSensitivity=55f;
		RectTransform content=new GameObject("Properties",typeof(RectTransform)).GetComponent<RectTransform>(); content.SetParent(scrollBox,false); content.anchorMin=new Vector2(0f,0f); content.anchorMax=new Vector2(0f,1f); content.pivot=new Vector2(0f,.5f); scroll.content=content;
		UpgradeBranchDataSO data=WeaponUpgradeBranch(selectedUpgradeWeapon); int propertyCount=0;
		if (data)
		{
			// UpgradePanel's current branch is switched to this weapon's data while the cards are
			// built, and the finally block restores it even if building throws.
			UpgradeBranchDataSO previousPanelData=UpgradePanel.instance.currentUpgradeBranchDataSO;
			UpgradePanel.instance.currentUpgradeBranchDataSO=data;
			try
			{
				for (int i=0;i<data.upgradeBranches.Length;i++)
				{
					// Hidden and unlimited branches get no card, matching UpgradeWeaponProperty's
					// refusal. index keeps the branch array position even though the cards are
					// packed without gaps.
					UpgradeBranch branch=data.upgradeBranches[i]; if (branch.hide || branch.unlimited) continue; int index=i; string key=UpgradeKey(data.thisWeaponType,branch); int level=DataManager.instance.GetLevel(key); int max=branch.valueList.Count+(int)GameFileManager.instance.additionalMaxLevel;
					RectTransform card=Box(content,key,new Vector2(324f,118f),new Color(.045f,.1f,.145f)); Place(card,new Vector2(162+propertyCount*334,0),new Vector2(324f,118f),new Vector2(0f,.5f)); propertyCount++;
					Text body=Label(card,font,branch.GetDesc()+"  Lv."+level+"/"+max+"\n"+branch.GetUpgradeString(level),21); Place(body.rectTransform,new Vector2(104,-59),new Vector2(204,106),new Vector2(0,1)); body.resizeTextForBestFit=true; body.resizeTextMinSize=15; body.resizeTextMaxSize=21;
					// The button reads selectedUpgradeWeapon when clicked; a new selection redraws
					// the window, so it matches the cards shown.
					Button upgrade=MakeButton(card,level>=max?L("已满级","MAX"):L("升级 +","UP +"),new Vector2(264,-59),new Vector2(104,88),()=>UpgradeWeaponProperty(selectedUpgradeWeapon,index)); upgrade.interactable=level<max; upgrade.GetComponent<Image>().color= level<max ? new Color(.65f,.37f,.065f) : new Color(.15f,.19f,.22f);
				}
			}
			finally { UpgradePanel.instance.currentUpgradeBranchDataSO=previousPanelData; }
		}
		// Content width grows 334 per card, e.g. 3 cards give 1002, for horizontal scrolling.
		content.sizeDelta=new Vector2(propertyCount * 334, 0);
	}
}
