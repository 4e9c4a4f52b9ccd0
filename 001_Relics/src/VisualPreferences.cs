/*
 * Reads display options from the current options file, and each option is false while no options
 * file is loaded. It also keeps a set of weapon renderers whose rendering is forced off while
 * weapon trajectories are hidden. TrackWeapon registers renderers and applies the current setting
 * at once. Apply re-applies the setting to every live tracked renderer, so it has to run after
 * that option changes.
 */
using System.Collections.Generic;
using UnityEngine;

public static class VisualPreferences
{
    private static readonly HashSet<Renderer> weaponRenderers = new HashSet<Renderer>();
    private static OptionsFile Options => GameFileManager.instance ? GameFileManager.instance.currentOptionsFile : null;

    public static bool HideOre => Options != null && Options.hideOreCollectionEffects;
    public static bool HideMiningCritical => Options != null && Options.hideMiningCriticalText;
    public static bool HideWeapons => Options != null && Options.hideWeaponTrajectories;
    public static bool HideDamage => Options != null && Options.hideDamageNumbers;

    /// <summary>
    /// Empties the static set at startup so no renderers are kept from an earlier play session.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Reset()
    {
        weaponRenderers.Clear();
    }

    public static void TrackWeapon(Renderer renderer)
    {
        if (!renderer) return;

        // Prunes destroyed renderers only when the count is a multiple of 256 (0, 256, 512…),
        // which limits growth without sweeping on every call.
        if (weaponRenderers.Count % 256 == 0)
        {
            weaponRenderers.RemoveWhere(r => !r);
        }

        weaponRenderers.Add(renderer);
        renderer.forceRenderingOff = HideWeapons;
    }

    public static void TrackWeapon(GameObject root)
    {
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            TrackWeapon(renderers[i]);
        }
    }

    public static void Apply()
    {
        weaponRenderers.RemoveWhere(r => !r);
        foreach (Renderer renderer in weaponRenderers)
        {
            renderer.forceRenderingOff = HideWeapons;
        }
    }
}
