/*
 * Moves a piece along a simple ballistic arc: Start launches it upward with a random sideways tilt
 * at beginSpeed, then each physics step pulls it down by gravity and moves it until y reaches
 * -3.5, where it is marked landed and stops.
 */
using UnityEngine;


/// <summary>
/// 金矿零件
/// </summary>
public class GoldMinePiece : MonoBehaviour
{
    public float gravity = 1f;
    public Vector3 flyVelocity;
    public float beginSpeed = 3f;

    public bool landed = false;
    public bool picked = false;
    void Start()
    {
        flyVelocity = new Vector3(Random.value - 0.5f, 1, 0).normalized;
        flyVelocity *= beginSpeed;
    }

    void FixedUpdate()
    {
        if (!landed)
        {
            flyVelocity += new Vector3(0, -1, 0) * gravity * Time.deltaTime;
            transform.position += flyVelocity * Time.deltaTime;
            if (transform.position.y <= -3.5f)
            {
                landed = true;
            }
        }

    }
}
