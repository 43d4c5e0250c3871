/*
 * Breaks a prop when a collision's relative speed reaches its definition's break threshold, but
 * only once the arm delay since enabling has passed. A qualifying hit sets the queued flag and
 * starts a coroutine that waits a configured number of fixed physics steps before calling Break.
 * Break raises the prop-destroyed event, spawns debris and hands its rigidbodies to
 * SettleDetector, fires an optional ChainImpulse, then hides the listed objects or the whole
 * object. The broken flag makes repeated Break calls do nothing.
 */
using System.Collections;
using UnityEngine;

namespace SlapContest
{
	/// <summary>
	/// Предмет, который разбивается от столкновения достаточной силы.
	/// </summary>
	public class Breakable : MonoBehaviour
	{
		[SerializeField] private PropDefinition definition;
		[SerializeField] private RoundConfig roundConfig;

		[Tooltip("Что выключить при разрушении. Пусто — выключается весь объект")]
		[SerializeField] private GameObject[] hideOnBreak;

		[Tooltip("Направленный импульс при разрушении: режиссура под видом физики")]
		[SerializeField] private ChainImpulse chain;

		[Tooltip("Сколько секунд после появления предмет неуязвим. Иначе он разбивается сам, " +
		         "пока сцена укладывается на пол")]
		[SerializeField] private float armDelay = 0.75f;

		private float armedAt;
		private bool queued;
		private bool broken;

		public PropDefinition Definition => definition;
		public bool IsBroken => broken;
		public bool IsArmed => Time.time >= armedAt;

		private void OnEnable()
		{
			// The delay restarts on every enable. For example, enabling at t = 3.0 with 0.75 arms
			// the prop at 3.75.
			armedAt = Time.time + armDelay;
		}

		private void OnCollisionEnter(Collision collision)
		{
			if (broken || queued || definition == null) return;
			if (!IsArmed) return;
			// The comparison is strict, so a speed exactly equal to the threshold still breaks the
			// prop.
			if (collision.relativeVelocity.magnitude < definition.breakThreshold) return;

			// Collisions during the wait cannot start a second coroutine.
			queued = true;
			StartCoroutine(BreakAfterDelay());
		}

		private IEnumerator BreakAfterDelay()
		{
			// Задержка в физических шагах; без конфига — два шага.
			int frames = roundConfig != null ? Mathf.Max(0, roundConfig.destroyDelayFrames) : 2;
			// With zero steps the loop is skipped, and Break runs inside this same
			// OnCollisionEnter.
			for (int i = 0; i < frames; i++)
				yield return new WaitForFixedUpdate();

			Break();
		}

		public void Break()
		{
			if (broken) return;
			broken = true;

			// The event is raised before anything is hidden, so listeners get the position the
			// prop had before it broke.
			GameEvents.RaisePropDestroyed(new PropDestroyedInfo(definition, transform.position));

			if (definition != null && definition.debrisPrefab != null)
				RegisterDebris(Instantiate(definition.debrisPrefab, transform.position, transform.rotation));

			if (chain != null) chain.Fire();

			if (hideOnBreak != null && hideOnBreak.Length > 0)
			{
				foreach (GameObject go in hideOnBreak)
					if (go != null) go.SetActive(false);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Отдаёт тела осколков на отслеживание <c>SettleDetector</c>.
		/// </summary>
		private static void RegisterDebris(GameObject debris)
		{
			if (SettleDetector.Instance == null || debris == null) return;
			// Passing true also collects rigidbodies on inactive children of the debris.
			foreach (Rigidbody rb in debris.GetComponentsInChildren<Rigidbody>(true))
				SettleDetector.Instance.Track(rb);
		}
	}
}
