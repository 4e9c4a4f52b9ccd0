/*
 * Spawns, rebinds and expires extra mining robots ("mules") driven by a relic's counters, and
 * plays a scripted delivery for each new one. Sync compares the relic's "muleSerial" count and
 * per-serial "muleLife_" counters with the agents already under the robot manager. It expires
 * agents whose life counter is spent and clones the robot prefab for live serials that have no
 * active agent. A new clone starts with its robot component disabled and its renderers hidden.
 * Update then drives UpdateArrival, which drops a pod, opens its hatch and walks the robot to the
 * mine before the robot is enabled.
 */
using System;
using UnityEngine;

namespace Outpost4.Relics
{
    public sealed class MiningMuleAgent : MonoBehaviour
    {
        /// <summary>
        /// Matched against the relic passed to Sync and checked every frame in Update; the agent
        /// expires when this is null or is no longer the relic manager's current instance.
        /// </summary>
        public RelicInstance relic;
        /// <summary>
        /// Selects this mule's "muleLife_&lt;serial&gt;" counter and its landing slot in BuildPod;
        /// Sync creates serials from 1 up to the relic's "muleSerial" counter.
        /// </summary>
        public int serial;
        private MiningRobot robot;
        private GameObject pod;
        private Transform hatch;
        private Transform exhaust;
        private SpriteRenderer[] robotRenderers;
        /// <summary>
        /// Enabled flags captured by BeginArrival, so emergence restores each renderer to its
        /// earlier state instead of switching all of them on.
        /// </summary>
        private bool[] rendererStates;
        private Vector3 landing;
        private Vector3 approach;
        /// <summary>
        /// Seconds of arrival progress; it advances only on frames where UpdateArrival's checks
        /// pass, so a pause freezes the sequence.
        /// </summary>
        private float arrivalTime;
        private bool arriving;
        private bool touchedDown;
        private bool emerged;
        /// <summary>
        /// Never below 1: a missing relic gives 1, and a SingleValue of 0.5 also gives 1, while 1.4
        /// gives 1.4.
        /// </summary>
        public float YieldMultiplier { get { return relic == null ? 1f : Mathf.Max(1f, relic.SingleValue); } }
        public static void Sync(RelicInstance relic)
        {
            RobotManager manager = RobotManager.instance;
            // Does nothing outside the mining state or without a robot manager, prefab and game
            // manager, so no agent is created, rebound or expired then.
            if (!manager || !manager.robotPrefab || !GameManager.instance ||
                GameManager.instance.thisGameState != GameManager.GameState.Mining ||
                GameManager.instance.thisGameState == GameManager.GameState.Title)
                return;
            // Includes inactive children and is captured before any cloning, so robots spawned
            // below are not in this array.
            MiningMuleAgent[] existing = manager.GetComponentsInChildren<MiningMuleAgent>(true);
            foreach (MiningMuleAgent candidate in existing)
            {
                // Agents of other relic types are left alone; an agent with no relic is treated as
                // belonging to this one.
                if (!candidate || (candidate.relic != null && candidate.relic.Data != relic.Data)) continue;
                if (relic.GetCounter("muleLife_" + candidate.serial) <= 0) candidate.Expire();
                else
                {
                    // Rebinding to the passed instance lets the reference-equality test below
                    // match, so a surviving mule is not spawned a second time.
                    candidate.relic = relic;
                    candidate.GetComponent<MiningRobot>().LoadData();
                }
            }
            for (int serial = 1; serial <= relic.GetCounter("muleSerial"); serial++)
            {
                if (relic.GetCounter("muleLife_" + serial) <= 0) continue;
                bool exists = false;
                foreach (MiningMuleAgent candidate in existing)
                    if (candidate && candidate.gameObject.activeSelf && candidate.serial == serial && candidate.relic == relic) { exists = true; break; }
                if (exists) continue;
                // The clone is parented to the robot manager, so the next Sync finds it through
                // GetComponentsInChildren.
                MiningRobot clone = UnityEngine.Object.Instantiate(manager.robotPrefab, manager.transform);
                // The clone stays inactive while it is configured and is activated only after
                // BeginArrival has disabled the robot component and hidden its sprites, so the
                // robot neither shows nor updates before the delivery.
                clone.gameObject.SetActive(false);
                clone.name = "Mining mule";
                clone.transform.position = TheBase.instance.transform.position;
                MiningMuleAgent agent = clone.gameObject.AddComponent<MiningMuleAgent>();
                agent.relic = relic;
                agent.serial = serial;
                clone.transform.localScale *= 1.2f;
                foreach (SpriteRenderer r in clone.GetComponentsInChildren<SpriteRenderer>(true))
                    r.color = new Color(1f, .74f, .28f, r.color.a);
                agent.BeginArrival(clone);
                clone.gameObject.SetActive(true);
            }
        }
        private void Expire()
        {
            // SetActive(false) below makes repeated calls return here before the deferred Destroy
            // completes, so RecordRobotLost runs once per mule.
            if (!gameObject.activeSelf) return;
            RelicD3135.RecordRobotLost();
            MiningRobot miningRobot = GetComponent<MiningRobot>();
            if (miningRobot && miningRobot.currentMiningRobotProgressSlider)
                miningRobot.currentMiningRobotProgressSlider.RemoveSlider();
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
        private void Update()
        {
            // A temporary relic must still be the manager's current copy, and any other relic must
            // be the very instance returned for its data; otherwise, or without a manager or with
            // a spent life counter, the mule is removed.
            if (!RelicManager.instance || relic == null || (relic.IsTemporary ? !RelicManager.instance.IsCurrentCopy(relic)
                : RelicManager.instance.GetModularRelic(relic.Data) != relic) || relic.GetCounter("muleLife_" + serial) <= 0)
                { Expire(); return; }
            if (arriving) UpdateArrival();
        }
        private void BeginArrival(MiningRobot target)
        {
            robot = target; robot.enabled = false; arriving = true;
            robotRenderers = robot.GetComponentsInChildren<SpriteRenderer>(true);
            rendererStates = new bool[robotRenderers.Length];
            for (int i = 0; i < robotRenderers.Length; i++)
            { rendererStates[i] = robotRenderers[i].enabled; robotRenderers[i].enabled = false; }
        }
        private void BuildPod()
        {
            // Odd serials land to the right of the mine and even ones to the left. The offset
            // steps out by .25 over every three serials, so serial 1 sits at +0.9, serial 4 at
            // -0.9, and serial 5 at +1.15.
            float side = serial % 2 == 0 ? -1f : 1f;
            landing = new Vector3(Mine.goldMine.transform.position.x + side * (.9f + .25f * ((serial - 1) % 3)), TheBase.instance.transform.position.y, 0f);
            // The pod starts 4 units toward the other side and 9 units up, so with side +1 it
            // descends from the left.
            approach = landing + new Vector3(-side * 4f, 9f, 0f);
            // With an orthographic camera the start is lifted to at least 2 units above the top
            // edge of the view, so the pod enters from off screen.
            if (Camera.main && Camera.main.orthographic) approach.y = Mathf.Max(approach.y, Camera.main.transform.position.y + Camera.main.orthographicSize + 2f);
            pod = new GameObject("Mining mule delivery capsule");
            // Parented to the agent's parent rather than to the robot, so the pod stays put when
            // the robot walks off; OnDestroy removes it if the mule goes first.
            pod.transform.SetParent(transform.parent, false); pod.transform.position = approach;
            Part("Hull", new Vector2(0,.65f), new Vector2(.95f,1.35f), new Color(.23f,.31f,.39f), 20);
            Part("Nose", new Vector2(0,1.25f), new Vector2(.72f,.47f), new Color(.82f,.85f,.86f), 21);
            Part("Left armour", new Vector2(-.40f,.52f), new Vector2(.22f,.9f), new Color(.92f,.59f,.18f), 21);
            Part("Right armour", new Vector2(.40f,.52f), new Vector2(.22f,.9f), new Color(.92f,.59f,.18f), 21);
            Part("Door recess", new Vector2(0,.5f), new Vector2(.59f,.92f), new Color(.025f,.04f,.06f), 21);
            hatch = Part("Sliding hatch", new Vector2(0,.53f), new Vector2(.58f,.91f), new Color(.5f,.61f,.66f), 22);
            // Reparented to the hatch with its world position kept, so the window slides up with
            // it.
            Part("Window", new Vector2(0,.8f), new Vector2(.36f,.27f), new Color(.25f,.9f,1f), 23).SetParent(hatch, true);
            Part("Left landing foot", new Vector2(-.4f,.03f), new Vector2(.4f,.14f), new Color(.12f,.17f,.22f), 21);
            Part("Right landing foot", new Vector2(.4f,.03f), new Vector2(.4f,.14f), new Color(.12f,.17f,.22f), 21);
            exhaust = Part("Retro thruster", new Vector2(0,-.36f), new Vector2(.44f,.9f), new Color(.25f,.8f,1f,.8f), 19);
        }
        private Transform Part(string name, Vector2 position, Vector2 size, Color color, int order)
        {
            GameObject part = new GameObject(name);
            part.transform.SetParent(pod.transform, false);
            part.transform.localPosition = position;
            SpriteRenderer renderer = part.AddComponent<SpriteRenderer>();
            renderer.sprite = SpriteManager.instance.circleBgSprite;
            renderer.color = color; renderer.sortingOrder = order;
            Vector3 bounds = renderer.sprite.bounds.size;
            // Scales the circle sprite so its bounds match size in pod-local units; the .001 floor
            // avoids dividing by zero for a sprite with empty bounds.
            part.transform.localScale = new Vector3(size.x / Mathf.Max(.001f, bounds.x), size.y / Mathf.Max(.001f, bounds.y), 1f);
            return part.transform;
        }
        private void UpdateArrival()
        {
            // Returning before the arrivalTime increment freezes the timeline while paused,
            // outside mining, or until the mine, base and circle sprite exist.
            if (!GameManager.instance || GameManager.instance.paused || GameManager.instance.thisGameState != GameManager.GameState.Mining) return;
            if (!Mine.goldMine || !TheBase.instance || !SpriteManager.instance || !SpriteManager.instance.circleBgSprite) return;
            // Built lazily on the first frame that passes these checks, because BuildPod reads the
            // mine, the base and the sprite.
            if (!pod) BuildPod();
            arrivalTime += Time.deltaTime;
            if (arrivalTime < 2.1f)
            {
                float t = Mathf.Clamp01(arrivalTime / 2.1f);
                // Ease-out cubic descent: at t = 0.5 the pod has covered 1 - 0.5^3 = 0.875 of the
                // path, slowing as it nears the ground.
                pod.transform.position = Vector3.Lerp(approach, landing, 1f - Mathf.Pow(1f - t, 3f));
                pod.transform.rotation = Quaternion.Euler(0, 0, Mathf.Lerp(18f, 0f, Mathf.SmoothStep(0f, 1f, t)));
                return;
            }
            // Runs once at 2.1 s and snaps to the exact landing pose, because the last lerp frame
            // can stop short; it also hides the thruster and spawns dust.
            if (!touchedDown)
            {
                touchedDown = true; pod.transform.position = landing; pod.transform.rotation = Quaternion.identity;
                exhaust.gameObject.SetActive(false);
                RelicLandingDust.Spawn(landing, null);
            }
            // The hatch opens from 2.3 s to 2.8 s, rising from local y .53 to 1.27; at 2.55 s,
            // open is .5 and y is .9.
            float open = Mathf.Clamp01((arrivalTime - 2.3f) / .5f);
            hatch.localPosition = new Vector3(0, .53f + open * .74f, 0);
            if (arrivalTime < 2.8f) return;
            if (!emerged)
            {
                emerged = true; robot.transform.position = landing;
                for (int i = 0; i < robotRenderers.Length; i++) if (robotRenderers[i]) robotRenderers[i].enabled = rendererStates[i];
            }
            // The walk to the mine's x at ground height takes .9 s and ends at 3.7 s, while the
            // pod fades out by the same fraction.
            float walk = Mathf.Clamp01((arrivalTime - 2.8f) / .9f);
            Vector3 mine = new Vector3(Mine.goldMine.transform.position.x, landing.y, 0);
            robot.transform.position = Vector3.Lerp(landing, mine, walk);
            // Rotating 180 degrees about Y mirrors the robot to face left when the mine lies left
            // of the landing point.
            if (robot.robotRoot) robot.robotRoot.transform.rotation = Quaternion.Euler(0, mine.x < landing.x ? 180 : 0, 0);
            foreach (SpriteRenderer renderer in pod.GetComponentsInChildren<SpriteRenderer>())
            { Color c = renderer.color; c.a = 1f - walk; renderer.color = c; }
            if (walk < 1f) return;
            // Control passes back to the robot only after the whole sequence, in its walkingToMine
            // state with a fresh timer.
            arriving = false;
            robot.thisRobotState = MiningRobot.RobotState.walkingToMine;
            robot.timer = 0f;
            robot.enabled = true;
            RelicDisplayPanel.NotifyTriggered(relic);
            Destroy(pod);
        }
        private void OnDestroy() { if (pod) Destroy(pod); }
    }
}
