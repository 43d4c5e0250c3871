/*
 * The first Bootstrap moves to the DontDestroyOnLoad scene and publishes its child services
 * statically. A second Bootstrap built later is destroyed, together with its children, within one
 * frame. The static references keep pointing at the first one's services.
 */
using SlapContest;
using UnityEngine;
using Xunit;

namespace SlapContest.Tests
{
	public class ServicesTests
	{
		[Fact]
		public void FirstBootstrapStaysAndServesItsChildren()
		{
			var w = new World().Services();
			var first = w.Root.GetComponent<Bootstrap>();
			Assert.Same(first, Bootstrap.Instance);
			Assert.Same(w.Rules, Bootstrap.Rules);
			Assert.Same(w.Round, Bootstrap.Round);
			Assert.Same(w.Ledger, Bootstrap.Ledger);
			Assert.Same(w.Settle, Bootstrap.Settle);
			Assert.Same(w.Arena, Bootstrap.Arena);
			Assert.NotNull(Bootstrap.Time);
			Assert.Equal("DontDestroyOnLoad", w.Root.scene.name);

			GameObject second = null, child = null;
			StandIn.Build(() =>
			{
				second = new GameObject("Second");
				second.AddComponent<Bootstrap>();
				child = new GameObject("Ledger");
				child.transform.SetParent(second.transform);
				child.AddComponent<ScoreLedger>();
				var settle = new GameObject("Settle");
				settle.transform.SetParent(second.transform);
				settle.AddComponent<SettleDetector>();
			});
			World.Run(World.Frame);

			// Compared with ==, because Unity reports a destroyed object as equal to null.
			Assert.True(second == null);
			Assert.True(child == null);
			Assert.Same(first, Bootstrap.Instance);
			Assert.Same(w.Ledger, Bootstrap.Ledger);
			Assert.Same(w.Settle, SettleDetector.Instance);
		}
	}
}
