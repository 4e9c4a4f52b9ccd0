/*
 * Publishes the most recently awakened instance through a static field.
 */
using UnityEngine;

public class EraseExcessMonsterManager : MonoBehaviour
{
    public static EraseExcessMonsterManager instance;

    void Awake()
    {
        instance = this;
    }
}
