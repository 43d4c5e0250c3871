/*
 * Holds the arena's spawn anchors and a room box kept in this object's local space; RoomBounds
 * rebuilds the box in world space on every read, and Contains tests world points against it.
 */
using UnityEngine;

namespace SlapContest
{
    public class ArenaMarkers : MonoBehaviour
    {
        [SerializeField] private Transform opponentSpawn;
        [SerializeField] private Transform playerSpawn;

        [Tooltip("Границы комнаты в локальных координатах этого объекта. Выход за них — вылет наружу")]
        [SerializeField] private Bounds roomBounds = new Bounds(new Vector3(0f, 2.5f, 0f), new Vector3(14f, 6f, 14f));

        public Transform OpponentSpawn => opponentSpawn != null ? opponentSpawn : transform;
        public Transform PlayerSpawn => playerSpawn;

        /// <summary>
        /// Only the centre goes through TransformPoint; the size is used as stored, so moving,
        /// scaling or rotating this object shifts the box but never resizes or turns it.
        /// </summary>
        public Bounds RoomBounds => new Bounds(transform.TransformPoint(roomBounds.center), roomBounds.size);

        public bool Contains(Vector3 worldPoint)
        {
            return RoomBounds.Contains(worldPoint);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(0.2f, 0.9f, 1f, 0.5f);
            var b = RoomBounds;
            Gizmos.DrawWireCube(b.center, b.size);

            if (opponentSpawn != null)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(opponentSpawn.position, 0.3f);
            }
        }
    }
}
