/*
 * Tracks per-monster status effects: hit flash, stun, slow, poison and freeze. Hit and stun end
 * through delayed Invoke calls, while slow and poison are counted down in FixedUpdate. Poison
 * stacks with each application and deals a share of max life at a rate that relic events can
 * change. The motion overlays read the stuned and freezed flags to still their animation.
 */
using UnityEngine;
using DG.Tweening;

public class MonsterStateLogic : MonoBehaviour
{
    public SpriteRenderer monsterSpriteRenderer;
    public bool hitted;

    public bool stuned;
    public bool slowed;
    public bool poisoned;
    public bool freezed;

    float stunUntil;
    float slowedTimer;
    float poisonedTimer;
    float poisonedWorkTimer;
    float poisonedCount;
    float retrofitPoisonBonus;

    public Monster monster;
    public float freezePercent;

    public void Hitted()
    {
        monsterSpriteRenderer.material = MaterialsManager.instance.monsterMatHitWhite;
        Invoke("MatBack", 0.05f);
        hitted = true;
        Invoke("HittedOver", 0.15f);
    }

    void MatBack()
    {
        monsterSpriteRenderer.material = MaterialsManager.instance.monsterMatDef;
    }

    void HittedOver()
    {
        hitted = false;
    }

    public void Stuned()
    {
        Stuned(2f);
    }

    public void Stuned(float seconds)
    {
        // A new stun never shortens a running one: the end time is the later of the two, so with 3
        // s left, Stuned(1) keeps 3 s, and the pending StunedOver is rescheduled to match.
        stunUntil = Mathf.Max(stuned ? stunUntil : 0f, Time.time + Mathf.Max(0.01f, seconds));
        stuned = true;
        CancelInvoke("StunedOver");
        Invoke("StunedOver", Mathf.Max(0.01f, stunUntil - Time.time));
    }

    void StunedOver()
    {
        stuned = false;
    }

    public void Slowed()
    {
        slowed = true;
        slowedTimer = 2f;
    }

    void SlowedOver()
    {
        slowed = false;
    }

    public void Poisoned(WeaponBase source = null)
    {
        poisoned = true;
        poisonedCount += 1;
        // Each application adds its retrofit power above 1 to the bonus, and the timer restarts
        // instead of adding up.
        retrofitPoisonBonus += BaseRetrofit.PoisonPower(source) - 1f;
        poisonedTimer = BaseRetrofit.DotDuration(3f, source);
    }

    void PoisonDealDamaga()
    {
        // Each stack is worth 0.2% of max life, so 3 stacks on 1000 life deal 6 per tick before
        // relic adjustments.
        float p = monster.lifeMax * 0.002f * (poisonedCount + retrofitPoisonBonus);
        var ctx = Outpost4.Relics.RelicContext.Capture();
        ctx.damage = p;
        Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.CalculatePoisonDamage, ref ctx);
        p = ctx.damage;
        monster.Hitted(p);
    }

    public void Cold()
    {
        // Cold builds toward a full freeze at 1, and while the monster is frozen further cold is
        // ignored.
        if (freezed == false)
        {
            freezePercent += 0.1f;
            if (freezePercent >= 1f)
            {
                Freezed();
            }
        }
    }

    public void Freezed()
    {
        freezed = true;
    }

    public void FixedUpdate()
    {
        if (poisoned)
        {
            poisonedTimer -= Time.deltaTime;
            if (poisonedTimer <= 0)
            {
                poisoned = false;
                poisonedCount = 0;
                retrofitPoisonBonus = 0;
            }
            float ps = 2f;
            var pctx = Outpost4.Relics.RelicContext.Capture();
            pctx.poisonSpeed = ps;
            Outpost4.Relics.GameEvents.Raise(Outpost4.Relics.RelicEventType.CalculatePoisonSpeed, ref pctx);
            ps = pctx.poisonSpeed;
            // At the default speed of 2 a damage tick comes about every half second, and the work
            // timer resets to zero instead of carrying the remainder.
            poisonedWorkTimer += Time.deltaTime * ps;
            if (poisonedWorkTimer >= 1f)
            {
                poisonedWorkTimer = 0;
                PoisonDealDamaga();
            }
        }
        if (slowed)
        {
            slowedTimer -= Time.deltaTime;
            if (slowedTimer <= 0) slowed = false;
        }
    }
}
