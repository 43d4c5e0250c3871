/*
 * Checks SwingSampler's palm speed and windup arc against mouse deltas fed through PlayerLook.
 * Windup tension slows the look until a reversal or a launching impact clears it.
 */
using SlapContest;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SlapContest.Tests
{
	public class SwingTests
	{
		/// <summary>
		/// Palm speed for each pixel of delta per frame: 0.1° per pixel, 60 frames a second,
		/// converted to radians, on the palm's 0.5 m radius. At 10 pixels a frame that is about
		/// 0.524 m/s.
		/// </summary>
		const float PixelSpeed = 0.1f * 60f * Mathf.Deg2Rad * 0.5f;

		static SwingSampler Rig(float tensionFullArc, out PlayerLook look)
		{
			StandIn.Reset();
			SwingSampler sampler = null;
			PlayerLook cameraLook = null;
			StandIn.Build(() =>
			{
				var camera = new GameObject("Camera") { tag = "MainCamera" };
				camera.AddComponent<Camera>();
				// 0.5 is the share of the look delta that full tension takes away.
				cameraLook = StandIn.Set(camera.AddComponent<PlayerLook>(), "resistance", 0.5f);
				var palm = new GameObject("Palm");
				palm.transform.SetParent(camera.transform);
				palm.transform.localPosition = new Vector3(0f, 0f, 0.5f);
				sampler = palm.AddComponent<SwingSampler>();
				StandIn.Set(sampler, "look", cameraLook);
				StandIn.Set(sampler, "tensionFullArc", tensionFullArc);
			});
			look = cameraLook;
			return sampler;
		}

		static void Move(float dx, float dy, int frames = 1)
		{
			for (int i = 0; i < frames; i++)
			{
				Mouse.current.delta.Set(new Vector2(dx, dy));
				StandIn.Frame(World.Frame);
			}
		}

		[Fact]
		public void PalmSpeedFollowsTheLookDelta()
		{
			SwingSampler sampler = Rig(0f, out PlayerLook look);
			Move(10f, 0f, 10);
			Assert.Equal(PixelSpeed * 10f, sampler.SmoothedSpeed, 3);
			Assert.True(look.transform.forward == Quaternion.Euler(0f, 10f, 0f) * Vector3.forward);
			Assert.True(sampler.Direction.x > 0.9f);

			for (int i = 0; i < 3; i++) { Move(10f, 0f); Move(20f, 0f); }
			// Alternating 10 and 20 pixels averages to 15, while the peak stays at 20.
			Assert.Equal(PixelSpeed * 15f, sampler.SmoothedSpeed, 3);
			Assert.Equal(PixelSpeed * 20f, sampler.PeakSpeed, 3);

			Move(0f, 0f, 6);
			Assert.Equal(0f, sampler.SmoothedSpeed);
			Move(0f, -100000f);
			// Pitch stops at 80°. Yaw adds up to 10 + 3 × (1 + 2) = 19°.
			Assert.True(look.transform.forward == Quaternion.Euler(80f, 19f, 0f) * Vector3.forward);
		}

		[Fact]
		public void WindupArcBuildsTensionThatResistsTheLookUntilAReversal()
		{
			SwingSampler sampler = Rig(60f, out PlayerLook look);
			Move(100f, 0f);
			Assert.Equal(10f, sampler.CurrentArc, 3);
			Assert.Equal(sampler.Tension, look.WindupTension);

			Move(100f, 0f);
			// A 10° arc against a 60° full arc gives a tension of 1/6. Half of that cuts the next
			// 100-pixel delta to about 91.67.
			Assert.Equal(100f * (1f - 0.5f * 10f / 60f), look.FrameDelta.x, 3);
			float arc = sampler.CurrentArc;
			Move(0f, 100f);
			Assert.True(sampler.CurrentArc > arc);

			arc = sampler.CurrentArc;
			Move(-100f, 0f);
			Assert.True(sampler.CurrentArc < arc);
			// The reversal shrinks the arc, while WindupAngle keeps the arc reached just before
			// it.
			Assert.Equal(arc, sampler.WindupAngle, 3);

			GameEvents.RaiseImpactResolved(new ImpactInfo(ImpactOutcome.Whiff, null, default, default, default, 1f, default));
			Move(-100f, 0f);
			// A whiff leaves the tension in place; the launching impact below clears it.
			Assert.True(look.WindupTension > 0f);
			GameEvents.RaiseImpactResolved(new ImpactInfo(ImpactOutcome.Launch, null, default, default, default, 9f, default));
			Move(-100f, 0f);
			Assert.Equal(0f, look.WindupTension);
		}
	}
}
