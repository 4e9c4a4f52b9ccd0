// Stand-in for the TextMeshPro text plug-in (TMPro): only the input field that this project looks up is here.
using UnityEngine.EventSystems;

namespace TMPro
{
    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        // An input field takes the keyboard while it is the selected object of the current event system.
        public bool isFocused => EventSystem.current && EventSystem.current.currentSelectedGameObject == gameObject;
    }
}
