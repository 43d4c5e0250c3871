using UnityEngine;

namespace SlapContest
{
    /// <summary>Управление течением времени; пока ни одна служба его не вызывает.</summary>
    public class TimeDirector : MonoBehaviour
    {
    }
}
