/*
 * Forwards collisions of one ragdoll bone to its owning RagdollBody and carries per-bone data: a
 * head flag and an impulse multiplier. The owner is set by Bind; if it is unset, the Owner getter
 * searches the parents, then stores the result in the field.
 */
using UnityEngine;

namespace SlapContest
{
    /// <summary>
    /// Приклеивается ко всем rigidbody тела. Передаёт столкновения кости
    /// хозяину-рэгдоллу.
    /// </summary>
    public class HitTarget : MonoBehaviour
    {
        [SerializeField] RagdollBody owner;

        [Tooltip("Голова — основная цель пощёчины")]
        public bool isHead;

        [Tooltip("Локальный множитель импульса для этой кости")]
        public float impulseMultiplier = 1f;

        Rigidbody cached;

        public RagdollBody Owner => owner != null ? owner : owner = GetComponentInParent<RagdollBody>();

        public void Bind(RagdollBody body)
        {
            owner = body;
            // Marks the bone as the head when its name contains "head" in any letter case, and
            // never clears a flag that is already set.
            if (!isHead && name.ToLowerInvariant().Contains("head")) isHead = true;
        }

        void OnCollisionEnter(Collision collision)
        {
            if (Owner != null) Owner.ReportCollision(collision);
        }

        public Rigidbody Body
        {
            get
            {
                if (cached == null) cached = GetComponentInParent<Rigidbody>();
                return cached;
            }
        }
    }
}
