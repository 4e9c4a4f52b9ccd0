/*
 * Defensive pieces that stop ground monsters or hold them in the air. NutWall places pairs of
 * blocking nuts on the ground on either side of the base and tracks them in a static list that
 * HandleGroundMonster, CaptureWalls and RestoreWalls scan. A wall survives only while its owning
 * relic is still the manager's current one, and its save form records which owner to reattach.
 * RelicLevitation lifts a walker through a rise, hover and fall envelope stepped in FixedUpdate.
 * It freezes the animator and pins the shadows to the ground, then restores the monster when it
 * lands or the component is removed.
 */
using System.Collections.Generic;
using UnityEngine;
using Outpost4.Relics;

/// <summary>
/// A blocking defensive nut. Its sprite uses a fixed authored depth and is kept
/// above the shadows; gameplay uses a small intentional side clearance.
/// </summary>
public sealed class NutWall : MonoBehaviour
{
    /// <summary>
    /// Health drops only through Hit and is compared with maximumHealth, which is floored at 0.01,
    /// for the damage tint.
    /// </summary>
    public float health;
    public float maximumHealth;

    /// <summary>
    /// Live walls in creation order; HandleGroundMonster takes the first one that matches.
    /// </summary>
    private static readonly List<NutWall> walls = new List<NutWall>();
    private SpriteRenderer body;
    /// <summary>
    /// Alignment runs once; LateUpdate retries it until a suitable reference monster exists.
    /// </summary>
    private bool alignedToFeet;

    /// <summary>Duration relic owner. Permanent walls use a null owner here.</summary>
    public RelicInstance temporaryOwner;
    /// <summary>Persistent Modular owner; null for duration walls.</summary>
    private RelicInstance permanentOwner;

    /// <summary>
    /// A temporary owner must be the manager's current copy; otherwise the permanent owner must be
    /// the exact instance GetModularRelic returns. A wall with neither owner is never Owned and
    /// Update destroys it.
    /// </summary>
    private bool Owned => RelicManager.instance && (temporaryOwner != null
        ? RelicManager.instance.IsCurrentCopy(temporaryOwner)
        : permanentOwner != null && ReferenceEquals(RelicManager.instance.GetModularRelic(permanentOwner.Data), permanentOwner));

    [System.Serializable]
    public sealed class SavedWall
    {
        /// <summary>
        /// 0 means a permanent owner, 1 the BlueprintRelic, and 2 any other temporary owner, which
        /// RestoreWalls maps to CopiedRelic.
        /// </summary>
        public int ownerKind;
        public float x, y, health, maximumHealth;
    }

    /// <summary>
    /// Only owned walls with health left are saved, by root position; the sprite's alignment offset
    /// is not stored.
    /// </summary>
    public static List<SavedWall> CaptureWalls()
    {
        List<SavedWall> saved = new List<SavedWall>();
        foreach (NutWall wall in walls)
        {
            if (wall && wall.Owned && wall.health > 0)
            {
                saved.Add(new SavedWall
                {
                    ownerKind = wall.temporaryOwner == null
                        ? 0 : ReferenceEquals(wall.temporaryOwner, RelicManager.instance.BlueprintRelic)
                            ? 1 : 2,
                    x = wall.transform.position.x,
                    y = wall.transform.position.y,
                    health = wall.health,
                    maximumHealth = wall.maximumHealth
                });
            }
        }
        return saved;
    }

