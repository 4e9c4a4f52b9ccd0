/*
 * Asset for one function's key, names, icon, description and FunctionType.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "function data so", menuName = "SO/function data so")]
public class FunctionDataSO : ScriptableObject
{
    public string functionKey;
    public string functionNameZH;
    public Sprite functionIcon;
    public string functionDesc;
    public FunctionType thisFunctionType;

    public string GetDesc()
    {
        // Returns the localized text found under functionKey, not the functionDesc field.
        return LocalizationManager.Instance.Get(functionKey);
    }
}
