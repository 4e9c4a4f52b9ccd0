/*
 * Supplies the base's world centre and ground height, and lifts any point below that ground up
 * onto it.
 */
using UnityEngine;

/// <summary>
/// World-space footprint helpers shared by base visuals and gameplay ranges.
/// </summary>
public static class BaseGroundVfx
{
    public static Vector3 Center =>
        TheBase.instance ? TheBase.instance.transform.position + Vector3.up * 0.5f : Vector3.zero;

    public static float GroundY =>
        TheBase.instance && TheBase.instance.baseSpriteRenderer ? TheBase.instance.baseSpriteRenderer.bounds.min.y : -3.5f;

    public static Vector3 Clip(Vector3 world)
    {
        world.y = Mathf.Max(world.y, GroundY);
        return world;
    }

    /// <summary>
    /// Shifts a point given relative to origin into world space, clips it, then shifts it back.
    /// </summary>
    public static Vector3 ClipLocal(Vector3 point, Vector3 origin) => Clip(origin + point) - origin;
}
