/*
 * Layers a procedural walk cycle onto a ground monster's sprite child. Initialize records the
 * sprite's rest pose, seeds a per-instance phase and variation, and takes stride and foot offset
 * from the sprite bounds and bounce, squash and rock strengths from the prefab name. Tick then
 * runs each frame: it measures horizontal travel to drive the gait phase, a bounce that peaks
 * twice per cycle, a squash about the feet, a sideways rock and a lean against the direction of
 * travel. A blend weight fades the overlay in while the monster walks on the ground, and the last
 * pose is reapplied when dt is zero.
 */
using UnityEngine;

/// <summary>
/// Lightweight walk overlay, local to each runtime ground monster.
/// </summary>
public sealed class GroundWalkMotion
{
    Transform visual;
    Vector3 restPosition, restScale;
    Quaternion restRotation;
    float lastX;
    float phase;
    float speed;
    float blend;
    float lean;
    float stride;
    float height;
    float foot;
    float bounce;
    float squash;
    float rock;
    float variation;
    Vector3 lastPosition, lastScale;
    Quaternion lastRotation;
    bool hasPose;

    public void Initialize(Monster monster)
    {
        if (monster.thisMonsterType != Monster.MonsterType.Walker || !monster.monsterSprite) return;
        visual = monster.monsterSprite.transform;
        restPosition = visual.localPosition;
        restScale = visual.localScale;
        restRotation = visual.localRotation;
        lastX = monster.transform.position.x;
        uint hash = unchecked((uint)(monster.GetInstanceID() * (int)2654435761u));
        phase = (hash % 997u) / 997f * Mathf.PI * 2f;
        variation = 0.92f + ((hash >> 10) % 101u) / 100f * 0.16f;
        var bounds = monster.monsterSprite.sprite.bounds;
        height = Mathf.Max(0.05f, bounds.size.y * Mathf.Abs(restScale.y));
        foot = bounds.min.y * restScale.y;
        // Uses the renderer's bounds: 72% of the rendered width, clamped to 0.38..1.25, so a width
        // of 1 gives a stride of 0.72.
        stride = Mathf.Clamp(monster.monsterSprite.bounds.size.x * 0.72f, 0.38f, 1.25f);
        string id = (monster.monsterPrefab ? monster.monsterPrefab.name : monster.name).ToLowerInvariant();
        bool soft = id.Contains("slime");
        bool hard = id.Contains("turtle") || id.Contains("strongslow");
        bounce = soft ? 0.065f : hard ? 0.018f : 0.035f;
        squash = soft ? 0.095f : hard ? 0.025f : 0.045f;
        rock = soft ? 2f : hard ? 1.8f : 3.8f;
    }

    public void Tick(Monster monster)
    {
        Tick(monster, Time.deltaTime);
    }

    public void Tick(Monster monster, float dt)
    {
        if (!visual || monster.dead) return;
        if (dt <= 0f)
        {
            if (hasPose && blend > 0f)
            {
                visual.localPosition = lastPosition;
                visual.localRotation = lastRotation;
                visual.localScale = lastScale;
            }
            return;
        }

        float dx = monster.transform.position.x - lastX;
        lastX = monster.transform.position.x;
        bool walking = monster.thisMonsterState == Monster.MonsterState.Walking && monster.onGround && !monster.relicLevitating && !TrainingRange.IsActive;
        var state = monster.monsterStateLogic;
        bool constrained = state && (state.freezed || state.stuned);
        float response = 1f - Mathf.Exp(-14f * dt);
        float targetSpeed = walking && !constrained && Mathf.Abs(dx) < 1f ? Mathf.Abs(dx) / dt : 0f;
        speed = Mathf.Lerp(speed, targetSpeed, response);
        // Motion strength reaches full at 0.18 units per second, and slower movement scales every
        // offset down linearly.
        float motion = Mathf.Clamp01(speed / 0.18f);
        // Cycles per second are speed over stride, capped at 3.2; e.g. a speed of 0.9 with a
        // stride of 0.72 gives 1.25 before variation.
        float cycleRate = Mathf.Min(3.2f, speed / stride) * variation;
        phase = Mathf.Repeat(phase + cycleRate * dt * Mathf.PI * 2f, Mathf.PI * 2f);
        blend = Mathf.MoveTowards(blend, walking ? 1f : 0f, dt * 10f);

        float facing = dx > 0.0001f ? 1 : dx < -0.0001f ? -1 : 0;
        // The target lean opposes the direction of travel, at most 1.5 * 2.2 = 3.3 degrees, and
        // drops to zero when |dx| is 0.0001 or less.
        lean = Mathf.Lerp(lean, -facing * Mathf.Clamp(speed, 0f, 1.5f) * 2.2f, response);
        float sine = Mathf.Sin(phase), down = (1f - Mathf.Cos(phase * 2f)) * 0.5f;
        float squeeze = Mathf.Cos(phase * 2f) * squash * motion;
        var scale = Vector3.Scale(restScale, new Vector3(1f + squeeze * 0.65f, 1f - squeeze, 1f));
        // foot * squeeze cancels the shift the y squash gives the bottom edge, so the feet stay at
        // their rest height apart from the bounce.
        var position = restPosition + new Vector3(
            sine * height * 0.008f * motion,
            down * height * bounce * motion + foot * squeeze,
            0f);
        var rotation = restRotation * Quaternion.Euler(0f, 0f, sine * rock * motion + lean);

        if (blend > 0f)
        {
            visual.localPosition = Vector3.Lerp(visual.localPosition, position, blend);
            visual.localRotation = Quaternion.Slerp(visual.localRotation, rotation, blend);
        }
        visual.localScale = Vector3.Lerp(restScale, scale, blend);
        lastPosition = visual.localPosition;
        lastRotation = visual.localRotation;
        lastScale = visual.localScale;
        hasPose = true;
    }
}
