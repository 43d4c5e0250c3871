using System;
using UnityEngine;

namespace SlapContest
{
	/// <summary>
	/// Снимает скорость ладони и считает замах по дуге разворотов.
	/// </summary>
	[DefaultExecutionOrder(-150)]
	public class SwingSampler : MonoBehaviour
	{
		[SerializeField] private PlayerLook look;

		[Tooltip("Точка, скорость которой нас интересует — ладонь")]
		[SerializeField] private Transform palm;

		[Tooltip("Ось вращения замаха. Обычно — камера/голова")]
		[SerializeField] private Transform pivot;

		[Header("Окно")]
		[SerializeField] private float windowSeconds = 0.09f;
		[SerializeField] private int capacity = 32;

		[Header("Настройка")]
		[Tooltip("Множитель поверх физически честной скорости — чистая вкусовщина под ощущения")]
		[SerializeField] private float speedScale = 1f;
		[Tooltip("Минимальное плечо, если ладонь совпала с осью")]
		[SerializeField] private float minLeverArm = 0.25f;

		[Header("Замах")]
		[Tooltip("Движение меньше этого за кадр считаем дрожью, иначе ловим ложные развороты, градусы")]
		[SerializeField] private float windupDeadzone = 0.05f;

		[Tooltip("Насколько резко должно смениться направление, чтобы это считалось разворотом. " +
		         "0 — хватит поворота на 90°, -1 — только строго назад")]
		[SerializeField, Range(-1f, 0f)] private float reversalDot = -0.2f;

		[Tooltip("Сколько секунд замах живёт после разворота, прежде чем угаснуть в ноль")]
		[SerializeField] private float windupMemory = 0.8f;

		[Tooltip("Дуга, на которой натяжение выходит на максимум. По ней PlayerLook считает "
			+ "сопротивление обзора, градусы")]
		[SerializeField] private float tensionFullArc = 60f;

		private float lastRunTime = -999f;
		private bool tensionActive = true;

		private float[] speeds;
		private float[] times;
		private int head;
		private int count;

		private Vector3 previousPalm;
		private bool hasPrevious;

		/// <summary>Направление последнего движения ладони, единичный вектор</summary>
		public Vector3 Direction { get; private set; } = Vector3.forward;

		private Vector2 runDirection;
		private float runArc;
		private float lastRunArc;

		/// <summary>Сглаженная линейная скорость ладони, м/с — на ней стоит порог взмаха</summary>
		public float SmoothedSpeed { get; private set; }
		/// <summary>Пиковая скорость за окно</summary>
		public float PeakSpeed { get; private set; }
		/// <summary>Мгновенная, только собственный кадр — НЕ управление взмахом</summary>
		public float InstantSpeed { get; private set; }
		public float LeverArm { get; private set; }

		/// <summary>
		/// Пройденная дуга с последнего разворота, градусы.
		/// </summary>
		public float CurrentArc => runArc;

		/// <summary>
		/// Дуга прошлого замаха, угасающая после разворота за <see cref="windupMemory"/> секунд.
		/// </summary>
		public float WindupAngle { get; private set; }

		/// <summary>
		/// <b>0..1</b> — насколько натянуто сопротивление обзора: <see cref="tensionFullArc"/> на
		/// максимуме, ноль — когда замаха нет или натяжение сброшено исходом удара.
		/// </summary>
		public float Tension => tensionActive && tensionFullArc > 0f
			? Mathf.Clamp01(runArc / tensionFullArc)
			: 0f;

		private void Awake()
		{
			// Both arrays share one length, which is at least 4, so the ring index in Push and
			// Recalculate fits both.
			speeds = new float[Mathf.Max(4, capacity)];
			times = new float[speeds.Length];

			if (palm == null) palm = transform;
			// Without a pivot, LeverArm stays at minLeverArm.
			if (pivot == null && Camera.main != null) pivot = Camera.main.transform;
		}

		private void OnEnable()
		{
			GameEvents.RoundStarted += OnRoundStarted;
			GameEvents.ImpactResolved += OnImpactResolved;
		}

		private void OnDisable()
		{
			GameEvents.RoundStarted -= OnRoundStarted;
			GameEvents.ImpactResolved -= OnImpactResolved;

			// Clears the tension on disable so PlayerLook is not left resisting.
			if (look != null) look.WindupTension = 0f;
		}

		private void OnRoundStarted() { tensionActive = true; }

		private void OnImpactResolved(ImpactInfo info)
		{
			// A whiff keeps the tension so the windup continues. Stagger or Launch drops it until
			// the next RoundStarted.
			if (info.Outcome == ImpactOutcome.Whiff) return;

			tensionActive = false;
			if (look != null) look.WindupTension = 0f;
		}

