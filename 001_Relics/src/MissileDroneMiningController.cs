/*
 * Coordinates missile-and-drone mining. During Mining, it fires a MissileToMine from above TheBase
 * whenever a timer advanced by fireSpeed reaches 1. Each arriving missile calls DropPieces, which
 * spawns pieces above the mine. MiningDrone instances call GetTargetPiece to find the nearest
 * usable piece and call RemovePiece when they deliver. pieceList is the shared registry of live
 * pieces. CheckDrones reloads settings, tops droneList up to droneCount, and pushes fly speed and
 * carry capacity to every drone.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissileDroneMiningController : MonoBehaviour
{
    public static MissileDroneMiningController instance;

    /// <summary>
    /// Pieces are added when spawned and removed by drones when delivered.
    /// </summary>
    public List<GoldMinePiece> pieceList = new List<GoldMinePiece>();
    public List<MiningDrone> droneList = new List<MiningDrone>();

    public GoldMinePiece piecePrefab;
    /// <summary>
    /// The float count is compared with an int loop index, so fractions round up: 2.5 spawns 3
    /// pieces.
    /// </summary>
    public float dropPiecesCount = 2;
    private float timer;
    public MissileToMine missilePrefab;
    public MiningDrone dronePrefab;
    public float fireSpeed = 0.4f;
    public float droneFlySpeed = 1f;
    public float droneCatchCountMax = 1;
    public float droneCount = 1;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Starting at 0.85 makes the first missile come sooner: with fireSpeed 0.4 it fires after
        // 0.375 s instead of 2.5 s.
        timer = 0.85f;
    }

    public void DropPieces()
    {
        for (int i = 0; i < dropPiecesCount; i++)
        {
            var obj = Instantiate(piecePrefab, transform);
            obj.gameObject.SetActive(true);
            obj.transform.position = Mine.goldMine.transform.position + new Vector3(0, 0.5f, 0);

            AddPiece(obj);
        }
    }

    public void AddPiece(GoldMinePiece piece)
    {
        pieceList.Add(piece);
    }

    public void RemovePiece(GoldMinePiece piece)
    {
        pieceList.Remove(piece);
    }

    public GoldMinePiece GetTargetPiece(Vector3 pos)
    {
        GoldMinePiece target = null;

        foreach (var item in pieceList)
        {
            // Skips pieces that have not landed or that a drone has already claimed.
            if (item.landed == false || item.picked)
            {
                continue;
            }

            // The first candidate seeds the search; comparing it with itself changes nothing.
            if (target == null)
            {
                target = item;
            }

            if (target)
            {
                // Vector2.Distance ignores z, so nearness is judged in the x-y plane.
                if (Vector2.Distance(pos, item.transform.position) < Vector2.Distance(pos, target.transform.position))
                {
                    target = item;
                }
            }
        }

        // Returns null when no piece qualifies.
        return target;
    }

    private void FixedUpdate()
    {
        if (GameManager.instance.thisGamePlayingState != GameManager.GamePlayingState.Playing)
        {
            return;
        }

        if (GameManager.instance.thisGameState == GameManager.GameState.Mining)
        {
            timer += Time.deltaTime * fireSpeed;
            if (timer >= 1)
            {
                timer = 0;
                var obj = Instantiate(missilePrefab, transform);
                obj.gameObject.SetActive(true);
                obj.transform.position = TheBase.instance.transform.position + new Vector3(0, 1f, 0);
            }
        }
    }

    public void CheckDrones()
    {
        LoadData();

        // Only adds drones: if droneCount is below the list size, the count is negative and the
        // loop does nothing. A fractional count is truncated, so 2.9 gives 2.
        int count = (int)droneCount - droneList.Count;
        for (int i = 0; i < count; i++)
        {
            var obj = Instantiate(dronePrefab, transform);
            obj.gameObject.SetActive(true);
            droneList.Add(obj);
        }

        foreach (var item in droneList)
        {
            // Existing drones receive the current settings too.
            item.flySpeed = droneFlySpeed;
            item.catchCountMax = (int)droneCatchCountMax;
        }
    }

    private void LoadData()
    {
        dropPiecesCount = DataManager.instance.missileDroneDropPiecesCountValue;
        fireSpeed = DataManager.instance.missileDroneFireSpeedValue;
        droneFlySpeed = DataManager.instance.missileDroneFlySpeedValue;
        droneCatchCountMax = DataManager.instance.missileDroneCatchCountMaxValue;
        droneCount = DataManager.instance.missileDroneDroneCountValue;
        // Only fire rate and fly speed get the file bonus; piece count and capacity do not.
        float mutiplier = 1 + GameFileManager.instance.missileMiningAdditionalSpeed;
        fireSpeed *= mutiplier;
        droneFlySpeed *= mutiplier;
    }
}
