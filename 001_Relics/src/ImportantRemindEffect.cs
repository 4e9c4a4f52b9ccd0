/*
 * Loads and spawns a reminder prefab and shakes its rotation on request, using an unscaled-time
 * tween so the shake also plays while the game is paused.
 */
using DG.Tweening;
using UnityEngine;

public class ImportantRemindEffect : MonoBehaviour
{
    private void Start()
    {
    }

    public void Shake()
    {
        transform.DOShakeRotation(0.15f, 90, 10, 90).SetUpdate(isIndependentUpdate: true);
    }

    public static ImportantRemindEffect NewImportRemindEffect()
    {
        return Instantiate(Resources.Load<ImportantRemindEffect>("Prefab/ui/effect/importantRemindEffect"));
    }
}
