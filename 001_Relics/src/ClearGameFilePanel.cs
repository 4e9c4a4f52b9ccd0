/*
 * Confirmation dialog loaded from a Resources prefab under the effect canvas. Confirming resets
 * the game file through GameFileManager, and either button destroys the dialog.
 */
using UnityEngine;

public class ClearGameFilePanel : MonoBehaviour
{
    public void CancelButtonClick()
    {
        Destroy(gameObject);
    }

    public void ConfirmButtonClick()
    {
        GameFileManager.instance.ResetGameFile();
        Destroy(gameObject);
    }

    public static ClearGameFilePanel NewClearGameFilePanel()
    {
        return Instantiate(Resources.Load<ClearGameFilePanel>("Prefab/ui/clearGameFilePanel"), EffectCanvas.instance.transform);
    }
}
