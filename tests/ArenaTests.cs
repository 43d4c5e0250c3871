/*
 * Checks that the arena loader finds its markers whether the arena comes from an additively loaded
 * scene or from objects already in the current scene. In the first test the registered "Arena"
 * scene places markers at z 5 with a spawn child one unit forward, and a round restart must swap
 * in fresh markers while the scene stays loaded and active. In the second, a scene that is loaded
 * before the services start must not be loaded again. The third covers the default single-scene
 * path and the room bounds of the markers.
 */
using SlapContest;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SlapContest.Tests
{
	public class ArenaTests
	{
		static ArenaMarkers Markers(Vector3 at)
		{
			var markers = new GameObject("Markers").AddComponent<ArenaMarkers>();
			markers.transform.position = at;
			return markers;
		}

		[Fact]
		public void AdditiveArenaLoadsAndReloadsAsTheActiveScene()
		{
			var w = new World();
			StandIn.AddScene("Arena", () =>
			{
				ArenaMarkers markers = Markers(new Vector3(0f, 0f, 5f));
				var spawn = new GameObject("Spawn");
				spawn.transform.SetParent(markers.transform);
				// The parent sits at (0, 0, 5), so one unit of local forward puts the spawn at (0,
				// 0, 6), which is the opponent position asserted after each load.
				spawn.transform.localPosition = Vector3.forward;
				StandIn.Set(markers, "opponentSpawn", spawn.transform);
			});
			w.Services(ArenaLoader.Mode.AdditiveScene);
			World.Run(0.1f);

			ArenaMarkers first = w.Arena.Markers;
			Assert.Equal("Arena", SceneManager.GetActiveScene().name);
			Assert.Equal(new Vector3(0f, 0f, 6f), w.Opponent.transform.position);
			Assert.Equal("Arena", w.Opponent.gameObject.scene.name);

			w.Round.RequestRestart();
			World.Run(0.2f);

			// Unity's overloaded == reports a destroyed component as null, so this proves the
			// restart threw away the first scene's markers.
			Assert.True(first == null);
			Assert.NotNull(w.Arena.Markers);
			Assert.False(w.Arena.IsBusy);
			Assert.True(SceneManager.GetSceneByName("Arena").isLoaded);
			Assert.Equal("Arena", SceneManager.GetActiveScene().name);
			Assert.Equal(new Vector3(0f, 0f, 6f), w.Opponent.transform.position);
		}

		[Fact]
		public void AdditiveArenaAlreadyLoadedBeforeStartIsNotLoadedAgain()
		{
			var w = new World();
			StandIn.AddScene("Arena", () => Markers(Vector3.zero));
			// The scene is requested before the services exist. A single ArenaMarkers afterwards
			// shows that the loader noticed it and did not load a second copy.
			SceneManager.LoadSceneAsync("Arena", LoadSceneMode.Additive);
			w.Services(ArenaLoader.Mode.AdditiveScene);
			World.Run(0.1f);

			Assert.Single(Object.FindObjectsByType<ArenaMarkers>(FindObjectsSortMode.None));
			Assert.NotNull(w.Arena.Markers);
		}

		[Fact]
		public void SingleSceneOnlyRefreshesMarkersThatFallBackAndBoundTheRoom()
		{
			StandIn.Reset();
			ArenaMarkers first = Markers(new Vector3(10f, 0f, 0f));
			// Built without World.Services, the loader keeps its default mode and picks up markers
			// already in the scene after one frame.
			var loader = new GameObject("Arena").AddComponent<ArenaLoader>();
			World.Run(World.Frame);
			Assert.Same(first, loader.Markers);

			Object.Destroy(first.gameObject);
			World.Run(World.Frame);
			ArenaMarkers second = Markers(new Vector3(10f, 0f, 0f));
			var reset = loader.ResetArena();
			// ResetArena is an iterator, and draining it with MoveNext runs the whole reset
			// synchronously without a coroutine runner.
			while (reset.MoveNext()) { }
			Assert.Same(second, loader.Markers);
			Assert.False(SceneManager.GetSceneByName("Arena").IsValid());

			// No spawn children exist, so the opponent spawn falls back to the markers' own
			// transform and the player spawn stays null.
			Assert.Same(second.transform, second.OpponentSpawn);
			Assert.Null(second.PlayerSpawn);
			// Around markers at x 10, a point at x 16.9, y 5.4, z -6.9 is inside the room, x 17.1
			// is past its side, and y -0.6 is below its floor.
			Assert.True(second.Contains(new Vector3(16.9f, 5.4f, -6.9f)));
			Assert.False(second.Contains(new Vector3(17.1f, 1f, 0f)));
			Assert.False(second.Contains(new Vector3(10f, -0.6f, 0f)));
		}
	}
}
