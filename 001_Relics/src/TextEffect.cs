/*
 * Pooled floating text with two motions. PlayDamage starts an eased pop, rise, tilt and fade
 * driven by Update; otherwise FixedUpdate drifts the text upward and along moveDir, adds gravity
 * after Drop, and sizes it from sizeCurve. OnEnable resets per-use state on every reuse, and
 * OnDisable restores the speed and lifetime captured in Awake and Start. SpawnText takes an
 * instance from the pool and places it.
 */
using UnityEngine;

public class TextEffect : MonoBehaviour
{
    public TextMesh textMesh;

    bool damageMotion;
    public bool miningCriticalText;
    float damageSize;
    Vector3 damageOrigin;
    float damageSide;

    public void PlayDamage(bool critical)
    {
        damageMotion = true;
        timer = 0;
        damageOrigin = transform.position;
        damageSize = critical ? 1.25f : .82f;
        damageSide = Random.Range(-.16f, .16f);
        lastTime = critical ? .72f : .6f;
        // Copies the animation length to the PoolObject so its lifetime matches.
        GetComponent<PoolObject>().lastTime = lastTime;
        GetComponent<PoolObject>().ReStart();
        textMesh.color = critical ? new Color(1f, .8f, .2f) : Color.white;
        textMesh.fontStyle = FontStyle.Bold;
        textMesh.GetComponent<MeshRenderer>().sortingOrder = critical ? 32 : 30;
    }

    private void Update()
    {
        // && binds before ||: the text is hidden when it is damage text with damage hidden, or
        // mining-critical text with that hidden.
        textMesh.GetComponent<MeshRenderer>().forceRenderingOff = damageMotion && VisualPreferences.HideDamage || miningCriticalText && VisualPreferences.HideMiningCritical;
        if (!damageMotion) return;
        timer += Time.deltaTime;
        float p = Mathf.Clamp01(timer / lastTime);
        // Scale pops from 0.65 to 1.22 over the first 16% of the run, settles back to 1 by 40%,
        // and stays there.
        float pop = p < .16f ? Mathf.Lerp(.65f, 1.22f, p / .16f) : Mathf.Lerp(1.22f, 1f, Mathf.Clamp01((p - .16f) / .24f));
        transform.localScale = Vector3.one * damageSize * pop;
        // The rise eases out to 0.42 units; at p = 0.5 it is 0.42·0.75 = 0.315. Sideways drift is
        // linear.
        transform.position = damageOrigin + new Vector3(damageSide * p, .42f * (1 - Mathf.Pow(1 - p, 2)), 0);
        transform.rotation = Quaternion.Euler(0, 0, damageSide * 35 * (1 - p));
        // Alpha stays at 1 until 65% of the run, then fades linearly to 0.
        Color color = textMesh.color; color.a = 1 - Mathf.Clamp01((p - .65f) / .35f); textMesh.color = color;
    }

    void Start()
    {
        if (!damageMotion) textMesh.GetComponent<MeshRenderer>().sortingOrder = 10;
        // Start runs once per object, so the ±15% speed jitter becomes its base speed for every
        // later reuse.
        moveSpeed *= Random.Range(0.85f, 1.15f);
        baseMoveSpeed = moveSpeed;
        lastTime = GetComponent<PoolObject>().lastTime;
    }
    private void Awake()
    {
        baseMoveSpeed = moveSpeed;
        // Captures the pool lifetime before any use changes it.
        defaultLastTime = GetComponent<PoolObject>().lastTime;
    }
    private void OnEnable()
    {
        miningCriticalText = false;
        textMesh.GetComponent<MeshRenderer>().forceRenderingOff = false;
        // Clearing this hands motion back to FixedUpdate unless PlayDamage is called again.
        damageMotion = false;
        droping = false;
        moveDir = Vector3.zero;
        rotateSpeed = 0;
        transform.rotation = Quaternion.identity;
        textMesh.fontStyle = FontStyle.Normal;
        textMesh.color = Color.white;
        timer = 0;
        MoveUp();
    }
    /// <summary>
    /// Per-use speed and lifetimes go back to their defaults on return to the pool, so the pool
    /// timer started on the next enable already counts the plain lifetime.
    /// </summary>
    private void OnDisable()
    {
        animationSpeed = 1;
        moveSpeed = baseMoveSpeed;
        lastTime = defaultLastTime;
        GetComponent<PoolObject>().lastTime = defaultLastTime;
    }

    public void ShowText(string _string)
    {
        textMesh.text = _string;
    }

    public void SetSize(float size)
    {
        transform.localScale = Vector3.one * size;
    }

    public void SetColor(Color _color)
    {
        textMesh.color = _color;
    }

    public static TextEffect SpawnText(string _string)
    {
        return SpawnText(_string, TheBase.instance.transform.position);
    }

    public static TextEffect SpawnText(string _string, Vector3 pos)
    {
        // Returns null when the pool yields nothing or the object has no TextEffect.
        GameObject pObj = GameObjectPoolManager.instance.GetFromPool(GameObjectPoolManager.instance.textEffectPool);
        if (pObj)
        {
            TextEffect _text = pObj.GetComponent<TextEffect>();
            if (_text)
            {
                _text.ShowText(_string);
                _text.transform.position = pos;
                return _text;
            }
        }
        return null;
    }

    public float moveSpeed = 1f;
    float baseMoveSpeed;
    float defaultLastTime;
    public float gravity = 1f;
    public bool movingUp;
    public Vector3 moveDir;

    public bool droping;
    float rotateSpeed;
    public AnimationCurve sizeCurve;
    float timer;
    public float lastTime = 1f;
    public float animationSpeed = 1;

    public void MoveUp()
    {
        movingUp = true;
    }

    public void Drop(float speedMultiplier)
    {
        droping = true;
        // The side is chosen by world x: text right of x=0 flies up-right, tilted positive and
        // spinning back; text on the left mirrors this.
        if (transform.position.x > 0)
        {
            moveDir = new Vector3(1, 2, 0).normalized;
            transform.rotation = Quaternion.Euler(0, 0, 20f * Random.Range(0.5f, 1.5f));
            rotateSpeed = -3f * Random.Range(0.5f, 1.5f);
        }
        else
        {
            moveDir = new Vector3(-1, 2, 0).normalized;
            transform.rotation = Quaternion.Euler(0, 0, -20f * Random.Range(0.5f, 1.5f));
            rotateSpeed = 3f * Random.Range(0.5f, 1.5f);
        }
        // The multiplier applies to the speed restored when the object went back to its pool.
        moveSpeed *= speedMultiplier;
    }

    private void FixedUpdate()
    {
        if (damageMotion) return;
        if (movingUp)
            transform.position += new Vector3(0, 1f, 0) * Time.deltaTime * 2 * animationSpeed * 0.5f;
        transform.position += moveDir * Time.deltaTime * moveSpeed;
        if (droping)
            moveDir += new Vector3(0, -1, 0) * Time.deltaTime * gravity;
        // rotateSpeed is in degrees per fixed step, not per second.
        transform.Rotate(0, 0, rotateSpeed);
        timer += Time.deltaTime;
        // With animationSpeed 1, the curve is read from 0 to 0.5 over lastTime.
        transform.localScale = Vector3.one * sizeCurve.Evaluate(timer / lastTime * animationSpeed * 0.5f);
    }
}
