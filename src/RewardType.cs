/// <summary>
/// The player reward lists of the rewards API, named as in its URLs.
/// </summary>
public enum RewardType
{
	all,
	sent,
	pending,
	redeemed
}
