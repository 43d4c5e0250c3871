/*
 * Asset with round timing, settle detection, scoring bonus and payout pacing values, read through
 * Bootstrap.Rules and RoundController.
 */
using UnityEngine;

namespace SlapContest
{
    [CreateAssetMenu(menuName = "SlapContest/Round Config", fileName = "RoundConfig")]
    public class RoundConfig : ScriptableObject
    {
        [Header("Симуляция")]
        [Tooltip("Минимальная длительность фазы полёта до того, как начнём проверять покой")]
        public float simulationMinDuration = 0.75f;

        /// <summary>
        /// RoundController counts this in game time after impact and adds a real-time backstop of
        /// this value plus 5 s: with the default, 12 game seconds or 17 real seconds.
        /// </summary>
        [Tooltip("Жёсткий таймаут с момента удара. Дрожащий обломок не имеет права заблокировать раунд")]
        public float hardTimeout = 12f;

        [Tooltip("Суммарная кинетическая энергия отслеживаемых тел, ниже которой считаем сцену успокоившейся")]
        public float restEnergyThreshold = 0.5f;

        [Tooltip("Сколько секунд подряд энергия должна быть ниже порога")]
        public float restHoldTime = 0.6f;

        [Header("Исходы, не считающиеся ударом")]
        [Tooltip("Задержка перед возвратом в Ready после промаха")]
        public float whiffRecovery = 0.3f;

        /// <summary>
        /// RoundController waits this in real time; without a config it uses 1 s.
        /// </summary>
        [Tooltip("Задержка перед возвратом в Ready после качания")]
        public float staggerRecovery = 1.2f;

        [Tooltip("Если включено — качание тоже сжигает единственный удар за раунд")]
        public bool staggerEndsRound;

        [Header("Разрушение")]
        [Tooltip("Задержка перед разрушением в физических кадрах — предмет успевает толкнуть соседа")]
        public int destroyDelayFrames = 2;

        [Header("Бонусы за полёт")]
        public float pointsPerMeter = 25f;
        public float pointsPerAirSecond = 120f;
        public int pointsPerBounce = 300;
        public int leftRoomBonus = 5000;

        /// <summary>
        /// RoundController waits 0.5 s plus this per bill line: 10 lines at 0.18 give 2.3 s.
        /// </summary>
        [Header("Чек")]
        [Tooltip("Интервал печати одной строки чека")]
        public float payoutLineInterval = 0.18f;
    }
}
