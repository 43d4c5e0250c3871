namespace SlapContest
{
	/// <summary>
	/// Перечисления проекта в одном месте.
	/// </summary>
	public enum RoundState
	{
		Ready,
		Windup,
		Swing,
		Impact,
		Simulation,
		Settling,
		Payout
	}

	public enum HandPhase
	{
		Idle,
		Windup,
		Swing,
		Contact,
		Recover,
		Locked
	}

	public enum ImpactOutcome
	{
		/// <summary>
		/// SwingSampler keeps windup tension only on Whiff and resets it on the other outcomes.
		/// </summary>
		Whiff,
		Stagger,
		Launch
	}
}
