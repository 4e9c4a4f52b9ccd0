/*
 * Zaps the target on start: it hides both line renderers and draws a hand-drawn discharge from the
 * bullet to the target's centre. It plays a hit effect sized to the target's height and damages
 * that one monster. With no target, nothing is drawn or damaged. Rotation fixing is disabled.
 */
using UnityEngine;

public class BulletTeslaCoil : Bullet {
    #region Properties
    
    public LineRenderer line;
    public LineRenderer lightningLine;

    [Min(1)] public float teslaFramesPerSecond = 30f;
    [Min(1)] public float teslaHitFramesPerSecond = 12f;
    public Vector3 posA, posB;
    public Sprite[] teslaFrames;
    public Sprite[] teslaHitFrames;

    #endregion

    #region Methods
    
    public override void Start() {
        base.Start();

        if (line)
        {
            line.enabled = false;
        }
        if (lightningLine)
        {
            lightningLine.enabled = false;
        }

        if (!targetMonster) {
            return;
        }

        posA = transform.position;
        posB = targetMonster.MonsterCenterPos();
        float targetHeight = targetMonster.monsterSprite && targetMonster.monsterSprite.sprite
            ? targetMonster.monsterSprite.bounds.size.y
            : 0f;
        // A near-zero sprite height falls back to the collider's height, or to 1 when there is no
        // collider.
        if (targetHeight <= 0.01f)
        {
            var collider2D = targetMonster.GetComponent<Collider2D>();
            targetHeight = collider2D ? collider2D.bounds.size.y : 1f;
        }

        HandDrawChainLightningVfx.Discharge(posA, posB, teslaFrames, teslaFramesPerSecond);
        HandDrawChainLightningVfx.Hit(posB, targetHeight, teslaHitFrames, teslaHitFramesPerSecond);
        DealDamageToMonster(targetMonster);
    }

    public override void FixRotation() {
        return;
    }
    #endregion
}
