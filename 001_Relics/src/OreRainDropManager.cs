/*
 * Drops ore rain at a random, slowly varying rate during mining, unless the planet disables meteor
 * showers.
 */
using UnityEngine;

using DG.Tweening;

public class OreRainDropManager : MonoBehaviour
{
    public static OreRainDropManager instance;

    float timer;

    public float spawnSpeed;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        SetSpawnSpeed();
    }

    private void FixedUpdate()
    {
        if(GameManager.instance.currentPlanetDataSO.noMeteorShower)
        {
            return;
        }

        if(GameManager.instance.thisGameState == GameManager.GameState.Mining)
        {
            // In FixedUpdate, deltaTime is the fixed step, so a speed of 0.1 gives one drop about
            // every 10 seconds. Resetting to zero discards any overshoot.
            timer += Time.deltaTime * spawnSpeed;
            if(timer >= 1.0f)
            {
                timer = 0.0f;
                DropRain();
            }
        }
    }

    void DropRain()
    {
        // Rerolls the rate on every drop, so intervals vary.
        SetSpawnSpeed();

        OreRainDropSingle thisSingle = OreRainDropSingle.NewOreRainDropSingle();
        thisSingle.transform.parent = transform;
    }

    void SetSpawnSpeed()
    {
        // The base rate is 0.075 to 0.125 per second, scaled by one plus the saved bonus.
        spawnSpeed = 0.1f * UnityEngine.Random.Range(0.75f, 1.25f);
        spawnSpeed *= (1.0f + GameFileManager.instance.oreRainSpawnSpeedAdditionalMultiplier);
    }
}
