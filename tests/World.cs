using System.Linq;
using SlapContest;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SlapContest.Tests
{
	/// <summary>Builds what the scene would hold, on a fresh stand-in.</summary>
	public sealed class World
	{
		public const float Frame = 1f / 60f;

		/// <summary>
		/// The services get this same instance, so a test can change its fields after Services()
		/// returns and the round sees the change.
		/// </summary>
		public readonly RoundConfig Rules = ScriptableObject.CreateInstance<RoundConfig>();
		public readonly BodyConfig Body;
		public GameObject Root;
		public RoundController Round;
		public ScoreLedger Ledger;
		public SettleDetector Settle;
		public ArenaLoader Arena;

		public World()
		{
			StandIn.Reset();
			Body = NewBody("Dummy");
		}

		public static BodyConfig NewBody(string name, bool bystander = false)
		{
			var body = ScriptableObject.CreateInstance<BodyConfig>();
			body.displayName = name;
			body.secondaryProjectile = bystander;
			body.prefab = Dummy(name);
			return body;
		}

		/// <summary>A root with a pelvis, a chest and a head above it, as siblings.</summary>
		public static GameObject Dummy(string name)
		{
			GameObject root = StandIn.Prefab(name);
			// The masses 10, 8 and 4 add up to 22. The 10:8 ratio of pelvis to chest is what
			// RagdollTests expects the mass split to keep.
			Bone(root, "Pelvis", 1f, 10f);
			Bone(root, "Chest", 1.5f, 8f);
			Bone(root, "Head", 2.05f, 4f);
			return root;
		}

		static void Bone(GameObject root, string name, float y, float mass)
		{
			var bone = new GameObject(name);
			bone.transform.SetParent(root.transform);
			bone.transform.localPosition = new Vector3(0f, y, 0f);
			bone.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.45f, 0.3f);
			bone.AddComponent<Rigidbody>().mass = mass;
		}

		/// <summary>The Bootstrap root with its services, and a floor; the round starts on the first frame.</summary>
		public World Services(ArenaLoader.Mode mode = ArenaLoader.Mode.SingleScene)
		{
			StandIn.Build(() =>
			{
				Floor(null);
				Root = new GameObject("Bootstrap");
				// Root must be set before Child is called, because Child parents each service
				// under it. The round controller gets its references last, once all of them exist.
				StandIn.Set(Root.AddComponent<Bootstrap>(), "roundConfig", Rules);
				Ledger = StandIn.Set(Child<ScoreLedger>(), "config", Rules);
				Settle = Child<SettleDetector>();
				Arena = StandIn.Set(Child<ArenaLoader>(), "mode", mode);
				Child<TimeDirector>();
				Round = Child<RoundController>();
				StandIn.Set(Round, "config", Rules);
				StandIn.Set(Round, "bodyConfig", Body);
				StandIn.Set(Round, "arena", Arena);
				StandIn.Set(Round, "ledger", Ledger);
				StandIn.Set(Round, "settle", Settle);
			});
			return this;
		}

		T Child<T>() where T : Component
		{
			var go = new GameObject(typeof(T).Name);
			go.transform.SetParent(Root.transform);
			return go.AddComponent<T>();
		}

		public static GameObject Floor(Transform parent)
		{
			var floor = new GameObject("Floor");
			floor.transform.SetParent(parent);
			// A 1 m thick, 40 × 40 m box centred at -0.5, so its top surface sits at y = 0.
			floor.transform.position = new Vector3(0f, -0.5f, 0f);
			floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
			return floor;
		}

		/// <summary>
		/// Advances the given time in steps of one Frame.
		/// </summary>
		public static void Run(float seconds) => StandIn.Run(seconds, Frame);

		public RagdollBody Opponent => Round.Opponent;

		/// <summary>The impact the hand would resolve on the opponent's head.</summary>
		public static ImpactInfo Hit(RagdollBody target, ImpactOutcome outcome) =>
			new ImpactInfo(outcome, target, target.Head.position, Vector3.forward, Vector3.forward, 8f, Vector3.forward * 400f);

		public static float KineticEnergy(RagdollBody body) =>
			body.Bodies.Sum(rb => 0.5f * rb.mass * rb.linearVelocity.sqrMagnitude);
	}
}
