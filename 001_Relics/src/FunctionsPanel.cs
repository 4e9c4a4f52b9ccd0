/*
 * Empty MonoBehaviour that holds only an explicit no-op constructor.
 */
using UnityEngine;

public class FunctionsPanel : MonoBehaviour
{
    public FunctionsPanel()
    {
    }
}
