/*
 * Asset holding the tunables for one ragdoll body type: prefab, mass split, palm-speed thresholds,
 * impulse shaping, flight physics, arcade bounce boosting and stagger reaction. It has no
 * behaviour of its own; RoundController instantiates prefab and hands the whole asset to the
 * spawned RagdollBody through Bind.
 */
using UnityEngine;

namespace SlapContest
{
    [CreateAssetMenu(menuName = "SlapContest/Body Config", fileName = "BodyConfig")]
    public class BodyConfig : ScriptableObject
    {
        /// <summary>
        /// displayName also names the spawned object, as "Opponent_" followed by this value.
        /// </summary>
        [Header("Личность")]
        public string displayName = "Тушка";

        /// <summary>
        /// With prefab left null, RoundController logs a warning and spawns no opponent; a prefab
        /// lacking RagdollBody gets one added at spawn.
        /// </summary>
        [Tooltip("Префаб со скинмешем, регдоллом и компонентом RagdollBody")]
        public GameObject prefab;

        [Header("Масса")]
        [Tooltip("Суммарная масса тушки. Распределяется по костям пропорционально их текущим массам")]
        public float totalMass = 70f;

        /// <summary>
        /// With the defaults, 0.4 of 70 kg gives the head 28 kg and leaves 42 kg for the other
        /// bones. Range only limits the inspector slider; values set from code are not clamped.
        /// </summary>
        [Range(0f, 0.8f)]
        [Tooltip("Доля общей массы, отданная голове. Голова — ведущая: тушка летит за ней, как молоток за бойком. Остальное делится между костями в пропорциях префаба")]
        public float headMassShare = 0.4f;

        /// <summary>
        /// At the defaults the per-bone floor is 0.015 × 70 = 1.05 kg.
        /// </summary>
        [Range(0.002f, 0.08f)]
        [Tooltip("Нижний предел массы одной кости, доля от общей. Не даёт конечностям стать невесомыми и растрясти решатель")]
        public float minBodyMassShare = 0.015f;

        [Range(0f, 1f)]
        [Tooltip("Угловое сопротивление конечностей отдельно от корпуса. Общий angularDamping душит мах — здесь его держим низким, чтобы руки и ноги продолжали крутиться")]
        public float limbAngularDamping = 0.05f;

        /// <summary>
        /// Per the tooltips, the two thresholds split palm speed into three bands: with the
        /// defaults 2 m/s does nothing, 5 m/s is a sway and 8 m/s a full ragdoll.
        /// </summary>
        [Header("Пороги (скорость ладони, м/с)")]
        [Tooltip("Ниже — вообще ничего не произошло")]
        public float minSpeed = 2.5f;

        [Tooltip("Порог устойчивости: ниже — качание на месте, выше — полный регдолл")]
        public float stabilitySpeed = 7f;

        /// <summary>
        /// At the default 24, a 10 m/s palm gives 240 N·s before the blending and split below.
        /// </summary>
        [Header("Импульс")]
        [Tooltip("Ньютон-секунд на 1 м/с скорости ладони. Потолка нет намеренно")]
        public float impulsePerSpeed = 24f;

        [Range(0f, 1f)]
        [Tooltip("Доля импульса, разгоняющая все кости одинаково — тушка улетает целиком. Остаток бьёт в точку касания и даёт разворот. Больше — летит как ядро, меньше — кувыркается")]
        public float pelvisTransfer = 0.55f;

        [Tooltip("Потолок закрутки при запуске, рад/с. Плечо удара может дать любую величину, а без потолка тушка превращается в блендер и полёт перестаёт читаться")]
        public float maxLaunchSpin = 11f;

        [Range(0f, 1f)]
        [Tooltip("0 — импульс строго вдоль замаха, 1 — строго вдоль нормали поверхности")]
        public float normalBlend = 0.45f;

        [Tooltip("Подмешивание вверх, чтобы тушка уходила в полёт, а не пахала пол")]
        public float upwardBias = 0.25f;

        [Tooltip("Множитель закрутки от смещения точки касания относительно центра масс")]
        public float spinMultiplier = 1f;

        [Header("Физика полёта")]
        [Range(0f, 1f)] public float bounciness = 0.3f;
        public float linearDamping = 0.02f;
        public float angularDamping = 0.5f;

        [Range(0f, 1f)]
        [Tooltip("Трение тушки. Низкое — дольше скользит и сохраняет скорость после касания")]
        public float friction = 0.4f;

        /// <summary>
        /// Per its tooltip, the default 2 means double gravity, about 19.6 m/s² downward.
        /// </summary>
        [Tooltip("Множитель гравитации сверх обычной. 1 — честные 9.81, и тушка читается как надувная: для такой дуги реальная баллистика слишком медленная. 2 — вес и резкость")]
        public float gravityScale = 2f;

        /// <summary>
        /// The default 50 lifts Unity's usual 7 rad/s cap about sevenfold.
        /// </summary>
        [Tooltip("Дефолтный лимит Unity — 7 рад/с, это душит закрутку")]
        public float maxAngularVelocity = 50f;

        [Header("Флаги")]
        [Header("Аркадные отскоки")]
        [Tooltip("Подкручивать ли скорость после столкновения. Физика от этого врёт, зато тушка не залипает после первого удара об пол")]
        public bool bounceBoostEnabled = true;

        /// <summary>
        /// bounceGain carries no Range, so values above 1 are accepted.
        /// </summary>
        [Tooltip("Доля входящей скорости, которую гарантируем на выходе. Больше 1 — тушка разгоняется от ударов")]
        public float bounceGain = 0.9f;

        [Tooltip("Минимальная скорость после отскока, м/с. Спасает от вялых касаний")]
        public float bounceMinSpeed = 6f;

        [Tooltip("Подмешивание вдоль нормали поверхности: отскок уходит вверх, а не скользит")]
        public float bounceLift = 0.3f;

        [Tooltip("Добавочная закрутка при отскоке, рад/с")]
        public float bounceSpin = 6f;

        [Tooltip("Затухание усиления с каждым следующим отскоком. Без него раунд не закончится никогда")]
        [Range(0.3f, 1f)] public float bounceDecay = 0.75f;

        [Tooltip("Сколько отскоков подряд усиливаем, дальше тушка гаснет сама")]
        public int maxBoostedBounces = 5;

        [Tooltip("Ниже этой скорости столкновения не усиливаем")]
        public float bounceThresholdSpeed = 3f;

        [Header("Флаги")]
        [Tooltip("Репортёры и операторы: та же система, другой конфиг")]
        public bool secondaryProjectile;

        [Tooltip("Имя триггера аниматора для насмешливой реакции. Пусто — не дёргаем")]
        public string staggerTrigger = "Stagger";

        [Tooltip("Амплитуда качания при промежуточном исходе, градусы")]
        public float staggerAngle = 22f;
        public float staggerDuration = 0.6f;
    }
}
