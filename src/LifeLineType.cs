/// <summary>
/// GiveBonusLifeLine casts Random.Range(1, 3) to this type, so L5050 is 1 and LSWAP is 2.
/// </summary>
public enum LifeLineType
{
	NONE = 0,
	L5050 = 1,
	LSWAP = 2
}
