/*
 * Returns a pooled object on its own: every time it is enabled it restarts a timer that
 * deactivates it after lastTime seconds and, if it has a CoinFlyEffect, calls Collect.
 */
using System.Collections;
using UnityEngine;

public class PoolObject : MonoBehaviour
{
    public float lastTime = 1.5f;

    public Coroutine currentCoroutine;

    private void OnEnable()
    {
        ReStart();
    }

    public IEnumerator DisableObjIE()
    {
        yield return new WaitForSeconds(lastTime);
        BackToPool();
    }

    public void BackToPool()
    {
        this.gameObject.SetActive(false);

        CoinFlyEffect c = GetComponent<CoinFlyEffect>();
        if (c) c.Collect();
    }

    public void ReStart()
    {
        if (currentCoroutine != null) StopCoroutine(currentCoroutine);
        currentCoroutine = StartCoroutine(DisableObjIE());
    }
}
