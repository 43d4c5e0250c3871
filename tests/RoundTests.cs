/*
 * Drives RoundController through a round by raising GameEvents directly and advancing simulated
 * time. The tests check the states it passes through, stagger recovery, the hard timeout and a
 * restart during payout.
 */
using System.Collections.Generic;
using SlapContest;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SlapContest.Tests
{
	public class RoundTests
	{
		[Fact]
		public void LaunchPlaysTheRoundToItsPayout()
		{
			var w = new World().Services();
			World.Run(0.1f);
			// By the first frame the opponent has been spawned from the round's body config and
			// carries a FlightTracker.
			Assert.Equal(RoundState.Ready, w.Round.State);
			Assert.Same(w.Body, w.Opponent.Config);
			Assert.NotNull(w.Opponent.GetComponent<FlightTracker>());

			var states = new List<RoundState>();
			GameEvents.StateChanged += (from, to) => states.Add(to);
			PayoutReport paid = null;
			bool finished = false;
			GameEvents.PayoutReady += r => paid = r;
			GameEvents.PayoutFinished += () => finished = true;

			// The test raises the swing events, applies the launch itself and then resolves the
			// impact. The recorded states follow that order.
			GameEvents.RaiseSwingStarted();
			GameEvents.RaiseSwingReleased();
			w.Opponent.Launch(new Vector3(0f, 60f, 300f), w.Opponent.Head.position);
			GameEvents.RaiseImpactResolved(World.Hit(w.Opponent, ImpactOutcome.Launch));
			World.Run(14f);

			Assert.Equal(new[] { RoundState.Windup, RoundState.Swing, RoundState.Impact, RoundState.Simulation,
				RoundState.Settling, RoundState.Payout }, states);
			Assert.NotNull(paid);
			Assert.Same(paid, w.Round.LastReport);
			Assert.True(paid.FlightBonus > 0);
			Assert.True(finished);
		}
	
		[Fact]
		public void StaggerReturnsToReadyAfterRecoveryUnlessItEndsTheRound()
		{
			var w = new World().Services();
			w.Rules.staggerRecovery = 0.5f;
			World.Run(0.1f);

			GameEvents.RaiseImpactResolved(World.Hit(w.Opponent, ImpactOutcome.Stagger));
			Assert.Equal(RoundState.Impact, w.Round.State);
			// With staggerRecovery at 0.5 s, the round is still in Impact at 0.4 s and back to
			// Ready by 0.55 s.
			World.Run(0.4f);
			Assert.Equal(RoundState.Impact, w.Round.State);
			World.Run(0.15f);
			Assert.Equal(RoundState.Ready, w.Round.State);

			w.Rules.staggerEndsRound = true;
			GameEvents.RaiseImpactResolved(World.Hit(w.Opponent, ImpactOutcome.Stagger));
			// Once staggerEndsRound is set, the same outcome moves to Simulation before the raise
			// returns.
			Assert.Equal(RoundState.Simulation, w.Round.State);
		}

		[Fact]
		public void HardTimeoutPaysOutWhileTheSceneStillMoves()
		{
			var w = new World().Services();
			w.Rules.hardTimeout = 2f;
			// Kinetic energy never falls under a threshold of zero, so only the 2 s timeout ends
			// Settling, somewhere between 1.9 and 2.1 s after the impact.
			w.Rules.restEnergyThreshold = 0f;
			World.Run(0.1f);

			GameEvents.RaiseImpactResolved(World.Hit(w.Opponent, ImpactOutcome.Launch));
			World.Run(1.9f);
			Assert.Equal(RoundState.Settling, w.Round.State);
			World.Run(0.2f);
			Assert.Equal(RoundState.Payout, w.Round.State);
		}

		[Fact]
		public void RestartDropsAStalePayoutAndSpawnsTheBodySetMeanwhile()
		{
			var w = new World().Services();
			// Any energy counts as rest, so the round reaches Payout within 1.5 s.
			w.Rules.restEnergyThreshold = float.MaxValue;
			World.Run(0.1f);
			bool finished = false;
			GameEvents.PayoutFinished += () => finished = true;

			GameEvents.RaiseImpactResolved(World.Hit(w.Opponent, ImpactOutcome.Launch));
			World.Run(1.5f);
			Assert.Equal(RoundState.Payout, w.Round.State);

			var other = World.NewBody("Other");
			RagdollBody old = w.Opponent;
			// A body set during Payout leaves the current opponent in place until the restart.
			w.Round.SetBody(other);
			Assert.Same(w.Body, old.Config);

			Keyboard.current.rKey.Set(true);
			World.Run(World.Frame);
			Keyboard.current.rKey.Set(false);
			World.Run(2f);

			Assert.False(finished);
			Assert.Equal(RoundState.Ready, w.Round.State);
			Assert.Null(w.Round.LastReport);
			// Unity's overloaded == treats a destroyed object as null. Assert.Null checks the
			// reference itself and would not see this.
			Assert.True(old == null);
			Assert.Same(other, w.Opponent.Config);
		}
	}
}
