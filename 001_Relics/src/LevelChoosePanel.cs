/*
 * Builds the planet-choice screen. Start loads every LevelDataSO under the Resources path
 * levelDataSOs/formalLevels and clones one LevelDataContainer for each planet not flagged
 * hideInLevelChoosePanel. ShowLevelDetail then fills the detail area with that planet's image,
 * description, ore drop shares and three difficulty slots. Containers call back through the static
 * instance, and ChooseLevelDataContainer stores the pick in GameManager.currentPlanetIndex before
 * redrawing. currentLevelData holds the planet on display, which a preview can make differ from
 * that index.
 */
using System.Collections.Generic;

//点击行星容器并显示详情

using UnityEngine;
using UnityEngine.UI;

public class LevelChoosePanel : PanelBase {
    public float containerDistance = 200;
    public float arrowOffset = 200;

    /// <summary>
    /// Set in Awake. LevelDataContainer and LevelDifficultyContainer reach the panel through it,
    /// and the last panel to wake overwrites it.
    /// </summary>
    public static LevelChoosePanel instance;

    public int rowContainersCount = 5;   //一行由有几个行星容器

    private StarChartNavigation starChart;

    public LevelDataContainer containerPrefab;
    public List<LevelDataContainer> containerList;

    public LevelDataContainer currentChoosedLevelDataContainer;
    public Image selectBox;
    public Image arrow;

    /// <summary>
    /// Filled only in Start and null until then, which the guards in RefreshLanguage and
    /// ShowLevelDetail check for.
    /// </summary>
    LevelDataSO[] levelDataSOs;

    public Image planetBgImage;
    public Text currentPlanetDescText;

    public OreDropChanceContainer oreDropChanceContainerPrefab;
    public List<OreDropChanceContainer> oreDropChanceContainerList;

    public LevelDataSO currentLevelData;

    public LevelDifficultyContainer levelDifficultyContainerPrefab;
    public List<LevelDifficultyContainer> levelDifficultyContainerList=new List<LevelDifficultyContainer>();

    /// <summary>
    /// Save record for currentLevelData's difficulties, or null when the save has none.
    /// LevelDifficultyContainer writes the chosen difficulty into it.
    /// </summary>
    public LevelDifficultyData currentLevelDifficultyData;

    public Text levelDifficultyText;
    void Awake() {
        instance = this;
    }
    // Start is called before the first frame update
    void Start() {
        levelDataSOs = Resources.LoadAll<LevelDataSO>("levelDataSOs/formalLevels");
        SpawnContainers();
        ShowLevelDetail();
    }
    void OnEnable()
    {
        FadeIn();
        if (LocalizationManager.Instance)
        {
            // Removing before adding keeps a single subscription when the panel is enabled more
            // than once.
            LocalizationManager.Instance.OnLanguageChanged -= RefreshLanguage;
            LocalizationManager.Instance.OnLanguageChanged += RefreshLanguage;
        }
        // On first activation OnEnable runs before Start, so this call finds levelDataSOs null and
        // stops after the entry configuration.
        RefreshLanguage();
    }

    void OnDisable()
    {
        if (LocalizationManager.Instance)
            LocalizationManager.Instance.OnLanguageChanged -= RefreshLanguage;
    }

    void RefreshLanguage()
    {
        if (TitleCanvas.instance)
            TrainingRange.ConfigureEntry(TitleCanvas.instance);
        if (levelDataSOs == null || !currentLevelData) return;
        RefreshAccessNotice();
        ShowLevelDifficultyPanel();
        if (starChart) starChart.Refresh();
    }

    //选择行星容器
    void SpawnContainers() {
        //全部隐藏并销毁
        containerPrefab.gameObject.SetActive(false);
        // The prefab is kept inactive as a template. Old clones are destroyed so a repeat call
        // does not duplicate planets.
        foreach (var item in containerList)
        {
            if (item)
            {
                item.gameObject.SetActive(false);
                Destroy(item.gameObject);
            }
        }
        containerList = new List<LevelDataContainer>();
        foreach (var item in levelDataSOs) {
            //有的行星是不能在这里选择的
            if (item.hideInLevelChoosePanel)
                continue;
            var container = Instantiate(containerPrefab, containerPrefab.transform.parent);
            container.gameObject.SetActive(true);
            containerList.Add(container);
            container.SetLevelDataSO(item);
        }
        //按顺序排行星
        SortContainers();
    }

    void SortContainers() {
        // StarChartNavigation.Build receives the panel. Its result is kept for the Refresh in
        // RefreshLanguage and the Focus in ShowLevelDetail.
        starChart = StarChartNavigation.Build(this);
    }


