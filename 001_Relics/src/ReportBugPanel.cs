/*
 * Shows the qq group instead of the report button image when the language is Lang.zh, and keeps
 * this in step with language changes.
 */
using Newtonsoft.Json.Bson;
using UnityEngine;

public class ReportBugPanel : MonoBehaviour
{
    public GameObject qqGroup;
    public GameObject reportButtonImage;
    /// <summary>
    /// Records whether ShowPanel is subscribed. Start subscribes only if OnEnable could not,
    /// because LocalizationManager did not exist yet, which avoids a double subscription.
    /// </summary>
    private bool linked;

    private void OnEnable()
    {
        if (LocalizationManager.Instance == null)
            return;
        LocalizationManager.Instance.OnLanguageChanged += ShowPanel;
        linked = true;
    }

    private void OnDisable()
    {
        if (LocalizationManager.Instance != null)
            LocalizationManager.Instance.OnLanguageChanged -= ShowPanel;
        linked = false;
    }

    void Start()
    {
        if (!linked && LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged += ShowPanel;
            linked = true;
        }
        ShowPanel();
    }

    public void ShowPanel()
    {
        qqGroup.gameObject.SetActive(false);
        reportButtonImage.gameObject.SetActive(true);
        // The defaults above stay in place when no LocalizationManager exists.
        if (LocalizationManager.Instance == null)
            return;
        switch (LocalizationManager.Instance.CurrentLang)
        {
            case Lang.zh:
                 qqGroup.gameObject.SetActive(true);
                 reportButtonImage.gameObject.SetActive(false);
                break;
        }
    }
}
