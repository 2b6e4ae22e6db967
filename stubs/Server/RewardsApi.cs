// Stand-in for the rewards web API (/api/v1): players, stars per venue, venue programmes and their
// terms, potential and player rewards, redeeming, and the reward images.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Stubs.Web;

namespace Stubs.Server
{
	public static partial class WebServers
	{
		static WebResponse RewardsApi(WebRequest request, string path, Dictionary<string, string> query)
		{
			string[] parts = path.Trim('/').Split('/');

			if (parts.Length == 3 && parts[0] == "images" && parts[1] == "rewards" && parts[2].EndsWith(".png"))
			{
				string rewardId = parts[2].Substring(0, parts[2].Length - 4);
				if (seed.rewards.Any(x => x.rewardId == rewardId))
					return Png(90, 160, 90);
				return Error(404, "Reward image not found");
			}

			if (parts.Length < 3 || parts[0] != "api" || parts[1] != "v1")
				return Error(404, "Not found");

			string route = string.Join("/", parts.Skip(2));
			bool post = request.Method == "POST";

			if (route == "players/signup" && post)
				return SignUp(ReadJsonBody(request));
			if (route == "players/login" && post)
				return LogIn(ReadJsonBody(request));
			if (route == "players/exists" && !post)
				return PlayerExists(Query(query, "email"));
			if (route == "stars" && !post)
				return ListStars(Query(query, "playerId"), Query(query, "venueId"));
			if (route == "stars/earn" && post)
				return EarnStars(ReadJsonBody(request));
			if (route == "stars/redeem" && post)
				return Redeem(ReadJsonBody(request));
			if (route == "venues" && !post)
				return Json(200, seed.venues.Select(x => Obj("venueId", x.id, "description", x.name, "MaxStarsPerDay", x.maxStars)).ToList());
			if (parts.Length == 5 && parts[2] == "venues" && parts[4] == "rpTOS" && !post)
				return Terms(parts[3]);
			if (parts.Length == 5 && parts[2] == "venues" && parts[4] == "registerForProgram" && post)
				return RegisterForProgram(parts[3], ReadJsonBody(request));
			if (route == "rewards/potential" && !post)
				return PotentialRewards(Query(query, "playerId"), Query(query, "venueId"));
			if (parts.Length == 4 && parts[2] == "playerRewards" && !post)
				return PlayerRewards(parts[3], Query(query, "playerId"), Query(query, "venueId"));

			return Error(404, "Not found");
		}

		static WebResponse Error(int status, string message)
		{
			return Json(status, Obj("message", message, "code", status.ToString()));
		}

		static string Query(Dictionary<string, string> query, string name)
		{
			string value;
			return query.TryGetValue(name, out value) && value.Length > 0 ? value : null;
		}

		static string Field(JsonData body, string name)
		{
			if (body == null || !body.IsObject || !body.ContainsKey(name) || body[name] == null)
				return null;
			JsonData value = body[name];
			return value.IsString ? (string)value : value.ToJson();
		}

		static int IntField(JsonData body, string name)
		{
			int result;
			return int.TryParse(Field(body, name), out result) ? result : 0;
		}

		static bool BoolField(JsonData body, string name)
		{
			if (body == null || !body.IsObject || !body.ContainsKey(name) || body[name] == null)
				return false;
			JsonData value = body[name];
			return value.IsBoolean ? (bool)value : string.Equals(Field(body, name), "true", StringComparison.OrdinalIgnoreCase);
		}

		static Dictionary<string, object> PlayerJson(Player player)
		{
			return Obj("email", player.email, "displayName", player.displayName, "playerId", player.playerId, "firstName", player.firstName);
		}

		#region Players

