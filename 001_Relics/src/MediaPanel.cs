/*
 * Shows one of two images by current language, the qq image for Lang.zh and the discord image
 * otherwise, and redraws on each language change. The button handler opens a fixed external link.
 */
using UnityEngine;
using UnityEngine.UI;

public class MediaPanel : MonoBehaviour
{
    public static MediaPanel instance;
    public Image discordImage;
    public Image qqImage;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        LocalizationManager.Instance.OnLanguageChanged += ShowPanel;
        ShowPanel();
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
        LocalizationManager.Instance.OnLanguageChanged -= ShowPanel;
    }

    public void DiscordButtonClick()
    {
        Application.OpenURL(
            "https://discord.gg/example");
    }

    public void QQButtonClick()
    {
    }

    public void ShowPanel()
    {
        discordImage.gameObject.SetActive(true);
        qqImage.gameObject.SetActive(false);

        // Only Lang.zh switches the images; zhTW and every other language keep the defaults set
        // above.
        switch (LocalizationManager.Instance.CurrentLang)
        {
            case Lang.zh:
                discordImage.gameObject.SetActive(false);
                qqImage.gameObject.SetActive(true);
                break;
        }
    }
}