    //点击行星容器
    public void ChooseLevelDataContainer(LevelDataContainer container) {
        // Hidden or locked planets ignore the click. A restricted planet is only previewed: it is
        // shown without changing GameManager's planet index.
        if (!container || !LevelDataContainer.IsRevealed(container.levelDataSO)) return;
        if (MobilePlanetAccess.IsRestricted(container.levelDataSO))
        {
            ShowLevelDetail(container.levelDataSO);
            return;
        }
        // The choice is stored first because the parameterless ShowLevelDetail reads it back from
        // GameManager.
        GameManager.instance.SetPlanetIndex(container.levelDataSO.levelIndex);
        ShowLevelDetail();
    }


    //显示选中的行星详情
    //如果不显式设定关卡，默认显示当前选中的行星
    //当前行星未解锁时，显示编号最小的已解锁行星
    public void ShowLevelDetail(LevelDataSO preview=null) {
        if (levelDataSOs == null)
            return;
        // An unrevealed preview is rejected before any state changes.
        if (preview && !LevelDataContainer.IsRevealed(preview)) return;

        if (preview)
        {
            currentLevelData = preview;
        }
        else
        {
            // Picks the planet whose levelIndex matches GameManager's index. With duplicate
            // indices the last match wins; with no match currentLevelData keeps its old value.
            foreach (var item in levelDataSOs)
            {
                if (item.levelIndex == GameManager.instance.currentPlanetIndex)
                {
                    currentLevelData = item;
                }
            }
        }

        //找不到记录的存档时
        if (!LevelDataContainer.IsRevealed(currentLevelData))
        {
            // Fallback picks the revealed planet with the lowest levelIndex, so revealed indices
            // 4, 2 and 7 give 2, and saves that index back to GameManager. If nothing is revealed,
            // currentLevelData stays null and the screen is left unchanged.
            currentLevelData = null;
            foreach (var item in levelDataSOs)
            {
                if (LevelDataContainer.IsRevealed(item))
                {
                    if (!currentLevelData || item.levelIndex < currentLevelData.levelIndex)
                    {
                        currentLevelData = item;
                    }
                }
            }
            if (!currentLevelData) return;
            GameManager.instance.SetPlanetIndex(currentLevelData.levelIndex);
        }

        // If no clone matches, the previously chosen container is kept.
        foreach (var item in containerList) {
            if (item.levelDataSO == currentLevelData) {
                currentChoosedLevelDataContainer = item;
            }
        }



        planetBgImage.sprite = currentLevelData.levelImage;
        RefreshAccessNotice();


        GameEngine.FixImageWithSize(planetBgImage, 400);

        ShowOreDropChancePanel();
        ShowLevelDifficultyPanel();

        // 星图聚焦到选中项
        if (starChart) starChart.Focus();
    }

    void Update() {
    }