		private void Update()
		{
			// Unscaled time keeps the measured speed independent of timeScale. The floor avoids
			// dividing by zero on a zero-length frame.
			float dt = Mathf.Max(Time.unscaledDeltaTime, 0.0001f);

			// Плечо — расстояние от ладони до оси замаха.
			LeverArm = pivot != null
				? Mathf.Max(minLeverArm, Vector3.Distance(palm.position, pivot.position))
				: minLeverArm;

			float speed;
			if (look != null)
			{
				// Скорость по дельте обзора за кадр, а не по двум положениям ладони.
				Vector2 step = look.FrameDelta;
				// Turn rate times lever arm gives linear speed: 10 px at 0.1 °/px in 0.01 s is 100
				// °/s, about 1.75 rad/s, or 0.87 m/s at a 0.5 m arm.
				speed = step.magnitude * look.DegreesPerPixel / dt * Mathf.Deg2Rad * LeverArm;
			}
			else
			{
				speed = hasPrevious
					? Vector3.Distance(palm.position, previousPalm) / dt
					: 0f;
			}

			// Scaling is applied before InstantSpeed and the window, so every speed output
			// includes it.
			speed *= speedScale;
			InstantSpeed = speed;

			if (hasPrevious)
			{
				Vector3 delta = palm.position - previousPalm;
				// Near-zero moves keep the last Direction rather than normalising noise.
				if (delta.sqrMagnitude > 1e-8f) Direction = delta.normalized;
			}

			previousPalm = palm.position;
			hasPrevious = true;

			// Замах по той же дельте, что и сопротивление обзора.
			TrackWindup(look != null ? look.FrameDelta * look.DegreesPerPixel : Vector2.zero,
				Time.unscaledTime);

			Push(speed, Time.unscaledTime);
			Recalculate(Time.unscaledTime);

			// Натяжение пишется каждый кадр, а не на событиях.
			if (look != null) look.WindupTension = Tension;
		}

		/// <summary>
		/// Копит дугу в текущем направлении; при развороте запоминает её и начинает новую.
		/// </summary>
		private void TrackWindup(Vector2 degrees, float now)
		{
			float length = degrees.magnitude;
			if (length > windupDeadzone)
			{
				Vector2 dir = degrees / length;
				// The run continues while the dot product exceeds reversalDot. At -0.2, turns up
				// to about 101.5° still extend the arc.
				if (runDirection == Vector2.zero || Vector2.Dot(dir, runDirection) > reversalDot)
				{
					runArc += length;
					// Blending the direction lets a gradual curve stay one run. From zero, the
					// blend normalises straight to dir.
					runDirection = Vector2.Lerp(runDirection, dir, 0.25f).normalized;
				}
				else
				{
					lastRunArc = runArc;
					lastRunTime = now;
					// The new run starts with this frame's movement, not from zero.
					runArc = length;
					runDirection = dir;
				}
			}

			float since = now - lastRunTime;
			// Linear fade: a 40° arc with 0.8 s memory reads 30° after 0.2 s.
			WindupAngle = windupMemory > 0f && since < windupMemory
				? lastRunArc * (1f - since / windupMemory)
				: 0f;
		}

		private void Push(float speed, float time)
		{
			speeds[head] = speed;
			times[head] = time;
			head = (head + 1) % speeds.Length;
			if (count < speeds.Length) count++;
		}

		private void Recalculate(float now)
		{
			float sum = 0f;
			float peak = 0f;
			int taken = 0;

			for (int i = 0; i < count; i++)
			{
				// Walks from newest to oldest. Adding twice the length keeps the index
				// non-negative before the modulo.
				int index = (head - 1 - i + speeds.Length * 2) % speeds.Length;
				// Times only grow along the ring, so the first sample outside the window ends the
				// scan.
				if (now - times[index] > windowSeconds) break;

				sum += speeds[index];
				if (speeds[index] > peak) peak = speeds[index];
				taken++;
			}

			SmoothedSpeed = taken > 0 ? sum / taken : 0f;
			PeakSpeed = peak;
		}

		/// <summary>Сбрасывает окно скорости и замах.</summary>
		public void Clear()
		{
			head = 0;
			count = 0;
			SmoothedSpeed = 0f;
			PeakSpeed = 0f;
			InstantSpeed = 0f;
			hasPrevious = false;
			runDirection = Vector2.zero;
			runArc = 0f;
			lastRunArc = 0f;
			// -999 puts the last reversal far outside windupMemory, so WindupAngle reads zero at
			// once.
			lastRunTime = -999f;
			WindupAngle = 0f;
		}
	}
}
