/*
 * Moves one drone through a three-state loop on each physics step. Idle asks
 * MissileDroneMiningController for the nearest landed, unpicked piece, FlyingToPiece flies to that
 * piece and collects it, and FlyingBack carries the collected pieces to TheBase. Collected pieces
 * are not parented; every step they are repositioned in a stack below the drone. At the base the
 * drone spawns a gold effect worth 50 per piece, removes the pieces from the controller's list and
 * destroys them. CheckDrones on the controller sets flySpeed and catchCountMax.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class MiningDrone : MonoBehaviour
{
    public enum DroneState
    {
        Idle,
        FlyingToPiece,
        FlyingBack
    }

    public DroneState thisDroneState;
    public float flySpeed = 1;
    public GoldMinePiece targetPiece;
    private Vector3 targetPos;
    /// <summary>
    /// Created in Start and replaced with a new list after each delivery; pieces stay here until
    /// the drone reaches the base.
    /// </summary>
    public List<GoldMinePiece> catchedPiecesList;
    public int catchCountMax = 2;

    private void Start()
    {
        catchedPiecesList = new List<GoldMinePiece>();
    }
    private void FixedUpdate()
    {
        switch (thisDroneState)
        {
            case DroneState.Idle:
                // Only idle drones wait for Mining; a drone already in flight finishes its trip.
                if (GameManager.instance.thisGameState != GameManager.GameState.Mining)
                {
                    return;
                }
                if (targetPiece == null)
                {
                    FindTarget();
                }
                if (targetPiece)
                {
                    thisDroneState = DroneState.FlyingToPiece;
                }
                break;

            case DroneState.FlyingToPiece:
                {
                    // The piece may already be claimed by another drone, so this drone returns to
                    // Idle and searches again on the next step.
                    if (targetPiece.picked)
                    {
                        thisDroneState = DroneState.Idle;
                        targetPiece = null;
                        return;
                    }

                    // Aims 0.05 above the piece; the target is recomputed each step in case the
                    // piece moves.
                    targetPos = targetPiece.transform.position + new Vector3(0, 0.05f, 0);
                    FlyToTargetPos(targetPos);

                    float distance = Vector3.Distance(transform.position, targetPos);
                    // Within 0.2 units counts as a catch. Setting picked makes GetTargetPiece skip
                    // the piece for every drone.
                    if (distance < 0.2f)
                    {
                        catchedPiecesList.Add(targetPiece);
                        targetPiece.picked = true;

                        // With catchCountMax 2, the first catch sends the drone back to Idle to
                        // find another piece and the second catch sends it home.
                        if (catchedPiecesList.Count >= catchCountMax)
                        {
                            thisDroneState = DroneState.FlyingBack;
                        }
                        else
                        {
                            targetPiece = null;
                            thisDroneState = DroneState.Idle;
                            // During Fighting, a partial load is carried home at once instead of
                            // searching further.
                            if (GameManager.instance.thisGameState == GameManager.GameState.Fighting)
                            {
                                thisDroneState = DroneState.FlyingBack;
                            }
                        }
                    }

                    for (int i = 0; i < catchedPiecesList.Count; i++)
                    {
                        // Stacks carried pieces 0.1 apart: index 0 sits at the drone and index 2
                        // sits 0.2 below it.
                        catchedPiecesList[i].transform.position = transform.position + new Vector3(0, -0.1f * i, 0);
                    }
                }
                break;

            case DroneState.FlyingBack:
                {
                    targetPos = TheBase.instance.transform.position + new Vector3(0, 0.5f, 0);
                    FlyToTargetPos(targetPos);
                    for (int i = 0; i < catchedPiecesList.Count; i++)
                    {
                        catchedPiecesList[i].transform.position = transform.position + new Vector3(0, -0.1f * i, 0);
                    }

                    float distance = Vector3.Distance(transform.position, targetPos);
                    // Arrival counts within 0.3 units of the point 0.5 above the base.
                    if (distance < 0.3f)
                    {
                        thisDroneState = DroneState.Idle;
                        if (catchedPiecesList.Count > 0)
                        {
                            MissileDroneMiningController.instance.RemovePiece(targetPiece);
                            targetPiece = null;
                            // The reward is 50 per carried piece, so two pieces give 100.
                            GetGoldEffect goldEffect = GetGoldEffect.NewGetGoldEffect(transform.position, catchedPiecesList.Count * 50);
                            goldEffect.fromMining = true;
                            foreach (var item in catchedPiecesList)
                            {
                                MissileDroneMiningController.instance.RemovePiece(item);
                                Destroy(item.gameObject);
                            }
                            // A fresh list drops the references to the destroyed pieces.
                            catchedPiecesList = new List<GoldMinePiece>();
                        }
                    }
                }
                break;

            default:
                break;
        }
    }

    public void FindTarget()
    {
        // Returns the nearest usable piece or null; on null the drone stays Idle and retries on
        // the next step.
        targetPiece = MissileDroneMiningController.instance.GetTargetPiece(transform.position);
    }

    private void FlyToTargetPos(Vector3 pos)
    {
        // Moves flySpeed units per second along the normalized direction; the callers' distance
        // thresholds detect arrival.
        transform.position += (pos - transform.position).normalized * Time.deltaTime * flySpeed;
    }
}
