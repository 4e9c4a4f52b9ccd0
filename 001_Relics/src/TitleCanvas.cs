/*
 * Runs the title scene's menu by switching which panel GameObjects are active in answer to button
 * callbacks. Start and OnEnable draw the localized title and demo badge. When returning from a
 * fight, Start opens the functions menu directly and may add a one-off note pointing the player to
 * the lab. GoButtonClick starts a level only after run-recovery, platform-access and difficulty
 * checks, then loads it behind a scene-change mask; enteringPlanet blocks repeat clicks until
 * ReachPlanet finishes. Panels that may not exist yet (black market, options) are created the
 * first time they are opened.
 */
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TitleCanvas : MonoBehaviour
{
    /// <summary>
    /// Static handle to the scene's menu, set in Awake; a later instance replaces an earlier one.
    /// </summary>
    public static TitleCanvas instance;

	/// <summary>
	/// True right after the introduction ends: the player has not been into the lab
	/// yet, so the menu shows a note that points them there. Cleared once they enter the lab.
	/// </summary>
	public bool RecommendLab { get; private set; }

	// Built at runtime on the functions panel; shows only while RecommendLab is true.
	private Text labReturnHint;

    public GameObject basePanel;

    public FunctionsPanel functionsPanel;
    public LabPanel labPanel;
	public WeaponPanel weaponPanel;
    public LibraryPanel libraryPanel;
    public LevelChoosePanel levelChoosePanel;
    public GameRoundPanel gameRoundPanel;
    public LangButtons langButtonsPanel;
    public RoundLogsPanel roundLogsPanel;
    public BlackMarketPanel blackMarketPanel;

    public Text versionText;


    public Image titleEN;
    public Image titleZH;


    public Text demoText;

    public OptionsPanel optionsPanel;

    public Button addWishlistButton;

    /// <summary>
    /// True from the Go click until ReachPlanet's finally block, so repeated clicks during the
    /// transition do nothing.
    /// </summary>
    private bool enteringPlanet;
    private void Awake()
    {
        instance = this;
        // Added only when missing, so the canvas never carries two copies.
        if (!GetComponent<SpaceMenuFeedback>())
            gameObject.AddComponent<SpaceMenuFeedback>();
        basePanel.gameObject.SetActive(true);
        labPanel.gameObject.SetActive(false);
    }

    void Start()

    {
		UpdateLogPanel.ConfigureEntry(this);
		RunRecoveryUI.Configure(this);
		TrainingRange.ConfigureEntry(this);
		AdGiftPanel.ConfigureEntry(this);
        // RecommendLab is still false here, so the lab note is not built by this call; the
        // backFromFight branch below calls ShowLabReturnHint again after setting the flag.
        ShowTitle();
        // Coming back from a fight goes straight to the functions menu; if the
        // introduction just ended, the lab note is shown there as well.
        if (PassSceneTempDataManager.instance.backFromFight)
        {
            RecommendLab = PassSceneTempDataManager.instance.recommendLabAfterIntro;
            // The hand-off flag is cleared once read, so the note appears after this one return
            // and not on later scene loads.
            PassSceneTempDataManager.instance.recommendLabAfterIntro = false;

            levelChoosePanel.gameObject.SetActive(false);
            basePanel.gameObject.SetActive(false);
            functionsPanel.gameObject.SetActive(true);
            // Reset so a plain reload of the title scene opens on the base panel again.
            PassSceneTempDataManager.instance.backFromFight = false;

            ShowLabReturnHint();
            RefreshMenuReminders();
        }
        addWishlistButton.gameObject.SetActive(false);
        if (DebugManager.instance.demo)
        {
            addWishlistButton.gameObject.SetActive(true);
        }
    }
    // Live retranslation: the title, the lab note and the demo badge follow OnLanguageChanged.
    void OnEnable()
    {
        if (LocalizationManager.Instance)
        {
            // Removing before adding keeps exactly one subscription when the object is disabled
            // and enabled repeatedly.
            LocalizationManager.Instance.OnLanguageChanged -= ShowTitle;
            LocalizationManager.Instance.OnLanguageChanged += ShowTitle;
        }
        ShowTitle();
    }
    void OnDisable()
    {
        if (LocalizationManager.Instance)
            LocalizationManager.Instance.OnLanguageChanged -= ShowTitle;
    }

    public void StartButtonClick()
    {
        basePanel.gameObject.SetActive(false);
        functionsPanel.gameObject.SetActive(true);
    }
    public void LabButtonClick()
    {
		// ShowLabReturnHint only returns early when the flag is false and never hides an existing
		// note, so it has to be hidden here.
		RecommendLab = false;
		RefreshMenuReminders();
		if (labReturnHint)
			labReturnHint.gameObject.SetActive(false);

        functionsPanel.gameObject.SetActive(false);
        labPanel.gameObject.SetActive(true);
    }
	public void WeaponButtonClick()
	{
		functionsPanel.gameObject.SetActive(false);
		weaponPanel.gameObject.SetActive(true);
	}

	// After the introduction, a note on the functions panel points the player to the lab.
	private void ShowLabReturnHint()
	{
		if (!RecommendLab)
			return;

		// Built once and reused; later calls only update the text.
		if (!labReturnHint)
		{
			GameObject go = new GameObject("After introduction lab hint",
				typeof(RectTransform), typeof(Text));
			RectTransform rt = (RectTransform)go.transform;
			// Passing false keeps the anchored position and size as local values under the
			// functions panel.
			rt.SetParent(functionsPanel.transform, false);
			rt.anchoredPosition = new Vector2(0, -48f);
			rt.sizeDelta = new Vector2(1000, 68f);
			labReturnHint = go.GetComponent<Text>();
			labReturnHint.font = versionText.font;
			labReturnHint.fontSize = 26;
			labReturnHint.alignment = TextAnchor.MiddleCenter;
			labReturnHint.color = new Color(1f, 0.84f, 0.4f);
			// Ignores raycasts so the note does not block clicks on the menu buttons under it.
			labReturnHint.raycastTarget = false;
		}
		// Both zh and zhTW get the Chinese text; every other language gets the English text.
		bool zh = LocalizationManager.Instance.CurrentLang == Lang.zh
			|| LocalizationManager.Instance.CurrentLang == Lang.zhTW;
		labReturnHint.text = zh
			? "下一步：进入实验室，研究升级，为再次出发做好准备。"
			: "NEXT: Visit the laboratory and research upgrades before your next deployment.";
		SpaceMenuFeedback.ApplyMainMenu(this);
		RefreshMenuReminders();
	}

	// Re-evaluates the unread marks on the functions panel's buttons.
	public void RefreshMenuReminders()
	{
		// The true argument includes inactive children, and a RemindContainer is added only where
		// one is missing, so repeated calls add nothing new.
		foreach (FunctionContainer f in functionsPanel.GetComponentsInChildren<FunctionContainer>(true))
			if (!f.GetComponent<RemindContainer>()) f.gameObject.AddComponent<RemindContainer>();
		foreach (RemindContainer r in functionsPanel.GetComponentsInChildren<RemindContainer>(true))
			r.CheckMark();
	}
	public void LibraryButtonClick()
	{
		functionsPanel.gameObject.SetActive(false);
		libraryPanel.gameObject.SetActive(true);
	}
	public void GameRoundButtonClick()
	{
		functionsPanel.gameObject.SetActive(false);
		gameRoundPanel.gameObject.SetActive(true);
	}

	public void BlackMarketButtonClick()
	{
		functionsPanel.gameObject.SetActive(false);
		// Created on the first click; BackButtonClick checks for null because the panel may never
		// have been opened.
		if (blackMarketPanel == null)
		{
			blackMarketPanel = BlackMarketPanel.NewBlackMarketPanel();
		}
		blackMarketPanel.gameObject.SetActive(true);
	}

    public void BackButtonClick()
    {
        functionsPanel.gameObject.SetActive(true);
        RefreshMenuReminders();
        labPanel.gameObject.SetActive(false);
		weaponPanel.gameObject.SetActive(false);
        libraryPanel.gameObject.SetActive(false);
        levelChoosePanel.gameObject.SetActive(false);
		gameRoundPanel.gameObject.SetActive(false);
        langButtonsPanel.gameObject.SetActive(false);
        roundLogsPanel.gameObject.SetActive(false);
        if(blackMarketPanel)
            blackMarketPanel.gameObject.SetActive(false);
    }

    public void BackToTitleButtonClick()
    {
        basePanel.gameObject.SetActive(true);
        functionsPanel.gameObject.SetActive(false);
    }

    public void GoButtonClick()
    {
        if (enteringPlanet)
            return;
        // GoButtonClick passes itself as the callback, and the run does not start while
        // AllowNewRun returns false.
        if (!RunRecoveryUI.AllowNewRun(GoButtonClick))
            return;
		// Both the level chosen in the panel and the game manager's current planet are checked; if
		// either is restricted, the notice is refreshed and nothing else happens.
		if (MobilePlanetAccess.IsRestricted(levelChoosePanel.currentLevelData)
			|| MobilePlanetAccess.IsRestricted(GameManager.instance.currentPlanetDataSO))
		{
			levelChoosePanel.RefreshAccessNotice();
			MobilePlanetAccess.Notify();
			return;
		}
		// A recovered run keeps its existing difficulty settings instead of taking the panel's
		// choice.
		if (!RunRecovery.Requested)
			ApplySelectedDifficulty();

        enteringPlanet = true;
        try
        {
            SceneChangeCanvas.instance.CloudIn(true);
            SceneChangeCanvas.instance.MaskIn(ReachPlanet);
        }
        catch
        {
            enteringPlanet = false;
            throw;
        }
    }
	/// <summary>
	/// The chosen difficulty sets the monster health, count and speed multipliers:
	/// 1/1/1, 1.5/1.5/1.2 or 2/2/1.4.
	/// </summary>
	void ApplySelectedDifficulty()
	{
		// Index 0 is used when no difficulty data is present.
		GameManager.instance.levelDifficultyIndex = 0;
		if (levelChoosePanel && levelChoosePanel.currentLevelDifficultyData != null)
			GameManager.instance.levelDifficultyIndex = levelChoosePanel.currentLevelDifficultyData.currentChooseDifficultyIndex;

		// An index outside 0–2 matches no case and leaves the multipliers at their previous
		// values; for example, index 1 gives 1.5x health and count and 1.2x speed.
		switch (GameManager.instance.levelDifficultyIndex)
		{
			case 0:
				GameManager.instance.monsterHealthMultiplier = 1f;
				GameManager.instance.monsterCountMultiplier = 1f;
				GameManager.instance.monsterSpeedMultiplier = 1f;
				break;
			case 1:
				GameManager.instance.monsterHealthMultiplier = 1.5f;
				GameManager.instance.monsterCountMultiplier = 1.5f;
				GameManager.instance.monsterSpeedMultiplier = 1.2f;
				break;
			case 2:
				GameManager.instance.monsterHealthMultiplier = 2f;
				GameManager.instance.monsterCountMultiplier = 2f;
				GameManager.instance.monsterSpeedMultiplier = 1.4f;
				break;
		}
	}
	void ReachPlanet()
	{
		try
		{
			// The access check runs again when the mask closes; on a restriction only the notice
			// is shown, and finally still releases the guard and removes the mask.
			if (MobilePlanetAccess.IsRestricted(GameManager.instance.currentPlanetDataSO))
			{
				MobilePlanetAccess.Notify();
				return;
			}
			levelChoosePanel.gameObject.SetActive(false);
			GameManager.instance.LevelStart();
		}
		finally
		{
			enteringPlanet = false;
			SceneChangeCanvas.instance.MaskOut();
		}
	}

	public void QuitButtonClick()
	{
		GameManager.instance.QuitGame();
	}
	public void LangButtonClick()
	{
		basePanel.gameObject.SetActive(false);
		langButtonsPanel.gameObject.SetActive(true);

	}
	public void ShowTitle()
	{
		ShowLabReturnHint();
		UpdateLogPanel.UpdateVersionLabel(this);
		titleEN.gameObject.SetActive(true);
		titleZH.gameObject.SetActive(false);
		// The Chinese title image is used only for Lang.zh; every other language keeps the English
		// image.
		if (LocalizationManager.Instance && LocalizationManager.Instance.CurrentLang == Lang.zh)
		{
			titleEN.gameObject.SetActive(false);
			titleZH.gameObject.SetActive(true);
		}
        demoText.gameObject.SetActive(false);
        if(DebugManager.instance.demo)
        {
            DemoBadgeStyle.Apply(demoText);
            demoText.gameObject.SetActive(true);
        }
	}

    public void OptionsButtonClick()
    {
        if(optionsPanel == null)
        {
            optionsPanel = Instantiate(Resources.Load<OptionsPanel>("Prefab/ui/optionsPanel"));
            // Setting transform.parent keeps the world position, so local position and scale are
            // reset right after to sit the panel at the canvas origin at normal size.
            optionsPanel.transform.parent = transform;
            optionsPanel.transform.localPosition = Vector3.zero;
            optionsPanel.transform.localScale = Vector3.one;
        }

        optionsPanel.gameObject.SetActive(true);
    }


	public void LevelButtonClick()
	{
		levelChoosePanel.gameObject.SetActive(true);
		functionsPanel.gameObject.SetActive(false);
	}
    public void RoundLogButtonClick()
    {
        roundLogsPanel.gameObject.SetActive(true);
        functionsPanel.gameObject.SetActive(false);
    }

	public void AddWishlistButtonClick()
	{
		Application.OpenURL("https://store.steampowered.com/app/4271680/4/");
	}
}
