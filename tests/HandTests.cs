/*
 * Drives SlapHand through simulated mouse input to check how swing speed picks the impact outcome
 * and how round state and hand phase move afterwards. The constructor builds a camera at head
 * height with a palm child offset to the right and forward. It also records every state change and
 * resolved impact. Frame sets the left button and horizontal mouse delta, then advances one frame.
 * Slap flicks at 120, 60 or 25 pixels a frame, giving a launch, a stagger or a whiff.
 */
using System.Collections.Generic;
using SlapContest;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SlapContest.Tests
{
	public class HandTests
	{
		/// <summary>
		/// Field initializers run before the constructor body, so the world and its services exist
		/// before the camera and hand are built.
		/// </summary>
		readonly World w = new World().Services();
		readonly SlapHand hand;
		readonly List<RoundState> states = new List<RoundState>();
		readonly List<ImpactInfo> impacts = new List<ImpactInfo>();

		/// <summary>The camera looks at the opponent's head, the palm off to its right.</summary>
		public HandTests()
		{
			SlapHand palmHand = null;
			StandIn.Build(() =>
			{
				var camera = new GameObject("Camera") { tag = "MainCamera" };
				camera.transform.position = new Vector3(0f, 2.05f, -0.7f);
				camera.AddComponent<Camera>();
				var look = StandIn.Set(camera.AddComponent<PlayerLook>(), "resistance", 0f);
				var palm = new GameObject("Palm");
				palm.transform.SetParent(camera.transform);
				palm.transform.localPosition = new Vector3(0.5f, 0f, 0.6f);
				StandIn.Set(palm.AddComponent<SwingSampler>(), "look", look);
				palmHand = palm.AddComponent<SlapHand>();
			});
			hand = palmHand;
			// Subscribing only after this warm-up run keeps events raised while the scene starts
			// out of the recorded lists.
			World.Run(0.1f);
			GameEvents.StateChanged += (from, to) => states.Add(to);
			GameEvents.ImpactResolved += impacts.Add;
		}

		static void Frame(float dx, bool pressed)
		{
			Mouse.current.leftButton.Set(pressed);
			Mouse.current.delta.Set(new Vector2(dx, 0f));
			StandIn.Frame(World.Frame);
		}

		/// <summary>Winds up 50° to the right, releases and flicks left at pixels a frame.</summary>
		void Slap(float pixels)
		{
			for (int i = 0; i < 10; i++) Frame(50f, true);
			Frame(0f, false);
			// The 60-frame cap ends the flick even if the hand never leaves Swing, so a test
			// cannot hang here.
			for (int i = 0; i < 60 && hand.Phase == HandPhase.Swing; i++) Frame(-pixels, false);
		}

		[Fact]
		public void FastSlapLaunchesTheOpponentAndPaysOut()
		{
			PayoutReport paid = null;
			GameEvents.PayoutReady += r => paid = r;

			Slap(120f);
			Assert.Equal(ImpactOutcome.Launch, impacts[0].Outcome);
			Assert.Same(w.Opponent, impacts[0].Target);
			Assert.Equal(RagdollBody.Mode.Physical, w.Opponent.CurrentMode);
			// Fourteen seconds gives the flight, settling and payout time to finish, after which
			// the states must appear in exactly this order.
			World.Run(14f);

			Assert.Equal(new[] { RoundState.Windup, RoundState.Swing, RoundState.Impact, RoundState.Simulation,
				RoundState.Settling, RoundState.Payout }, states);
			Assert.NotNull(paid);
			Assert.Same(paid, w.Round.LastReport);
		}

		[Fact]
		public void SlowContactWhiffsAndReturnsToReadyAfterTheRecovery()
		{
			w.Rules.whiffRecovery = 0.3f;
			Slap(25f);
			Assert.Equal(ImpactOutcome.Whiff, impacts[0].Outcome);
			Assert.Equal(HandPhase.Recover, hand.Phase);
			Assert.Equal(RoundState.Swing, w.Round.State);

			// With a 0.3 s recovery the round is still in Swing at 0.2 s and back to Ready by 0.35
			// s, so the two runs bracket the recovery.
			World.Run(0.2f);
			Assert.Equal(RoundState.Swing, w.Round.State);
			World.Run(0.15f);
			Assert.Equal(RoundState.Ready, w.Round.State);
			Assert.Equal(HandPhase.Idle, hand.Phase);
		}

		[Fact]
		public void MiddleSpeedStaggersAndLocksTheHandUntilReady()
		{
			Slap(60f);
			Assert.Equal(ImpactOutcome.Stagger, impacts[0].Outcome);
			Assert.Equal(RoundState.Impact, w.Round.State);
			Assert.Equal(RagdollBody.Mode.Animated, w.Opponent.CurrentMode);

			// Pressing during the stagger only locks the hand; the round stays in Impact until
			// staggerRecovery has passed.
			Frame(0f, true);
			Assert.Equal(HandPhase.Locked, hand.Phase);
			Assert.Equal(RoundState.Impact, w.Round.State);
			World.Run(w.Rules.staggerRecovery);
			Frame(0f, false);
			Assert.Equal(RoundState.Ready, w.Round.State);
			Assert.Equal(HandPhase.Idle, hand.Phase);
		}

		[Fact]
		public void SwingWithoutContactAborts()
		{
			// A press and release with no mouse movement never reaches the opponent. After 0.6 s
			// the round is back to Ready with no impact raised.
			Frame(0f, true);
			Frame(0f, false);
			Assert.Equal(RoundState.Swing, w.Round.State);
			World.Run(0.6f);

			Assert.Empty(impacts);
			Assert.Equal(RoundState.Ready, w.Round.State);
			Assert.Equal(HandPhase.Idle, hand.Phase);
		}
	}
}
