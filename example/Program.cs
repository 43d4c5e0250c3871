/*
 * Main resets StandIn, attaches console printers to GameEvents and registers how the arena and the
 * bootstrap objects are built. It then reads stdin one line at a time until quit or end of input.
 * Each line is split on whitespace and passed to Run, which sets state on the current mouse or
 * keyboard and advances StandIn by one or more frames. An unknown or malformed command prints the
 * usage text instead. Each game event raised during those frames is printed with the game time in
 * front, so the console shows each slap and payout as it happens.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SlapContest.Example
{
    /// <summary>
    /// Does the engine's part only: builds what the scenes would hold with the game's own classes,
    /// runs frames at 60 per second on the stand-in, feeds the mouse and keys typed on stdin and
    /// prints what happens.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// One frame at 60 per second, about 0.0167 s; every command advances time in steps of this
        /// size.
        /// </summary>
        const float Frame = 1f / 60f;
        const string Usage = "commands: look DX DY [FRAMES] | press | release | wait SECONDS | restart | quit";

        public static void Main()
        {
            StandIn.Reset();
            // Listen runs before BuildScenes, so any event raised while the objects are created
            // already has a printer.
            Listen();
            BuildScenes();

            string line;
            // ReadLine gives null at end of input, which ends the loop just as quit does.
            while ((line = Console.ReadLine()) != null)
            {
                // A null separator array splits on any whitespace, and RemoveEmptyEntries drops
                // the empty pieces left by repeated spaces, so "  look 5   0 " gives three parts.
                string[] part = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (part.Length == 0) continue;
                if (part[0] == "quit") break;
                // Run returns false for an unknown word or bad arguments; then only the usage line
                // is printed and no frame runs.
                if (!Run(part)) Console.WriteLine(Usage);
            }
        }

        static bool Run(string[] part)
        {
            var button = Mouse.current.leftButton;
            switch (part[0])
            {
                // Both numbers must parse with the invariant culture and NumberStyles.Float, which
                // allows no thousands separator, so "look 1,5 0" falls through to default and
                // prints the usage.
                case "look" when part.Length >= 3 && float.TryParse(part[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx)
                                                  && float.TryParse(part[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float dy):
                    int frames = part.Length > 3 && int.TryParse(part[3], out int n) ? n : 1;
                    // FRAMES defaults to 1 when it is missing or not an integer, and a zero or
                    // negative count runs no frame but still returns true. For "look 12 -4 30" the
                    // delta (12, -4) pixels is applied on each of 30 frames, half a second in all.
                    for (int i = 0; i < frames; i++)
                    {
                        // The delta is set again on every frame because the mouse is cleared of
                        // each frame's motion after that frame; a single Set would move the view
                        // for one frame only.
                        Mouse.current.delta.Set(new Vector2(dx, dy));
                        StandIn.Frame(Frame);
                    }
                    return true;
                case "press":
                case "release":
                    // The button keeps its state across frames. One frame is run so that the press
                    // or release edge is seen exactly once, and a second press without a release
                    // in between gives no new press edge.
                    button.Set(part[0] == "press");
                    StandIn.Frame(Frame);
                    return true;
                // wait needs exactly one number; StandIn.Run then advances that many seconds in
                // steps of Frame, with no new mouse motion.
                case "wait" when part.Length == 2 && float.TryParse(part[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                    StandIn.Run(seconds, Frame);
                    return true;
                case "restart":
                    // R is held for exactly one frame and then released. This gives a single press
                    // edge, and a later restart can produce a new one.
                    Keyboard.current.rKey.Set(true);
                    StandIn.Frame(Frame);
                    Keyboard.current.rKey.Set(false);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Prefixes the game time, right-aligned in six characters with two decimals, e.g. "[
        /// 1.50] settled".
        /// </summary>
        static void Say(string text) => Console.WriteLine($"[{Time.time,6:0.00}] {text}");

        static void Listen()
        {
            GameEvents.StateChanged += (from, to) => Say($"round {from} -> {to}");
            GameEvents.ImpactResolved += i => Say($"impact {i.Outcome} on {i.Target.name} at {i.Speed:0.0} m/s");
            GameEvents.BodyLaunched += b => Say($"{b.name} launched");
            GameEvents.BodyBounced += b => Say($"{b.Body.name} bounce #{b.Index} at {b.Strength:0.0} m/s");
            GameEvents.LeftTheRoom += b => Say($"{b.name} left the room");
            // Definition may be null; the name then prints as empty text.
            GameEvents.PropDestroyed += p => Say($"{p.Definition?.displayName} destroyed");
            GameEvents.HumanHit += h => Say($"{h.Body.Config.displayName} hit at {h.Strength:0.0} m/s");
            GameEvents.RoundSettled += () => Say("settled");
            GameEvents.PayoutReady += report =>
            {
                Say("payout:");
                // Each score line shows the label left-aligned in 32 characters and the cost in 7,
                // with the multiplier given to one or two decimals, e.g. x1.5 or x0.25.
                foreach (ScoreEntry e in report.Entries)
                    Console.WriteLine($"    {e.Label,-32} {e.Cost,7} x{e.Multiplier:0.0#}");
                Console.WriteLine($"    total cost {report.TotalCost}, total multiplier x{report.TotalMultiplier:0.0#}, "
                                  + $"flight bonus {report.FlightBonus}, total {report.Total}");
            };
            GameEvents.PayoutFinished += () => Say("payout finished; restart for a new round");
        }

        // --- What the scenes would hold -------------------------------

        static GameObject Box(string name, Vector3 at, Vector3 size, Transform parent = null, float mass = 0f)
        {
            // Every box gets a collider of the given size, and only a positive mass adds a
            // Rigidbody. The floor, walls and stand are built with mass 0 and stay static.
            var go = new GameObject(name);
            // The parent is set before the position, and position is in world space, so children
            // are placed at absolute points rather than at offsets from their parent.
            go.transform.SetParent(parent);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().size = size;
            if (mass > 0f) go.AddComponent<Rigidbody>().mass = mass;
            return go;
        }

        /// <summary>A ragdoll prefab of box bones, held outside every scene. Missing art is a plain box.</summary>
        static GameObject Dummy(string name)
        {
            // The bones stack from the legs (centre y 0.45) to the head (centre y 2.05). The legs
            // are the heaviest at 20 and the head the lightest at 5, for 52 in total.
            GameObject root = StandIn.Prefab(name);
            Box("Legs", new Vector3(0f, 0.45f, 0f), new Vector3(0.35f, 0.9f, 0.25f), root.transform, 20f);
            Box("Pelvis", new Vector3(0f, 1.05f, 0f), new Vector3(0.4f, 0.3f, 0.3f), root.transform, 12f);
            Box("Chest", new Vector3(0f, 1.5f, 0f), new Vector3(0.45f, 0.5f, 0.3f), root.transform, 15f);
            Box("Head", new Vector3(0f, 2.05f, 0f), new Vector3(0.4f, 0.45f, 0.3f), root.transform, 5f);
            return root;
        }

        static PropDefinition Definition(string name, int cost, float multiplier, float breakThreshold, GameObject debris = null)
        {
            var definition = ScriptableObject.CreateInstance<PropDefinition>();
            definition.displayName = name;
            definition.cost = cost;
            definition.multiplier = multiplier;
            definition.breakThreshold = breakThreshold;
            definition.debrisPrefab = debris;
            return definition;
        }

        static Breakable Prop(PropDefinition definition, Vector3 at, Vector3 size, RoundConfig rules)
        {
            // Each prop is a 4 kg box with a Breakable; StandIn.Set puts the definition and the
            // round rules into its fields named definition and roundConfig.
            var prop = Box(definition.displayName, at, size, null, 4f).AddComponent<Breakable>();
            StandIn.Set(prop, "definition", definition);
            StandIn.Set(prop, "roundConfig", rules);
            return prop;
        }

        static void BuildScenes()
        {
            // The props, ledger, settle detector and round all share this one RoundConfig
            // instance, so they read the same rules.
            var rules = ScriptableObject.CreateInstance<RoundConfig>();
            var body = ScriptableObject.CreateInstance<BodyConfig>();
            // The player's body prefab carries a FlightTracker. The reporter's prefab has none and
            // is flagged secondaryProjectile instead.
            body.prefab = Dummy("Тушка");
            body.prefab.AddComponent<RagdollBody>();
            body.prefab.AddComponent<FlightTracker>();
            var reporter = ScriptableObject.CreateInstance<BodyConfig>();
            reporter.displayName = "Репортёр";
            reporter.secondaryProjectile = true;
            reporter.prefab = Dummy("Репортёр");
            reporter.prefab.AddComponent<RagdollBody>();

            // The debris prefab is three 0.3 kg shards 0.15 m apart; only the Ваза definition uses
            // it.
            GameObject shards = StandIn.Prefab("Осколки");
            for (int i = 0; i < 3; i++)
                Box("Осколок", new Vector3(i * 0.15f, 0f, 0f), Vector3.one * 0.12f, shards.transform, 0.3f);

            StandIn.AddScene("Arena", () =>
            {
                // The floor's top face lies at y 0 (centre -0.5, height 1), level with the feet of
                // the body prefabs.
                Box("Пол", new Vector3(0f, -0.5f, 0f), new Vector3(40f, 1f, 40f));
                Box("Стена -X", new Vector3(-7.5f, 2.5f, 0f), new Vector3(1f, 6f, 16f));
                Box("Стена +Z", new Vector3(0f, 2.5f, 7.5f), new Vector3(16f, 6f, 1f));
                Box("Стена -Z", new Vector3(0f, 2.5f, -7.5f), new Vector3(16f, 6f, 1f));
                // The +X side is the open gate: a body flying through it leaves the room.

                var markers = new GameObject("Markers").AddComponent<ArenaMarkers>();
                var spawn = new GameObject("OpponentSpawn");
                spawn.transform.SetParent(markers.transform);
                // opponentSpawn refers to a child of the markers left at the world origin.
                StandIn.Set(markers, "opponentSpawn", spawn.transform);

                // The Тумба is static; the Ваза rests on it, since the vase's base at y 1.0
                // (centre 1.25, height 0.5) meets the stand's top at 1.0.
                Box("Тумба", new Vector3(-3f, 0.5f, 0.5f), new Vector3(0.6f, 1f, 0.6f));
                Prop(Definition("Ваза", 300, 0.5f, 3f, shards), new Vector3(-3f, 1.25f, 0.5f), new Vector3(0.3f, 0.5f, 0.3f), rules);
                Breakable lamp = Prop(Definition("Лампа", 150, 1.5f, 3f), new Vector3(-2.4f, 0.75f, 1.4f), new Vector3(0.4f, 1.5f, 0.4f), rules);
                // The Лампа is the only prop given a ChainImpulse, which is stored in its chain
                // field.
                StandIn.Set(lamp, "chain", lamp.gameObject.AddComponent<ChainImpulse>());
                Prop(Definition("Стул", 500, 0f, 3.5f), new Vector3(-2f, 0.45f, -1f), new Vector3(0.5f, 0.9f, 0.5f), rules);

                // The reporter stands 3.5 m along +X, between the player at x 0 and the open side.
                // Its RagdollBody is given the reporter config, the one flagged
                // secondaryProjectile.
                var bystander = UnityEngine.Object.Instantiate(reporter.prefab, new Vector3(3.5f, 0f, 0.2f), Quaternion.identity);
                StandIn.Set(bystander.GetComponent<RagdollBody>(), "config", reporter);
            });

            StandIn.Build(() =>
            {
                var root = new GameObject("Bootstrap");
                StandIn.Set(root.AddComponent<Bootstrap>(), "roundConfig", rules);
                StandIn.Set(root.GetComponent<Bootstrap>(), "defaultBody", body);
                // Each service gets its own child object under Bootstrap, named after its type.
                T Service<T>() where T : Component
                {
                    var go = new GameObject(typeof(T).Name);
                    go.transform.SetParent(root.transform);
                    return go.AddComponent<T>();
                }
                var ledger = StandIn.Set(Service<ScoreLedger>(), "config", rules);
                var settle = StandIn.Set(Service<SettleDetector>(), "config", rules);
                var arena = StandIn.Set(Service<ArenaLoader>(), "mode", ArenaLoader.Mode.AdditiveScene);
                Service<TimeDirector>();
                // The round is wired to the config, body config, arena, ledger and settle detector
                // only after all of them have been created.
                var round = Service<RoundController>();
                StandIn.Set(round, "config", rules);
                StandIn.Set(round, "bodyConfig", body);
                StandIn.Set(round, "arena", arena);
                StandIn.Set(round, "ledger", ledger);
                StandIn.Set(round, "settle", settle);

                // The camera is tagged MainCamera so that Camera.main finds it, and it sits at y
                // 2.05, the height of a dummy's head centre.
                var camera = new GameObject("PlayerCamera") { tag = "MainCamera" };
                camera.transform.position = new Vector3(0f, 2.05f, -0.7f);
                camera.AddComponent<Camera>();
                var look = camera.AddComponent<PlayerLook>();
                var palm = new GameObject("Palm");
                palm.transform.SetParent(camera.transform);
                // The palm sits 0.5 m to the right of the camera and 0.6 m ahead of it, in the
                // camera's local space, so it turns with the view.
                palm.transform.localPosition = new Vector3(0.5f, 0f, 0.6f);
                StandIn.Set(palm.AddComponent<SwingSampler>(), "look", look);
                // SlapHand is added after SwingSampler, and its Awake finds that sampler on the
                // same object and uses this transform as the palm.
                palm.AddComponent<SlapHand>();
            });
        }
    }
}
