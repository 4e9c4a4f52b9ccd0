/*
 * Holds the game's translated strings. Awake keeps a single persistent instance, loads a CSV from
 * Resources into a key-to-language table, and picks the language from the saved preference or else
 * from Steam or the OS. Get looks up text in the current language with fallbacks. SetLanguage
 * changes the language, saves it and notifies listeners through both the OnLanguageChanged event
 * and the registered LocalizeText list. Get and SetLanguage call Load lazily, and the table is
 * read only once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Steamworks;
using UnityEngine;


/// <summary>
/// 多语言管理器：加载 Resources/Localization/xxx.csv
/// CSV 格式：第一行为 Header（Key, en, zh, ru, ptbr, es, de）＋下一行为内容
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance destroys itself in Awake.
    /// </summary>
    public static LocalizationManager Instance { get; private set; }

    [SerializeField]
    Lang defaultLang = Lang.zh; // 默认中文


    // 内存表：Key -> 各语言文本
    private readonly Dictionary<string, Dictionary<Lang, string>> _table =
        new Dictionary<string, Dictionary<Lang, string>>();

    public event Action OnLanguageChanged;
    /// <summary>
    /// Set after the first load attempt even if the file is missing, so the load and its error are
    /// not repeated.
    /// </summary>
    private bool _loaded = false;
    /// <summary>
    /// Lets the first SetLanguage pass the same-language check even when the chosen language equals
    /// the initial en, so listeners still get an initial notification.
    /// </summary>
    private bool _languageInitialized = false;
    private const string PlayerPrefKey = "LANG";
    private const string CsvResourcePath = "Localization/outpost4";

    public List<LocalizeText> allLocalizeTextList = new List<LocalizeText>();

    public Lang CurrentLang { get; private set; } = Lang.en;


    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        Load();
        // A saved value must parse and be a defined member; "99" parses but fails IsDefined, so it
        // falls back to the Steam guess.
        string saved = PlayerPrefs.GetString(PlayerPrefKey, "");
        if (!string.IsNullOrEmpty(saved) &&
            Enum.TryParse<Lang>(saved, out var parsed) &&
            Enum.IsDefined(typeof(Lang), parsed))
        {
            // Not saved again, since the value came from storage or was guessed rather than chosen
            // by the player.
            SetLanguage(parsed, false);
        }
        else
        {
            SetLanguage(GuesLangFromSteam(), false);
        }
    }

    private void OnApplicationFocus(bool focused)
    {
    }



    /// <summary>
    /// 通过系统语言获取语言
    /// </summary>
    /// <returns></returns>
    Lang GuestLangFromSystem()
    {
        var sys = Application.systemLanguage;
        switch (sys)
        {
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
                return Lang.zh;
            case SystemLanguage.Russian:
                return Lang.ru;
            case SystemLanguage.Portuguese:
                return Lang.ptbr;  //存疑
            case SystemLanguage.Spanish:
                return Lang.es;
            case SystemLanguage.German:
                return Lang.de;
            case SystemLanguage.Japanese:
                return Lang.ja;
            case SystemLanguage.French:
                return Lang.fr;
            case SystemLanguage.Polish:
                return Lang.pl;
            case SystemLanguage.Korean:
                return Lang.ko;
            case SystemLanguage.ChineseTraditional:
                return Lang.zhTW;
            case SystemLanguage.Italian:
                return Lang.it;
            default:
                return Lang.en;
        }
    }

    /// <summary>
    /// 通过steam语言获取语言
    /// </summary>
    /// <returns></returns>
    Lang GuesLangFromSteam()
    {
        // Without an initialised Steam client, the OS language decides.
        if (!SteamManager.Initialized)
            return GuestLangFromSystem();

        var lang = SteamApps.GetCurrentGameLanguage();

        // Maps Steam language names; both spanish and latam give es, and any unlisted name gives
        // en.
        switch (lang)
        {
            case "english":
                return Lang.en;
            case "schinese":
                return Lang.zh;

            case "russian":
                return Lang.ru;

            case "brazilian":
                return Lang.ptbr;

            case "spanish":
            case "latam":
                return Lang.es;

            case "german":
                return Lang.de;
            case "japanese":
                return Lang.ja;

            case "french":
                return Lang.fr;

            case "polish":
                return Lang.pl;

            case "koreana":
                return Lang.ko;

            case "tchinese":
                return Lang.zhTW;

            case "italian":
                return Lang.it;

            default:
                return Lang.en;
        }
    }




    /// <summary>
    /// 切换语言（并持久化到 PlayerPrefs）
    /// </summary>
    public void SetLanguage(Lang lang, bool save = true)
    {
        // The save happens before the early return, so picking the current language again still
        // rewrites the preference but fires nothing.
        if (!_loaded)
        {
            Load();
        }
        if (save)
        {
            PlayerPrefs.SetString(PlayerPrefKey, lang.ToString());
            PlayerPrefs.Save();
        }
        if (_languageInitialized && CurrentLang == lang) return;
        CurrentLang = lang;
        _languageInitialized = true;
        // Event listeners run first, then registered LocalizeText components; a component that is
        // both subscribed and registered refreshes twice.
        OnLanguageChanged?.Invoke();
        RefreshLocalizeTextes();
    }

    /// <summary> 查询文本，key 不存在时回退显示 key 方便调试 </summary>
    public string Get(string key)
    {
        if (!_loaded)
        {
            Load();
        }
        // Order is current language, then defaultLang, then "#"+key, and empty cells count as
        // missing; e.g. a key with an empty ja cell shows the default-language text when Japanese
        // is selected.
        if (_table.TryGetValue(key, out var perLang))
        {
            if (perLang.TryGetValue(CurrentLang, out var txt) && !string.IsNullOrEmpty(txt))
                return txt;
            // fallback 到默认语言
            if (perLang.TryGetValue(defaultLang, out var def) && !string.IsNullOrEmpty(def))
                return def;
        }
        return "#" + key;
    }

    /// <summary> 查询文本，key 不存在时回退显示 key 方便调试 </summary>
    public string Get(string key, params object[] args)
    {
        // A bad format, such as {2} with only two args, returns the unformatted text instead of
        // throwing.
        string Format = Get(key);
        try
        {
            return string.Format(CultureInfo.InvariantCulture, Format, args);
        }
        catch
        {
            return Format; //格式非法时回到原文本
        }
    }

    /// <summary> 外部可手动加载 </summary>
    public void Load()
    {
        // After parsing, Init runs on every active LocalizeText, so text shown before the table
        // existed gets refreshed.
        if (_loaded) return;

        TextAsset csv =
            Resources.Load<TextAsset>(CsvResourcePath);
        if (csv == null)
        {
            Debug.LogError($"no file");
            _loaded = true; // 避免重复报错
            return;
        }
        ParseCsv(csv.text);
        _loaded = true;

        // 通知所有 LocalizeText
        var locTexts = FindObjectsOfType<LocalizeText>();
        foreach (var lt in locTexts)
            lt.Init();
        OnLanguageChanged?.Invoke();
    }

    //--------------------------------------------------------------

    private void ParseCsv(string csv)
    {
        _table.Clear();

        // Lines are split before quotes are read, so a quoted cell cannot span lines. Blank lines
        // are dropped, and a header-only file leaves the table empty.
        string[] lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length <= 1) return;

        // Header
        List<string> headers = SplitCsvLine(lines[0]);
        List<Lang> langs = new List<Lang>();
        // Header column i maps to langs[i-1]; an unknown name maps to defaultLang. With header
        // Key,en,xx,zh and default zh, the xx cell is stored as zh, then overwritten by the zh
        // column.
        for (int i = 1; i < headers.Count; i++)   // 跳过 Key 列
        {
            if (Enum.TryParse(headers[i].Trim(), out Lang l))
                langs.Add(l);
            else
                langs.Add(defaultLang);
        }

        for (int i = 1; i < lines.Length; i++)
        {
            List<string> cols = SplitCsvLine(lines[i]);
            if (cols.Count < 1) continue;

            string key = cols[0].Trim();
            if (string.IsNullOrEmpty(key)) continue;

            if (!_table.TryGetValue(key, out var langDict))
            {
                langDict = new Dictionary<Lang, string>();
                _table[key] = langDict;
            }

            // Cells beyond the header's languages are ignored; a short row leaves its missing
            // languages unset.
            for (int j = 1; j < cols.Count && j <= langs.Count; j++)
            {
                langDict[langs[j - 1]] = cols[j];
            }
        }
    }

    /// <summary>
    /// 简易 CSV 分行，支持双引号包裹含逗号的单元格
    /// </summary>
    private List<string> SplitCsvLine(string line)
    {
        // Quotes only toggle the state and are dropped, so "" yields nothing, and commas inside
        // quotes stay in the cell: a,"b,c" gives [a] and [b,c]. A trailing comma adds an empty
        // last cell.
        var columns = new List<string>();
        bool inQuote = false;
        string current = "";
        foreach (char c in line)
        {
            if (c == '"')
            {
                inQuote = !inQuote;            // 切换引号状态
                continue;                      // 不把引号写进内容
            }
            if (c == ',' && !inQuote)
            {
                columns.Add(current);
                current = "";
            }
            else
                current += c;
        }
        columns.Add(current);
        return columns;
    }

    //本地化模块

    public void AddLocalizeText(LocalizeText localizeText)
    {
        // Duplicates are ignored, so each component is refreshed once per RefreshLocalizeTextes.
        if (!allLocalizeTextList.Contains(localizeText))
        {
            allLocalizeTextList.Add(localizeText);
        }
    }

    public void RemoveLocalizeText(LocalizeText localizeText)
    {
        if (allLocalizeTextList.Contains(localizeText))
        {
            allLocalizeTextList.Remove(localizeText);
        }
    }

    /// <summary>
    /// Called by SetLanguage right after the event fires.
    /// </summary>
    public void RefreshLocalizeTextes()
    {
        foreach (var item in allLocalizeTextList)
        {
            item.Refresh();
        }
    }
}
