/*
 * Holds developer test switches and the keyboard shortcuts for test actions. Every public bool
 * except demo is stored in PlayerPrefs under its own field name. Awake loads them, SetValue
 * changes one and saves all, and GetValue reads one by name. Update lets shortcut keys act only in
 * the editor or when the options file shows the debug page. It also blocks them while a text
 * field, modal or choose panel is open.
 */
using System.Reflection;
using UnityEngine;

public class DebugManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; other code such as DataManager.SetData reads the switches through it.
    /// </summary>
    public static DebugManager instance;

    private void Awake()
    {
        instance = this;
        LoadOptions();
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Shortcuts work in the editor, or on a Steam build when the testing page is enabled. Update
    /// always passes true for steam, so outside the editor the testing page option alone decides.
    /// </summary>
    public static bool ShortcutsAllowed(bool editor, bool steam, bool testingPageEnabled)
    {
        return editor || (steam && testingPageEnabled);
    }

    void Update()
    {
        // While TrainingRange reports active, a frame with H pressed ends here, so H adds no relic
        // and no other shortcut runs in that frame.
        if (TrainingRange.IsActive && Input.GetKeyDown(KeyCode.H))
        {
            return;
        }
        // Null-checked in steps so a missing GameFileManager or options file counts as the page
        // being off.
        bool testingPageEnabled = GameFileManager.instance
            && GameFileManager.instance.currentOptionsFile != null
            && GameFileManager.instance.currentOptionsFile.showDebugPage;

        if (!ShortcutsAllowed(Application.isEditor, true, testingPageEnabled))
        {
            return;
        }

        // Keys typed into a focused legacy or TextMeshPro input field must not also trigger
        // shortcuts.
        GameObject selectedObject = UnityEngine.EventSystems.EventSystem.current
            ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject
            : null;
        if (selectedObject)
        {
            UnityEngine.UI.InputField inputField = selectedObject.GetComponentInParent<UnityEngine.UI.InputField>();
            TMPro.TMP_InputField tmpInputField = selectedObject.GetComponentInParent<TMPro.TMP_InputField>();
            if ((inputField && inputField.isFocused) || (tmpInputField && tmpInputField.isFocused))
            {
                return;
            }
        }

        if (WaveReportFlow.ModalOpen || UpdateLogPanel.ModalOpen)
        {
            return;
        }

        // U grants a commander level, but not while a level-up reward panel exists; the run is
        // first marked as a debug run for the endless leaderboard.
        if (Input.GetKeyDown(KeyCode.U)
            && CommanderLevelManager.instance
            && !CommanderLevelUpRewardPanel.instance)
        {
            EndlessLeaderboard.MarkDebugRun();
            CommanderLevelManager.instance.LevelUp();
            return;
        }

        // The remaining shortcuts need an active game canvas and the Fighting state.
        GameCanvas gameCanvas = GameCanvas.instance;
        if (!gameCanvas || !gameCanvas.isActiveAndEnabled
            || !GameManager.instance || GameManager.instance.thisGameState != GameManager.GameState.Fighting)
        {
            return;
        }

        if (!Input.GetKeyDown(KeyCode.F)
            && !Input.GetKeyDown(KeyCode.G)
            && !Input.GetKeyDown(KeyCode.H)
            && !Input.GetKeyDown(KeyCode.J))
        {
            return;
        }

        // No second panel opens while a debug, weapon or relic choose panel is already under the
        // canvas.
        if (gameCanvas.GetComponentInChildren<DebugAddWeaponPanel>()
            || gameCanvas.GetComponentInChildren<DebugAddRelicPanel>()
            || gameCanvas.GetComponentInChildren<WeaponChoosePanel>()
            || gameCanvas.GetComponentInChildren<RelicChoosePanel>())
        {
            return;
        }

        EndlessLeaderboard.MarkDebugRun();
        // If several keys are pressed in one frame, only the first in the order F, G, H, J acts.
        if (Input.GetKeyDown(KeyCode.F))
        {
            gameCanvas.SpawnWeaponChoosePanel();
        }
        else if (Input.GetKeyDown(KeyCode.G))
        {
            gameCanvas.DebugAddWeapon();
        }
        else if (Input.GetKeyDown(KeyCode.H))
        {
            gameCanvas.DebugAddRelic();
        }
        else if (Input.GetKeyDown(KeyCode.J))
        {
            gameCanvas.SpawnRelicChoosePanel();
        }
    }

    public bool monsterOneHitDead;
    public bool skipMiningTime;
    public bool justMining;
    public bool rich;
    public bool richInPlanet;
    public bool monsterCantHurt;
    public bool baseOneHitDestroy;
    public bool baseInvincible;
    public bool fiveTimeSpeedWhenMining;
    public bool weaponsEqualityDamage;
    public bool allUnlocked;
    public bool tenTimesBullet;
    public bool tenTimesMonster;
    public bool noLimitRefresh;
    public bool skipToLastWave;
    public bool showAllLabUpgradeContainer;
    public bool oneWavePass;
    public bool noMonsterDeadBodyEffect;
    public bool freeToGetAllWeapons;
    public bool upgradeTenTimesUnlockRelicCount;
    public bool unlockAllRelic;
    public bool fiveTimesRelicGet;
    public bool tenTimesMiningRobot;
    [Header("Testing tools (disabled by default)")]
    [Tooltip("显示无尽模式每 5 波的存档进入节点")]
    public bool enableEndlessCheckpointEntry;
    [Tooltip("显示托管入口，允许自动升级和选择补给")]
    public bool enableAutoPlay;
    [Tooltip("在关卡选择页面显示靶场入口")]
    public bool enableTrainingRange;
    /// <summary>
    /// The reflection below does not skip static fields: GetFields with no flags returns public
    /// static fields too, so this bool is read from and written to PlayerPrefs like the others.
    /// </summary>
    public static bool useLocalSaveFile;

    /// <summary>
    /// demo is never loaded or saved. When it is true, LoadOptions forces every other bool to false
    /// and SetValue refuses all changes. Its own value comes from the serialized object data.
    /// </summary>
    [Space(30)]
    public bool demo;



    /// <summary>
    /// Reads each bool other than demo from PlayerPrefs, where 1 means true and a missing key gives
    /// false, so new switches start off.
    /// </summary>
    public void LoadOptions()
    {
        System.Reflection.FieldInfo[] fi = GetType().GetFields();//获取所有变量值
        foreach (FieldInfo v in fi)
        {
            if (v.FieldType == typeof(bool) && !(v.Name == "demo"))//判断类型
            {
                if (demo)
                {
                    v.SetValue(this, false);
                }
                else
                {
                    bool value = PlayerPrefs.GetInt(v.Name, 0) == 1;
                    v.SetValue(this, value);
                }
            }
        }
    }
    /// <summary>
    /// Writes 1 or 0 per bool under its field name, then flushes PlayerPrefs to disk.
    /// </summary>
    [ContextMenu("save options")]
    public void SaveOptions()
    {
        System.Reflection.FieldInfo[] fi = GetType().GetFields();//获取所有变量值
        foreach (FieldInfo v in fi)
        {
            if (v.FieldType == typeof(bool) && !(v.Name == "demo"))//判断类型
            {
                int value = (bool)v.GetValue(this) ? 1 : 0;
                PlayerPrefs.SetInt(v.Name, value);
            }
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns false both for a switch that is off and for a name that matches no bool field.
    /// </summary>
    public bool GetValue(string _string)
    {
        System.Reflection.FieldInfo[] fi = GetType().GetFields();//获取所有变量值
        foreach (FieldInfo v in fi)
        {
            if (v.FieldType == typeof(bool))//判断类型
            {
                if (v.Name == _string)
                {
                    return (bool)v.GetValue(this);
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Every change saves all switches at once. A change to enableTrainingRange also passes the
    /// title canvas to TrainingRange.ConfigureEntry when a title canvas exists.
    /// </summary>
    public void SetValue(string _string, bool _value)
    {
        if (demo || _string == "demo") { return; }

        System.Reflection.FieldInfo[] fi = GetType().GetFields();//获取所有变量值
        foreach (FieldInfo v in fi)
        {
            if (v.Name == _string)
            {
                v.SetValue(this, _value);
            }
        }
        SaveOptions();

        if (_string == "enableTrainingRange" && TitleCanvas.instance)
        {
            TrainingRange.ConfigureEntry(TitleCanvas.instance);
        }
    }
}
