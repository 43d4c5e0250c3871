/*
 * Pushes rigidbodies with one impulse each along localDirection converted to world space. Fire
 * pushes either the listed targets or every non-trigger collider's rigidbody inside the radius on
 * the chosen layers. Kinematic and missing bodies are skipped. In the editor, the gizmo shows the
 * sphere and a 1.5-unit ray in the push direction.
 */
using UnityEngine;

namespace SlapContest
{
	/// <summary>
	/// Направленный импульс для локальной цепной реакции, режиссура под видом физики:
	/// толкает заданные тела или все тела в радиусе.
	/// </summary>
	public class ChainImpulse : MonoBehaviour
	{
		[Tooltip("Куда толкаем. Локальное направление этого объекта")]
		[SerializeField] private Vector3 localDirection = Vector3.down;
		[SerializeField] private float impulse = 12f;

		[Tooltip("Тела, которые толкаем адресно. Если пусто — берём всё в радиусе")]
		[SerializeField] private Rigidbody[] explicitTargets;

		[SerializeField] private float radius = 2.5f;
		/// <summary>
		/// ~0 sets every bit, so every layer is included by default.
		/// </summary>
		[SerializeField] private LayerMask affectedLayers = ~0;

		public void Fire()
		{
			// Normalizing makes the push strength depend only on impulse and not on the length of
			// localDirection.
			Vector3 direction = transform.TransformDirection(localDirection).normalized;

			if (explicitTargets != null && explicitTargets.Length > 0)
			{
				foreach (Rigidbody rb in explicitTargets)
				{
					if (rb == null || rb.isKinematic) continue;
					rb.AddForce(direction * impulse, ForceMode.Impulse);
				}
				// Radius and layers are ignored whenever explicit targets are set.
				return;
			}

			Collider[] hits = Physics.OverlapSphere(transform.position, radius, affectedLayers, QueryTriggerInteraction.Ignore);
			// A body with several colliders inside the sphere receives one impulse per collider.
			foreach (Collider hit in hits)
			{
				Rigidbody rb = hit.attachedRigidbody;
				if (rb == null || rb.isKinematic) continue;

				rb.AddForce(direction * impulse, ForceMode.Impulse);
			}
		}

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(transform.position, radius);
			Gizmos.DrawRay(transform.position, transform.TransformDirection(localDirection).normalized * 1.5f);
		}
	}
}
