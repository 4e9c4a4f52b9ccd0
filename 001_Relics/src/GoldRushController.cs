/*
 * Runs a three-stage gold processing loop on each physics step while play is active. Timers driven
 * by drawSpeed, washSpeed and packSpeed spawn sand, dropping-gold and gold-box cubes as children
 * of this object. The spawned MovingCube objects report back through the static instance:
 * AddTankValue raises tankValue and AddBoxValue raises boxValue. Washing consumes 5 tank units and
 * packing consumes 1 box unit. LoadData pulls speeds and amounts from DataManager, TankPercent
 * rereads the capacity on every call, and the water level object follows the fill fraction.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GoldRushController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, and each newly awakened controller overwrites it, so only the last one is
    /// reachable by the cubes.
    /// </summary>
    public static GoldRushController instance;
    /// <summary>
    /// Each timer adds deltaTime times its speed and fires at 1, so a speed is events per second;
    /// for example, a drawSpeed of 2 spawns a sand cube about every 0.5 s.
    /// </summary>
    private float drawTimer;
    private float washTimer;
    private float packTimer;

    public float drawSpeed;
    public float washSpeed;
    public float moveSpeed;
    public float packSpeed;
    /// <summary>
    /// Rises by tankAddValue for each sand cube that arrives and falls by 5 for each wash.
    /// </summary>
    public float tankValue;
    public float tankValueMax = 100f;
    public float tankAddValue = 1f;
    public float boxValue;
    public float boxAddValue = 0.2f;
    public GameObject sandCubePrefab;
    public GameObject goldDropCubePrefab;
    public GameObject goldMovingCubePrefab;
    public TextMesh tankValueTextMesh;
    public TextMesh boxValueTextMesh;
    public GameObject waterLevel;
    public List<GameObject> movingPathPoints;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        tankValueTextMesh.gameObject.SetActive(true);
        // The sand template is hidden here, and its clones copy that inactive state, so Draw
        // switches each clone on.
        sandCubePrefab.gameObject.SetActive(false);

        UpdateTextMeshs();

        // Path points only serve as position markers that gold boxes copy in their Start, so they
        // are hidden.
        foreach (var item in movingPathPoints)
        {
            item.gameObject.SetActive(false);
        }
    }
    private void FixedUpdate()
    {
        if (GameManager.instance.thisGamePlayingState != GameManager.GamePlayingState.Playing)
        {
            return;
        }

        // Drawing pauses while the tank is full or the game is not in Mining; the timer keeps its
        // value while paused.
        if (TankPercent() < 1 && GameManager.instance.thisGameState == GameManager.GameState.Mining)
        {
            drawTimer += Time.deltaTime * drawSpeed;
            if (drawTimer >= 1)
            {
                // Resetting to 0 instead of subtracting 1 drops any overshoot within the step.
                drawTimer = 0;
                Draw();
            }
        }

        washTimer += Time.deltaTime * washSpeed;
        // The timer keeps growing while the tank holds less than 5, so a wash fires on the first
        // step the tank reaches 5.
        if (washTimer >= 1 && tankValue >= 5)
        {
            tankValue -= 5;
            washTimer = 0;
            UpdateTextMeshs();
            Drop();
        }

        packTimer += Time.deltaTime * packSpeed;
        if (packTimer >= 1 && boxValue >= 1)
        {
            boxValue -= 1;
            packTimer = 0;
            Pack();
            UpdateTextMeshs();
        }

        float percent = TankPercent();
        // Maps fill 0..1 to local y from -1.67 to 1. For example, 50 of 100 gives -1.67 + 2.67 ×
        // 0.5 = -0.335, and Lerp clamps any overfill at 1.
        float waterTargetPhase = Mathf.Lerp(-1.67f, 1, percent);
        waterLevel.transform.localPosition = new Vector3(0, waterTargetPhase, 0);
    }

    private void Draw()
    {
        var obj = Instantiate(sandCubePrefab, transform);
        obj.gameObject.SetActive(true);
    }

    private void Drop()
    {
        var obj = Instantiate(goldDropCubePrefab, transform);
        obj.gameObject.SetActive(true);
    }

    private void Pack()
    {
        var obj = Instantiate(goldMovingCubePrefab, transform);
        obj.gameObject.SetActive(true);
    }



    public void AddTankValue()
    {
        tankValue += tankAddValue;
        UpdateTextMeshs();
    }
    public void AddBoxValue()
    {
        boxValue += boxAddValue;
        UpdateTextMeshs();
    }

    private void UpdateTextMeshs()
    {
        tankValueTextMesh.text = tankValue.ToString() + "/" + tankValueMax.ToString();
        boxValueTextMesh.text = boxValue.ToString();
    }

    public void LoadData()
    {
        drawSpeed = DataManager.instance.goldRushDrawSpeedValue;
        washSpeed = DataManager.instance.goldRushWashSpeedValue;
        packSpeed = DataManager.instance.goldRushPackSpeedValue;
        tankAddValue = DataManager.instance.goldRushDrawCountValue;
        boxAddValue = DataManager.instance.goldRushGoldQualityValue;
        tankValueMax = DataManager.instance.goldRushTankCapacityValue;

        // Example: an additional speed of 0.25 gives 1.25, so a drawSpeed of 2 becomes 2.5; the
        // add values and capacity are not scaled.
        float fileMultiplier = 1 + GameFileManager.instance.goldRushAdditionalSpeed;
        drawSpeed *= fileMultiplier;
        washSpeed *= fileMultiplier;
        packSpeed *= fileMultiplier;
    }

    private float TankPercent()
    {
        // Rereads the capacity on every call, replacing any other tankValueMax. A capacity of 0
        // becomes 1 so the division stays defined.
        tankValueMax = DataManager.instance.goldRushTankCapacityValue;
        if (tankValueMax == 0)
        {
            tankValueMax = 1;
        }
        return tankValue / tankValueMax;
    }
}
