/*
 * Shows one localized key on a sibling Text component and keeps it current. While enabled, it
 * listens to OnLanguageChanged and sits in the manager's registry. Each refresh writes the
 * looked-up string both to the Text and to an inspector preview field.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class LocalizeText : MonoBehaviour
{
    [SerializeField]
    private string key;

    [TextArea, SerializeField]
    private string preview;

    private Text text;

    private void Awake()
    {
        text = GetComponent<Text>();
    }

    private void OnEnable()
    {
        Init();
        if (LocalizationManager.Instance)
        {
            LocalizationManager.Instance.AddLocalizeText(this);
        }
    }

    public void Init()
    {

        if (LocalizationManager.Instance != null)
        {
            // Subscribing here lets a language switch reach this text.
            LocalizationManager.Instance.OnLanguageChanged += Refresh;
        }
        Refresh();
    }

    private void OnDisable()
    {
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= Refresh;
            LocalizationManager.Instance.RemoveLocalizeText(this);
        }
    }

    /// <summary>
    /// Swapping the key at runtime updates the display immediately.
    /// </summary>
    public void SetKey(string newKey)
    {
        key = newKey;
        Refresh();
    }

    public void Refresh()
    {
        if (LocalizationManager.Instance == null) return;   // 防止编辑器或加载时空引用

        // A missing key displays as "#" followed by the key, which makes gaps visible.
        string value = LocalizationManager.Instance.Get(key); //不带参数

        preview = value; //inspector预览
        if (text != null)
            text.text = value;  //更新文本显示
    }
}
