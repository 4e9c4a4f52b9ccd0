/*
 * Adds a procedural hover to a flying monster's sprite child and never moves the monster's own
 * transform. Initialize records the sprite's rest pose and derives a per-instance phase, speed
 * variation and height, plus a bob frequency and amplitude chosen from the prefab name. Tick then
 * runs each frame: it smooths the monster's world movement into a velocity and turns two sine
 * phases into a vertical bob, sideways drift, tilt and squash on top of the rest pose. A blend
 * weight fades the overlay in while the monster is walking and out otherwise, and the last applied
 * pose is reapplied whenever dt is zero.
 */
using UnityEngine;

/// <summary>Shared flight vibration for swarm and flying monsters.</summary>
public sealed class FlyingVisualMotion
{
    Transform visual;
    Vector3 restPosition, restScale, previousWorld, lastPosition, lastScale;
    Quaternion restRotation, lastRotation;
    Vector2 velocity;
    float phase, driftPhase, variation, height, frequency, amplitude, bank, blend, activity;
    bool hasPose;

    public void Initialize(Monster monster)
    {
        if (monster.thisMonsterType != Monster.MonsterType.Flying || !monster.monsterSprite) return;
        visual = monster.monsterSprite.transform;
        restPosition = visual.localPosition;
        restScale = visual.localScale;
        restRotation = visual.localRotation;
        previousWorld = monster.transform.position;

        // The instance id times a fixed constant gives each monster a stable seed: phase takes one
        // of 997 steps around the circle, and variation spans 0.94 to 1.06, e.g. (hash >> 10) %
        // 101 = 50 gives 0.94 + 0.5 * 0.12 = 1.0.
        uint hash = (uint)(monster.GetInstanceID() * unchecked((int)0x85EBCA77));
        phase = (hash % 997u) / 997f * Mathf.PI * 2f;
        driftPhase = phase;
        variation = 0.94f + ((hash >> 10) % 101u) / 100f * 0.12f;
        height = Mathf.Max(0.05f, monster.monsterSprite.sprite.bounds.size.y * Mathf.Abs(restScale.y));
        string id = (monster.monsterPrefab ? monster.monsterPrefab.name : monster.name).ToLowerInvariant();
        bool bee = id.Contains("bee"), dragon = id.Contains("drangon") || id.Contains("dragon") || id.Contains("boss");
        frequency = bee ? 3.4f : dragon ? 1.25f : 2f;
        amplitude = bee ? 0.014f : dragon ? 0.018f : 0.028f;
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

        var movement = (Vector2)(monster.transform.position - previousWorld);
        previousWorld = monster.transform.position;
        // Frame-rate independent smoothing factor; at 60 fps a dt of about 0.0167 gives about 0.14
        // per frame.
        float response = 1f - Mathf.Exp(-9f * dt);
        velocity = Vector2.Lerp(velocity, movement.sqrMagnitude < 1f ? movement / dt : Vector2.zero, response);

        bool flying = monster.thisMonsterState == Monster.MonsterState.Walking && !monster.relicLevitating && !TrainingRange.IsActive;
        var state = monster.monsterStateLogic;
        bool constrained = state && (state.freezed || state.stuned);
        // activity fades the motion to stillness while frozen or stunned, but blend follows only
        // the flying state, so a constrained flyer keeps the overlay weight while its bob and tilt
        // decay.
        activity = Mathf.Lerp(activity, flying && !constrained ? 1f : 0f, response);
        blend = Mathf.MoveTowards(blend, flying ? 1f : 0f, dt * 9f);
        float speed = Mathf.Clamp(monster.monsterLogicSpeed, 0f, 1.5f);
        if (!constrained)
        {
            phase = Mathf.Repeat(phase + dt * frequency * variation * speed * Mathf.PI * 2f, Mathf.PI * 2f);
            driftPhase = Mathf.Repeat(driftPhase + dt * 0.7f * variation * speed * Mathf.PI * 2f, Mathf.PI * 2f);
        }

        float side = visual.parent ? Mathf.Sign(visual.parent.right.x) : 1f;
        float airPitch = Mathf.Clamp(velocity.y * 4f, -6f, 6f) * side;
        bank = Mathf.Lerp(bank, flying && !constrained ? airPitch : 0f, response);
        float wing = Mathf.Sin(phase), drift = Mathf.Sin(driftPhase);
        var position = restPosition + new Vector3(
            drift * height * 0.006f,
            (wing * 0.8f + drift * 0.2f) * height * amplitude,
            0f) * activity;
        var rotation = Quaternion.Euler(0f, 0f, bank + wing * 1.6f * activity) * restRotation;

        // Subtle scaling makes the silhouette oscillate; the source image is never changed.
        float wobble = Mathf.Cos(phase) * 0.018f * activity;
        var scale = Vector3.Scale(restScale, new Vector3(1f - wobble * 0.5f, 1f + wobble, 1f));
        if (blend > 0f)
        {
            visual.localPosition = Vector3.Lerp(visual.localPosition, position, blend);
            visual.localRotation = Quaternion.Slerp(visual.localRotation, rotation, blend);
        }
        // Scale is written even at blend 0, so it settles exactly on restScale once the overlay
        // has faded out.
        visual.localScale = Vector3.Lerp(restScale, scale, blend);
        lastPosition = visual.localPosition;
        lastRotation = visual.localRotation;
        lastScale = visual.localScale;
        hasPose = true;
    }
}
