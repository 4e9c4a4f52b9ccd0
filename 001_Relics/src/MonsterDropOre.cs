/*
 * Ore dropped by a monster: it falls with growing speed until it lands at y = -3.5, and once the
 * fight is over it destroys itself and spawns a gold collection effect carrying its count and ore
 * type. NewMonsterDropOre creates it, and SetData places it, sets the count and picks the sprite.
 */
using UnityEngine;

public class MonsterDropOre : MonoBehaviour
{
    public int count;
    public SpriteRenderer oreSpriteRenderer;
    public float dropSpeed;

    public bool landed;

    public OreDataSO.OreType thisOreType;

void FixedUpdate()
    {
        if (landed == false)
        {
            transform.position += Vector3.up * dropSpeed * -1 * Time.deltaTime;
            // Fall speed grows by 3 units per second each second, so a drop starting from rest
            // covers about 1.5 units in its first second.
            dropSpeed += Time.deltaTime * 3f;
            if(transform.position.y <= -3.5f)
            {
                landed = true;
                transform.position = new Vector3(transform.position.x, -3.5f, 0);
            }
        }
        if (landed == true && GameManager.instance.fightning == false)
        {
            Destroy(this.gameObject);
            enabled = false;
            GetGoldEffect.NewGetGoldEffect(transform.position, count).thisOreType = thisOreType;
        }
    }

    public void SetData(Vector3 _pos, int _count, OreDataSO.OreType _thisOreType)
    {
        transform.position = _pos;
        // The stored count is whatever the relic effect makes of _count.
        count = Outpost4.Relics.RelicExpansionEffect.EnemyDropCount(_count);
        thisOreType = _thisOreType;
        oreSpriteRenderer.sprite = GetOreSpriteWithType(_thisOreType);
    }

    public Sprite GetOreSpriteWithType(OreDataSO.OreType targetOreType)
    {
        OreDataSO[] allOres = Resources.LoadAll<OreDataSO>("OreDataSOs");
        foreach (OreDataSO o in allOres)
        {
            if (o.thisOreType == targetOreType)
            {
                return o.oreIcon;
            }
        }
        return null;
    }

    public static MonsterDropOre NewMonsterDropOre()
    {
        return Instantiate(Resources.Load<MonsterDropOre>("Prefab/monsterDropOre"));
    }
}