    /// <summary>
    /// A null list leaves current walls alone; any list, even an empty one, first removes every
    /// existing wall.
    /// </summary>
    public static void RestoreWalls(List<SavedWall> saved)
    {
        if (saved == null)
        {
            return;
        }
        // Iterates a copy and hides each wall at once, because Destroy only takes effect at frame
        // end; the list is then cleared directly.
        foreach (NutWall wall in new List<NutWall>(walls))
        {
            if (wall)
            {
                wall.gameObject.SetActive(false);
                Destroy(wall.gameObject);
            }
        }
        walls.Clear();
        RelicManager manager = RelicManager.instance;
        foreach (SavedWall entry in saved)
        {
            // A missing owner makes owner?.Data yield null, which fails the name test, so the
            // entry is skipped.
            RelicInstance owner = entry.ownerKind == 0 ? manager.GetModularRelic("nutWall")
                : entry.ownerKind == 1 ? manager.BlueprintRelic : manager.CopiedRelic;
            if (owner?.Data.relicName != "nutWall" || entry.health <= 0)
            {
                continue;
            }
            GameObject root = new GameObject("Restored nut wall");
            root.transform.position = new Vector3(entry.x, entry.y, 0);
            NutWall wall = root.AddComponent<NutWall>();
            wall.temporaryOwner = entry.ownerKind == 0 ? null : owner;
            wall.permanentOwner = entry.ownerKind == 0 ? owner : null;
            wall.maximumHealth = Mathf.Max(.01f, entry.maximumHealth);
            // Saved health is clamped to the restored maximum, e.g. 70 with maximum 50 becomes 50.
            wall.health = Mathf.Clamp(entry.health, 0, wall.maximumHealth);
            // Restored walls are not aligned here; LateUpdate aligns them once a reference monster
            // exists.
            wall.body = wall.CreateNut(owner.Data.relicIcon);
            walls.Add(wall);
        }
    }

    public static void SpawnPair(RelicInstance temporary = null)
    {
        if (!TheBase.instance)
        {
            return;
        }

        // A temporary relic supplies its own data and value; otherwise the asset is loaded and the
        // permanent owner comes from the manager.
        RelicDataSO data = temporary != null
            ? temporary.Data
            : Resources.Load<RelicDataSO>("RelicDataSOs/Expansion nutWall");
        if (!data || !data.relicIcon)
        {
            return;
        }

        // side takes -1 then +1: two walls 2 units left and right of the base, on the ground line
        // y = -3.5.
        for (int side = -1; side <= 1; side += 2)
        {
            GameObject root = new GameObject(side < 0 ? "Left nut wall" : "Right nut wall");
            root.transform.position = new Vector3(TheBase.instance.transform.position.x + side * 2,
                -3.5f, 0);
            NutWall wall = root.AddComponent<NutWall>();
            wall.temporaryOwner = temporary;
            wall.permanentOwner = temporary == null && RelicManager.instance
                ? RelicManager.instance.GetModularRelic("nutWall") : null;
            float percent = temporary != null ? temporary.SingleValue : data.GetValue();
            // Health is the base's maximum life times the relic value, e.g. 200 × 0.3 = 60,
            // floored at 0.01.
            wall.health = wall.maximumHealth = Mathf.Max(.01f, TheBase.instance.lifeMax * percent);
            wall.body = wall.CreateNut(data.relicIcon);
            wall.AlignToGroundFeet();
            walls.Add(wall);
        }
    }

    /// <summary>
    /// Moves the nut sprite vertically so its bottom edge matches where a reference walker's sprite
    /// bottom would be when standing on the ground line.
    /// </summary>
    private void AlignToGroundFeet()
    {
        if (alignedToFeet || !body || !MonsterManager.instance)
        {
            return;
        }

        // The nearest grounded ground monster's sprite provides the lower
        // edge the wall's sprite is aligned to.
        Monster nearest = null;
        float distance = float.MaxValue;
        foreach (Monster monster in MonsterManager.instance.monsterList)
        {
            // The reference must be a live, active, grounded, non-levitating walker with a sprite;
            // the closest one horizontally is used.
            if (!monster || monster.dead || !monster.isActiveAndEnabled || !monster.onGround
                || monster.relicLevitating || monster.thisMonsterType != Monster.MonsterType.Walker
                || !monster.monsterSprite)
            {
                continue;
            }
            float candidate = Mathf.Abs(monster.transform.position.x - transform.position.x);
            if (candidate < distance)
            {
                nearest = monster;
                distance = candidate;
            }
        }
        if (!nearest)
        {
            return;
        }

        // The sprite bottom's offset from its transform is re-based on y -3.5. Example: transform
        // y -3.2 and sprite min -3.3 give -3.5 - 3.3 + 3.2 = -3.6.
        float monsterBottom = -3.5f + nearest.monsterSprite.bounds.min.y
            - nearest.transform.position.y;
        // Only the child moves, so the root position used for gameplay and saving stays on the
        // ground line.
        body.transform.position += Vector3.up * (monsterBottom - body.bounds.min.y);
        alignedToFeet = true;
    }

