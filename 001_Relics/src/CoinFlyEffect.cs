/*
 * Moves a pooled coin or ore icon from its spawn point to the money panel along a curved path and
 * credits its ore amount when it gets close. Start sets the first heading: sideways across the
 * line to the panel, leaned away from the panel more for higher `index`, so coins spawned together
 * fan out. FixedUpdate moves it every step, and Update also moves it while the game is paused. The
 * `collected` flag makes Collect credit the reward once per activation. OnEnable clears that flag
 * and the reward flags, because pooled instances are reused.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CoinFlyEffect : MonoBehaviour
{
    public OreDataSO thisOreDataSO;
    public bool fromMining;
    public bool suppressGoldRewards;

    public Vector3 moveDir;

    private Vector3 targetPos;

    public Vector3 targetDir;

    public Image moneyImage;

    public Sprite goldSprite;

    public Sprite diamondSprite;

    public int count = 1;

    public float moveSpeed = 1f;

    public int index;

    public PoolObject poolObject;

    public bool remind;

    public bool stay;

    private bool collected;

    /// <summary>
    /// True only while this instance has not yet credited, has ore data assigned, and carries a
    /// positive amount.
    /// </summary>
    public bool HasPendingReward => !collected && thisOreDataSO && count > 0;

    private void Start()
    {
        targetPos = MoneyPanel.instance.transform.position;
        // The cross product with -forward gives a unit vector at right angles to the line to the
        // panel, within the screen plane.
        Vector3 sideDir = Vector3.Cross(targetPos - base.transform.position, -Vector3.forward).normalized;
        Vector3 toTargetDir = (targetPos - base.transform.position).normalized;
        // Example: index 0 starts purely sideways; index 4 gives side plus -1 times toTarget,
        // which normalizes to a heading halfway between sideways and directly away from the panel.
        moveDir = (sideDir + toTargetDir * -index * 0.25f).normalized;
        moveDir = moveDir.normalized;
        moveSpeed = 1200f;
        poolObject = GetComponent<PoolObject>();
    }

    private void StayOver()
    {
        stay = false;
    }

    private void OnEnable()
    {
        // These are reset on every activation so a reused pooled instance can credit again and
        // does not keep flags from its previous use.
        collected = false;
        fromMining = false;
        suppressGoldRewards = false;
    }

    public void SetRemind()
    {
        remind = true;
        // Uses an unscaled-time tween so the grow still plays while the game is paused; `stay`
        // freezes movement until StayOver runs one second later.
        base.transform.DOScale(3f, 0.15f).SetUpdate(isIndependentUpdate: true);
        stay = true;
        Invoke("StayOver", 1f);
    }

    private void OnDisable()
    {
        remind = false;
        // Restores the scale that SetRemind enlarged, so the next pooled use starts at normal
        // size.
        base.transform.localScale = Vector3.one;
    }

    private void FixedUpdate()
    {
        UpdatePos();
    }

    private void Update()
    {
        if (GameManager.instance.paused)
        {
            UpdatePos();
        }
    }

    public void UpdatePos()
    {
        // When ore visuals are hidden, the reward is credited at once and the icon is recycled
        // without flying; Destroy is used only when no PoolObject can be found.
        if (VisualPreferences.HideOre && HasPendingReward)
        {
            Collect();
            if (!poolObject)
                poolObject = GetComponent<PoolObject>();
            if (poolObject)
                poolObject.BackToPool();
            else
                Destroy(gameObject);
            return;
        }

        if (!stay)
        {
            // Step length is (0.002 + deltaTime) * 1200, so with deltaTime 0.02 it moves 26.4
            // units. The 0.002 term keeps it moving 2.4 units per call even when deltaTime is
            // zero.
            base.transform.position += moveDir * (0.002f + Time.deltaTime) * moveSpeed;
            targetDir = targetPos - base.transform.position;
            targetDir = targetDir.normalized;
            // Turning 7.5% of the way toward the target on each step bends the sideways start into
            // a curve that homes in on the panel.
            moveDir = Vector3.Lerp(moveDir, targetDir, 0.075f);
            // A squared distance under 150 means within about 12.2 units of the panel.
            if ((base.transform.position - targetPos).sqrMagnitude < 150f)
            {
                Collect();
                poolObject.BackToPool();
            }
        }
    }

    public void SetOreDataSO(OreDataSO _oreDataSO)
    {
        thisOreDataSO = _oreDataSO;
        ShowEffect();
    }

    public void ShowEffect()
    {
        moneyImage.sprite = thisOreDataSO.oreIcon;
        var size = 40f;
        // Only the exact amounts 10 and 100 get larger icons (60 and 80); every other amount uses
        // 40.
        if (count == 10)
        {
            size = 60f;
        } else if (count == 100)
        {
            size = 80f;
        }
        GameEngine.FixImageWithSize(moneyImage, size);
    }

    public static CoinFlyEffect NewCoinFlyEffect()
    {
        // Returns null when the pool yields no object, so callers must check the result.
        var pooled = GameObjectPoolManager.instance.GetFromPool(GameObjectPoolManager.instance.coinFlyEffectPool);
        if (pooled)
        {
            return pooled.GetComponent<CoinFlyEffect>();
        }
        return null;
    }
    public void Collect()
    {
        if (collected)
            return;
        collected = true;
        // Passes the amount and both reward flags through to MoneyManager; `collected` is set
        // first, so a repeated call does nothing.
        MoneyManager.instance.AddOreTemp(thisOreDataSO.thisOreType, count, fromMining, suppressGoldRewards, true);
    }
}
