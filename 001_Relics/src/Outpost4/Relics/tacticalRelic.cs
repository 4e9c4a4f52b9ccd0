/*
 * Implements seven tactical relic kinds as one configurable effect asset. Execute reacts to
 * events: IronCurtain blocks base damage while its active timer runs, Scarecrow keeps a decoy and
 * pays ore after a wave survived with it, and BladeArmor stores damage taken for a delayed
 * counter-burst. On each GameplayTick during combat it counts down the shared timers. It then
 * releases a pending airdrop or the stored blade burst. Static helpers (Config, BonusAllowed,
 * Combat, WaveReady, Burst) are shared with other relic code. All state lives in named timers and
 * counters on the RelicInstance. BladeArmorBurst draws the 0.9 s retaliation visual.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Outpost4.Relics
{
    [CreateAssetMenu(menuName = "Relic System/Effect/Tactical relic")]
    public sealed class RelicTacticalEffect : RelicEffect
    {
        public enum Kind { GoddessBlessing, CopyJoker, IronCurtain, AirdropBeacon, Scarecrow, BladeArmor, GravitySwitch }
        public Kind kind;
        [Range(0, 1)] public float probability = .2f;
        public float duration = 5, delay = 3, radius = 5, cooldownSeconds = 20, damageMultiplier = 3;
        public int cooldownWaves = 3, resourceAmount = 10;
        public float healthFraction = 1f / 3f;
        /// <summary>
        /// Returns the first RelicTacticalEffect among the relic's trigger effects. It returns null
        /// for a null relic or when there is no match.
        /// </summary>
        public static RelicTacticalEffect Config(RelicInstance relic)
        {
            if (relic?.Data.triggers != null) foreach (var trigger in relic.Data.triggers) if (trigger?.effects != null) foreach (var effect in trigger.effects)
                    { var config = effect as RelicTacticalEffect; if (config) return config; }
            return null;
        }
        /// <summary>
        /// Example: owned 1, maximum 2, chance 0.3 and roll 0.2 give true. A chance above 1 is
        /// clamped, so any roll below 1 passes.
        /// </summary>
        public static bool BonusAllowed(int owned, int maximum, bool allow, float chance, float roll)
        { return allow && owned < maximum && chance > 0 && roll < Mathf.Clamp01(chance); }
        /// <summary>
        /// True only while fighting, in the Playing state and not paused.
        /// </summary>
        public static bool Combat => GameManager.instance && GameManager.instance.thisGameState == GameManager.GameState.Fighting
            && GameManager.instance.thisGamePlayingState == GameManager.GamePlayingState.Playing && !GameManager.instance.paused;
        public static bool WaveReady(RelicInstance relic, int wave) => relic != null && wave >= relic.GetCounter("tacticalReadyWave");
        /// <summary>
        /// Does nothing, not even the circle display, without a MonsterManager or with non-positive
        /// damage. It damages a copy of the monsters found, then triggers corpse explosions and
        /// shows the radius.
        /// </summary>
        public static void Burst(Vector3 center, float radius, float damage)
        {
            if (!MonsterManager.instance || damage <= 0) return;
            var hits = new List<Monster>(MonsterManager.instance.GetMonstersInCircle(center, radius));
            foreach (var monster in hits) if (monster && !monster.dead) monster.Hitted(damage);
            ExplodableCorpse.HitArea(center, radius);
            DamageRangeDisplayer.NewDamageRangeDisplayer(center).ShowBaseCircle(radius);
        }
        public override void Execute(ref RelicContext context, RelicInstance relic)
        {
            switch (kind)
            {
                // Covers both pre-damage events, so either damage path is blocked while the
                // tactical timer is positive.
                case Kind.IronCurtain: if ((context.eventType == RelicEventType.BeforeBaseHealthDamage || context.eventType == RelicEventType.BeforeBaseDamage) && relic.GetTimer("tacticalActive") > 0) context.damage = 0; break;
                case Kind.Scarecrow:
                    // Acquiring the relic places the decoy right away instead of waiting for the
                    // next wave.
                    if (context.eventType == RelicEventType.RelicAcquired && context.acquiredRelic == relic.Data) ScarecrowDecoy.Ensure(relic, relic.SingleValue);
                    if (context.eventType == RelicEventType.WaveStarted)
                    {
                        var decoy = ScarecrowDecoy.Ensure(relic, relic.SingleValue);
                        if (decoy && relic.GetCounter("scarecrowReward") > 0)
                        {
                            relic.SetCounter("scarecrowReward", 0);
                            // Unity's integer Random.Range excludes its maximum, so ore types 2
                            // through 5 can be picked.
                            var ore = (OreDataSO.OreType)Random.Range(2, 6);
                            MoneyManager.instance.AddOreTemp(ore, Mathf.Max(1, resourceAmount), false, false, true); RelicDisplayPanel.NotifyTriggered(relic);
                            TextEffect.SpawnText(LocalizationManager.Instance.Get("scarecrowHarvest"), decoy.transform.position);
                        }
                        // Stores the wave that started with a decoy, or -1 without one. The
                        // completion check then pays only for full waves.
                        relic.SetCounter("scarecrowFullWave", decoy ? context.waveIndex : -1);
                    }
                    // The reward is earned only if the decoy still exists when the same wave's
                    // combat ends. It is paid at the next WaveStarted.
                    if (context.eventType == RelicEventType.WaveCombatCompleted && ScarecrowDecoy.Find(relic) && relic.GetCounter("scarecrowFullWave") == context.waveIndex) relic.SetCounter("scarecrowReward", 1);
                    break;
                case Kind.BladeArmor:
                    // Each wave allows one fresh burst, with empty storage.
                    if (context.eventType == RelicEventType.WaveStarted) { relic.SetCounter("bladeUsed", 0); relic.SetTimer("bladeDamage", 0); relic.SetTimer("bladeDelay", 0); }
                    // The first hit of a batch starts the release delay, and later hits before
                    // release only add damage. Example: SingleValue 2 with hits of 10 and 15
                    // stores 50.
                    if (context.eventType == RelicEventType.BaseDamageApplied && context.damage > 0 && relic.GetCounter("bladeUsed") == 0)
                    {
                        if (relic.GetTimer("bladeDamage") <= 0) relic.SetTimer("bladeDelay", Mathf.Max(.01f, delay));
                        // Caps the stored total at a fixed ceiling.
                        relic.SetTimer("bladeDamage", Mathf.Min(8.5070587e+37f, relic.GetTimer("bladeDamage") + context.damage * relic.SingleValue));
                    }
                    break;
            }
            // Everything below runs only on combat ticks, so these timers freeze outside active
            // play.
            if (context.eventType != RelicEventType.GameplayTick || !Combat) return;
            // A negative deltaTime counts as 0. These two timers tick down for every kind and stop
            // at 0.
            float dt = Mathf.Max(0, context.deltaTime); relic.SetTimer("tacticalActive", Mathf.Max(0, relic.GetTimer("tacticalActive") - dt)); relic.SetTimer("airCooldown", Mathf.Max(0, relic.GetTimer("airCooldown") - dt));
            // The target position and damage are read from timers that this code only reads. The
            // pending flag is cleared before launching, so each request fires one volley.
            if (kind == Kind.AirdropBeacon && relic.GetCounter("airPending") != 0)
            {
                relic.SetTimer("airDelay", relic.GetTimer("airDelay") - dt);
                if (relic.GetTimer("airDelay") <= 0)
                { relic.SetCounter("airPending", 0); AirdropMissile.Launch(new Vector3(relic.GetTimer("airX"), relic.GetTimer("airY"), 0), radius, relic.GetTimer("airDamage")); RelicDisplayPanel.NotifyTriggered(relic); }
            }
            if (kind == Kind.BladeArmor && relic.GetTimer("bladeDamage") > 0 && relic.GetCounter("bladeUsed") == 0)
            {
                relic.SetTimer("bladeDelay", relic.GetTimer("bladeDelay") - dt);
                if (relic.GetTimer("bladeDelay") <= 0)
                {
                    // Marks the wave's burst as used and empties the store before dealing damage,
                    // so the release happens once.
                    relic.SetCounter("bladeUsed", 1); float stored = relic.GetTimer("bladeDamage"); relic.SetTimer("bladeDamage", 0);
                    if (TheBase.instance) { Burst(TheBase.instance.transform.position, radius, stored); BladeArmorBurst.Play(TheBase.instance.transform.position, radius, stored); }
                    RelicDisplayPanel.NotifyTriggered(relic);
                }
            }
        }
    }

    // A compact red blade-wave burst; damage is applied by the caller.
    public sealed class BladeArmorBurst : MonoBehaviour
    {
        /// <summary>
        /// Three expanding rings and 18 radial blades, drawn as child LineRenderers that share one
        /// material made per burst.
        /// </summary>
        readonly LineRenderer[] rings = new LineRenderer[3], blades = new LineRenderer[18];
        Material material; float age, radius;
        /// <summary>
        /// Creates the burst at the center, builds its lines, and plays a smaller impact (radius
        /// capped at 2.5). It shows the damage text, shake and sound. Draw is called at once, so
        /// the first frame is visible before any Update.
        /// </summary>
        public static void Play(Vector3 center, float radius, float damage)
        {
            var burst = new GameObject("Blade armour retaliation burst") { transform = { position = center } }.AddComponent<BladeArmorBurst>();
            burst.radius = radius; burst.material = new Material(Shader.Find("Sprites/Default"));
            for (int i = 0; i < burst.rings.Length; i++) burst.rings[i] = burst.Line("Shock ring", 64, true);
            for (int i = 0; i < burst.blades.Length; i++) burst.blades[i] = burst.Line("Retaliation blade", 3, false);
            MissileVfx.Impact(center, Mathf.Min(radius, 2.5f), true);
            TextEffect.SpawnText((LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW ? "刃甲反击  " : "RETALIATION  ") + GameEngine.bigNumToString(damage), center + Vector3.up * 2);
            if (MainCam.instance) MainCam.instance.RelicSelectionShake();
            if (AudioManager.instance) AudioManager.instance.PlayClip("explosive/explosive 6");
            burst.Draw();
        }
        /// <summary>
        /// Points are local to the burst object. Draw passes them through BaseGroundVfx.ClipLocal
        /// together with the world position.
        /// </summary>
        LineRenderer Line(string name, int points, bool loop)
        {
            var GO = new GameObject(name); GO.transform.SetParent(transform, false); var line = GO.AddComponent<LineRenderer>();
            line.sharedMaterial = material; line.positionCount = points; line.loop = loop; line.useWorldSpace = false; line.sortingOrder = 32; line.numCapVertices = 3; line.numCornerVertices = 3; return line;
        }
        void Update()
        {
            if (!GameManager.instance || GameManager.instance.thisGameState == GameManager.GameState.Title) { Destroy(gameObject); return; }
            // The whole effect lasts 0.9 s, and it ends at once when the game returns to the title.
            age += Time.deltaTime; if (age >= .9f) { Destroy(gameObject); return; } Draw();
        }
        void Draw()
        {
            const int segments = 64;
            for (int r = 0; r < rings.Length; r++)
            {
                // Each ring starts 0.075 s after the previous one and grows over 0.65 s with a
                // cubic ease-out while fading. Example: ring 1 at age 0.2 has t≈0.19 and reaches
                // about 47% of the radius.
                float t = Mathf.Clamp01((age - r * .075f) / .65f), current = radius * (1 - Mathf.Pow(1 - t, 3));
                // The middle ring is pale and the other two are red.
                Color color = r == 1 ? new Color(1, .8f, .55f, 1 - t) : new Color(1, .12f, .035f, 1 - t);
                for (int i = 0; i < segments; i++)
                {
                    float angle = i * Mathf.PI * 2 / segments;
                    rings[r].SetPosition(i, BaseGroundVfx.ClipLocal(new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * current, transform.position));
                }
                rings[r].startColor = rings[r].endColor = color; rings[r].startWidth = rings[r].endWidth = Mathf.Lerp(.2f, .025f, t);
            }
            float a = Mathf.Clamp01(age / .65f);
            for (int i = 0; i < blades.Length; i++)
            {
                float angle = i * Mathf.PI * 2 / blades.Length; Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
                // Blades ease out quadratically; the inner end and the barb are clamped so they
                // never cross the centre while the blade is still short.
                float blade = radius * (1 - Mathf.Pow(1 - a, 2));
                // Each blade has three points: a tail 1.3 units behind the tip, the tip, and a
                // barb 0.45 behind the tip, pushed 0.22 sideways.
                blades[i].SetPosition(0, BaseGroundVfx.ClipLocal(direction * Mathf.Max(0, blade - 1.3f), transform.position));
                blades[i].SetPosition(1, BaseGroundVfx.ClipLocal(direction * blade, transform.position));
                blades[i].SetPosition(2, BaseGroundVfx.ClipLocal(direction * Mathf.Max(0, blade - .45f) + new Vector3(-direction.y, direction.x, 0) * .22f, transform.position));
                // Width and alpha reach 0 at 0.65 s. The object stays invisible until it is
                // destroyed at 0.9 s.
                blades[i].startWidth = .14f * (1 - a); blades[i].endWidth = .015f;
                blades[i].startColor = new Color(1, .18f, .04f, 1 - a); blades[i].endColor = new Color(1, .93f, .76f, 1 - a);
            }
        }
        /// <summary>
        /// The material was created by this burst with new Material, so it is destroyed along with
        /// it.
        /// </summary>
        void OnDestroy()
        {
            if (material) Destroy(material);
        }
    }
}
