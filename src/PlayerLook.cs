using UnityEngine;
using UnityEngine.InputSystem;

namespace SlapContest
{
    /// <summary>
    /// Обзор мышью на камере. Натяжение замаха от SwingSampler сопротивляется обзору.
    /// Runs before SwingSampler (−150), so it reads this frame's delta.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class PlayerLook : MonoBehaviour
    {
        [SerializeField] private float degreesPerPixel = 0.1f;

        [Tooltip("Доля обзора, которую съедает полное натяжение замаха")]
        [SerializeField, Range(0f, 1f)] private float resistance = 0.6f;

        [SerializeField] private float pitchLimit = 80f;

        private Quaternion baseRotation;
        private float yaw;
        private float pitch;

        /// <summary>Дельта мыши за этот кадр в пикселях, уже с учётом сопротивления.</summary>
        public Vector2 FrameDelta { get; private set; }
        public float DegreesPerPixel => degreesPerPixel;
        /// <summary>0..1, пишет SwingSampler каждый кадр.</summary>
        public float WindupTension { get; set; }

        private void Awake()
        {
            baseRotation = transform.localRotation;
        }

        private void Update()
        {
            Vector2 raw = Mouse.current != null ? Mouse.current.delta.ReadValue() : Vector2.zero;
            FrameDelta = raw * (1f - resistance * WindupTension);

            yaw += FrameDelta.x * degreesPerPixel;
            pitch = Mathf.Clamp(pitch - FrameDelta.y * degreesPerPixel, -pitchLimit, pitchLimit);
            transform.localRotation = baseRotation * Quaternion.Euler(pitch, yaw, 0f);
        }
    }
}
