/*
 * Gives a small rotation shake on a timer that grows by 0.002 each frame, so it shakes every 500
 * frames.
 */
using DG.Tweening;
using UnityEngine;

public class NewStuffEffect : MonoBehaviour
{
    private float timer;

    private void Start()
    {
    }

    private void Shake()
    {
        transform.DOShakeRotation(0.1f, 10, 10, 10).SetUpdate(isIndependentUpdate: true);
    }

    private void Update()
    {
        timer += 0.002f;
        if (timer >= 1f)
        {
            timer = 0f;
            Shake();
        }
    }
}
