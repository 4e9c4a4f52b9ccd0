/*
 * Exposes the gold mine through a static reference assigned in Start.
 */
using UnityEngine;

public class Mine : MonoBehaviour
{
    public static Mine goldMine;

    private void Start()
    {
        goldMine = this;
    }
}
