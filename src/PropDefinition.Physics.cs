/*
 * Defines prop categories and declares a prop asset's id, physics material and force scale as one
 * part of a partial ScriptableObject class.
 */
using UnityEngine;

namespace SlapContest
{
	public enum PropCategory
	{
		Junk,
		Valuable,
		Equipment,
		Human,
		Structure
	}

	/// <summary>
	/// Данные предмета: цена, множитель, порог разрушения и осколки.
	/// </summary>
	public partial class PropDefinition : ScriptableObject
	{
		public string id;

		[Tooltip("Сколько пикселей дойти по <see cref=\"debrisPrefab\"/> и по отскоку. "
			+ "нормы трения в биотоп рогу стулуры. Чистит физику ошибкой от-артефакта грани")]
		public PhysicsMaterial material;

		[Tooltip("Сколько очков скорости отдачи на каждый килолитр скорости. Подбирается под физ. модель")]
		public float forceScale = 1f;
	}
}
