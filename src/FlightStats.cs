using System;

namespace SlapContest
{
	/// <summary>
	/// Статистика полёта после удара; по ней <c>ScoreLedger</c> начисляет бонусы.
	/// </summary>
	[Serializable]
	public struct FlightStats
	{
		/// <summary>
		/// Distance and AirTime are multiplied by per-unit rates and rounded to whole points.
		/// </summary>
		public float Distance;
		public float MaxHeight;
		public float AirTime;
		public int Bounces;
		public bool LeftRoom;
	}
}
