/*
 * Places a timed bomb that counts down from Delay seconds, can follow a living monster, then
 * damages every monster inside its blast circle and plays explosion effects. Spawn builds the bomb
 * with its icon and countdown text, and fixes its damage at spawn time from the strongest weapon.
 * Update advances the timer on each unpaused frame. It destroys the bomb on the title screen, on
 * game over or when the wave changes, so a bomb never carries into another wave.
 */
using System.Collections.Generic;
using Outpost4.Relics;
using UnityEngine;

public sealed class TimeBombRelic : MonoBehaviour
{
    public const float Delay = 3f;

    public const float Radius = 6f;

    private float damage;

    private int wave;

    private Monster attachedTarget;

    private float remaining = Delay;

    private float blastRadius = Radius;

    private TextMesh countdown;

    public static void Spawn(Vector3 position, RelicInstance relic, Monster target = null)
    {
        if (!GameManager.instance || !WeaponManager.instance)
        {
            return;
        }
        // Uses the highest attackDamage among non-null weapons; with no weapons it stays 0, so the
        // blast deals no damage.
        float weaponDamage = 0f;
        foreach (WeaponBase weapon in WeaponManager.instance.weaponsList)
        {
            if (weapon)
            {
                weaponDamage = Mathf.Max(weaponDamage, weapon.attackDamage);
            }
        }

        GameObject bomb = new("Time bomb relic");
        bomb.transform.position = position;
        TimeBombRelic component = bomb.AddComponent<TimeBombRelic>();
        // Example: best weapon 20 and TotalValue 1.5 give 30 damage.
        component.damage = weaponDamage * relic.TotalValue;
        component.attachedTarget = target;
        if (target)
        {
            // A bomb attached to a monster uses 5 instead of Radius.
            component.blastRadius = 5f;
        }
        component.wave = GameManager.instance.waveIndex;

        GameObject iconObject = new("Bomb icon", typeof(SpriteRenderer));
        iconObject.transform.SetParent(bomb.transform, false);
        SpriteRenderer icon = iconObject.GetComponent<SpriteRenderer>();
        icon.sprite = relic.Data.relicIcon;
        icon.sortingOrder = 30;
        if (icon.sprite)
        {
            // Scales the icon to 0.8 world units tall, so a sprite 1.6 tall gets scale 0.5; the
            // Max keeps a zero-height sprite from dividing by zero.
            iconObject.transform.localScale = Vector3.one * (0.8f / Mathf.Max(0.01f, icon.sprite.bounds.size.y));
        }

        GameObject textObject = new("Countdown", typeof(TextMesh));
        textObject.transform.SetParent(bomb.transform, false);
        textObject.transform.localPosition = Vector3.up * 0.7f;
        component.countdown = textObject.GetComponent<TextMesh>();
        component.countdown.anchor = TextAnchor.MiddleCenter;
        component.countdown.characterSize = 0.12f;
        component.countdown.fontSize = 48;
        component.countdown.color = new Color(1f, 0.65f, 0.15f);
        // 31 draws the text above the icon at 30.
        textObject.GetComponent<MeshRenderer>().sortingOrder = 31;
        component.countdown.text = "3";
    }

    private void Update()
    {
        GameManager manager = GameManager.instance;
        if (!manager || manager.thisGameState == GameManager.GameState.Title ||
            manager.thisGamePlayingState == GameManager.GamePlayingState.GameOver ||
            manager.waveIndex != wave)
        {
            Destroy(gameObject);
            return;
        }
        if (manager.paused)
        {
            return;
        }

        // If the target dies or is destroyed, the bomb stays where it last was.
        if (attachedTarget && !attachedTarget.dead)
        {
            transform.position = attachedTarget.MonsterCenterPos();
        }

        remaining -= Time.deltaTime;
        // Rounds up to whole seconds, so 2.1 remaining shows "3"; the Max keeps it from showing a
        // negative number.
        countdown.text = Mathf.Max(0, Mathf.CeilToInt(remaining)).ToString();
        if (remaining > 0f)
        {
            return;
        }

        // Stops further Update calls before Destroy takes effect.
        enabled = false;
        Vector3 point = transform.position;
        if (MonsterManager.instance)
        {
            // Iterates over a copy, so hitting monsters cannot change the list being looped over.
            foreach (Monster monster in new List<Monster>(
                MonsterManager.instance.GetMonstersInCircle(point, blastRadius)))
            {
                if (monster && !monster.dead)
                {
                    monster.Hitted(damage);
                }
            }
        }

        ExplodableCorpse.HitArea(point, blastRadius);
        MissileVfx.Impact(point, blastRadius, true);
        DamageRangeDisplayer.NewDamageRangeDisplayer(point).ShowCircle(blastRadius);
        if (AudioManager.instance)
        {
            AudioManager.instance.PlayClip("explosive/explosive 6");
        }
        Destroy(gameObject);
    }
}
