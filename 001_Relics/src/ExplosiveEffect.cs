/*
 * Plays a short explosion visual from a prefab loaded by NewExplosiveEffect: SetRadius scales the
 * object up from zero to the radius, and ShowShape fades one chosen shape sprite from transparent
 * to white, playing a sound for shape 0. The tweens run on unscaled time (SetUpdate(true)), and
 * the object destroys itself 0.5 s after Start.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class ExplosiveEffect : MonoBehaviour
{
    public SpriteRenderer explosiveSpriteRenderer;
    public List<SpriteRenderer> explosiveShapesSpriteRendererList;

    public float radius = 1f;

    void Start()
    {
        VisualPreferences.TrackWeapon(gameObject);
        Destroy(gameObject, 0.5f);
    }
    public void SetRadius(float _radius)
    {
        radius = _radius;
        SetEffect();
    }
    public void ShowShape(int _index)
    {
        foreach (var sprite in explosiveShapesSpriteRendererList)
            sprite.gameObject.SetActive(false);
        // The index must be within the list; every other shape is hidden first.
        explosiveShapesSpriteRendererList[_index].gameObject.SetActive(true);
        explosiveShapesSpriteRendererList[_index].color = new Color(0, 0, 0, 0);
        explosiveShapesSpriteRendererList[_index].DOColor(Color.white, 0.15f).SetUpdate(true);
        if (_index == 0)
        {
            AudioManager.instance.PlayClip("explosive/explosive 6");
        }
    }
    public void SetEffect()
    {
        transform.localScale = Vector3.zero;
        transform.DOScale(radius, 0.15f).SetUpdate(true);
    }

    public static ExplosiveEffect NewExplosiveEffect()
    {
        return Instantiate(Resources.Load<ExplosiveEffect>("Prefab/effect/explosiveEffect"));
    }
}
