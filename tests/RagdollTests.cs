using System.Linq;
using SlapContest;
using UnityEngine;
using Xunit;

namespace SlapContest.Tests
{
	public class RagdollTests
	{
		/// <summary>
		/// Clones the prefab and can add an Animator whose controller declares the given parameter
		/// names, then adds RagdollBody and binds it to the config.
		/// </summary>
		static RagdollBody Spawn(BodyConfig config, bool withAnimator = false, params string[] parameters)
		{
			GameObject go = Object.Instantiate(config.prefab);
			if (withAnimator) go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(parameters);
			var body = go.AddComponent<RagdollBody>();
			body.Bind(config);
			return body;
		}

		static Rigidbody Bone(RagdollBody body, string name) => body.Bodies.First(b => b.name == name);

		[Fact]
		public void BindSpreadsTheMassAndSetsUpTheBones()
		{
			StandIn.Reset();
			var config = World.NewBody("Dummy");
			RagdollBody body = Spawn(config);

			// The prefab masses are 10, 8 and 4. The expected numbers assume 70 in all, with 28 on
			// the head (a 0.4 share). The other 42 is split 10:8, which gives about 23.33 to the
			// pelvis and 18.67 to the chest.
			Assert.Equal(28f, body.Head.mass, 3);
			Assert.Equal(42f * 10f / 18f, Bone(body, "Pelvis").mass, 3);
			Assert.Equal(42f * 8f / 18f, Bone(body, "Chest").mass, 3);
			Assert.Same(Bone(body, "Pelvis"), body.Pelvis);
			Assert.Equal(config.angularDamping, body.Head.angularDamping);
			Assert.Equal(config.limbAngularDamping, Bone(body, "Chest").angularDamping);
			Assert.Equal(CollisionDetectionMode.ContinuousDynamic, body.Pelvis.collisionDetectionMode);
			Assert.Equal(CollisionDetectionMode.ContinuousSpeculative, Bone(body, "Chest").collisionDetectionMode);
			PhysicsMaterial material = body.Head.GetComponent<Collider>().sharedMaterial;
			Assert.Equal(config.bounciness, material.bounciness);
			Assert.Equal(PhysicsMaterialCombine.Maximum, material.bounceCombine);
			Assert.All(body.Bodies, b => Assert.True(b.isKinematic && !b.useGravity));

			body.SetMode(RagdollBody.Mode.Physical);
			Assert.All(body.Bodies, b => Assert.True(!b.isKinematic && b.useGravity));
		}

		[Fact]
		public void LightBonesAreHeldAtTheMassFloor()
		{
			StandIn.Reset();
			var config = World.NewBody("Dummy");
			config.headMassShare = 0.8f;
			config.minBodyMassShare = 0.08f;
			config.prefab.GetComponentsInChildren<Rigidbody>(true).First(b => b.name == "Chest").mass = 1f;
			RagdollBody body = Spawn(config);

			// An 0.8 head share gives the head 56 of 70, leaving 14. The chest's prefab mass of 1
			// would give it 14 × 1/11 ≈ 1.27, which is under the floor of 0.08 × 70 = 5.6, so the
			// chest is held at 5.6. The pelvis keeps 14 × 10/11 ≈ 12.73.
			Assert.Equal(56f, body.Head.mass, 3);
			Assert.Equal(5.6f, Bone(body, "Chest").mass, 3);
			Assert.Equal(14f * 10f / 11f, Bone(body, "Pelvis").mass, 3);
		}

		[Fact]
		public void LaunchSharesOneVelocityAndClampsTheSpin()
		{
			StandIn.Reset();
			var config = World.NewBody("Dummy");
			config.maxLaunchSpin = 2f;
			RagdollBody body = Spawn(config), launched = null;
			GameEvents.BodyLaunched += b => launched = b;

			// Mass-weighted centre of all the bones, where 70 is the total mass. An impulse
			// through it adds no spin, so 140 spread over 70 gives every bone the same 2 m/s along
			// z.
			Vector3 centre = body.Bodies.Aggregate(Vector3.zero, (c, b) => c + b.worldCenterOfMass * b.mass) / 70f;
			body.Launch(new Vector3(0f, 0f, 140f), centre);
			Assert.Same(body, launched);
			Assert.Equal(RagdollBody.Mode.Physical, body.CurrentMode);
			Assert.All(body.Bodies, b => Assert.Equal(new Vector3(0f, 0f, 2f), b.linearVelocity));

			body.SetMode(RagdollBody.Mode.Physical);
			// An impulse ten times larger, applied off-centre at the head, would spin the body
			// fast, so every bone's spin is capped at maxLaunchSpin.
			body.Launch(new Vector3(0f, 0f, 1400f), body.Head.position);
			Assert.All(body.Bodies, b => Assert.Equal(2f, b.angularVelocity.magnitude, 3));
		}