    private void LateUpdate()
    {
        AlignToGroundFeet();
    }

    private SpriteRenderer CreateNut(Sprite sprite)
    {
        GameObject child = new GameObject("Relic nut icon");
        child.transform.SetParent(transform, false);
        SpriteRenderer renderer = child.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite;
        renderer.color = Color.white;
        // Keep monster shadows below the nut while preserving the scene
        // depth against other combat objects.
        renderer.sortingOrder = 12;
        // Scales the sprite to 1.15 units tall and puts its bottom centre on the root. Example:
        // height 2.3 gives scale 0.5; centre x 0.1 and min y -1.15 give local position (-0.05,
        // 0.575).
        float scale = 1.15f / Mathf.Max(.001f, sprite.bounds.size.y);
        child.transform.localScale = Vector3.one * scale;
        child.transform.localPosition = new Vector3(-sprite.bounds.center.x * scale,
            -sprite.bounds.min.y * scale, 0);
        return renderer;
    }

    /// <summary>
    /// Reassigns ground enemies to a living nut between their current position
    /// and the base. The destination sits just outside the sprite's side, so
    /// correctly sized enemies stop visually and gameplay-wise in front of it.
    /// </summary>
    public static bool HandleGroundMonster(Monster monster)
    {
        // Only grounded, living walkers are handled; false leaves the monster to the caller.
        if (monster.thisMonsterType != Monster.MonsterType.Walker || !monster.onGround || monster.dead)
        {
            return false;
        }

        NutWall target = null;
        float baseX = TheBase.instance.transform.position.x;
        foreach (NutWall wall in walls)
        {
            if (!wall || !wall.Owned || wall.health <= 0)
            {
                continue;
            }
            // Example: base x 0, right wall at 2 (side +1). A monster at 5 gives 3, at 1.95 gives
            // -0.05, and both target it; a monster at -5 gives -7 and is matched by the left wall
            // instead.
            float side = Mathf.Sign(wall.transform.position.x - baseX);
            // A monster slightly on the opposite side is the wall's
            // collider overlap, not a target behind the base.
            if ((monster.transform.position.x - wall.transform.position.x) * side >= -.1f)
            {
                target = wall;
                break;
            }
        }
        if (!target)
        {
            // Without a wall, only a monster already attacking a nut is reset to walking.
            if (monster.attackingNut)
            {
                monster.attackingNut = false;
                monster.nutTarget = null;
                monster.thisMonsterState = Monster.MonsterState.Walking;
                monster.animator.SetBool("attacking", false);
            }
            return false;
        }

        monster.nutTarget = target;
        monster.attackingNut = true;
        // Attacks within max(0.65, attackRange + 0.4) horizontally, e.g. attackRange 0.5 gives
        // 0.9.
        bool attackingNut = Mathf.Abs(monster.transform.position.x - target.transform.position.x) <=
            Mathf.Max(.65f, monster.attackRange + .4f);
        monster.thisMonsterState = attackingNut ? Monster.MonsterState.Attacking : Monster.MonsterState.Walking;
        monster.animator.SetBool("attacking", attackingNut);
        monster.animator.SetFloat("attackingSpeed", monster.attackSpeed);
        if (!attackingNut)
        {
            // The side is taken before walking, so the clamp below holds the monster on the side
            // it came from.
            float side = Mathf.Sign(monster.transform.position.x - target.transform.position.x);
            monster.WalkingToPos(target.transform.position);
            // Keep the monster on its own side of the wall rather than
            // letting it walk over (or into) the wall's center.
            Vector3 clearedPosition = monster.transform.position;
            // Example: wall at 2, monster walked to 2.4 on side +1 gives 0.4 < 0.65, so x becomes
            // 2.65. That gap equals the minimum attack range, so the next call finds it in range.
            if ((clearedPosition.x - target.transform.position.x) * side < .65f)
            {
                clearedPosition.x = target.transform.position.x + side * .65f;
            }
            monster.transform.position = clearedPosition;
        }
        return true;
    }

