/*
 * Runs a phase machine each frame. A left-button press moves the hand from Idle to Windup and the
 * release moves it to Swing; during the swing window an overlap sphere around the palm looks for a
 * HitTarget that has an owner. On contact, Outcome uses the SwingSampler's speed to choose Whiff,
 * Stagger or Launch. A launch pushes the body with an impulse, a stagger calls Stagger, and a
 * whiff moves to Recover, which waits whiffRecovery seconds before returning to Idle. Each contact
 * raises ImpactResolved, and the phase timer uses unscaled time, so a change in timeScale does not
 * stretch the windows.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace SlapContest
{
    /// <summary>
    /// Ладонь игрока: левая кнопка мыши — замах, отпускание — взмах, касание оппонента решает исход.
    /// Default order, after SwingSampler (−150), so the speed is this frame's.
    /// </summary>
    public class SlapHand : MonoBehaviour
    {
        [SerializeField] private SwingSampler sampler;

        [Tooltip("Точка касания. Если пусто — этот объект")]
        [SerializeField] private Transform palm;

        [Tooltip("Радиус касания вокруг ладони, м")]
        [SerializeField] private float reach = 0.15f;

        [Tooltip("Сколько секунд после отпускания взмах ищет цель")]
        [SerializeField] private float swingWindow = 0.5f;

        /// <summary>
        /// Seconds spent in the current phase, in unscaled time; SetPhase resets it to zero.
        /// </summary>
        private float phaseTime;

        public HandPhase Phase { get; private set; }

        private void Awake()
        {
            if (sampler == null) sampler = GetComponent<SwingSampler>();
            if (palm == null) palm = transform;
        }

        private void Update()
        {
            // Locked while the round takes no input, including a restart.
            RoundController round = Bootstrap.Round;
            // With no round present, input is never locked.
            if (round != null && !round.InputAllowed)
            {
                // SetPhase runs on every locked frame, which keeps phaseTime at zero and drops any
                // windup or swing without raising SwingAborted.
                SetPhase(HandPhase.Locked);
                return;
            }

            phaseTime += Time.unscaledDeltaTime;
            Mouse mouse = Mouse.current;

            switch (Phase)
            {
                case HandPhase.Locked:
                // Contact and Locked last a single frame: the next unlocked frame returns to Idle,
                // so a press made on that same frame is not seen.
                case HandPhase.Contact:
                    SetPhase(HandPhase.Idle);
                    break;

                case HandPhase.Idle:
                    if (mouse != null && mouse.leftButton.wasPressedThisFrame)
                    {
                        SetPhase(HandPhase.Windup);
                        GameEvents.RaiseSwingStarted();
                    }
                    break;

                case HandPhase.Windup:
                    if (mouse != null && mouse.leftButton.wasReleasedThisFrame)
                    {
                        SetPhase(HandPhase.Swing);
                        GameEvents.RaiseSwingReleased();
                    }
                    break;

                case HandPhase.Swing:
                    // Contact is tried on every frame of the swing. With swingWindow 0.5, a swing
                    // that touches nothing within half a second of unscaled time aborts back to
                    // Idle.
                    if (!TryContact() && phaseTime >= swingWindow) Abort();
                    break;

                case HandPhase.Recover:
                    // With no rules the recovery wait is zero, so Recover ends on its next frame.
                    if (phaseTime >= (Bootstrap.Rules != null ? Bootstrap.Rules.whiffRecovery : 0f)) Abort();
                    break;
            }
        }

        private bool TryContact()
        {
            HitTarget target = null;
            // Every collider in reach is checked, and a head replaces any non-head bone. Between
            // two heads, or between two non-head bones, the first one OverlapSphere returns is
            // kept.
            foreach (Collider hit in Physics.OverlapSphere(palm.position, reach))
            {
                HitTarget candidate = hit.GetComponentInParent<HitTarget>();
                if (candidate == null || candidate.Owner == null) continue;
                // Голова важнее остальных костей.
                if (target == null || (candidate.isHead && !target.isHead)) target = candidate;
            }
            if (target == null) return false;

            // The phase becomes Contact before the outcome is known; a whiff changes it to Recover
            // below.
            SetPhase(HandPhase.Contact);
            RagdollBody body = target.Owner;
            BodyConfig config = body.Config;

            float speed = sampler.SmoothedSpeed;
            Vector3 point = palm.position;
            Vector3 normal = (target.Body.worldCenterOfMass - point).normalized;
            // Example: with normalBlend 0.5, the swing direction and the normal are averaged, then
            // upwardBias adds lift before normalizing. A swing along +Z at a target straight ahead
            // with upwardBias 0.2 gives (0, 0.2, 1) normalized, about 11 degrees upward.
            Vector3 direction = (Vector3.Lerp(sampler.Direction, normal, config.normalBlend)
                                 + Vector3.up * config.upwardBias).normalized;
            ImpactOutcome outcome = Outcome(config, speed);
            Vector3 impulse = Vector3.zero;

            if (outcome == ImpactOutcome.Launch)
            {
                // The impulse grows linearly with speed: 6 m/s with impulsePerSpeed 10 and a bone
                // multiplier of 2 gives 120 along the direction.
                impulse = direction * speed * config.impulsePerSpeed * target.impulseMultiplier;
                body.Launch(impulse, point);
            }
            else if (outcome == ImpactOutcome.Stagger)
            {
                body.Stagger(direction, speed);
            }
            else
            {
                SetPhase(HandPhase.Recover);
            }

            // The event is raised for all three outcomes; impulse stays zero except on a launch.
            GameEvents.RaiseImpactResolved(new ImpactInfo(outcome, body, point, normal, direction, speed, impulse));
            return true;
        }

        /// <summary>
        /// Ниже minSpeed — промах, ниже stabilitySpeed — качание, иначе полёт. Тем же правилом
        /// тело-снаряд бьёт прохожего.
        /// </summary>
        public static ImpactOutcome Outcome(BodyConfig config, float speed)
        {
            // Example: with minSpeed 2 and stabilitySpeed 5, a speed of 1.5 is a whiff, 3 is a
            // stagger and exactly 5 is a launch, since both tests are strict less-than.
            if (speed < config.minSpeed) return ImpactOutcome.Whiff;
            return speed < config.stabilitySpeed ? ImpactOutcome.Stagger : ImpactOutcome.Launch;
        }

        private void Abort()
        {
            // Abort ends both a swing that found nothing in time and a finished Recover, so
            // SwingAborted is also raised after a whiff.
            SetPhase(HandPhase.Idle);
            GameEvents.RaiseSwingAborted();
        }

        private void SetPhase(HandPhase next)
        {
            Phase = next;
            phaseTime = 0f;
        }
    }
}
