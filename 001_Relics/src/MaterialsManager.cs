/*
 * Exposes the last-awakened instance's two monster materials through a static reference.
 */
using UnityEngine;


public class MaterialsManager : MonoBehaviour
{
    public static MaterialsManager instance;

    public Material monsterMatDef;
    public Material monsterMatHitWhite;

    void Awake()
    {
        instance = this; 
    }

}
