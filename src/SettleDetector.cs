using System.Collections.Generic;
using UnityEngine;

namespace SlapContest
{
    /// <summary>
    /// Решает, успокоилась ли сцена: суммарная кинетическая энергия отслеживаемых тел должна
    /// держаться ниже порога restHoldTime секунд подряд.
    /// </summary>
    public class SettleDetector : MonoBehaviour
    {
        [SerializeField] private RoundConfig config;

        private readonly List<Rigidbody> tracked = new List<Rigidbody>(128);
        private bool watching;
        private float calmTime;

        public static SettleDetector Instance { get; private set; }

        public bool IsAtRest => watching && config != null && calmTime >= config.restHoldTime;

        private void Awake()
        {
            if (Instance == null) Instance = this;
            if (config == null) config = Bootstrap.Rules;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>Забывает старое и берёт все тела загруженных сцен: нового оппонента и предметы.</summary>
        public void Rebuild()
        {
            tracked.Clear();
            tracked.AddRange(FindObjectsByType<Rigidbody>(FindObjectsSortMode.None));
        }

        /// <summary>Добавляет ещё одно тело, например осколок.</summary>
        public void Track(Rigidbody body)
        {
            if (body != null && !tracked.Contains(body)) tracked.Add(body);
        }

        public void BeginWatching()
        {
            watching = true;
            calmTime = 0f;
        }

        public void StopWatching()
        {
            watching = false;
        }

        private void FixedUpdate()
        {
            if (!watching || config == null) return;

            // Destroyed, hidden and kinematic bodies carry no energy.
            float energy = 0f;
            foreach (Rigidbody rb in tracked)
            {
                if (rb == null || rb.isKinematic || !rb.gameObject.activeInHierarchy) continue;
                energy += 0.5f * rb.mass * rb.linearVelocity.sqrMagnitude;
            }

            calmTime = energy < config.restEnergyThreshold ? calmTime + Time.fixedDeltaTime : 0f;
        }
    }
}
