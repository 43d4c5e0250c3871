/*
 * Payload structs and a static event bus through which round, swing, impact, bounce, prop and
 * payout notices pass between components. Each Raise method invokes its event synchronously and
 * does nothing when no one has subscribed. Handlers are static, so they outlive scenes;
 * subscribers detach themselves, and ResetStatics empties every event when play mode starts.
 */
using System;
using UnityEngine;

namespace SlapContest
{
    /// <summary>
    /// Immutable snapshot of one resolved palm hit; RoundController ignores Whiff outcomes and
    /// reads Outcome to choose between launch and stagger handling.
    /// </summary>
    public readonly struct ImpactInfo
    {
        public readonly ImpactOutcome Outcome;
        public readonly RagdollBody Target;
        public readonly Vector3 Point;
        public readonly Vector3 Normal;
        public readonly Vector3 Direction;
        public readonly float Speed;
        public readonly Vector3 Impulse;

        public ImpactInfo(ImpactOutcome outcome, RagdollBody target, Vector3 point,
                          Vector3 normal, Vector3 direction, float speed, Vector3 impulse)
        {
            Outcome = outcome;
            Target = target;
            Point = point;
            Normal = normal;
            Direction = direction;
            Speed = speed;
            Impulse = impulse;
        }
    }

    /// <summary>
    /// Snapshot of one body bounce with a strength value and an index, passed by value to
    /// BodyBounced handlers.
    /// </summary>
    public readonly struct BounceInfo
    {
        public readonly RagdollBody Body;
        public readonly Vector3 Point;
        public readonly float Strength;
        public readonly int Index;

        public BounceInfo(RagdollBody body, Vector3 point, float strength, int index)
        {
            Body = body;
            Point = point;
            Strength = strength;
            Index = index;
        }
    }

    /// <summary>
    /// These readonly payloads are copied to each handler, so no handler can alter what the next
    /// one receives.
    /// </summary>
    public readonly struct PropDestroyedInfo
    {
        public readonly PropDefinition Definition;
        public readonly Vector3 Position;

        public PropDestroyedInfo(PropDefinition definition, Vector3 position)
        {
            Definition = definition;
            Position = position;
        }
    }

    public readonly struct HumanHitInfo
    {
        public readonly RagdollBody Body;
        public readonly Vector3 Position;
        public readonly float Strength;

        public HumanHitInfo(RagdollBody body, Vector3 position, float strength)
        {
            Body = body;
            Position = position;
            Strength = strength;
        }
    }

    /// <summary>
    /// Глобальная шина событий. Подписка в OnEnable, отписка в OnDisable.
    /// Все колбэки вызываются синхронно в той фазе, где случилось событие.
    /// </summary>
    public static class GameEvents
    {
        /// <summary>
        /// RoundController raises it from ForceState, including when from and to are equal, as on a
        /// restart that lands on Ready again.
        /// </summary>
        public static event Action<RoundState, RoundState> StateChanged;

        public static event Action RoundStarted;
        public static event Action SwingStarted;
        public static event Action SwingReleased;
        public static event Action SwingAborted;

        /// <summary>
        /// RoundController listens here and acts only while in Ready, Windup or Swing.
        /// </summary>
        public static event Action<ImpactInfo> ImpactResolved;

        public static event Action<RagdollBody> BodyLaunched;

        public static event Action<BounceInfo> BodyBounced;

        public static event Action<PropDestroyedInfo> PropDestroyed;

        public static event Action<HumanHitInfo> HumanHit;

        /// <summary>Тушка вышла за границы комнаты.</summary>
        public static event Action<RagdollBody> LeftTheRoom;

        public static event Action RoundSettled;
        /// <summary>
        /// Raised only with a non-null report, before the payout wait begins; PayoutFinished
        /// follows after that wait.
        /// </summary>
        public static event Action<PayoutReport> PayoutReady;
        public static event Action PayoutFinished;

        public static void RaiseStateChanged(RoundState from, RoundState to)
        {
            // With no subscribers the event is null and ?. skips the call.
            StateChanged?.Invoke(from, to);
        }

        public static void RaiseRoundStarted() => RoundStarted?.Invoke();
        public static void RaiseSwingStarted() => SwingStarted?.Invoke();
        public static void RaiseSwingReleased() => SwingReleased?.Invoke();
        public static void RaiseSwingAborted() => SwingAborted?.Invoke();
        public static void RaiseImpactResolved(ImpactInfo info) => ImpactResolved?.Invoke(info);
        public static void RaiseBodyLaunched(RagdollBody body) => BodyLaunched?.Invoke(body);
        public static void RaiseBodyBounced(BounceInfo info) => BodyBounced?.Invoke(info);
        public static void RaisePropDestroyed(PropDestroyedInfo info) => PropDestroyed?.Invoke(info);
        public static void RaiseHumanHit(HumanHitInfo info) => HumanHit?.Invoke(info);
        public static void RaiseLeftTheRoom(RagdollBody body) => LeftTheRoom?.Invoke(body);
        public static void RaiseRoundSettled() => RoundSettled?.Invoke();
        public static void RaisePayoutReady(PayoutReport report) => PayoutReady?.Invoke(report);
        public static void RaisePayoutFinished() => PayoutFinished?.Invoke();

        /// <summary>
        /// SubsystemRegistration runs at play start before the first scene loads; clearing here
        /// drops handlers left from a previous session when domain reload is turned off, which
        /// would otherwise fire on destroyed objects.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            StateChanged = null;
            RoundStarted = null;
            SwingStarted = null;
            SwingReleased = null;
            SwingAborted = null;
            ImpactResolved = null;
            BodyLaunched = null;
            BodyBounced = null;
            PropDestroyed = null;
            HumanHit = null;
            LeftTheRoom = null;
            RoundSettled = null;
            PayoutReady = null;
            PayoutFinished = null;
        }
    }
}
