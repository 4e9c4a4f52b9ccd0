/*
 * A pooled line flash. It selects one child sprite variant, places and orients it, and sizes it.
 * FixedUpdate then scales the thickness and fades alpha by sizeCurve. ShowLineSpriteRenderer must
 * run before SetLineSize and before the first FixedUpdate, because both use currentSpriteRenderer.
 */
using UnityEngine;
using System.Collections.Generic;

public class LineEffect : MonoBehaviour
{
    public List<SpriteRenderer> lineSpriteRendererList;
    public SpriteRenderer currentSpriteRenderer;
    public AnimationCurve sizeCurve;
    public float timer;

    void OnEnable()
    {
        timer = 0;
    }

    public void ShowLineSpriteRenderer(int _index)
    {
        foreach(var _r in lineSpriteRendererList)
        {
            _r.gameObject.SetActive(false);
        }
        // _index must be a valid index into the list.
        lineSpriteRendererList[_index].gameObject.SetActive(true);
        currentSpriteRenderer = lineSpriteRendererList[_index];
    }

    public void SetPosRot(Vector3 _pos, Vector3 _rightDir)
    {
        transform.position = _pos;
        transform.right = _rightDir;
    }

    public void SetLineSize(Vector2 _size)
    {
        // Divided by the child's x scale so size is in parent units: scale 0.5 and size (4,1) give
        // (8,2).
        currentSpriteRenderer.size = _size / currentSpriteRenderer.transform.localScale.x;
    }

    public static LineEffect NewLineEffect()
    {
        GameObject _line = GameObjectPoolManager.instance.GetFromPool(GameObjectPoolManager.instance.lineEffectPool);
        if (_line)
            return _line.GetComponent<LineEffect>();
        else
            return null;
    }
    
    void FixedUpdate()
    {
        // Doubled, so curve time 1 is reached after 0.5 s.
        timer += Time.deltaTime * 2;
        float _size = 1 * sizeCurve.Evaluate(timer);
        transform.localScale = new Vector3(1, _size, 1);
        // The same curve value drives the alpha, so the line fades as it thins.
        currentSpriteRenderer.color = new Color(1, 1, 1, _size);
    }
}
