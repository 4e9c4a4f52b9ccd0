/*
 * Flies a missile in a straight line toward a point 0.5 above the gold mine, fixed once in Start.
 * On arrival it destroys itself and asks MissileDroneMiningController to drop pieces.
 */
using UnityEngine;

public class MissileToMine : MonoBehaviour
{

    public float flyingSpeed = 0;

    private Vector3 targetPos;
    private void Start()
    {
        targetPos = Mine.goldMine.transform.position + new Vector3(0, 0.5f, 0);
    }

    private void FixedUpdate()
    {
        var dir = targetPos - transform.position;
        dir = dir.normalized;
        transform.position += dir * Time.deltaTime * flyingSpeed;

        float distance = Vector3.Distance(transform.position, targetPos);
        if (distance < 0.2f)
        {
            // Disabling stops further FixedUpdate calls before the deferred Destroy, so the pieces
            // drop only once.
            enabled = false;
            Destroy(gameObject);
            MissileDroneMiningController.instance.DropPieces();
        }
    }

}
