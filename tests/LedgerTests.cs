/*
 * Checks how ScoreLedger books destroyed props and human hits from game events, and how Build
 * combines those rows with flight stats into a payout report. Ledger resets the scene, assigns the
 * round config by field name and clears earlier rows. Destroyed raises a destruction event for a
 * new definition with the given cost and multiplier.
 */
using SlapContest;
using UnityEngine;
using Xunit;

namespace SlapContest.Tests
{
	public class LedgerTests
	{
		static ScoreLedger Ledger(RoundConfig config)
		{
			StandIn.Reset();
			var ledger = new GameObject("Ledger").AddComponent<ScoreLedger>();
			StandIn.Set(ledger, "config", config);
			ledger.Clear();
			return ledger;
		}

		static void Destroyed(int cost, float multiplier)
		{
			var definition = ScriptableObject.CreateInstance<PropDefinition>();
			definition.displayName = "Prop " + cost;
			definition.cost = cost;
			definition.multiplier = multiplier;
			GameEvents.RaisePropDestroyed(new PropDestroyedInfo(definition, Vector3.zero));
		}

		[Fact]
		public void BuildSumsCostsAndMultipliersAndAddsFlightRows()
		{
			ScoreLedger ledger = Ledger(ScriptableObject.CreateInstance<RoundConfig>());
			Destroyed(10, 1f);
			Destroyed(20, 1.5f);
			// Four events go in but only three rows are booked, and the third of them costs 0.
			GameEvents.RaisePropDestroyed(new PropDestroyedInfo(null, Vector3.zero));
			GameEvents.RaiseHumanHit(new HumanHitInfo(null, Vector3.zero, 5f));

			// The report holds the 3 booked rows plus 4 flight rows. Its total is cost times
			// multiplier, 30 × 4.5 = 135, plus the 5770 flight bonus.
			PayoutReport report = ledger.Build(new FlightStats { Distance = 2f, AirTime = 1f, Bounces = 2, LeftRoom = true });

			Assert.Equal(3, ledger.Entries.Count);
			Assert.Equal(7, report.Entries.Count);
			Assert.Equal(0, ledger.Entries[2].Cost);
			Assert.Equal(30, report.TotalCost);
			Assert.Equal(4.5f, report.TotalMultiplier);
			Assert.Equal(50 + 120 + 600 + 5000, report.FlightBonus);
			Assert.Equal(135 + 5770, report.Total);
		}

		[Fact]
		public void TotalTruncatesAndNoConfigMeansNoFlightBonus()
		{
			// With a null config, Build adds no flight rows and pays no flight bonus, however good
			// the flight.
			ScoreLedger ledger = Ledger(null);
			Destroyed(10, 0.59f);

			PayoutReport report = ledger.Build(new FlightStats { Distance = 50f, Bounces = 3 });

			// Total is 15 although the multiplier is fractional, so the fraction is cut off rather
			// than rounded.
			Assert.Equal(15, report.Total);
			Assert.Equal(0, report.FlightBonus);
			Assert.Single(report.Entries);
		}
	}
}