		[Fact]
		public void StaggerPullsTheTriggerOnlyWhenTheControllerHasIt()
		{
			StandIn.Reset();
			var config = World.NewBody("Dummy");
			RagdollBody withTrigger = Spawn(config, true, "Stagger");
			// The controller has a Stagger parameter, so the trigger is pulled and the root stays
			// upright. Without it the root itself tilts, then comes back upright once
			// staggerDuration has run.
			withTrigger.Stagger(Vector3.forward, 5f);
			Assert.Equal(new[] { "Stagger" }, withTrigger.Animator.Triggers);
			Assert.Equal(Quaternion.identity, withTrigger.transform.rotation);

			RagdollBody punched = Spawn(config, true, "Other");
			punched.Stagger(Vector3.forward, 5f);
			Assert.Empty(punched.Animator.Triggers);
			World.Run(0.1f);
			Assert.NotEqual(Quaternion.identity, punched.transform.rotation);
			World.Run(config.staggerDuration);
			Assert.Equal(Quaternion.identity, punched.transform.rotation);
		}

		[Fact]
		public void ExtraGravityAddsOnlyTheScaledDifference()
		{
			StandIn.Reset();
			var config = World.NewBody("Dummy");
			config.linearDamping = 0f;
			RagdollBody body = Spawn(config);
			body.SetMode(RagdollBody.Mode.Physical);

			StandIn.Frame(Time.fixedDeltaTime);
			// One fixed step from rest with no damping should add exactly 9.81 × 2 × dt. Normal
			// gravity plus the added force must sum to twice gravity and no more.
			Assert.Equal(-9.81f * 2f * Time.fixedDeltaTime, body.Head.linearVelocity.y, 4);
		}

		[Fact]
		public void BounceBoostsDecayAndStopAtTheCap()
		{
			StandIn.Reset();
			World.Floor(null);
			var config = World.NewBody("Dummy");
			config.bounceGain = 0f;
			config.bounceMinSpeed = 6f;
			config.bounceDecay = 0.5f;
			config.maxBoostedBounces = 2;
			config.bounceLift = 0f;
			// Side by side, so every bone lands in the same step.
			Transform[] bones = config.prefab.GetComponentsInChildren<Rigidbody>(true).Select(b => b.transform).ToArray();
			for (int i = 0; i < bones.Length; i++) bones[i].localPosition = new Vector3(i * 0.5f, 1f, 0f);
			RagdollBody body = Spawn(config);
			body.transform.position = new Vector3(0f, 2f, 0f);
			var speeds = new System.Collections.Generic.List<float>();
			body.Collided += c =>
			{
				// Records each distinct upward mass-weighted velocity seen at a collision. It is
				// rounded to 2 decimals, so one bounce reported by several bones is counted once.
				Vector3 mean = body.Bodies.Aggregate(Vector3.zero, (v, b) => v + b.linearVelocity * b.mass) / 70f;
				float speed = (float)System.Math.Round(mean.magnitude, 2);
				if (mean.y > 0f && !speeds.Contains(speed)) speeds.Add(speed);
			};

			body.Launch(Vector3.zero, body.Pelvis.position);
			World.Run(4f);

			// With bounceGain at 0, the first boost sends the body up at bounceMinSpeed, 6.
			// bounceDecay then halves that to 3 for the second boost.
			Assert.Equal(6f, speeds[0]);
			Assert.Equal(3f, speeds[1]);
			// A third boost would send it up at 1.5; after the cap it only bounces off the floor.
			Assert.All(speeds.Skip(2), s => Assert.True(s < 1.4f));
			Assert.True(World.KineticEnergy(body) < 0.5f);
		}
	}
}
