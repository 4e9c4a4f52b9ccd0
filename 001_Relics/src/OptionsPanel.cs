/*
 * Tabbed options window with language, audio, graphics, system and a hidden debug page. ShowPanel
 * copies the current options file into the controls without firing their change events. It shows
 * only the selected page and brightens that page's tab mark. The change handlers go through
 * SaveOptions, which reads the audio controls back, saves the game file and also stores the
 * options as JSON in PlayerPrefs. On the first ShowPanel, a mining gold flight toggle is cloned
 * from the fullscreen toggle. Ten System tab clicks in a row unlock the debug page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsPanel : MonoBehaviour
{
    public enum OptionEnum
    {
        Language,
        Audio,
        Graphics,
        System,
        Debug
    }
    public OptionEnum thisOptionEnum;

    public Toggle noBgmToggle;
    public Toggle noAudioToggle;
    public Toggle noOreAudioToggle;
    public Slider bgmVolumeSlider;
    public Slider audioVolumeSlider;
    public Toggle fullScreenToggle;
    /// <summary>
    /// Not serialized. EnsureMiningGoldFlightToggle creates it, and ShowPanel depends on it
    /// existing.
    /// </summary>
    Toggle miningGoldFlightToggle;
    public Text resolutionIndexText;

    /// <summary>
    /// After SetResolutionDropDown, this holds the deduplicated list, and each index matches the
    /// dropdown option at the same position.
    /// </summary>
    public Resolution[] resolutions;
    public Resolution currentResolution;
    public Dropdown resolutionDropDown;

    public Image languagePageMark;
    public Image audioPangeMark;
    public Image graphicPageMark;
    public Image systemPageMark;
    public Image debugPageMark;

    public GameObject languagePanel;
    public GameObject audioPanel;
    public GameObject graphicsPanel;
    public GameObject systemPanel;
    public GameObject debugPanel;

    public Button clearFileButton;

    /// <summary>
    /// Counts consecutive clicks on the System tab; any other tab resets it to zero.
    /// </summary>
    public int clickingSystemPageMarkTime = 0;

    void Start()
    {
        thisOptionEnum = OptionEnum.Language;
        ShowPanel();
        SetResolutionDropDown();
    }

    public void ShowPanel()
    {
        OptionsFile optionsFile = GameFileManager.instance.currentOptionsFile;
        EnsureMiningGoldFlightToggle();
        VisualOptionsPanel.Configure(this);
        // The toggle shows the inverse of hideMiningGoldFlight, so "on" means the gold flight is
        // shown.
        miningGoldFlightToggle.SetIsOnWithoutNotify(!optionsFile.hideMiningGoldFlight);
        // A selected debug page that is not unlocked falls back to Language.
        if (!optionsFile.showDebugPage && thisOptionEnum == OptionEnum.Debug)
        {
            thisOptionEnum = OptionEnum.Language;
        }
        // The WithoutNotify setters keep loading values from firing NoBgmToggle and the other
        // handlers. Those handlers would re-save the file and start or stop music.
        noBgmToggle.SetIsOnWithoutNotify(optionsFile.noBgm);
        noAudioToggle.SetIsOnWithoutNotify(optionsFile.noAudio);
        noOreAudioToggle.SetIsOnWithoutNotify(optionsFile.noOreAudio);
        bgmVolumeSlider.SetValueWithoutNotify(optionsFile.bgmVolume);
        audioVolumeSlider.SetValueWithoutNotify(optionsFile.audioVolume);
        fullScreenToggle.SetIsOnWithoutNotify(Screen.fullScreen);

        languagePanel.gameObject.SetActive(false);
        audioPanel.gameObject.SetActive(false);
        graphicsPanel.gameObject.SetActive(false);
        systemPanel.gameObject.SetActive(false);
        debugPanel.gameObject.SetActive(false);

        languagePageMark.color = Color.gray;
        audioPangeMark.color = Color.gray;
        graphicPageMark.color = Color.gray;
        systemPageMark.color = Color.gray;
        debugPageMark.color = Color.gray;

        switch (thisOptionEnum)
        {
            case OptionEnum.Language:
                languagePageMark.color = Color.white;
                languagePanel.gameObject.SetActive(true);
                break;
            case OptionEnum.Audio:
                audioPangeMark.color = Color.white;
                audioPanel.gameObject.SetActive(true);
                break;
            case OptionEnum.Graphics:
                graphicPageMark.color = Color.white;
                graphicsPanel.gameObject.SetActive(true);
                break;
            case OptionEnum.System:
                systemPageMark.color = Color.white;
                systemPanel.gameObject.SetActive(true);
                break;
            case OptionEnum.Debug:
                debugPageMark.color = Color.white;
                debugPanel.gameObject.SetActive(true);
                break;
        }
        if (GameManager.instance.thisGameState == GameManager.GameState.Title)
        {
            clearFileButton.gameObject.SetActive(true);
        }
        else
        {
            clearFileButton.gameObject.SetActive(false);
        }
        // The debug tab mark stays hidden until showDebugPage is set.
        debugPageMark.gameObject.SetActive(optionsFile.showDebugPage);
    }

    /// <summary>
    /// Builds the extra toggle once. It clones the fullscreen toggle into the graphics page and
    /// replaces the cloned onValueChanged with a new empty event. This drops the serialized
    /// listeners copied from the original, so changing the new toggle does not switch fullscreen.
    /// Clearing the group keeps it out of any toggle group the original belonged to.
    /// </summary>
    private void EnsureMiningGoldFlightToggle()
    {
        if (miningGoldFlightToggle)
        {
            return;
        }

        miningGoldFlightToggle = Instantiate(fullScreenToggle, graphicsPanel.transform);
        miningGoldFlightToggle.name = "Mining gold flight toggle";
        miningGoldFlightToggle.onValueChanged = new Toggle.ToggleEvent();
        miningGoldFlightToggle.group = null;
        ((RectTransform)miningGoldFlightToggle.transform).anchoredPosition = new Vector2(0f, -100f);
        // Passing true also relabels LocalizeText components on inactive children.
        foreach (LocalizeText localized in miningGoldFlightToggle.GetComponentsInChildren<LocalizeText>(true))
        {
            localized.SetKey("miningGoldFlight");
        }
        miningGoldFlightToggle.onValueChanged.AddListener(value =>
        {
            // Stores the inverted toggle value and then saves through SaveOptions.
            GameFileManager.instance.currentOptionsFile.hideMiningGoldFlight = !value;
            SaveOptions();
        });
        miningGoldFlightToggle.gameObject.SetActive(true);
    }

    private void SetResolutionDropDown()
    {
        // On mobile, the dropdown is hidden and resolutions stays unset, which
        // SetScreenResolutionIndex also checks.
        if (MobilePlanetAccess.IsMobile)
        {
            resolutionDropDown.gameObject.SetActive(false);
            return;
        }

        resolutions = Screen.resolutions;
        List<Resolution> filteredResolutions = new List<Resolution>();
        // Screen.resolutions can list one size several times at different refresh rates. Only the
        // first entry of each width and height is kept, so 1920×1080 at 60 and 144 Hz becomes one
        // option.
        foreach (Resolution res in resolutions)
        {
            bool isDuplicate = false;
            foreach (Resolution filteredRes in filteredResolutions)
            {
                if (filteredRes.width == res.width && filteredRes.height == res.height)
                {
                    isDuplicate = true;
                }
            }
            if (!isDuplicate)
            {
                filteredResolutions.Add(res);
            }
        }
        resolutions = filteredResolutions.ToArray();
        List<Dropdown.OptionData> resOptions = new List<Dropdown.OptionData>();
        foreach (Resolution res in resolutions)
        {
            resOptions.Add(new Dropdown.OptionData(res.width.ToString() + "×" + res.height.ToString()));
        }

        currentResolution = Screen.currentResolution;

        resolutionDropDown.ClearOptions();
        resolutionDropDown.AddOptions(resOptions);
        int currentResIndex = 0;
        // The selected option is the one matching the current window size in Screen.width and
        // Screen.height, not the currentResolution stored above.
        foreach (Resolution res in resolutions)
        {
            if (res.width == Screen.width && res.height == Screen.height)
            {
                break;
            }
            currentResIndex += 1;
        }
        resolutionDropDown.SetValueWithoutNotify(currentResIndex);
    }

    /// <summary>
    /// Saves first, then stops the music when the value is true and starts it when false.
    /// </summary>
    public void NoBgmToggle(bool _value)
    {
        SaveOptions();
        if (!_value)
        {
            BgmManager.instance.PlayBgm();
            return;
        }
        BgmManager.instance.StopBgm();
    }

    /// <summary>
    /// The argument is not read; SaveOptions takes every value from the controls themselves.
    /// </summary>
    public void NoAudioToggle(bool _value)
    {
        SaveOptions();
    }
    /// <summary>
    /// Saves the slider value through SaveOptions, then asks the music manager to apply the new
    /// volume.
    /// </summary>
    public void SetBgmVolome(float _bgmVolume)
    {
        SaveOptions();
        BgmManager.instance.QuickFixBgmVolume();
    }
    /// <summary>
    /// Saves the slider value through SaveOptions, then has the audio manager reload its data.
    /// </summary>
    public void SetAudioVolume(float _audioVolume)
    {
        SaveOptions();
        AudioManager.instance.GetData();
    }

    /// <summary>
    /// Applied directly to Screen; SaveOptions does not write the fullscreen state into the options
    /// file.
    /// </summary>
    public void ChangeFullScreenToggle(bool _value)
    {
        Screen.fullScreen = _value;
        SaveOptions();
    }

    /// <summary>
    /// The index is ignored on mobile, when resolutions is unset, or when it falls outside the
    /// list. The current fullscreen mode is kept.
    /// </summary>
    public void SetScreenResolutionIndex(int _resolutionIndex)
    {
        if (MobilePlanetAccess.IsMobile)
        {
            return;
        }

        if (resolutions == null || _resolutionIndex < 0 || _resolutionIndex >= resolutions.Length)
        {
            return;
        }

        Resolution resolution = resolutions[_resolutionIndex];
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        ShowPanel();
    }

    /// <summary>
    /// Copies only the five audio controls into the options file. hideMiningGoldFlight and
    /// showDebugPage are written to the file directly by their callers before this call.
    /// </summary>
    public void SaveOptions()
    {
        GameFileManager.instance.currentOptionsFile.noBgm = noBgmToggle.isOn;
        GameFileManager.instance.currentOptionsFile.noAudio = noAudioToggle.isOn;
        GameFileManager.instance.currentOptionsFile.noOreAudio = noOreAudioToggle.isOn;
        GameFileManager.instance.currentOptionsFile.bgmVolume = bgmVolumeSlider.value;
        GameFileManager.instance.currentOptionsFile.audioVolume = audioVolumeSlider.value;
        GameFileManager.instance.SaveGameFile();
        
        // The options are also mirrored as JSON in PlayerPrefs under "optionsFile", in addition to
        // the game file save.
        PlayerPrefs.SetString("optionsFile", JsonUtility.ToJson(GameFileManager.instance.currentOptionsFile));
        PlayerPrefs.Save();
    }
    public static OptionsPanel NewOptionsPanel()
    {
        // Loaded from Resources and parented to the game canvas.
        OptionsPanel optionsPanel = Instantiate(Resources.Load<OptionsPanel>("Prefab/ui/optionsPanel"), GameCanvas.instance.transform);
        return optionsPanel;
    }

    public void CloseButtonClick()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Indexes 0 to 4 map to the pages in enum order. Index 4 is refused outright while the debug
    /// page is locked. Any other unknown index keeps the current page but still resets the click
    /// counter and refreshes.
    /// </summary>
    public void ChangePage(int pageIndex)
    {
        if (pageIndex == 4 && !GameFileManager.instance.currentOptionsFile.showDebugPage)
        {
            return;
        }
        switch (pageIndex)
        {
            case 0:
                thisOptionEnum = OptionEnum.Language;
                break;
            case 1:
                thisOptionEnum = OptionEnum.Audio;
                break;
            case 2:
                thisOptionEnum = OptionEnum.Graphics;
                break;
            case 3:
                thisOptionEnum = OptionEnum.System;
                break;
            case 4:
                thisOptionEnum = OptionEnum.Debug;
                break;
        }
        if (pageIndex == 3)
        {
            clickingSystemPageMarkTime++;
            // The tenth consecutive System click unlocks the debug page and saves. Every further
            // click in the same run of clicks saves again.
            if (clickingSystemPageMarkTime >= 10)
            {
                GameFileManager.instance.currentOptionsFile.showDebugPage = true;
                SaveOptions();
            }
        }
        else
        {
            clickingSystemPageMarkTime = 0;
        }
        ShowPanel();
    }

    public void QuitButtonClick()
    {
        GameManager.instance.QuitGame();
    }

    public void ResetFileButtonClick()
    {
        ClearGameFilePanel.NewClearGameFilePanel();
    }
}