    /// <summary>
    /// Dead walls ignore hits and negative damage counts as zero. The tint runs from white at full
    /// health to mid grey at none, e.g. half health gives 0.75 grey; at zero the wall is destroyed.
    /// </summary>
    public void Hit(float damage)
    {
        if (health <= 0)
        {
            return;
        }
        health = Mathf.Max(0, health - Mathf.Max(0, damage));
        if (body)
        {
            body.color = Color.Lerp(new Color(.5f, .5f, .5f), Color.white,
                health / maximumHealth);
        }
        if (health <= 0)
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        // Removes the wall once its relic is no longer current, the game manager is gone or the
        // game is won.
        if (!Owned || !GameManager.instance || GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.GameWin)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        // Unregisters so scans and saves skip the wall.
        walls.Remove(this);
    }
}

/// <summary>
/// Holds a ground enemy in the air for a duration with its animator frozen,
/// then lands it back at its original position.
/// </summary>
[DefaultExecutionOrder(200)]
public sealed class RelicLevitation : MonoBehaviour
{
    private Monster monster;
    /// <summary>
    /// Ground position captured on the first Apply; every landing returns here.
    /// </summary>
    private Vector3 origin;
    /// <summary>
    /// Hover height above origin.
    /// </summary>
    private const float Height = 1.8f;
    /// <summary>
    /// Counts down only during combat; elapsed drives the rise and the bob.
    /// </summary>
    private float remaining;
    private float elapsed;
    private float riseDuration;
    private float fallDuration;
    /// <summary>
    /// Zero on the first application; a re-apply during the fall sets it to the current height.
    /// </summary>
    private float riseStartHeight;
    private float fallStartHeight;
    private bool falling;
    private bool landed;
    /// <summary>
    /// Animator speed before freezing, restored on landing.
    /// </summary>
    private float animatorSpeed = 1;
    /// <summary>
    /// Parallel arrays indexed alike: each shadow with its captured local and world positions.
    /// </summary>
    private Transform[] shadows;
    private Vector3[] shadowLocalPositions;
    private Vector3[] shadowGroundPositions;

    /// <summary>
    /// Non-walkers, dead monsters and non-positive durations are ignored. The first application
    /// captures state and phase lengths, e.g. duration 2 gives a rise of 0.7 and a fall of 0.5,
    /// while duration 6 caps them at 1.4 and 0.55.
    /// </summary>
    public static void Apply(Monster target, float duration)
    {
        if (!target || target.dead || target.thisMonsterType != Monster.MonsterType.Walker || duration <= 0)
        {
            return;
        }
        RelicLevitation effect = target.GetComponent<RelicLevitation>();
        if (!effect)
        {
            effect = target.gameObject.AddComponent<RelicLevitation>();
            effect.monster = target;
            effect.origin = target.transform.position;
            effect.CaptureShadows();
            effect.animatorSpeed = target.animator ? target.animator.speed : 1;
            effect.riseDuration = Mathf.Min(1.4f, duration * .35f);
            effect.fallDuration = Mathf.Min(.55f, duration * .25f);
        }
        else if (effect.falling)
        {
            // If the same relic acts again during the landing phase, do not
            // snap back to the initial rise height; continue from the current
            // visual height in a fresh rise/hang/fall envelope.
            effect.riseStartHeight = Mathf.Max(0, target.transform.position.y - effect.origin.y);
            effect.elapsed = 0;
            effect.falling = false;
            effect.riseDuration = Mathf.Min(1.4f, duration * .35f);
            effect.fallDuration = Mathf.Min(.55f, duration * .25f);
        }
        // A re-apply only lengthens the effect: remaining 3 with a new duration of 1 stays 3.
        // During the rise or hover elapsed is not reset.
        effect.remaining = Mathf.Max(effect.remaining, duration);
        target.relicLevitating = true;
        // With onGround cleared, NutWall.HandleGroundMonster ignores the monster while it is
        // aloft.
        target.onGround = false;
        if (target.animator)
        {
            target.animator.speed = 0;
        }
    }

