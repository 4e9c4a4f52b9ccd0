/*
 * Shifts the base sideways during play in the Fighting or Mining state, but only while the relic
 * effect keyed "rollers" has copies. A/D or the arrow keys steer it, and so does dragging the base
 * sprite with the pointer. LateUpdate accumulates the offset in TempDataManager.rollerOffset
 * through NextOffset. It then moves this transform by only the change since the last applied
 * offset, and moves the weapon manager with it when the two are not nested in one hierarchy.
 */
using UnityEngine;

public sealed class BaseRoller : MonoBehaviour
{
    public const float Speed = 3f;
    public const float Range = 6f;
    private float appliedOffset;
    private bool dragging;

    /// <summary>
    /// Adds at most Speed units per second and keeps the result within ±Range; a negative delta
    /// counts as zero. For example, current 5, direction 1 and delta 0.5 give 6.5, which is clamped
    /// to 6.
    /// </summary>
    public static float NextOffset(float current, float direction, float delta) =>
        Mathf.Clamp(current + Mathf.Clamp(direction, -1f, 1f) * Speed * Mathf.Max(0f, delta), -Range, Range);

    private void LateUpdate()
    {
        var data = TempDataManager.instance;
        var gameManager = GameManager.instance;
        if (!data || !gameManager)
        {
            return;
        }

        if (RelicManager.instance && RelicManager.instance.EffectCopies("rollers") > 0 &&
            !gameManager.paused && gameManager.thisGamePlayingState == GameManager.GamePlayingState.Playing &&
            (gameManager.thisGameState == GameManager.GameState.Fighting || gameManager.thisGameState == GameManager.GameState.Mining))
        {
            float direction = (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) ? 1 : 0) -
                              (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) ? 1 : 0);
            var camera = Camera.main;
            var renderer = TheBase.instance ? TheBase.instance.baseSpriteRenderer : null;
            if (camera && renderer)
            {
                var world = camera.ScreenToWorldPoint(Input.mousePosition);
                // Puts the point at the sprite's depth, so the bounds test below depends only on x
                // and y.
                world.z = renderer.bounds.center.z;
                bool pointerOverUi = UnityEngine.EventSystems.EventSystem.current &&
                    (Input.touchCount > 0 ? UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)
                                          : UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject());
                if (Input.GetMouseButtonDown(0) && !pointerOverUi)
                {
                    if (renderer.bounds.Contains(world))
                    {
                        dragging = true;
                    }
                }
                // A drag lasts only while the button is held; releasing it ends the drag.
                dragging &= Input.GetMouseButton(0);
                // Keys take priority over the drag.
                if (dragging && direction == 0f)
                {
                    // Scaled so that one frame's step reaches the pointer without passing it. With
                    // delta 0.02 the largest step is 0.06, so a pointer 0.03 to the right gives
                    // direction 0.5 and a step of exactly 0.03.
                    direction = Mathf.Clamp((world.x - transform.position.x) / Mathf.Max(0.001f, Speed * Time.deltaTime), -1f, 1f);
                }
            }
            data.rollerOffset = NextOffset(data.rollerOffset, direction, Time.deltaTime);
        }
        else
        {
            // Clears the drag so it does not resume when the effect becomes active again.
            dragging = false;
        }

        // At Title the base returns to zero while the stored offset is kept. The offset is
        // reapplied once the state leaves Title.
        float target = gameManager.thisGameState == GameManager.GameState.Title ? 0f : data.rollerOffset;
        // Moves only by the difference from the offset already applied, so other changes to the
        // position are kept.
        var delta = Vector3.right * (target - appliedOffset);
        transform.position += delta;
        var weapons = WeaponManager.instance;
        // Skipped when one transform is nested in the other, because moving both would double the
        // shift through the parent.
        if (weapons && !weapons.transform.IsChildOf(transform) && !transform.IsChildOf(weapons.transform))
        {
            weapons.transform.position += delta;
        }
        appliedOffset = target;
    }
}
