/*
 * Measures one ragdoll's flight after a launch. When GameEvents reports that the body on this
 * object was launched, it resets the stats and records the pelvis position, or the transform's
 * position if there is no pelvis, as the start point. Each physics step it then raises the
 * horizontal distance and height maxima and adds air time when a short downward ray finds nothing.
 * It also raises the left-the-room event once per launch, when the arena markers stop containing
 * the point. Collisions forwarded by the body count as bounces if they are fast enough and outside
 * the cooldown, and each bounce raises an event. This continues until StopTracking is called.
 */
using System;
using UnityEngine;

namespace SlapContest
{
    [RequireComponent(typeof(RagdollBody))]
    public class FlightTracker : MonoBehaviour
    {
        [Header("Отскоки")]
        [Tooltip("Относительная скорость столкновения, начиная с которой это считается отскоком")]
        [SerializeField] float bounceThreshold = 3f;
        /// <summary>
        /// Minimum number of seconds between two counted bounces, so one impact that touches
        /// several bones in quick succession counts once.
        /// </summary>
        [SerializeField] float bounceCooldown  = 0.2f;

        [Header("Воздух")]
        [Tooltip("Высота над опорой, начиная с которой засчитываем время в воздухе")]
        [SerializeField] float airborneClearance = 0.4f;
        /// <summary>
        /// ~0 sets every bit, so by default the ground ray tests all layers.
        /// </summary>
        [SerializeField] LayerMask groundMask = ~0;

        [SerializeField] RagdollBody body;
        [SerializeField] ArenaMarkers markers;

        FlightStats stats;
        Vector3 launchPoint;
        bool tracking;
        float lastBounceTime;

        public FlightStats Stats => stats;
        public bool Tracking => tracking;

        void Awake()
        {
            if (body == null) body = GetComponent<RagdollBody>();
        }

        void OnEnable()
        {
            GameEvents.BodyLaunched += OnLaunched;
            if (body != null) body.Collided += OnCollided;
        }

        void OnDisable()
        {
            GameEvents.BodyLaunched -= OnLaunched;
            if (body != null) body.Collided -= OnCollided;
        }

        void OnLaunched(RagdollBody launched)
        {
            if (launched != body) return;
            stats = default;
            launchPoint = Anchor;
            // Placed far in the past so the cooldown can never block the first collision after a
            // launch.
            lastBounceTime = -999f;
            tracking = true;
        }

        Vector3 Anchor => body != null && body.Pelvis != null
            ? body.Pelvis.position
            : transform.position;

        void FixedUpdate()
        {
            if (!tracking) return;

            Vector3 p = Anchor;

            // Дистанция — только по горизонтали, от точки старта пощёчины.
            Vector3 ground = p - launchPoint;
            ground.y = 0f;
            // Both values keep their maxima, so the stats show the farthest reach rather than the
            // final resting place; a body that flies 5 m out and slides back to 3 m keeps a
            // Distance of 5.
            stats.Distance = Mathf.Max(stats.Distance, ground.magnitude);
            stats.MaxHeight = Mathf.Max(stats.MaxHeight, p.y - launchPoint.y);

            // Считаем время в воздухе только если под нами ничего нет.
            bool grounded = Physics.Raycast(p, Vector3.down, airborneClearance, groundMask,
                QueryTriggerInteraction.Ignore);
            // The ray runs from the pelvis, so a pelvis 0.3 m above the floor counts as grounded
            // with the default clearance, while one 0.5 m above the floor adds air time.
            if (!grounded) stats.AirTime += Time.fixedDeltaTime;

            // The LeftRoom flag makes this fire only once per launch, because OnLaunched clears it
            // by resetting stats.
            if (!stats.LeftRoom && markers != null && !markers.Contains(p))
            {
                stats.LeftRoom = true;
                GameEvents.RaiseLeftTheRoom(body);
            }
        }

        void OnCollided(Collision collision)
        {
            if (!tracking) return;
            // Time.time measures the cooldown, so both this check and the stored time follow
            // scaled game time.
            if (Time.time - lastBounceTime < bounceCooldown) return;
            if (collision.relativeVelocity.magnitude < bounceThreshold) return;

            lastBounceTime = Time.time;
            stats.Bounces++;

            Vector3 point = collision.contactCount > 0 ? collision.GetContact(0).point : Anchor;
            GameEvents.RaiseBodyBounced(new BounceInfo(
                body, point, collision.relativeVelocity.magnitude, stats.Bounces));
        }

        public void SetMarkers(ArenaMarkers arenaMarkers) { markers = arenaMarkers; }
        public void StopTracking() { tracking = false; }
    }
}
