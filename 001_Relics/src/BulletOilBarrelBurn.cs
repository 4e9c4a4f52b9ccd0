/*
 * Its Start and Update bodies are empty, adding no behaviour.
 */
using UnityEngine;

public class BulletOilBarrelBurn : MonoBehaviour {
    #region Methods
    
    void Start () {
        
    }
    
    void Update () {
        
    }
    #endregion
}
