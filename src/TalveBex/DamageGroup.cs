/*
 * Three damage categories, melee, ranged and magic, with no other code.
 */
namespace TalveBex
{
	/// <summary>
	/// Members take default values 0, 1 and 2 in order.
	/// </summary>
	internal enum DamageGroup
	{
		Melee,
		Ranged,
		Magic
	}
}
