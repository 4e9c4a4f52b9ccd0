/*
 * A monster health bar that follows its monster in screen space. It is hidden (scale zero) at full
 * health and shows a trailing delay bar after damage. SetMonster picks a colour and tick spacing
 * from the monster's maximum life. Once the monster reference becomes null, `destroying` is set
 * and the bar removes itself after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MonsterLifeSlider : MonoBehaviour
{
    public Monster currentMonster;

    public Slider lifeSlider;

    public bool destroying;

    public Image sliderValueImage;

    public Slider lifeDelaySlider;

    private float delayTimer;

    public Image segPrefab;

    public List<Image> segList;

    private void Start()
    {
        // The bar starts invisible; Update shows it only after the monster's life drops below
        // full.
        transform.localScale = Vector3.zero;
    }

    private void Update()
    {
        if (destroying)
            return;
        // Because `destroying` is set inside the coroutine, this branch runs only once.
        if (currentMonster == null)
        {
            StartCoroutine(DestroySliderIE());
            Destroy(gameObject, 0.5f);
        }
        if (currentMonster)
        {
            if (currentMonster.LifePercent() >= 1f)
            {
                transform.localScale = Vector3.zero;
            }
            else
            {
                transform.localScale = Vector3.one;
            }
        }
    }

    private void FixedUpdate()
    {
        if (!currentMonster)
            return;
        // A fraction from 0 to 1 of maximum life.
        lifeSlider.value = currentMonster.lifeCurrent / currentMonster.lifeMax;
        UpdatePos();
        // The delay bar waits 0.1 seconds below the real value, then drops 0.05 per FixedUpdate
        // call; a fall from 1.0 to 0.5 catches up in ten steps.
        if (lifeSlider.value < lifeDelaySlider.value)
        {
            delayTimer += Time.deltaTime;
            if (delayTimer > 0.1f)
            {
                lifeDelaySlider.value -= 0.05f;
            }
        }
        else
        {
            delayTimer = 0f;
        }
    }

    public void SetMonster(Monster monster)
    {
        currentMonster = monster;
        UpdatePos();
        // The tier is picked by powers of ten: `num` is the power of ten just below lifeMax, and
        // the colour index is its exponent minus one. Example: lifeMax 2500 gives colour index 2
        // and num 1000.
        double num = 10.0;
        var color = ColorManager.instance.monsterLifeSliderColorList[0];
        if (monster.lifeMax < 100f)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[0];
            num = 10.0;
        }
        else if (monster.lifeMax < 1000f)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[1];
            num = 100.0;
        }
        else if (monster.lifeMax < 10000f)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[2];
            num = 1000.0;
        }
        else if (monster.lifeMax < 100000f)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[3];
            num = 10000.0;
        }
        else if (monster.lifeMax < 1000000f)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[4];
            num = 100000.0;
        }
        else if (monster.lifeMax < 10000000f)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[5];
            num = 1000000.0;
        }
        else if (monster.lifeMax < 100000000f)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[6];
            num = 10000000.0;
        }
        else if (monster.lifeMax < 1000000000f)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[7];
            num = 100000000.0;
        }
        else if (monster.lifeMax < 1.0E+10f)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[8];
            num = 1000000000.0;
        }
        else if (monster.lifeMax < 1.0E+11f)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[9];
            num = 10000000000.0;
        }
        else if (monster.lifeMax < 1.0E+12)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[10];
            num = 100000000000.0;
        }
        else if (monster.lifeMax < 1.0E+13)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[11];
            num = 1000000000000.0;
        }
        else if (monster.lifeMax < 1.0E+14)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[12];
            num = 10000000000000.0;
        }
        else if (monster.lifeMax < 1.0E+15)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[13];
            num = 100000000000000.0;
        }
        else if (monster.lifeMax < 1.0E+16)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[14];
            num = 1000000000000000.0;
        }
        else if (monster.lifeMax < 1E+17)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[15];
            num = 1E+16;
        }
        else if (monster.lifeMax < 1E+18)
        {
            color = ColorManager.instance.monsterLifeSliderColorList[16];
            num = 1E+17;
        }
        sliderValueImage.color = color;
        segPrefab.gameObject.SetActive(false);
        segList = new List<Image>();
        // One tick is drawn per whole `num` of life, which gives 1 to 9 ticks within a tier.
        // Example: 2500 / 1000 gives 2 ticks at fractions 0.4 and 0.8, which is x = -5 and x = 15.
        for (int i = Mathf.FloorToInt(currentMonster.lifeMax / (float)num), j = 0; j < i; j++)
        {
            var image = Instantiate(segPrefab, segPrefab.transform.parent);
            image.gameObject.SetActive(true);
            var x = Mathf.Lerp(-25f, 25f, (float)((j + 1f) * num) / monster.lifeMax);
            image.transform.localPosition = new Vector3(x, 0f, 0f);
        }
    }

    public void UpdatePos()
    {
        if (currentMonster)
        {
            var vector = currentMonster.transform.position + new Vector3(0f, 1f, 0f);
            // Bars for flying monsters sit half a unit lower than for others.
            if (currentMonster.thisMonsterType == Monster.MonsterType.Flying)
            {
                vector += new Vector3(0f, -0.5f, 0f);
            }
            transform.position = Camera.main.WorldToScreenPoint(vector);
        }
    }

    private IEnumerator DestroySliderIE()
    {
        destroying = true;
        // Realtime waiting lets the removal finish even when the time scale is zero.
        yield return new WaitForSecondsRealtime(0.5f);
        Destroy(gameObject);
    }

    public static MonsterLifeSlider NewMonsterLifeSlider()
    {
        // Parented under BottomEffectCanvas's panel, not under the prefab's parent as in
        // SpawnLifeSlider.
        var monsterLifeSlider = Instantiate(Resources.Load<MonsterLifeSlider>("Prefab/ui/stuff/monsterLifeSlider"), BottomEffectCanvas.instance.monsterLifeSliderPanel.transform);
        return monsterLifeSlider;
    }
}
