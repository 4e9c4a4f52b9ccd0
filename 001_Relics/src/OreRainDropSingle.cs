using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One meteor of the mining-phase ore rain: it falls to the ground line and pays its ore when the
/// player clicks it (or the auto-pick research, or auto play, picks it). Unpicked meteors burn out.
/// </summary>
public class OreRainDropSingle : MonoBehaviour
{
    OreDataSO.OreType oreType;
    int count;
    float fallSpeed = 1.5f, groundTime = -1f;
    bool picked;

    public static OreRainDropSingle NewOreRainDropSingle()
    {
        OreRainDropSingle prefab = Resources.Load<OreRainDropSingle>("Prefab/oreRainDropSingle");
        // Without the prefab a bare sprite object carries the meteor.
        OreRainDropSingle single = prefab ? Instantiate(prefab)
            : new GameObject("oreRainDropSingle", typeof(SpriteRenderer)).AddComponent<OreRainDropSingle>();
        single.oreType = GameManager.instance.currentPlanetDataSO.GetRandomDropOreType();
        single.count = Mathf.Max(1, Mathf.RoundToInt(Random.Range(3, 9) *
            (1f + GameFileManager.instance.oreRainOreCountAdditionalMultiplier)));
        OreDataSO data = MoneyManager.instance ? MoneyManager.instance.GetOreDataSOByType(single.oreType) : null;
        SpriteRenderer renderer = single.GetComponent<SpriteRenderer>();
        if (renderer && data) renderer.sprite = data.oreIcon;
        // Enters above the view at a random x inside it.
        Camera camera = Camera.main;
        single.transform.position = camera
            ? new Vector3(camera.ViewportToWorldPoint(new Vector3(Random.Range(0.1f, 0.9f), 0, 0)).x, camera.ViewportToWorldPoint(Vector3.one).y + 1f, 0)
            : new Vector3(Random.Range(-7f, 7f), 7f, 0);
        return single;
    }

    void Update()
    {
        if (picked || !Input.GetMouseButtonDown(0) || !Camera.main) return;
        if (EventSystem.current && EventSystem.current.IsPointerOverGameObject()) return;
        Vector3 world = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        world.z = transform.position.z;
        // A 0.7 unit radius keeps the small falling meteor easy to hit.
        if ((world - transform.position).sqrMagnitude < 0.49f) Picked();
    }

    void FixedUpdate()
    {
        if (picked) return;
        if (groundTime < 0)
        {
            // Accelerates by 3 units per second each second down to the ground line at y = -3.5.
            transform.position += Vector3.down * fallSpeed * Time.deltaTime;
            fallSpeed += Time.deltaTime * 3f;
            if (transform.position.y > -3.5f) return;
            transform.position = new Vector3(transform.position.x, -3.5f, 0);
            groundTime = Time.time;
        }
        if (GameFileManager.instance.oreRainAutoPick > 0) { Picked(); return; }
        if (RunAutoPlay.EnabledNow) { RunAutoPlay.PickMeteor(this); return; }
        // Burns out 8 s after landing or once the mining phase ends.
        if (Time.time - groundTime > 8f || GameManager.instance.thisGameState != GameManager.GameState.Mining) Destroy(gameObject);
    }

    public void Picked()
    {
        if (picked) return;
        picked = true;
        GetGoldEffect.NewGetGoldEffect(transform.position, count).thisOreType = oreType;
        Destroy(gameObject);
    }
}
