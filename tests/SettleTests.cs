/*
 * Checks that SettleDetector reports rest only once tracked energy has stayed under the threshold
 * for its hold time, and that stopping clears the flag.
 */
using SlapContest;
using UnityEngine;
using Xunit;

namespace SlapContest.Tests
{
	public class SettleTests
	{
		[Fact]
		public void AtRestOnceEnergyStaysUnderTheThresholdForTheHoldTime()
		{
			StandIn.Reset();
			var rules = ScriptableObject.CreateInstance<RoundConfig>();
			SettleDetector settle = StandIn.Set(new GameObject("Settle").AddComponent<SettleDetector>(), "config", rules);
			var falling = new GameObject("Falling").AddComponent<Rigidbody>();
			settle.Rebuild();
			var carried = new GameObject("Carried").AddComponent<Rigidbody>();
			carried.isKinematic = true;
			carried.linearVelocity = Vector3.forward * 10f;
			settle.Track(carried);
			var broken = new GameObject("Broken").AddComponent<Rigidbody>();
			settle.Track(broken);

			settle.BeginWatching();
			// There is no floor, so the non-kinematic bodies are still falling after this second.
			World.Run(1f);
			Assert.False(settle.IsAtRest);

			Object.Destroy(falling.gameObject);
			broken.linearVelocity = new Vector3(0f, -1.3f, 2.4f);
			broken.gameObject.SetActive(false);
			World.Run(0.5f);
			Assert.False(settle.IsAtRest);
			World.Run(0.2f);
			// Rest arrives between 0.5 and 0.7 s later. Energy therefore leaves out the kinematic
			// body's set velocity, the inactive body's speed and the destroyed body.
			Assert.True(settle.IsAtRest);
			Assert.Same(settle, SettleDetector.Instance);

			settle.StopWatching();
			Assert.False(settle.IsAtRest);
		}
	}
}
