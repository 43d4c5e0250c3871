/*
 * Switches a character between an animator-driven pose and free physics, and drives its flight. On
 * first use it collects every child rigidbody, picks a pelvis, records the starting masses as
 * weights and attaches a HitTarget to each bone, so bone collisions come back through
 * ReportCollision. It then applies the BodyConfig: mass redistribution, damping, and one shared
 * runtime physics material. Launch switches to physics, gives all bones a common velocity plus a
 * spin around the combined centre of mass, and raises the launch event that FlightTracker listens
 * for. While the body is physical, it adds the gravity difference and may boost bounces before
 * Collided subscribers are notified; while it is animated, hits from a flying body launch or
 * stagger it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace SlapContest
{
    /// <summary>
    /// Общий контроллер рэгдолла.
    ///
    /// У тела два режима:
    ///  - Animated — скелетом управляет Animator, rigidbody кинематические.
    ///  - Physical — Animator отключён, тело живёт по физике: инерция и отскоки.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class RagdollBody : MonoBehaviour
    {
        public enum Mode { Animated, Physical }

        [SerializeField] BodyConfig config;
        [SerializeField] Animator animator;

        [Tooltip("Таз. Если пусто — найдётся автоматически по имени или по массе")]
        [SerializeField] Rigidbody pelvis;

        public event Action<Collision> Collided;

        public BodyConfig Config => config;
        public Animator Animator => animator;
        public Rigidbody Pelvis => pelvis;
        public Rigidbody Head => headBody;
        public Mode CurrentMode { get; private set; } = Mode.Animated;

        public IReadOnlyList<Rigidbody> Bodies => bodies;

        /// <summary>
        /// Every child rigidbody, including ones on inactive objects; the indices line up with
        /// baseMasses.
        /// </summary>
        Rigidbody[] bodies = Array.Empty<Rigidbody>();
        Rigidbody headBody;
        float[] baseMasses = Array.Empty<float>();
        PhysicsMaterial runtimeMaterial;
        /// <summary>
        /// Counts bounce boosts since the last Launch; the times start far in the past so the first
        /// event is never blocked by the 0.08 s windows.
        /// </summary>
        int boostedBounces;
        float lastBoostTime = -999f;
        float lastHumanHitTime = -999f;
        bool initialised;

        // --- Init ---------------------------------------------------

        void Awake()
        {
            EnsureInitialised();
        }

        /// <summary>
        /// Called from Awake and from each public entry point, so Bind, SetMode, Launch or Stagger
        /// still find the bones if they run before Awake.
        /// </summary>
        void EnsureInitialised()
        {
            if (initialised) return;
            // The flag is set before the work, so the SetMode call at the end re-enters this
            // method and returns at once instead of recursing.
            initialised = true;

            if (animator == null) animator = GetComponentInChildren<Animator>(true);
            bodies = GetComponentsInChildren<Rigidbody>(true);

            if (pelvis == null) pelvis = FindPelvis();

            baseMasses = new float[bodies.Length];
            // The 0.01 floor keeps every weight positive, so ApplyConfig never divides a zero
            // share.
            for (int i = 0; i < bodies.Length; i++)
                baseMasses[i] = Mathf.Max(bodies[i].mass, 0.01f);

            foreach (Rigidbody rb in bodies)
            {
                HitTarget ht = rb.GetComponent<HitTarget>();
                if (ht == null) ht = rb.gameObject.AddComponent<HitTarget>();
                ht.Bind(this);
                // Only the first bone flagged as head becomes headBody.
                if (ht.isHead && headBody == null) headBody = rb;
            }

            // The body always starts out animated: the animator is enabled and the bones are
            // kinematic.
            ApplyConfig();
            SetMode(Mode.Animated);
        }

        /// <summary>
        /// The first rigidbody whose name contains hip, pelvis or root wins at once; otherwise the
        /// heaviest one is used, or null when there are no bodies.
        /// </summary>
        Rigidbody FindPelvis()
        {
            Rigidbody best = null;
            foreach (Rigidbody rb in bodies)
            {
                string n = rb.name.ToLowerInvariant();
                if (n.Contains("hip") || n.Contains("pelvis") || n.Contains("root"))
                    return rb;
                if (best == null || rb.mass > best.mass) best = rb;
            }
            return best;
        }

        public void Bind(BodyConfig newConfig)
        {
            EnsureInitialised();

            // A null config keeps the current one.
            if (newConfig == null) return;
            config = newConfig;
            ApplyConfig();
        }

        public void ApplyConfig()
        {
            if (config == null || bodies.Length == 0) return;

            float total = Mathf.Max(config.totalMass, 1f);

            // With totalMass 70 and headMassShare 0.1, the head gets 7 kg and the remaining 63 kg
            // goes to the other bones in proportion to their recorded masses, so bones with
            // weights 3 and 1 get 47.25 and 15.75.
            float minBodyMass = total * Mathf.Clamp(config.minBodyMassShare, 0.002f, 0.08f);
            float headMass = headBody != null ? total * Mathf.Clamp01(config.headMassShare) : 0f;
            float baseLimbMass = 0f;
            for (int i = 0; i < bodies.Length; i++)
                if (bodies[i] != headBody) baseLimbMass += baseMasses[i];

            float remaining = Mathf.Max(total - headMass, 0.1f);
            for (int i = 0; i < bodies.Length; i++)
            {
                Rigidbody rb = bodies[i];
                if (rb == null) continue;

                // Without a head bone, headMass is 0 and every bone shares the whole total.
                float distributedMass = rb == headBody
                    ? headMass
                    : baseLimbMass > 0.0001f
                        ? remaining * baseMasses[i] / baseLimbMass
                        : remaining / bodies.Length;
                // Head and pelvis get the core damping and ContinuousDynamic detection; the other
                // limbs get the limb damping and cheaper speculative detection.
                bool isCoreBone = rb == headBody || rb == pelvis;

                // The floor (1.4 kg for 70 × 0.02) can raise light bones, so the final sum may
                // exceed config.totalMass.
                rb.mass = Mathf.Max(minBodyMass, distributedMass);
                rb.linearDamping = config.linearDamping;
                rb.angularDamping = isCoreBone
                    ? config.angularDamping
                    : config.limbAngularDamping;
                rb.maxAngularVelocity = config.maxAngularVelocity;
                rb.interpolation = RigidbodyInterpolation.Interpolate;
                rb.collisionDetectionMode = isCoreBone
                    ? CollisionDetectionMode.ContinuousDynamic
                    : CollisionDetectionMode.ContinuousSpeculative;
            }

            // Created once and reused by later calls; it is hidden, not saved, and destroyed in
            // OnDestroy.
            if (runtimeMaterial == null)
            {
                runtimeMaterial = new PhysicsMaterial("RagdollRuntime")
                {
                    hideFlags = HideFlags.HideAndDontSave
                };
            }

            runtimeMaterial.bounciness = config.bounciness;
            runtimeMaterial.dynamicFriction = config.friction;
            runtimeMaterial.staticFriction = config.friction;
            // Maximum combine means a less bouncy surface cannot damp the body's bounce, while
            // friction is the product of both materials.
            runtimeMaterial.bounceCombine = PhysicsMaterialCombine.Maximum;
            runtimeMaterial.frictionCombine = PhysicsMaterialCombine.Multiply;

            // Covers every child collider, including ones on inactive objects and ones without a
            // rigidbody.
            foreach (Collider c in GetComponentsInChildren<Collider>(true))
                c.sharedMaterial = runtimeMaterial;
        }

        // --- Mode ---------------------------------------------------

        public void SetMode(Mode mode)
        {
            EnsureInitialised();
            CurrentMode = mode;

            bool animated = mode == Mode.Animated;

            if (animator != null) animator.enabled = animated;

            foreach (Rigidbody rb in bodies)
            {
                if (rb == null) continue;

                rb.isKinematic = animated;
                rb.useGravity = !animated;

                // Entering Physical, even when already physical, zeroes every bone's velocity, so
                // Launch sets the motion rather than adding to an existing flight.
                if (!animated)
                {
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
        }

        // --- Запуск (пощёчина) -------------------------------------

        /// <summary>
        /// Бросает тело. impulse — итоговый вектор удара в мировых координатах,
        /// point — где пощёчина вошла в тело. Распределяем пропорционально
        /// массе и немного добавляем вращение, чтобы тело не вылетало строго
        /// в одну сторону, как бутафория.
        /// </summary>
        public void Launch(Vector3 impulse, Vector3 point)
        {
            EnsureInitialised();
            // Stops any stagger tween on the transform so it does not fight the physics.
            transform.DOKill();
            SetMode(Mode.Physical);

            float total = TotalMass(out Vector3 center);
            if (total <= 0.0001f) return;

            // The same velocity change on every bone gives a total momentum equal to impulse; 140
            // N·s on 70 kg adds 2 m/s to each bone.
            Vector3 common = impulse / total;

            float spin = config != null ? config.spinMultiplier : 1f;
            // A scalar sum of mass times squared distance from the combined centre, floored at
            // 0.05 below so a compact body does not get an extreme spin.
            float inertia = 0f;
            foreach (Rigidbody rb in bodies)
            {
                if (rb == null) continue;
                Vector3 offset = rb.worldCenterOfMass - center;
                inertia += rb.mass * offset.sqrMagnitude;
            }

            // The value named torque is applied as an angular velocity: lever arm cross impulse,
            // scaled by spinMultiplier and divided by inertia, then capped by maxLaunchSpin.
            Vector3 torque = Vector3.Cross(point - center, impulse) * spin
                             / Mathf.Max(inertia, 0.05f);

            if (config != null)
                torque = Vector3.ClampMagnitude(torque, Mathf.Max(config.maxLaunchSpin, 0f));

            // Adding torque × offset to each bone's velocity makes all bones turn together around
            // the centre, like one rigid body.
            foreach (Rigidbody rb in bodies)
            {
                if (rb == null || rb.isKinematic) continue;

                Vector3 offset = rb.worldCenterOfMass - center;

                rb.linearVelocity += common + Vector3.Cross(torque, offset);
                rb.angularVelocity += torque;
            }

            // Each launch gets the full maxBoostedBounces again.
            boostedBounces = 0;
            lastBoostTime = -999f;

            // Raised after the velocities are set; FlightTracker takes its start point here.
            GameEvents.RaiseBodyLaunched(this);
        }

        /// <summary>
        /// Лёгкое пошатывание от пощёчины, пока тело остаётся в анимации:
        /// триггер аниматора, а если его нет — короткий поворот-толчок.
        /// </summary>
        public void Stagger(Vector3 direction, float speed)
        {
            EnsureInitialised();
            if (config == null) return;

            // The trigger is used only when the animator is enabled, the name is not empty, and
            // the controller has that parameter; otherwise the transform gets a punch rotation.
            if (animator != null && animator.enabled && !string.IsNullOrEmpty(config.staggerTrigger)
                && HasParameter(config.staggerTrigger))
            {
                animator.SetTrigger(config.staggerTrigger);
                return;
            }

            Vector3 local = transform.InverseTransformDirection(direction.normalized);
            // Forward movement becomes a tilt about local X and sideways movement a negated tilt
            // about Z, in staggerAngle degrees; a push along local +z gives (staggerAngle, 0, 0).
            Vector3 kick = new Vector3(local.z, 0f, -local.x) * config.staggerAngle;
            // Completing the running tweens first means a new punch starts from the rest rotation
            // instead of from the middle of the last one.
            transform.DOKill(true);
            // SetUpdate(true) runs the tween independent of Time.timeScale.
            transform.DOPunchRotation(kick, config.staggerDuration, 3, 0.7f).SetUpdate(true);
        }

        bool HasParameter(string parameterName)
        {
            // animator.parameters needs a controller, so without one the check answers false.
            if (animator == null || animator.runtimeAnimatorController == null) return false;

            foreach (AnimatorControllerParameter p in animator.parameters)
                if (p.name == parameterName) return true;

            return false;
        }

        // --- Поддерживающая гравитация ------------------------------

        void FixedUpdate()
        {
            if (CurrentMode != Mode.Physical || config == null) return;

            ApplyExtraGravity();
        }

        void ApplyExtraGravity()
        {
            // Unity уже применяет обычную гравитацию ко всем телам, поэтому
            // добавляем только разницу до gravityScale, а не второе полное g.
            if (Mathf.Approximately(config.gravityScale, 1f)) return;

            // With gravityScale 1.5 each bone gets an extra 0.5 g, for 1.5 g in total; a scale of
            // 0 cancels gravity. Acceleration mode ignores mass.
            Vector3 extra = Physics.gravity * (config.gravityScale - 1f);

            foreach (Rigidbody rb in bodies)
            {
                if (rb == null || rb.isKinematic) continue;
                rb.AddForce(extra, ForceMode.Acceleration);
            }
        }

        // --- Feedback from the limbs -------------------------------

        /// <summary>
        /// Вызывается из HitTarget при столкновении кости.
        /// </summary>
        internal void ReportCollision(Collision collision)
        {
            // While the body is animated, every bone contact is treated as a possible hit from a
            // flying body.
            if (CurrentMode != Mode.Physical)
            {
                TakeHumanHit(collision);
                return;
            }

            // Столкновения собственных костей между собой пропускаем.
            if (collision.rigidbody != null && collision.rigidbody.transform.IsChildOf(transform))
                return;

            // The boost runs before subscribers are notified.
            TryBoostBounce(collision);
            Collided?.Invoke(collision);
        }

        /// <summary>
        /// Прохожий (secondaryProjectile), в которого влетела кость тела в полёте, получает удар
        /// по тому же правилу, что и пощёчина, и становится снарядом сам.
        /// </summary>
        void TakeHumanHit(Collision collision)
        {
            // Only bodies whose config enables secondaryProjectile react, and only to objects that
            // have a rigidbody.
            if (config == null || !config.secondaryProjectile || collision.rigidbody == null) return;
            RagdollBody hitter = collision.rigidbody.GetComponentInParent<RagdollBody>();
            // The hitter must be a different ragdoll that is currently physical.
            if (hitter == null || hitter == this || hitter.CurrentMode != Mode.Physical) return;

            float speed = collision.relativeVelocity.magnitude;
            // SlapHand.Outcome sorts the speed into Whiff, Launch or another outcome, and any
            // other outcome leads to a stagger.
            ImpactOutcome outcome = SlapHand.Outcome(config, speed);
            // One impact touching several bones counts once within 0.08 s, as a bounce does.
            if (outcome == ImpactOutcome.Whiff || Time.time - lastHumanHitTime < 0.08f) return;
            lastHumanHitTime = Time.time;

            // relativeVelocity is this body's velocity minus the hitter's, so the hitter moves
            // along its negative.
            Vector3 direction = (-collision.relativeVelocity.normalized + Vector3.up * config.upwardBias).normalized;
            Vector3 point = collision.contactCount > 0 ? collision.GetContact(0).point : transform.position;
            // The impulse grows linearly with speed: 6 m/s with an impulsePerSpeed of 20 gives
            // 120.
            if (outcome == ImpactOutcome.Launch) Launch(direction * speed * config.impulsePerSpeed, point);
            else Stagger(direction, speed);

            // Raised for both a launch and a stagger.
            GameEvents.RaiseHumanHit(new HumanHitInfo(this, point, speed));
        }

        /// <summary>
        /// Тело уже в полёте, поэтому не добавляем вторую независимую силу:
        /// удар разворачивает текущую скорость от поверхности и задаёт новую,
        /// с убывающей добавкой на каждом следующем отскоке.
        /// </summary>
        void TryBoostBounce(Collision collision)
        {
            // A boost needs all of the following: the feature is enabled, the boost count is below
            // the limit, 0.08 s have passed since the last boost, the impact is fast enough, a
            // contact exists, and the contact normal is non-zero.
            if (config == null || !config.bounceBoostEnabled) return;
            if (boostedBounces >= config.maxBoostedBounces) return;
            if (Time.time - lastBoostTime < 0.08f) return;

            float impactSpeed = collision.relativeVelocity.magnitude;
            if (impactSpeed < config.bounceThresholdSpeed) return;
            if (collision.contactCount == 0) return;

            ContactPoint contact = collision.GetContact(0);
            Vector3 normal = contact.normal;
            if (normal.sqrMagnitude < 0.000001f) return;
            normal.Normalize();

            float total = TotalMass(out _);
            if (total <= 0.0001f) return;

            // The body's velocity is the mass-weighted average over the non-kinematic bones.
            Vector3 momentum = Vector3.zero;
            foreach (Rigidbody rb in bodies)
            {
                if (rb == null || rb.isKinematic) continue;
                momentum += rb.linearVelocity * rb.mass;
            }

            Vector3 bodyVelocity = momentum / total;
            Vector3 direction = bodyVelocity;
            if (direction.sqrMagnitude < 0.000001f) direction = normal;
            // A body moving into the surface is mirrored off it; one already moving away keeps its
            // heading.
            if (Vector3.Dot(direction, normal) < 0f)
                direction = Vector3.Reflect(direction, normal);

            // bounceLift pushes the direction along the normal, and half as much straight up.
            direction = (direction.normalized + normal * config.bounceLift
                         + Vector3.up * (config.bounceLift * 0.5f)).normalized;

            // With impact 8, gain 0.9, minimum speed 5 and decay 0.7, the second boost gives
            // max(7.2, 5) × 0.7 = 5.04 m/s.
            float decay = Mathf.Pow(config.bounceDecay, boostedBounces);
            float boostedSpeed = Mathf.Max(impactSpeed * config.bounceGain,
                                          config.bounceMinSpeed) * decay;

            Vector3 boostedVelocity = direction * boostedSpeed;
            Vector3 boostDelta = boostedVelocity - bodyVelocity;

            // Adding the same delta to every bone moves the average velocity to the boosted one
            // and keeps the limbs' motion relative to each other.
            foreach (Rigidbody rb in bodies)
            {
                if (rb == null || rb.isKinematic) continue;
                rb.linearVelocity += boostDelta;
            }

            // The spin goes in a random direction, decays like the speed, and the pelvis gets half
            // of it.
            Vector3 spin = UnityEngine.Random.onUnitSphere * config.bounceSpin * decay;
            if (headBody != null) headBody.angularVelocity += spin;
            if (pelvis != null && pelvis != headBody) pelvis.angularVelocity += spin * 0.5f;

            boostedBounces++;
            lastBoostTime = Time.time;
        }

        /// <summary>
        /// Returns the non-kinematic bone whose centre of mass is nearest to point, or the head
        /// (else the pelvis) when every bone is kinematic.
        /// </summary>
        Rigidbody ClosestBody(Vector3 point)
        {
            Rigidbody best = headBody != null ? headBody : pelvis;
            float bestDistance = float.MaxValue;

            foreach (Rigidbody rb in bodies)
            {
                if (rb == null || rb.isKinematic) continue;
                float d = (rb.worldCenterOfMass - point).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = rb;
                }
            }
            return best;
        }

        float TotalMass(out Vector3 centerOfMass)
        {
            float total = 0f;
            Vector3 c = Vector3.zero;

            foreach (Rigidbody rb in bodies)
            {
                if (rb == null) continue;
                total += rb.mass;
                c += rb.worldCenterOfMass * rb.mass;
            }

            // Kinematic bones count as well; a massless body falls back to the transform's
            // position.
            centerOfMass = total > 0.0001f ? c / total : transform.position;
            return total;
        }

        /// <summary>
        /// Kills the transform's tweens and frees the runtime material made in ApplyConfig.
        /// </summary>
        void OnDestroy()
        {
            transform.DOKill();
            if (runtimeMaterial != null) Destroy(runtimeMaterial);
        }
    }
}
