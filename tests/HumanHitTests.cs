/*
 * Checks that a flying opponent that strikes another body raises HumanHit and gets a ledger row
 * only when the struck body is a bystander and the throw is fast. Throw stands a second body 0.35
 * in front of the opponent and turns off launch spin and gravity so the flight runs straight along
 * z. It then launches from the head at 70 times the speed factor (700 for 10, 70 for 1) and runs
 * half a second.
 */
using System.Linq;
using SlapContest;
using UnityEngine;
using Xunit;

namespace SlapContest.Tests
{
	public class HumanHitTests
	{
		/// <summary>Throws the opponent at a body standing in front of it; true when HumanHit was raised.</summary>
		static bool Throw(World w, bool bystander, float speed, out RagdollBody standing)
		{
			BodyConfig config = World.NewBody("Reporter", bystander);
			standing = Object.Instantiate(config.prefab, new Vector3(0f, 0f, 0.35f), Quaternion.identity).AddComponent<RagdollBody>();
			standing.Bind(config);
			bool hit = false;
			GameEvents.HumanHit += h => hit = true;

			w.Body.maxLaunchSpin = 0f;
			// Gravity is a global physics setting, and it stays zero after this call returns.
			Physics.gravity = Vector3.zero;
			w.Opponent.Launch(new Vector3(0f, 0f, 70f * speed), w.Opponent.Head.position);
			World.Run(0.5f);
			return hit;
		}

		[Fact]
		public void FlyingBodyLaunchesABystanderAndTheLedgerBooksIt()
		{
			var w = new World().Services();
			World.Run(0.1f);

			Assert.True(Throw(w, true, 10f, out RagdollBody reporter));

			Assert.Equal(RagdollBody.Mode.Physical, reporter.CurrentMode);
			// With default flight stats the report holds only the booked row: the bystander, at
			// cost 0 and multiplier 1.
			ScoreEntry row = w.Ledger.Build(default).Entries.Single();
			Assert.Equal("Reporter", row.Label);
			Assert.Equal(0, row.Cost);
			Assert.Equal(1f, row.Multiplier);
		}

		[Fact]
		public void SlowTouchOrAnOrdinaryBodyTakesNoHumanHit()
		{
			var w = new World().Services();
			World.Run(0.1f);
			Assert.False(Throw(w, true, 1f, out RagdollBody touched));
			Assert.Equal(RagdollBody.Mode.Animated, touched.CurrentMode);

			// The second case uses a fresh world so its ledger starts empty.
			w = new World().Services();
			World.Run(0.1f);
			Assert.False(Throw(w, false, 10f, out RagdollBody ordinary));
			Assert.Equal(RagdollBody.Mode.Animated, ordinary.CurrentMode);
			Assert.Empty(w.Ledger.Entries);
		}
	}
}