    // 简介里的能力受限提示。
    public void RefreshAccessNotice()
    {
        if (!currentLevelData) return;
        // A restricted planet gets a coloured bold limit line placed before its description.
        bool restricted = MobilePlanetAccess.IsRestricted(currentLevelData);
        currentPlanetDescText.text = (restricted ? "<color=#FFC75C><b>" + MobilePlanetAccess.Limit + "</b></color>\n\n" : "") +
            currentLevelData.GetLevelDesc();
        // Searches child buttons, inactive ones included, for persistent onClick listeners named
        // GoButtonClick and updates each one's departure notice. The showing flag in
        // MobilePlanetDepartureNotice keeps repeat calls from re-reading label states.
        foreach (var button in GetComponentsInChildren<Button>(true))
        {
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                if (button.onClick.GetPersistentMethodName(i) != "GoButtonClick") continue;
                MobilePlanetDepartureNotice.Apply(button, currentPlanetDescText.font, restricted);
            }
        }
    }

    //显示掉落物的概率
    public void ShowOreDropChancePanel() {
        // Uses the same rebuild pattern as the planet list: hide the template, destroy the old
        // clones, then make one clone per ore entry.
        oreDropChanceContainerPrefab.gameObject.SetActive(false);

        foreach (var item in oreDropChanceContainerList) {
            if (item) {
                item.gameObject.SetActive(false);
                Destroy(item.gameObject);
            }
        }
        oreDropChanceContainerList = new List<OreDropChanceContainer>();

        // Chances are relative weights, each shown as its share of the sum. For example, weights 1
        // and 3 give a total of 4 and display 25% and 75%.
        float allChances = 0;

        foreach (var item in currentLevelData.oreWithChanceList) {
            allChances += item.chance;
        }


        foreach (var item in currentLevelData.oreWithChanceList) {
            var container = Instantiate(oreDropChanceContainerPrefab, oreDropChanceContainerPrefab.transform.parent);
            container.gameObject.SetActive(true);
            oreDropChanceContainerList.Add(container);
            container.SetOreDataSO(item.oreDataSO);
            // The "#" format rounds to a whole number, so weights 1, 1 and 1 show 33% each.
            container.ShowString((item.chance / allChances * 100).ToString("#") + "%");
        }
    }

    //显示关卡难度
    public void ShowLevelDifficultyPanel() {
        //先删掉以前生成的容器
        foreach(var item in levelDifficultyContainerList)
        {
            if (item)
            {
                Destroy(item.gameObject);
            }
        }
        levelDifficultyContainerList = new List<LevelDifficultyContainer>();

        // Matches levelName against levelNameKey; the last matching record wins.
        currentLevelDifficultyData = null;
        //先寻找当前存档内的这个关卡的难度数据
        foreach(var item in GameFileManager.instance.currentGameFile.unlockedLevelDifficultyDataList)
        {
            if (item.levelName == currentLevelData.levelNameKey)
            {
                currentLevelDifficultyData = item;
            }
        }

        //显示3个难度不同的星星。
        levelDifficultyContainerPrefab.gameObject.SetActive(false);

        // Builds three slots, indices 0 to 2, matching the difficulty names and multipliers used
        // below.
        for(int i = 0; i < 3; i++)
        {
            var newContainer = Instantiate(levelDifficultyContainerPrefab, levelDifficultyContainerPrefab.transform.parent);
            newContainer.gameObject.SetActive(true);
            levelDifficultyContainerList.Add(newContainer);

            newContainer.difficultyIndex = i;

            //重置解锁信息
            newContainer.unlocked = false;
            newContainer.choosed = false;
            //1号难度总是解锁的
            if (i == 0)
            {
                // This is the default when the save has no record. A record's unlocked list below
                // replaces it, slot 0 included.
                newContainer.unlocked = true;
            }

            //存在存档里，有相关记录
            if (currentLevelDifficultyData != null)
            {
                //检查解锁的难度中，有没有这个数据
                newContainer.unlocked = currentLevelDifficultyData.unlockedLevelDifficultyList.Contains(i);
                //是否是当前选中的关卡难度
                if (newContainer.difficultyIndex == currentLevelDifficultyData.currentChooseDifficultyIndex)
                {
                    newContainer.choosed = true;
                }
                //是否通关了
                if (currentLevelDifficultyData.passedLevelDifficultyList.Contains(newContainer.difficultyIndex))
                {
                    newContainer.passed = true;
                }
            }
            //显示当前容器
            newContainer.ShowContainer();
        }


        //显示文本。
        var num = 0;
        // Multipliers follow the saved chosen difficulty, or difficulty 0 when there is no record.
        // An index outside 0-2 leaves every factor at 1, which shows as 100%.
        if (currentLevelDifficultyData != null)
        {
            num = currentLevelDifficultyData.currentChooseDifficultyIndex;
        }

        float levelDifficultyMonsterHealthChance = 1;
        float levelDifficultyMonsterCountChance = 1;
        float levelDifficultyMonsterSpeedChance = 1;

        switch (num)
        {
            case 0:
                levelDifficultyMonsterHealthChance = 1f;
                levelDifficultyMonsterCountChance = 1f;
                levelDifficultyMonsterSpeedChance = 1f;
                break;
            case 1:
                levelDifficultyMonsterHealthChance = 1.5f;
                levelDifficultyMonsterCountChance = 1.5f;
                levelDifficultyMonsterSpeedChance = 1.2f;
                break;
            case 2:
                levelDifficultyMonsterHealthChance = 2.0f;
                levelDifficultyMonsterCountChance = 2f;
                levelDifficultyMonsterSpeedChance = 1.4f;
                break;
        }

        // Each factor is printed as a percentage after its localized label; for example,
        // difficulty 1 shows monster health 150% and monster count 150%.
        levelDifficultyText.text = LocalizationManager.Instance.Get("monsterHealth") + (levelDifficultyMonsterHealthChance * 100).ToString() + "%";
        levelDifficultyText.text += "  ";
        levelDifficultyText.text += LocalizationManager.Instance.Get("monsterCount") + (levelDifficultyMonsterCountChance * 100).ToString() + "%";
        levelDifficultyText.text += "  ";
        levelDifficultyText.text += LocalizationManager.Instance.Get("monsterSpeed") + (levelDifficultyMonsterSpeedChance * 100).ToString() + "%";
    }
}