		static WebResponse SignUp(JsonData body)
		{
			string email = (Field(body, "email") ?? string.Empty).Trim();
			if (email.Length == 0 || !email.Contains("@"))
				return Error(400, "A valid email is required");
			if (FindPlayerByEmail(email) != null)
				return Error(409, "A player with this email already exists");

			var player = new Player
			{
				playerId = NewPlayerId(state),
				email = email,
				displayName = Field(body, "displayName") ?? string.Empty,
				firstName = Field(body, "firstName") ?? string.Empty,
				created = NowMs()
			};
			state.players.Add(player);
			Save();
			return Json(200, PlayerJson(player));
		}

		static WebResponse LogIn(JsonData body)
		{
			if (string.IsNullOrEmpty(Field(body, "app_id")))
				return Error(400, "app_id is required");
			Player player = FindPlayerByEmail(Field(body, "email"));
			if (player == null)
				return Error(404, "Player not found");
			return Json(200, PlayerJson(player));
		}

		static WebResponse PlayerExists(string email)
		{
			if (email == null)
				return Error(400, "email is required");
			return Json(200, Obj("email", email, "exists", FindPlayerByEmail(email) != null));
		}

		#endregion

		#region Stars

		static Dictionary<string, object> StarsJson(StarRecord stars)
		{
			return Obj("id", stars.id, "playerId", stars.playerId, "venueId", stars.venueId, "total", stars.total,
				"available", stars.available, "pending", stars.pending, "redeemed", stars.redeemed);
		}

		static WebResponse ListStars(string playerId, string venueId)
		{
			if (playerId == null)
				return Error(400, "playerId is required");
			if (FindPlayer(playerId) == null)
				return Error(404, "Player not found");
			return Json(200, state.stars.Where(x => x.playerId == playerId && (venueId == null || x.venueId == venueId)).Select(StarsJson).ToList());
		}

		static WebResponse EarnStars(JsonData body)
		{
			string playerId = Field(body, "playerId");
			string venueId = Field(body, "venueId");
			int count = IntField(body, "nbStars");
			if (FindPlayer(playerId) == null)
				return Error(404, "Player not found");
			if (FindVenue(venueId) == null)
				return Error(404, "Venue not found");
			if (count < 0)
				return Error(400, "nbStars must not be negative");

			StarRecord stars = GetStars(playerId, venueId);
			stars.total += count;
			stars.available += count;
			Save();
			return Json(200, StarsJson(stars));
		}

		static WebResponse Redeem(JsonData body)
		{
			string playerId = Field(body, "playerId");
			string venueId = Field(body, "venueId");
			string rewardId = Field(body, "rewardId");
			string serverId = Field(body, "serverId");
			if (FindPlayer(playerId) == null)
				return Error(404, "Player not found");
			SeedReward reward = seed.rewards.FirstOrDefault(x => x.rewardId == rewardId && x.venueId == venueId);
			if (reward == null)
				return Error(404, "Reward not found at this venue");
			if (string.IsNullOrEmpty(serverId))
				return Error(400, "serverId is required");

			StarRecord stars = GetStars(playerId, venueId);
			if (state.redemptions.Count(x => x.playerId == playerId && x.rewardId == rewardId) >= reward.redeemLimit)
				return Error(500, "Redeem limit exceeded");
			if (stars.available < reward.starsRequired)
				return Error(500, "Not enough stars");

			stars.available -= reward.starsRequired;
			stars.redeemed += reward.starsRequired;
			var redemption = new Redemption
			{
				id = string.Format("pr-{0:0000}", state.nextRecord++),
				playerId = playerId,
				rewardId = rewardId,
				venueId = venueId,
				serverId = serverId,
				posRewardId = string.Format("POS-{0:000000}", state.nextPos++),
				stars = reward.starsRequired,
				time = NowMs()
			};
			state.redemptions.Add(redemption);
			Save();
			return Json(200, Obj("playerId", playerId, "venueId", venueId, "rewardId", rewardId, "serverId", serverId, "posRewardId", redemption.posRewardId));
		}

		#endregion

		#region Venue programmes

