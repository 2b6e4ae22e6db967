/*
 * Holds one reward's fields as public values on a GameObject, together with sprites for the reward
 * and its venue. It has no behaviour of its own.
 */
using UnityEngine;

public class RewardsUIModel : MonoBehaviour {

	public string id;
	public string playerId;
	public string status;
	public string rewardId;
	public int starsRequired;
	public string description;
	public string imageUrl;
	public string venueId;
	public string redeemCode;
	public long creationTime;
	public string serverId;
	public string posRewardId;
	public long redeemTime;

	public int redeemLimit;


	public Sprite RewardSprite;
	public Sprite VenueSprite;

}
