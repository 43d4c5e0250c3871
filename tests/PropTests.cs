/*
 * Checks Breakable props and ChainImpulse: when a hit breaks a prop, what a break does, and how a
 * chain pushes rigidbodies. Box makes a 0.3 cube rigidbody with a starting velocity and gravity
 * off by default, used either as a projectile or as a chain target. Prop builds a vase collider at
 * (0, 1, 0) and sets its definition, rules, chain and hide list by field name. A break hides the
 * vase or only the listed parts, spawns debris, fires the chain and raises PropDestroyed once.
 */
using System.Collections.Generic;
using System.Linq;
using SlapContest;
using UnityEngine;
using Xunit;

namespace SlapContest.Tests
{
	public class PropTests
	{
		static Rigidbody Box(string name, Vector3 at, Vector3 velocity, bool gravity = false)
		{
			var go = new GameObject(name);
			go.transform.position = at;
			go.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
			var rb = go.AddComponent<Rigidbody>();
			rb.useGravity = gravity;
			rb.linearVelocity = velocity;
			return rb;
		}

		static Breakable Prop(RoundConfig rules, PropDefinition definition, ChainImpulse chain = null, GameObject[] hide = null)
		{
			Breakable prop = null;
			StandIn.Build(() =>
			{
				var go = new GameObject("Vase");
				go.transform.position = new Vector3(0f, 1f, 0f);
				go.AddComponent<BoxCollider>();
				prop = go.AddComponent<Breakable>();
				StandIn.Set(prop, "definition", definition);
				StandIn.Set(prop, "roundConfig", rules);
				StandIn.Set(prop, "chain", chain);
				StandIn.Set(prop, "hideOnBreak", hide);
			});
			return prop;
		}

		static PropDefinition Definition()
		{
			var definition = ScriptableObject.CreateInstance<PropDefinition>();
			definition.displayName = "Vase";
			return definition;
		}

		[Fact]
		public void HardHitBreaksThePropWithDebrisAndChain()
		{
			StandIn.Reset();
			var rules = ScriptableObject.CreateInstance<RoundConfig>();
			// The settle detector shares the same rules and is used afterwards to show that debris
			// keeps the scene from resting.
			SettleDetector settle = StandIn.Set(new GameObject("Settle").AddComponent<SettleDetector>(), "config", rules);
			var definition = Definition();
			definition.debrisPrefab = StandIn.Prefab("Shards");
			var shard = new GameObject("Shard");
			// The debris prefab gets a Shard child with a rigidbody, so spawned debris can be
			// found by name after the break.
			shard.transform.SetParent(definition.debrisPrefab.transform);
			shard.AddComponent<Rigidbody>();
			Rigidbody neighbour = Box("Neighbour", new Vector3(0f, 1f, 6f), Vector3.zero);
			var chain = new GameObject("Chain").AddComponent<ChainImpulse>();
			StandIn.Set(chain, "explicitTargets", new[] { neighbour });
			Breakable prop = Prop(rules, definition, chain);
			var destroyed = new List<PropDestroyedInfo>();
			GameEvents.PropDestroyed += destroyed.Add;

			// Waiting a second first lets the prop arm before the ball arrives.
			World.Run(1f);
			// The ball starts 2 units behind the vase at 10 units a second along z, so it hits
			// well inside the half-second run.
			Box("Ball", new Vector3(0f, 1f, -2f), new Vector3(0f, 0f, 10f));
			World.Run(0.5f);

			Assert.True(prop.IsBroken);
			Assert.False(prop.gameObject.activeSelf);
			Assert.Same(definition, destroyed.Single().Definition);
			// The chain pushes its listed target straight down at 12, even though the target sits
			// 6 units from the vase.
			Assert.Equal(new Vector3(0f, -12f, 0f), neighbour.linearVelocity);
			Assert.Contains(Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None), rb => rb.name == "Shard");
			// The falling shard is tracked, so the scene is not at rest.
			settle.BeginWatching();
			World.Run(1f);
			Assert.False(settle.IsAtRest);
		}

		[Fact]
		public void BreakWaitsForTheArmDelayAThresholdHitAndTheFrameDelay()
		{
			StandIn.Reset();
			var rules = ScriptableObject.CreateInstance<RoundConfig>();
			Breakable prop = Prop(rules, Definition());

			// This box hits right away, before the arm delay has passed, so it cannot break the
			// vase even at full speed.
			Box("Early", new Vector3(0f, 1f, -0.7f), new Vector3(0f, 0f, 10f));
			World.Run(1f);
			Assert.False(prop.IsBroken);

			// After a second the prop is armed, but a hit at 2 units a second is below the break
			// threshold.
			Box("Slow", new Vector3(0f, 1f, -0.7f), new Vector3(0f, 0f, 2f));
			World.Run(1f);
			Assert.False(prop.IsBroken);

			Box("Hard", new Vector3(0f, 1f, 0.7f), new Vector3(0f, 0f, -10f));
			// The hard hit is in contact within the first steps, yet the break lands only on the
			// third fixed step. The asserts pin that frame delay.
			StandIn.Frame(Time.fixedDeltaTime);
			StandIn.Frame(Time.fixedDeltaTime);
			Assert.False(prop.IsBroken);
			StandIn.Frame(Time.fixedDeltaTime);
			Assert.True(prop.IsBroken);
		}

		[Fact]
		public void BreakHidesOnlyTheListedPartsAndReportsOnce()
		{
			StandIn.Reset();
			var glass = new GameObject("Glass");
			// With null rules and only the glass listed, breaking hides the glass but leaves the
			// vase active.
			Breakable prop = Prop(null, Definition(), hide: new[] { glass });
			int destroyed = 0;
			GameEvents.PropDestroyed += _ => destroyed++;

			prop.Break();
			// A second Break on an already broken prop must not raise another event.
			prop.Break();

			Assert.Equal(1, destroyed);
			Assert.False(glass.activeSelf);
			Assert.True(prop.gameObject.activeSelf);
		}

		[Fact]
		public void ChainPushesItsTargetsElseEveryBodyInTheRadius()
		{
			StandIn.Reset();
			var chain = new GameObject("Chain").AddComponent<ChainImpulse>();
			Rigidbody near = Box("Near", new Vector3(1f, 0f, 0f), Vector3.zero);
			Rigidbody far = Box("Far", new Vector3(5f, 0f, 0f), Vector3.zero);
			Rigidbody fixedBody = Box("Fixed", new Vector3(0f, 1f, 0f), Vector3.zero);
			fixedBody.isKinematic = true;

			// With no explicit targets, Fire pushes every non-kinematic body in its radius. Near
			// at 1 unit is pushed, Far at 5 is outside the radius, and the kinematic body stays at
			// rest. Velocities are set directly, so no frame has to run.
			chain.Fire();
			Assert.Equal(new Vector3(0f, -12f, 0f), near.linearVelocity);
			Assert.Equal(Vector3.zero, far.linearVelocity);
			Assert.Equal(Vector3.zero, fixedBody.linearVelocity);

			StandIn.Set(chain, "explicitTargets", new[] { far });
			// With an explicit list only Far is pushed. Near keeps its earlier velocity because
			// gravity is off and no frame has run.
			chain.Fire();
			Assert.Equal(new Vector3(0f, -12f, 0f), near.linearVelocity);
			Assert.Equal(new Vector3(0f, -12f, 0f), far.linearVelocity);
		}
	}
}
