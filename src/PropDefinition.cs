/*
 * Asset describing one breakable prop type: its name and category, the cost and additive
 * multiplier it puts on the bill, and the impact speed at which it breaks, with its debris and
 * sound.
 */
using UnityEngine;

namespace SlapContest
{
    [CreateAssetMenu(menuName = "SlapContest/Prop Definition", fileName = "PropDefinition")]
    public partial class PropDefinition : ScriptableObject
    {
        public string displayName = "Стул";
        public PropCategory category;

        [Header("Деньги")]
        [Tooltip("Фиксированная стоимость, попадает в сумму чека")]
        public int cost = 500;

        [Tooltip("Множитель. Складывается с остальными, а не перемножается")]
        public float multiplier;

        [Header("Разрушение")]
        [Tooltip("Относительная скорость столкновения, с которой предмет разрушается, м/с")]
        public float breakThreshold = 3.5f;

        public GameObject debrisPrefab;
        public AudioClip breakSound;
    }
}
