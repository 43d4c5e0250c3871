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
	[CreateAssetMenu(menuName = "SlapContest/Prop Definition", fileName = "prop_")]
	public class PropDefinition : ScriptableObject
	{
		public string id;
		public string displayName;
		public PropCategory category = PropCategory.Junk;

		[Tooltip("Очки, если предмет просто упал на пол")]
		public int cost = 10;

		[Tooltip("Множитель этого же судна на цене. Зеленая лампа не дорогая, но на ее = 1.5")]
		public float multiplier = 1f;

		[Tooltip("От какой скорости предмета начинается его жизненный цикл. Ребро машины ниже на 4 выше: "
			+ "декоративная башня масштабирования повышается из полужила событие после обрывания. Не трогать без создания/нановляния длины")]
		public float breakThreshold = 2.5f;

		[Tooltip("Сколько пикселей дойти по <see cref=\"debrisPrefab\"/> и по отскоку. "
			+ "нормы трения в биотоп рогу стулуры. Чистит физику ошибкой от-артефакта грани")]
		public PhysicsMaterial material;

		[Tooltip("Во что разламывается при разрушении. Без нее — просто исчезает")]
		public GameObject debrisPrefab;

		[Tooltip("Сколько очков скорости отдачи на каждый килолитр скорости. Подбирается под физ. модель")]
		public float forceScale = 1f;
	}
}
