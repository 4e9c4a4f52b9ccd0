/*
 * Drives a language picker: each Set method asks LocalizationManager to switch to one language,
 * and ShowPanel highlights the matching button. While enabled, the panel listens to
 * OnLanguageChanged, so any language switch recolours the buttons. Start paints them once on first
 * show. SetLanguage saves by default, so each click also persists the choice to PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class LangButtons : MonoBehaviour
{
    public static LangButtons instance;

    //语言按钮图片
    public Image enButton, zhButton, ruButton, ptButton, esButton, deButton,jaButton,frButton,plButton,koButton,zhTWButton,itButton;

    /// <summary>
    /// These are the click targets; each passes a single Lang and leaves highlighting to the event.
    /// Clicking the language already active fires no event, because SetLanguage returns early.
    /// </summary>
    public void SetZH()
    {
        LocalizationManager.Instance.SetLanguage(Lang.zh);
    }

    public void SetEN()
    {
        LocalizationManager.Instance.SetLanguage(Lang.en);
    }
    public void SetRU()
    {
        LocalizationManager.Instance.SetLanguage(Lang.ru);
    }
    public void SetPTBR()
    {
        LocalizationManager.Instance.SetLanguage(Lang.ptbr);

    }

    public void SetES()
    {
        LocalizationManager.Instance.SetLanguage(Lang.es);
    }
    public void SetDE()
    {
        LocalizationManager.Instance.SetLanguage(Lang.de);
    }

    public void SetJA()
    {
        LocalizationManager.Instance.SetLanguage(Lang.ja);

    }

    public void SetFR()
    {
        LocalizationManager.Instance.SetLanguage(Lang.fr);

    }

    public void SetPL()
    {
        LocalizationManager.Instance.SetLanguage(Lang.pl);

    }
    public void SetKO()
    {
        LocalizationManager.Instance.SetLanguage(Lang.ko);

    }

    public void SetZHTW()
    {
        LocalizationManager.Instance.SetLanguage(Lang.zhTW);

    }

    public void SetIT()
    {
        LocalizationManager.Instance.SetLanguage(Lang.it);

    }


    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        ShowPanel();
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a hidden panel is not recoloured,
        // and the persistent manager holds no handler for it.
        LocalizationManager.Instance.OnLanguageChanged += ShowPanel;
    }

    private void OnDisable()
    {
        LocalizationManager.Instance.OnLanguageChanged -= ShowPanel;

    }

    /// <summary>
    /// Greys every button, then whitens only the current language, so exactly one is lit; a Lang
    /// with no case below leaves all twelve grey.
    /// </summary>
    public void ShowPanel()
    {
        enButton.color = Color.gray;
        zhButton.color = Color.gray;
        ruButton.color = Color.gray;
        ptButton.color = Color.gray;
        esButton.color = Color.gray;
        deButton.color = Color.gray;
        jaButton.color = Color.gray;
        frButton.color = Color.gray;
        plButton.color = Color.gray;
        koButton.color = Color.gray;
        zhTWButton.color = Color.gray;
        itButton.color = Color.gray;
        switch (LocalizationManager.Instance.CurrentLang)
        {
            case Lang.en: //英语
                enButton.color = Color.white;
                break;
            case Lang.zh: //中文
                zhButton.color = Color.white;
                break;
            case Lang.ru://俄语
                ruButton.color = Color.white;
                break;
            case Lang.ptbr: //葡萄牙
                ptButton.color = Color.white;
                break;
            case Lang.es://西
                esButton.color = Color.white;
                break;
            case Lang.de: //德语
                deButton.color = Color.white;
                break;

            case Lang.ja: //日本
                jaButton.color = Color.white;
                break;

            case Lang.fr: //法语
                frButton.color = Color.white;
                break;

            case Lang.pl: //波兰
                plButton.color = Color.white;
                break;

            case Lang.ko: //韩国
                koButton.color = Color.white;
                break;

            case Lang.zhTW: //中文繁体
                zhTWButton.color = Color.white;
                break;

            case Lang.it: //意大利
                itButton.color = Color.white;
                break;

        }
    }
}