		static WebResponse Terms(string venueId)
		{
			SeedVenue venue = FindVenue(venueId);
			if (venue == null)
				return Error(404, "Venue not found");
			return Text(200, venue.terms);
		}

		static WebResponse RegisterForProgram(string venueId, JsonData body)
		{
			if (FindVenue(venueId) == null)
				return Error(404, "Venue not found");
			string playerId = Field(body, "playerId");
			if (FindPlayer(playerId) == null)
				return Error(404, "Player not found");
			if (!BoolField(body, "acceptedTos"))
				return Error(400, "The terms of the rewards programme must be accepted");
			if (string.IsNullOrEmpty(Field(body, "firstName")) || string.IsNullOrEmpty(Field(body, "lastName")))
				return Error(400, "First and last names are required");

			Registration registration = state.registrations.FirstOrDefault(x => x.venueId == venueId && x.playerId == playerId);
			if (registration == null)
			{
				registration = new Registration { venueId = venueId, playerId = playerId };
				state.registrations.Add(registration);
			}
			registration.firstName = Field(body, "firstName");
			registration.lastName = Field(body, "lastName");
			registration.phoneNumber = Field(body, "phoneNumber");
			registration.birthDate = Field(body, "birthDate");
			registration.age = IntField(body, "age");
			registration.sex = Field(body, "sex");
			registration.acceptedTos = true;
			registration.optInOffers = BoolField(body, "optInOffers");
			Save();
			return Json(200, registration);
		}

		#endregion

		#region Rewards

		static Dictionary<string, object> RewardJson(SeedReward reward, Player player, Redemption redemption)
		{
			return Obj(
				"id", redemption == null ? "N/A" : redemption.id,
				"playerId", player.playerId,
				"playerName", player.displayName,
				"status", redemption == null ? "potential" : "redeemed",
				"rewardId", reward.rewardId,
				"starsRequired", reward.starsRequired,
				"description", reward.description,
				"imageUrl", "https://rewards-api.example/images/rewards/" + reward.rewardId + ".png",
				"venueId", reward.venueId,
				"redeemCode", redemption == null ? "N/A" : redemption.posRewardId,
				"creationTime", redemption == null ? state.created : redemption.time,
				"serverId", redemption == null ? "N/A" : redemption.serverId,
				"posRewardId", redemption == null ? "N/A" : redemption.posRewardId,
				"redeemTime", redemption == null ? 0L : redemption.time,
				"redeemLimit", reward.redeemLimit);
		}

		/// <summary>The venue's rewards the player may still redeem (below each reward's limit).</summary>
		static WebResponse PotentialRewards(string playerId, string venueId)
		{
			if (playerId == null)
				return Error(400, "playerId is required");
			Player player = FindPlayer(playerId);
			if (player == null)
				return Error(404, "Player not found");
			return Json(200, seed.rewards
				.Where(x => venueId == null || x.venueId == venueId)
				.Where(x => state.redemptions.Count(r => r.playerId == playerId && r.rewardId == x.rewardId) < x.redeemLimit)
				.Select(x => RewardJson(x, player, null)).ToList());
		}

		/// <summary>The player's rewards by status; a redeemed reward is the only kind this server makes.</summary>
		static WebResponse PlayerRewards(string type, string playerId, string venueId)
		{
			if (type != "all" && type != "sent" && type != "pending" && type != "redeemed")
				return Error(404, "Not found");
			if (playerId == null)
				return Error(400, "playerId is required");
			Player player = FindPlayer(playerId);
			if (player == null)
				return Error(404, "Player not found");
			if (type == "sent" || type == "pending")
				return Json(200, new List<object>());
			return Json(200, state.redemptions
				.Where(x => x.playerId == playerId && (venueId == null || x.venueId == venueId))
				.Select(x => RewardJson(seed.rewards.First(r => r.rewardId == x.rewardId), player, x)).ToList());
		}

		#endregion
	}
}
