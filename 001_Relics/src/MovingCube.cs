/*
 * Moves one of three cube kinds spawned by GoldRushController and reports back on arrival. Sand
 * rises and adds to the tank. Dropping gold falls at a growing speed and adds to the box. A gold
 * box follows the controller's path points and spawns a gold effect at the last one. The sand and
 * gold thresholds use local y relative to the controller parent.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class MovingCube : MonoBehaviour
{
    public enum CubeType
    {
        Sand,
        DropingGold,
        GoldBox
    }
    public CubeType thisCubeType;

    private float movingSpeed;

    /// <summary>
    /// Filled in Start for gold boxes only. Positions are copied, so later changes to the markers
    /// do not alter the path.
    /// </summary>
    public List<Vector3> movingPointList;
    public int currentTargetPointIndex = 0;

    private void Start()
    {
        switch (thisCubeType)
        {
            case CubeType.Sand:
                movingSpeed = 1;
                break;

            case CubeType.DropingGold:
                // Starts at rest; FixedUpdate accelerates it.
                movingSpeed = 0;
                break;

            case CubeType.GoldBox:
                {
                    movingSpeed = 1;
                    List<GameObject> pathPoints = GoldRushController.instance.movingPathPoints;

                    foreach (var item in pathPoints)
                    {
                        movingPointList.Add(item.transform.position);
                    }
                    // Starts on the first point and targets the second, so the path needs at least
                    // two points.
                    transform.position = pathPoints[0].transform.position;
                    currentTargetPointIndex = 1;
                }
                break;

            default:
                break;
        }
    }

    private void FixedUpdate()
    {
        switch (thisCubeType)
        {
            case CubeType.Sand:
                transform.position += Vector3.up * Time.deltaTime * movingSpeed;
                // Sand counts as delivered above local y 0.75, and each cube adds one
                // tankAddValue.
                if (transform.localPosition.y > 0.75f)
                {
                    Destroy(gameObject);
                    GoldRushController.instance.AddTankValue();
                }
                break;

            case CubeType.DropingGold:
                transform.position += Vector3.down * Time.deltaTime * movingSpeed;
                // Speed grows by deltaTime each step, so after 1 s the cube falls at 1 unit/s.
                movingSpeed += Time.deltaTime * 1;

                if (transform.localPosition.y < 0)
                {
                    Destroy(gameObject);
                    GoldRushController.instance.AddBoxValue();
                }
                break;

            case CubeType.GoldBox:
                {
                    Vector3 targetPos = movingPointList[currentTargetPointIndex];
                    var dir = targetPos - transform.position;
                    dir = dir.normalized;
                    transform.position += dir * Time.deltaTime * movingSpeed;

                    // Waypoints are reached within 0.15 in the x-y plane; the last waypoint ends
                    // the trip.
                    if (Vector2.Distance(transform.position, targetPos) < 0.15f)
                    {
                        if (currentTargetPointIndex == movingPointList.Count - 1)
                        {
                            Destroy(gameObject);
                            // The cast truncates, so a boxAddValue of 2.7 gives 2 gold.
                            GetGoldEffect effect = GetGoldEffect.NewGetGoldEffect(transform.position, (int)GoldRushController.instance.boxAddValue);
                            effect.fromMining = true;
                        }
                        else
                        {
                            currentTargetPointIndex += 1;
                        }
                    }
                }
                break;

            default:
                break;
        }
    }

}
