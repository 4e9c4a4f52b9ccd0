/*
 * Like LocalizeText, but formats the looked-up text with string arguments. It refreshes on enable,
 * on language change, and whenever SetArgs replaces the arguments.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 支持 {0} {1}… 的本地化文本组件
/// </summary>
public class LocalizeTextArgs : MonoBehaviour
{
    [SerializeField] private string key;          // 文案 key
    [SerializeField] private string[] args;       // 可运行时赋值
    private Text text;

    private void Awake() { text = GetComponent<Text>(); }

    private void OnEnable()
    {
        if (LocalizationManager.Instance != null)
            LocalizationManager.Instance.OnLanguageChanged += Refresh;
        Refresh();
    }

    private void OnDisable()
    {
        if (LocalizationManager.Instance != null)
            LocalizationManager.Instance.OnLanguageChanged -= Refresh;
        Refresh();
    }

    /// <summary> 运行时也可动态替换参数 </summary>
    public void SetArgs(params object[] runtimeArgs)
    {
        // Each argument is turned into text once; null becomes empty, e.g. SetArgs(5, null) stores
        // "5" and "".
        args = new string[runtimeArgs.Length];
        for (int i = 0; i < runtimeArgs.Length; i++)
            args[i] = runtimeArgs[i]?.ToString() ?? "";
        Refresh();
    }

    private void Refresh()
    {
        if (LocalizationManager.Instance == null) return;

        // The string array is passed as the params array itself; if the text has more placeholders
        // than args, the raw text is shown.
        string value = LocalizationManager.Instance.Get(key, args);

        if (text)
            text.text = value;
    }
}
