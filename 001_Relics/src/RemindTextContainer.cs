/*
 * Loads and spawns a reminder text prefab; ShowText sets the message it displays.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemindTextContainer : MonoBehaviour
{
    public Text contentText;

    public void ShowText(string _string)
    {
        contentText.text = _string;
    }

    public static RemindTextContainer NewRemindTextContainer()
    {
        var remindTextContainer = Instantiate(Resources.Load<RemindTextContainer>("Prefab/ui/stuff/remindTextContainer"));
        return remindTextContainer;
    }
}
