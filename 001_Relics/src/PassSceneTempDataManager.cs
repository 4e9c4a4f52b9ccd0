/*
 * Keeps one persistent instance across scene loads that carries scene-transition flags.
 */
using UnityEngine;
using DG.Tweening;

public class PassSceneTempDataManager : MonoBehaviour
{
    public static PassSceneTempDataManager instance;

    public bool backFromFight;
    public bool recommendLabAfterIntro;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Any later copy is destroyed, so the first instance's flags survive.
            Destroy(gameObject);
        }
    }
}
