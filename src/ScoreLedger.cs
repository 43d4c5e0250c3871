/*
 * Records a scoring row for each prop-destroyed and human-hit event while enabled. Each row is
 * stamped with the time elapsed since Clear. Build turns the recorded rows plus flight statistics
 * into a payout. Call Clear at round start so old rows are dropped and timestamps are relative to
 * the round.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SlapContest
{
	[System.Serializable]
	public class ScoreEntry
	{
		public string Label;
		public int Cost;
		public float Multiplier;
		/// <summary>
		/// This is seconds since the last Clear. Bonus rows use 0.
		/// </summary>
		public float Time;
		public bool IsBonus;

		public ScoreEntry(string label, int cost, float multiplier, float time, bool isBonus = false)
		{
			Label = label;
			Cost = cost;
			Multiplier = multiplier;
			Time = time;
			IsBonus = isBonus;
		}
	}

	public class PayoutReport
	{
		public readonly List<ScoreEntry> Entries = new List<ScoreEntry>();
		public int TotalCost;
		/// <summary>
		/// The multiplier starts at 1 and entry multipliers are added to it. For example, entries
		/// with 2 and 0.5 give 3.5.
		/// </summary>
		public float TotalMultiplier = 1f;
		public int FlightBonus;
		public long Total;
	}

	/// <summary>
	/// Ведёт учёт разрушений за раунд и собирает итоговую выплату: каждый разрушенный предмет —
	/// строка с ценой, множителем и моментом, когда это случилось.
	/// </summary>
	public class ScoreLedger : MonoBehaviour
	{
		private readonly List<ScoreEntry> entries = new List<ScoreEntry>(64);
		private float roundStartTime;

		[SerializeField] private RoundConfig config;

		public IReadOnlyList<ScoreEntry> Entries => entries;

		private void OnEnable()
		{
			GameEvents.PropDestroyed += OnPropDestroyed;
			GameEvents.HumanHit += OnHumanHit;
		}

		private void OnDisable()
		{
			GameEvents.PropDestroyed -= OnPropDestroyed;
			GameEvents.HumanHit -= OnHumanHit;
		}

		public void Clear()
		{
			entries.Clear();
			// Until Clear is first called, roundStartTime is 0, so timestamps count from game
			// start.
			roundStartTime = Time.time;
		}

		private void OnPropDestroyed(PropDestroyedInfo info)
		{
			// A Break on a prop with no definition adds no row.
			if (info.Definition == null) return;

			entries.Add(new ScoreEntry(
				info.Definition.displayName,
				info.Definition.cost,
				info.Definition.multiplier,
				Time.time - roundStartTime));
		}

		private void OnHumanHit(HumanHitInfo info)
		{
			// Попадание по человеку: строка без цены, с множителем 1.
			string name = info.Body != null && info.Body.Config != null ? info.Body.Config.displayName : "Пострадавший";
			entries.Add(new ScoreEntry(name, 0, 1f, Time.time - roundStartTime));
		}

		/// <summary>
		/// Итог: сумма цен, умноженная на сумму множителей, плюс бонусы полёта.
		/// </summary>
		public PayoutReport Build(FlightStats stats)
		{
			var report = new PayoutReport();
			// Bonus rows go only into the report, so repeated Build calls do not stack them in the
			// ledger.
			report.Entries.AddRange(entries);

			foreach (ScoreEntry entry in entries)
			{
				report.TotalCost += entry.Cost;
				report.TotalMultiplier += entry.Multiplier;
			}

			if (config != null)
			{
				// The distance bonus is rounded. For example, 12.4 m at 10 points per metre gives
				// 124.
				int distanceBonus = Mathf.RoundToInt(stats.Distance * config.pointsPerMeter);
				int timeBonus = Mathf.RoundToInt(stats.AirTime * config.pointsPerAirSecond);
				int bounceBonus = stats.Bounces * config.pointsPerBounce;
				int exitBonus = stats.LeftRoom ? config.leftRoomBonus : 0;

				// Zero bonuses are omitted. Bonus rows are added after the summing loop and carry
				// multiplier 0, so they affect only FlightBonus.
				if (distanceBonus != 0)
					report.Entries.Add(new ScoreEntry($"Дальность {stats.Distance:0.0} м", distanceBonus, 0f, 0f, true));
				if (timeBonus != 0)
					report.Entries.Add(new ScoreEntry($"Время в воздухе {stats.AirTime:0.0} с", timeBonus, 0f, 0f, true));
				if (bounceBonus != 0)
					report.Entries.Add(new ScoreEntry($"Отскоки x{stats.Bounces}", bounceBonus, 0f, 0f, true));
				if (exitBonus != 0)
					report.Entries.Add(new ScoreEntry("Вылет за пределы павильона", exitBonus, 0f, 0f, true));

				report.FlightBonus = distanceBonus + timeBonus + bounceBonus + exitBonus;
			}

			// For example, costs of 100 and 50 with multiplier 3.5 give 525, and a flight bonus of
			// 40 brings the total to 565. The cast drops any fractional part.
			report.Total = (long)(report.TotalCost * report.TotalMultiplier) + report.FlightBonus;
			return report;
		}
	}
}
