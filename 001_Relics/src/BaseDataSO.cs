/*
 * Asset for one base: its index, names, description, icon and starting life. A context-menu action
 * hands it to GameFileManager to unlock.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "base data so", menuName = "SO/base data so")]
public class BaseDataSO : ScriptableObject
{
    public int baseIndex;
    public string baseName;
    public string baseNameCH;
    [TextArea]
    public string baseDesc;
    public Sprite baseIcon;
    public int baseLife = 15;
    [ContextMenu("unlock this")]
    public void UnlockThis()
    {
        GameFileManager.instance.UnlockBase(this);
    }
    public string GetDesc()
    {
        // Two lines of text: baseNameCH, then a fixed label with baseLife appended, so the default
        // life adds "15".
        return baseNameCH + "\n" + "生命" + baseLife.ToString();
    }
}
