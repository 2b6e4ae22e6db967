// Rewards and stars per venue, the redeem refused for want of stars, and the redeemed reward id
// left on screen.
using System.IO;
using Stubs.Server;
using Xunit;

namespace Tests
{
	public class RewardsTests
	{
		const string Stars = "Canvas/StarsPanel/ContentPanel/ItemsPanel/";
		const string Rewards = "Canvas/RewardsPanel/ContentPanel/ItemsPanel/";
		const string Fields = "Canvas/FinalRegPanel/InputPanel/ScrollablePanel/FieldsPanel/";
		const string Redeem = "Canvas/RedeemRewardPanel/RedeemRewardPanel/WhitePanel/";

		// A registered player with 4 stars at The Red Lion (101) signs up for its programme from the
		// venue's panel; the terms must be ticked first. Ends on that venue's rewards list.
		static string JoinRedLionProgramme(Play play)
		{
			var output = play.Register();
			WebServers.AddStars("alice@example.com", "101", 4);
			output += play.Do("tap VenueStarsManager.ShowVenueStars", "tap PanelManager.RefreshVenueStars", "wait 1");
			Assert.Contains(Stars + "VenueStarsPanel(Clone)/Count: 4", play.Do("screen"));
			output += play.Do("click " + Stars + "#0/Static", "wait 1",
				"type " + Fields + "LastName Smith", "type " + Fields + "MobileNumber 0123456789",
				"type " + Fields + "BirthDate 07/11", "type " + Fields + "Age 30", "type " + Fields + "Email alice@mail.my-site.info",
				"click " + Fields + "Gender/DropDown/ShowMenuButton", "click " + Fields + "Gender/DropDown/MenuViewport/Items/#1",
				"tap RewardRegister.SubmitForm");
			Assert.Contains("VenueName: The Red Lion", play.Do("screen"));
			Assert.Contains("text=\"You must accept terms and conditions\"", play.Do("show Canvas/FinalRegPanel/InputPanel/TermsError"));
			Assert.DoesNotContain("registrations\":[{", File.ReadAllText(WebServers.StatePath));
			output += play.Do("toggle Canvas/FinalRegPanel/InputPanel/Terms on", "tap RewardRegister.SubmitForm", "wait 2");
			Assert.Contains("achievement unlocked: YOUR_REGISTER_ACHIEVEMENT_ID", output);
			Assert.Contains("IsRewardRegComplete=True", play.Do("get RewardsPlatform.VenueRegisterations"));
			return output + play.Do("tap PanelManager.ShowFinalRegisterPanel true", "wait 1", "click " + Stars + "#0/Static", "wait 2");
		}

		// The rewards account is made at login; the programme is joined; the venue's rewards
		// are listed, redeemable only with enough stars; redeeming with a server id gives a reward id.
		[Fact]
		public void RewardsAccountProgrammeAndRedeem()
		{
			using (var play = new Play())
			{
				var output = JoinRedLionProgramme(play);
				Assert.Contains("RPPlayerEmail=alice@example.com", play.Do("get RewardsPlatform.RewardsProfile"));
				var list = play.Do("screen");
				Assert.Contains("Canvas/RewardsPanel/VenueStarCount: 4", list);
				Assert.Contains(Rewards + "#0/RedeemPanel/RewardDescription: A free pint", list);
				Assert.Contains(Rewards + "#1/RedeemPanel/Cost: 5", list);
				Assert.Contains("interactable=True", play.Do("show " + Rewards + "#0/RedeemPanel/RedeemButton"));
				Assert.Contains("interactable=False", play.Do("show " + Rewards + "#1/RedeemPanel/RedeemButton"));

				var redeem = play.Do("click " + Rewards + "#0/RedeemPanel/RedeemButton", "click " + Redeem + "Redeem",
					"type " + Redeem + "ServerFieldPanel/ServerId S-17", "click " + Redeem + "ServerFieldPanel/Confirm");
				Assert.Contains("achievement unlocked: YOUR_REDEEM_ACHIEVEMENT_ID", redeem);
				Assert.Contains("\"serverId\":\"S-17\",\"posRewardId\":\"POS-000001\"", File.ReadAllText(WebServers.StatePath));
				// the reward id stays until the player leaves; then what is left: 1 star, the pint gone (its limit is 1)
				output += redeem + play.Do("wait 2");
				Assert.DoesNotContain("scene Game", redeem);
				Assert.Contains("active=True text=\"Reward Id : POS-000001\"", play.Do("show " + Redeem + "RewardLabel/RewardIdLabel"));
				output += play.Do("tap PanelManager.HideRedeemCongratsPanel", "wait 2", "tap PanelManager.ShowFinalRegisterPanel true", "wait 1", "click " + Stars + "#0/Static", "wait 2");
				list = play.Do("screen");
				Assert.Contains("Canvas/RewardsPanel/VenueStarCount: 1", list);
				Assert.DoesNotContain("A free pint", list);
				Play.NoExceptions(output);
			}
		}

		// Without enough stars the redeem button is off, and a redeem asked anyway (as from a
		// list out of date) is refused by the server (500): no reward id, no restart, no stars taken.
		[Fact]
		public void RedeemRefusedForWantOfStars()
		{
			using (var play = new Play())
			{
				var output = JoinRedLionProgramme(play);
				output += play.Do("click " + Rewards + "#1/RedeemPanel/RedeemButton");
				Assert.Contains("active=False", play.Do("show Canvas/RedeemRewardPanel"));

				var refused = play.Do("tap RewardsManager.TryRedeemReward " + Rewards + "#1", "click " + Redeem + "Redeem",
					"type " + Redeem + "ServerFieldPanel/ServerId S-17", "click " + Redeem + "ServerFieldPanel/Confirm", "wait 1");
				Assert.DoesNotContain("scene Game", refused);
				Assert.DoesNotContain("YOUR_REDEEM_ACHIEVEMENT_ID", refused);
				Assert.Contains("active=False text=\"\"", play.Do("show " + Redeem + "RewardLabel/RewardIdLabel"));
				Assert.Contains("active=True", play.Do("show " + Redeem + "ServerFieldPanel"));
				var state = File.ReadAllText(WebServers.StatePath);
				Assert.Contains("\"redemptions\":[]", state);
				Assert.Contains("\"available\":4", state);
				Play.NoExceptions(output + refused);
			}
		}
	}
}
