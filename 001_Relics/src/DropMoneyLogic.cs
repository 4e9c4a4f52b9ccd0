/*
 * Exposes a static Drop entry point taking a world position and a count.
 */
using UnityEngine;

public class DropMoneyLogic : MonoBehaviour
{
    public static void Drop(Vector3 pos, int count) { }
}
