/*
 * Runs one single-strike round as a state machine. Swing events move Ready to Windup to Swing and
 * back; a non-whiff impact enters Impact, then either Simulation or, for a stagger, a timed return
 * to Ready. Update moves Simulation to Settling once the minimum flight time passes and starts the
 * payout when SettleDetector reports rest or a timeout hits. StartRound rebuilds in order: stop
 * pending work, clear the score, remove the old opponent, reset the arena, spawn, then force
 * Ready.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SlapContest
{
    /// <summary>
    /// -400 puts this after Bootstrap's -500 but ahead of default-order scripts for Awake, OnEnable
    /// and Update.
    /// </summary>
    [DefaultExecutionOrder(-400)]
    public class RoundController : MonoBehaviour
    {
        [Header("Данные")]
        [SerializeField] private RoundConfig config;
        [SerializeField] private BodyConfig bodyConfig;

        [Header("Службы")]
        [SerializeField] private ArenaLoader arena;
        [SerializeField] private ScoreLedger ledger;
        [SerializeField] private SettleDetector settle;

        [Header("Поведение")]
        [SerializeField] private bool autoStartOnPlay = true;
        [SerializeField] private bool restartOnR = true;

        private float stateTime;
        /// <summary>
        /// Game-time seconds since impact, counted only in Simulation and Settling, so slow motion
        /// lengthens the flight phase.
        /// </summary>
        private float sinceImpact;
        // Реальное время с момента удара: внутриигровое может стоять, если время остановлено.
        private float realSinceImpact;
        /// <summary>
        /// Handle of the stagger-recovery or payout coroutine; StartRound stops it so neither can
        /// change state during a reset.
        /// </summary>
        private Coroutine pending;
        private Coroutine startRoutine;

        public RoundState State { get; private set; }
        public RagdollBody Opponent { get; private set; }
        public PayoutReport LastReport { get; private set; }
        public RoundConfig Rules => config;
        public BodyConfig CurrentBody => bodyConfig;
        public bool StaggerEndsRound => config != null && config.staggerEndsRound;
        public bool IsRestarting { get; private set; }

        /// <summary>
        /// Input is refused during a restart and in every state other than Ready, Windup and Swing.
        /// </summary>
        public bool InputAllowed => !IsRestarting && (State == RoundState.Ready || State == RoundState.Windup || State == RoundState.Swing);

        private void OnEnable()
        {
            GameEvents.SwingStarted += OnSwingStarted;
            GameEvents.SwingReleased += OnSwingReleased;
            GameEvents.SwingAborted += OnSwingAborted;
            GameEvents.ImpactResolved += OnImpactResolved;
        }

        private void OnDisable()
        {
            GameEvents.SwingStarted -= OnSwingStarted;
            GameEvents.SwingReleased -= OnSwingReleased;
            GameEvents.SwingAborted -= OnSwingAborted;
            GameEvents.ImpactResolved -= OnImpactResolved;
        }

        private void Start()
        {
            if (autoStartOnPlay) RequestRestart();
        }

        /// <summary>Полный сброс раунда: арена, новый оппонент, чистый счёт.</summary>
        public void RequestRestart()
        {
            // Calls made while a restart runs are dropped rather than queued.
            if (IsRestarting) return;
            if (startRoutine != null) StopCoroutine(startRoutine);
            startRoutine = StartCoroutine(StartRound());
        }

        public void SetBody(BodyConfig newBody)
        {
            // Takes effect at the next spawn; the current opponent keeps the config it was bound
            // to.
            bodyConfig = newBody;
        }

        private IEnumerator StartRound()
        {
            // Set first so InputAllowed turns false and further RequestRestart calls return at
            // once.
            IsRestarting = true;

            if (pending != null)
            {
                StopCoroutine(pending);
                pending = null;
            }

            if (settle != null) settle.StopWatching();
            if (ledger != null) ledger.Clear();

            if (Opponent != null)
            {
                // Destroy takes effect at the end of the frame; waiting one frame lets the old
                // body disappear before the arena reset and the new spawn.
                Destroy(Opponent.gameObject);
                Opponent = null;
                yield return null;
            }

            // Перезагрузка арены до спавна.
            if (arena != null)
            {
                // Unity runs the nested enumerator as a coroutine and resumes here after it
                // finishes; in SingleScene mode it only refreshes markers.
                yield return arena.ResetArena();
            }

            // Spawning after the reset puts the opponent at the fresh scene's markers.
            SpawnOpponent();

            if (settle != null) settle.Rebuild();

            stateTime = 0f;
            sinceImpact = 0f;
            realSinceImpact = 0f;
            LastReport = null;
            // ForceState raises StateChanged even if the state is already Ready.
            ForceState(RoundState.Ready);
            IsRestarting = false;
            startRoutine = null;

            // Raised last, once IsRestarting is already false.
            GameEvents.RaiseRoundStarted();
        }

        private void SpawnOpponent()
        {
            if (bodyConfig == null || bodyConfig.prefab == null)
            {
                Debug.LogWarning("[RoundController] BodyConfig или его префаб не заданы — оппонента не будет.");
                return;
            }

            // Without an arena or markers, the body spawns at the world origin with no rotation.
            Transform spawn = arena != null && arena.Markers != null ? arena.Markers.OpponentSpawn : null;
            Vector3 at = spawn != null ? spawn.position : Vector3.zero;
            Quaternion rot = spawn != null ? spawn.rotation : Quaternion.identity;

            var go = Object.Instantiate(bodyConfig.prefab, at, rot);
            go.name = "Opponent_" + bodyConfig.displayName;

            Opponent = go.GetComponent<RagdollBody>();
            // A prefab without RagdollBody gets one added, and Bind then hands it this config.
            if (Opponent == null) Opponent = go.AddComponent<RagdollBody>();
            Opponent.Bind(bodyConfig);

            // The tracker is added the same way; it may receive null markers when the arena has
            // none.
            var tracker = go.GetComponent<FlightTracker>();
            if (tracker == null) tracker = go.AddComponent<FlightTracker>();
            if (arena != null) tracker.SetMarkers(arena.Markers);
        }

        private void Update()
        {
            stateTime += Time.unscaledDeltaTime;
            if (State == RoundState.Simulation || State == RoundState.Settling)
            {
                // sinceImpact follows timeScale, while realSinceImpact keeps running when time is
                // stopped.
                sinceImpact += Time.deltaTime;
                realSinceImpact += Time.unscaledDeltaTime;
            }

            if (restartOnR && Keyboard.current != null && Keyboard.current.rKey.wasPressedThisFrame)
            {
                RequestRestart();
                // Returning skips the state switch this frame; StartRound has already run up to
                // its first yield.
                return;
            }

            switch (State)
            {
                case RoundState.Simulation:
                    // With the default 0.75, settle watching begins 0.75 game seconds after
                    // impact.
                    if (config != null && sinceImpact >= config.simulationMinDuration)
                    {
                        if (settle != null) settle.BeginWatching();
                        SetState(RoundState.Settling);
                    }
                    break;

                case RoundState.Settling:
                    bool atRest = settle != null && settle.IsAtRest;
                    // Двойной таймаут: внутриигровое время основное, реальное — страховка на случай,
                    // если внутриигровое время остановлено.
                    bool timedOut = config != null
                        && (sinceImpact >= config.hardTimeout || realSinceImpact >= config.hardTimeout + 5f);

                    // PayoutRoutine sets Payout before its first yield, so by the time
                    // StartCoroutine returns the state has left Settling and this branch runs
                    // once.
                    if (atRest || timedOut)
                    {
                        GameEvents.RaiseRoundSettled();
                        pending = StartCoroutine(PayoutRoutine());
                    }
                    break;
            }
        }

        private void OnSwingStarted()
        {
            if (State == RoundState.Ready) SetState(RoundState.Windup);
        }

        private void OnSwingReleased()
        {
            if (State == RoundState.Windup) SetState(RoundState.Swing);
        }

        private void OnSwingAborted()
        {
            if (State == RoundState.Windup || State == RoundState.Swing) SetState(RoundState.Ready);
        }

        private void OnImpactResolved(ImpactInfo info)
        {
            // Удар учитывается только в активной фазе; удары после запуска игнорируются.
            if (State != RoundState.Windup && State != RoundState.Swing && State != RoundState.Ready) return;
            // A whiff changes nothing here, so the player may swing again.
            if (info.Outcome == ImpactOutcome.Whiff) return;

            // Passing through Impact means listeners see two StateChanged calls in a row for a
            // launch.
            SetState(RoundState.Impact);
            sinceImpact = 0f;
            realSinceImpact = 0f;

            if (info.Outcome == ImpactOutcome.Launch || StaggerEndsRound)
            {
                SetState(RoundState.Simulation);
            }
            else
            {
                // Without a config the stagger recovery falls back to 1 s.
                pending = StartCoroutine(BackToReadyRoutine(config != null ? config.staggerRecovery : 1f));
            }
        }

        private IEnumerator BackToReadyRoutine(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            // The check leaves any state reached in the meantime untouched.
            if (State == RoundState.Impact) SetState(RoundState.Ready);
            pending = null;
        }

        private IEnumerator PayoutRoutine()
        {
            SetState(RoundState.Payout);
            if (settle != null) settle.StopWatching();

            // A missing opponent or tracker leaves the stats at their default value for the
            // ledger.
            FlightStats stats = default;
            if (Opponent != null)
            {
                var tracker = Opponent.GetComponent<FlightTracker>();
                if (tracker != null)
                {
                    stats = tracker.Stats;
                    tracker.StopTracking();
                }
            }

            LastReport = ledger != null ? ledger.Build(stats) : null;
            if (LastReport != null) GameEvents.RaisePayoutReady(LastReport);

            // Worked example: 8 bill lines at 0.18 s wait 0.5 + 1.44 = 1.94 s of real time.
            int lines = LastReport != null ? LastReport.Entries.Count : 0;
            float lineTime = config != null ? config.payoutLineInterval : 0.18f;
            yield return new WaitForSecondsRealtime(0.5f + lines * lineTime);

            // Nothing in this class leaves Payout except StartRound, so the round stays there
            // until a restart.
            GameEvents.RaisePayoutFinished();
            pending = null;
        }

        private void SetState(RoundState next)
        {
            // SetState ignores a move to the current state; ForceState always raises.
            if (State == next) return;
            ForceState(next);
        }

        private void ForceState(RoundState next)
        {
            var from = State;
            State = next;
            stateTime = 0f;
            GameEvents.RaiseStateChanged(from, next);
        }
    }
}
