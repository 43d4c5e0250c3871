/*
 * Checks that FlightTracker, attached to a ragdoll built from a body config, measures a launch:
 * distance, peak height, air time, bounces and leaving the room. Launchable instantiates the
 * config prefab, binds a RagdollBody to it and hands the tracker the markers, which may be null.
 * Config resets the scene and turns bounce boost off for every test here.
 */
using System.Collections.Generic;
using SlapContest;
using UnityEngine;
using Xunit;

namespace SlapContest.Tests
{
	public class FlightTests
	{
		static FlightTracker Launchable(BodyConfig config, ArenaMarkers markers, Vector3 at)
		{
			GameObject go = Object.Instantiate(config.prefab, at, Quaternion.identity);
			go.AddComponent<RagdollBody>().Bind(config);
			var tracker = go.AddComponent<FlightTracker>();
			tracker.SetMarkers(markers);
			return tracker;
		}

		static BodyConfig Config()
		{
			StandIn.Reset();
			var config = World.NewBody("Dummy");
			config.bounceBoostEnabled = false;
			return config;
		}

		[Fact]
		public void TracksDistanceHeightAirTimeAndBounces()
		{
			var config = Config();
			World.Floor(null);
			var markers = new GameObject("Markers").AddComponent<ArenaMarkers>();
			FlightTracker tracker = Launchable(config, markers, Vector3.zero);
			var bounces = new List<int>();
			// Each bounce event carries its running index. The first must be 1, and the event
			// count must match Stats.Bounces.
			GameEvents.BodyBounced += b => bounces.Add(b.Index);

			var body = tracker.GetComponent<RagdollBody>();
			body.Launch(new Vector3(0f, 500f, 80f), body.Pelvis.worldCenterOfMass);
			World.Run(3f);

			FlightStats stats = tracker.Stats;
			Assert.True(stats.Distance > 2f);
			Assert.True(stats.MaxHeight > 0.5f);
			Assert.True(stats.AirTime > 0.5f);
			Assert.True(stats.Bounces >= 1);
			Assert.Equal(stats.Bounces, bounces.Count);
			Assert.Equal(1, bounces[0]);
			Assert.False(stats.LeftRoom);
		}

		[Fact]
		public void BonesLandingWithinTheCooldownOrSlowlyAreNoBounce()
		{
			var config = Config();
			World.Floor(null);
			// The body starts 0.2 above the floor and gets a zero impulse, so it only drops. Its
			// bones touch down many times, yet exactly one bounce must be counted because later
			// touches fall inside the cooldown or land too slowly.
			FlightTracker tracker = Launchable(config, null, new Vector3(0f, 0.2f, 0f));
			var body = tracker.GetComponent<RagdollBody>();

			body.Launch(Vector3.zero, body.Pelvis.position);
			World.Run(3f);

			Assert.Equal(1, tracker.Stats.Bounces);
		}

		[Fact]
		public void LeavingTheRoomIsReportedOnce()
		{
			var config = Config();
			// No floor is placed here, so nothing stops the body once it has been pushed out.
			var markers = new GameObject("Markers").AddComponent<ArenaMarkers>();
			FlightTracker tracker = Launchable(config, markers, Vector3.zero);
			int left = 0;
			GameEvents.LeftTheRoom += b => left++;

			var body = tracker.GetComponent<RagdollBody>();
			// A 1400 sideways impulse carries the body past the room bounds. It stays outside for
			// the rest of the two seconds, yet the event must fire only once.
			body.Launch(new Vector3(1400f, 0f, 0f), body.Pelvis.worldCenterOfMass);
			World.Run(2f);

			Assert.True(tracker.Stats.LeftRoom);
			Assert.Equal(1, left);
		}
	}
}