    /// <summary>
    /// The sprite slides upward, but its ground shadow should stay on the
    /// ground. The shadows therefore only follow horizontal motion while the
    /// subject is held aloft.
    /// </summary>
    private void CaptureShadows()
    {
        // Collects child sprites, inactive ones included, whose names contain "shadow" in any
        // case, and records their local and world positions at capture time.
        List<Transform> found = new List<Transform>();
        foreach (SpriteRenderer sprite in monster.GetComponentsInChildren<SpriteRenderer>(true))
        {
            if (sprite.name.IndexOf("shadow", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                found.Add(sprite.transform);
            }
        }
        shadows = found.ToArray();
        shadowLocalPositions = new Vector3[shadows.Length];
        shadowGroundPositions = new Vector3[shadows.Length];
        for (int i = 0; i < shadows.Length; i++)
        {
            shadowLocalPositions[i] = shadows[i].localPosition;
            shadowGroundPositions[i] = shadows[i].position;
        }
    }

    /// <summary>
    /// Pins each shadow to its captured world spot, shifted only by the monster's horizontal offset
    /// from origin; execution order 200 runs this after default-order LateUpdates.
    /// </summary>
    private void LateUpdate()
    {
        if (shadows == null || !monster || monster.dead)
        {
            return;
        }
        for (int i = 0; i < shadows.Length; i++)
        {
            if (shadows[i])
            {
                shadows[i].position = shadowGroundPositions[i] +
                    Vector3.right * (transform.position.x - origin.x);
            }
        }
    }

    private void FixedUpdate()
    {
        // A missing or dead monster ends the effect; OnDestroy then restores what it can.
        if (!monster || monster.dead)
        {
            Destroy(this);
            return;
        }
        // Hold still outside of combat.
        if (!RelicTacticalEffect.Combat)
        {
            return;
        }
        remaining -= Time.fixedDeltaTime;
        elapsed += Time.fixedDeltaTime;
        // Landing: snap to origin, set landed so OnDestroy does not restore twice, spawn dust,
        // restore, then remove the component.
        if (remaining <= 0)
        {
            transform.position = origin;
            landed = true;
            RelicLandingDust.Spawn(origin, monster.monsterSprite);
            RestoreMonster();
            Destroy(this);
            return;
        }

        // Keep the Animator frozen so the monster's attack never runs while
        // the subject is held aloft.
        monster.onGround = false;
        if (monster.animator)
        {
            monster.animator.speed = 0;
        }
        float height;
        // The fall takes the last fallDuration seconds and starts from whatever height the first
        // falling step finds.
        if (remaining <= fallDuration)
        {
            if (!falling)
            {
                falling = true;
                fallStartHeight = Mathf.Max(0, transform.position.y - origin.y);
            }
            // Example: start height 1.8 at normalized 0.5 gives 1.8 × 0.75 = 1.35.
            float normalized = 1 - Mathf.Clamp01(remaining / fallDuration);
            // Start near rest and accelerate only at the very landing, so
            // returning to the ground is not a second sharp snap.
            height = fallStartHeight * (1 - normalized * normalized);
        }
        else
        {
            // SmoothStep rises from riseStartHeight to 1.8, then holds there. The 0.06 bob is
            // scaled by normalized², so it is absent at lift-off and full once the rise ends.
            // Example: elapsed 0.35 of 0.7 gives 0.9 plus about 0.012.
            float normalized = Mathf.Clamp01(elapsed / riseDuration);
            height = Mathf.Lerp(riseStartHeight, Height, Mathf.SmoothStep(0f, 1f, normalized));
            height += Mathf.Sin(elapsed * 2.5f) * 0.06f * normalized * normalized;
        }
        transform.position = origin + Vector3.up * height;
    }

    /// <summary>
    /// The levitating flag is always cleared; position, grounding and animator speed are restored
    /// only for a living monster.
    /// </summary>
    private void RestoreMonster()
    {
        if (!monster)
        {
            return;
        }
        monster.relicLevitating = false;
        if (!monster.dead)
        {
            transform.position = origin;
            monster.onGround = true;
            if (monster.animator)
            {
                monster.animator.speed = animatorSpeed;
            }
        }
    }

    private void OnDestroy()
    {
        // Covers removal before landing, such as the monster dying; shadows always return to their
        // captured local positions.
        if (!landed)
        {
            RestoreMonster();
        }
        if (shadows != null)
        {
            for (int i = 0; i < shadows.Length; i++)
            {
                if (shadows[i])
                {
                    shadows[i].localPosition = shadowLocalPositions[i];
                }
            }
        }
    }
}
