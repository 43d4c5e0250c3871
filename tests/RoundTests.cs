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
            Assert.Equal(RoundState.Ready, w.Round.State);
            Assert.Same(w.Body, w.Opponent.Config);
            Assert.NotNull(w.Opponent.GetComponent<FlightTracker>());

            var states = new List<RoundState>();
            GameEvents.StateChanged += (from, to) => states.Add(to);
            PayoutReport paid = null;
            bool finished = false;
            GameEvents.PayoutReady += r => paid = r;
            GameEvents.PayoutFinished += () => finished = true;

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
    }
}
