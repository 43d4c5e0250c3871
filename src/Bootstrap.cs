/*
 * Single service locator: the first instance registers itself, optionally survives scene loads,
 * fills unassigned service references from its children and exposes them through static properties
 * that return null while no instance exists.
 */
using UnityEngine;

namespace SlapContest
{
    /// <summary>
    /// -500 runs this Awake before RoundController's -400 and before default-order scripts, so
    /// Instance is already set when their Awake runs.
    /// </summary>
    [DefaultExecutionOrder(-500)]
    public class Bootstrap : MonoBehaviour
    {
        [SerializeField] private RoundConfig roundConfig;
        [SerializeField] private BodyConfig defaultBody;

        [Header("Службы")]
        [SerializeField] private RoundController round;
        [SerializeField] private ScoreLedger ledger;
        [SerializeField] private SettleDetector settle;
        [SerializeField] private ArenaLoader arena;
        [SerializeField] private TimeDirector time;
        [SerializeField] private bool persistAcrossScenes = true;

        public static Bootstrap Instance { get; private set; }

        public static RoundConfig Rules => Instance != null ? Instance.roundConfig : null;
        public static BodyConfig DefaultBody => Instance != null ? Instance.defaultBody : null;
        public static RoundController Round => Instance != null ? Instance.round : null;
        public static ScoreLedger Ledger => Instance != null ? Instance.ledger : null;
        public static SettleDetector Settle => Instance != null ? Instance.settle : null;
        public static ArenaLoader Arena => Instance != null ? Instance.arena : null;
        public static TimeDirector Time => Instance != null ? Instance.time : null;

        private void Awake()
        {
            // A later copy, such as one from a reloaded scene while the first persists, destroys
            // its own GameObject and keeps the original.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            if (persistAcrossScenes) DontDestroyOnLoad(gameObject);

            // Passing true also searches inactive children; an assigned reference is never
            // replaced.
            if (round == null) round = GetComponentInChildren<RoundController>(true);
            if (ledger == null) ledger = GetComponentInChildren<ScoreLedger>(true);
            if (settle == null) settle = GetComponentInChildren<SettleDetector>(true);
            if (arena == null) arena = GetComponentInChildren<ArenaLoader>(true);
            if (time == null) time = GetComponentInChildren<TimeDirector>(true);
        }

        private void OnDestroy()
        {
            // Only the registered instance clears Instance, so a destroyed duplicate leaves it
            // intact.
            if (Instance == this) Instance = null;
        }
    }
}
