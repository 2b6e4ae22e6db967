// Stand-in for the GameSparks cloud behind the SDK: accounts (registration, login, name changes),
// each player's saved data, the leaderboards the game posts to, and the cloud code its requests
// call. It runs in process and keeps its state in <GAME_DATA>/gamesparks.json, written after every
// change, so a later start of the host finds the accounts again.
//
// Cloud code here:
//   AuthenticationRequest with scriptData "action":
//     "getmail"       -> Errors { "email": the player's e-mail, "" when unknown }
//     "resetPassword" -> sets "newPassword" for "username"; Errors { "resetPassword": "SUCCESS" } (or an error)
//     (the answer comes in Errors, so nobody is logged in by these calls)
//   FacebookConnectRequest: the access token is checked with the Facebook stand-in (whose login it
//     is); the account connected to that Facebook id logs in, else one is made with the user name
//     given (Errors "USERNAME": "TAKEN"), or, told not to make one, Errors { "DETAILS": "NOT_CONNECTED" }.
//   LogEventRequest events:
//     "LOAD_PLAYER_DATA"                  -> ScriptData { "playerId", "userName", "player": saved data }
//     "SAVE_PLAYER_DATA" DATA={...}       -> merges those keys into the saved data
//     "GLOBAL_SCORE"  SCORE, LEVEL        -> leaderboard GLOBAL_LB
//     "SESSION_SCORE" SCORE, SID          -> leaderboard SESSION_LB, partition "SESSION_LB.SID.<SID>"
//     "VENUE_SCORE"   SCORE, VID          -> leaderboard VENUE_LB, partition "VENUE_LB.VID.<VID>"
//   Each leaderboard keeps a player's best score (ties: who reached it first ranks higher).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using GameSparks.Api;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace Stubs
{
	public static class GameSparksBackend
	{
		public const string FileName = "gamesparks.json";

		class Account
		{
			public string Id;
			public string UserName;
			public string DisplayName;
			public string Email;
			public string HomeVenue;
			public string FacebookId;
			public string Salt;
			public string PasswordHash;
			public string Created;
			public GSData Data = new GSData();
		}

		class Row
		{
			public string UserId;
			public long Score;
			public string When;
			public GSData Values = new GSData();
		}

		class Board
		{
			public string ShortCode;
			public string PartitionField;   // null: one board for all
		}

		/// <summary>The event that posts to each leaderboard.</summary>
		static readonly Dictionary<string, Board> scoreEvents = new Dictionary<string, Board>
		{
			{ "GLOBAL_SCORE", new Board { ShortCode = "GLOBAL_LB" } },
			{ "SESSION_SCORE", new Board { ShortCode = "SESSION_LB", PartitionField = "SID" } },
			{ "VENUE_SCORE", new Board { ShortCode = "VENUE_LB", PartitionField = "VID" } },
		};

		static List<Account> accounts;
		static Dictionary<string, List<Row>> leaderboards;
		static Account current;   // the player logged in on this device's connection

		public static string FilePath
		{
			get { return Path.Combine(EngineHost.DataPath ?? ".", FileName); }
		}

		/// <summary>A new run: loads the saved state, nobody logged in, no answers pending.</summary>
		public static void Install()
		{
			GSCallbacks.Clear();
			GS.Reset();
			current = null;
			Load();
		}

		#region Queries for tests

		public static bool AccountExists(string userName)
		{
			return Find(userName) != null;
		}

		public static bool CheckPassword(string userName, string password)
		{
			var account = Find(userName);
			return account != null && PasswordMatches(account, password);
		}

		public static string GetPlayerId(string userName)
		{
			var account = Find(userName);
			return account == null ? null : account.Id;
		}

		public static string GetEmail(string userName)
		{
			var account = Find(userName);
			return account == null ? null : EmailOf(account);
		}

		/// <summary>A copy of the player's saved data (JSON types), or null for an unknown player.</summary>
		public static GSData GetPlayerData(string userName)
		{
			var account = Find(userName);
			return account == null ? null : new GSData(account.Data.BaseData);
		}

		/// <summary>The user name of the player logged in, or null.</summary>
		public static string LoggedInUserName
		{
			get { return current == null ? null : current.UserName; }
		}

		/// <summary>Rows of a leaderboard (e.g. "GLOBAL_LB", "SESSION_LB.SID.42"), best first: "rank*userName*score".</summary>
		public static IList<string> GetLeaderboard(string shortCode)
		{
			EnsureLoaded();
			return Ranked(shortCode).Select((r, i) => string.Format(CultureInfo.InvariantCulture, "{0}*{1}*{2}", i + 1, NameOf(r.UserId), r.Score)).ToList();
		}

		#endregion

		#region Requests

		internal static void Register(string userName, string password, string displayName, GSData scriptData, RegistrationResponse response)
		{
			EnsureLoaded();
			userName = (userName ?? string.Empty).Trim();
			if (userName.Length == 0)
				response.AddError("USERNAME", "REQUIRED");
			if (string.IsNullOrEmpty(password))
				response.AddError("PASSWORD", "REQUIRED");
			if (response.HasErrors)
				return;
			if (Find(userName) != null)
			{
				response.AddError("USERNAME", "TAKEN");
				return;
			}

			var account = new Account
			{
				Id = NewId(),
				UserName = userName,
				DisplayName = string.IsNullOrEmpty(displayName) ? userName : displayName,
				Created = GSJson.DateText(DateTime.Now),
			};
			if (scriptData != null)
			{
				account.Email = scriptData.GetString("email");
				account.HomeVenue = scriptData.GetString("homeVenue");
			}
			SetPassword(account, password);
			accounts.Add(account);
			Save();

			current = account;
			response.UserId = account.Id;
			response.DisplayName = account.DisplayName;
			response.NewPlayer = true;
		}

		internal static void Authenticate(string userName, string password, GSData scriptData, AuthenticationResponse response)
		{
			EnsureLoaded();
			var action = scriptData == null ? null : scriptData.GetString("action");
			if (!string.IsNullOrEmpty(action))
			{
				RunAuthenticationScript(action, userName, scriptData, response);
				return;
			}

			var account = Find(userName);
			if (account == null || !PasswordMatches(account, password))
			{
				response.AddError("DETAILS", "UNRECOGNISED");
				return;
			}
			current = account;
			response.UserId = account.Id;
			response.DisplayName = account.DisplayName;
			response.NewPlayer = false;
		}

		/// <summary>The cloud script run before an authentication; its answer goes in Errors.</summary>
		static void RunAuthenticationScript(string action, string userName, GSData scriptData, AuthenticationResponse response)
		{
			var name = scriptData.GetString("username");
			if (string.IsNullOrEmpty(name))
				name = userName;
			var account = Find(name);

			switch (action)
			{
				case "getmail":
					response.AddError("email", account == null ? string.Empty : (EmailOf(account) ?? string.Empty));
					break;
				case "resetPassword":
					var newPassword = scriptData.GetString("newPassword");
					if (account == null)
						response.AddError("DETAILS", "UNRECOGNISED");
					else if (string.IsNullOrEmpty(newPassword) || newPassword.Trim().Length < 6)
						response.AddError("newPassword", "INVALID");
					else
					{
						SetPassword(account, newPassword.Trim());
						Save();
						response.AddError("resetPassword", "SUCCESS");
					}
					break;
				default:
					response.AddError("action", "UNKNOWN");
					break;
			}
		}

		internal static void FacebookConnect(string accessToken, bool doNotCreateNewPlayer, string userName, string displayName, GSData scriptData, FacebookConnectResponse response)
		{
			EnsureLoaded();
			// The service asks Facebook whose login the token is.
			var token = Facebook.Unity.AccessToken.CurrentAccessToken;
			var facebookId = token != null && !string.IsNullOrEmpty(accessToken) && token.TokenString == accessToken ? token.UserId : null;
			if (string.IsNullOrEmpty(facebookId))
			{
				response.AddError("accessToken", "INVALID");
				return;
			}

			var account = accounts.FirstOrDefault(x => x.FacebookId == facebookId);
			if (account == null)
			{
				if (doNotCreateNewPlayer)
				{
					response.AddError("DETAILS", "NOT_CONNECTED");
					return;
				}
				userName = (userName ?? string.Empty).Trim();
				if (userName.Length == 0)
				{
					response.AddError("USERNAME", "REQUIRED");
					return;
				}
				if (Find(userName) != null)
				{
					response.AddError("USERNAME", "TAKEN");
					return;
				}
				account = new Account
				{
					Id = NewId(),
					UserName = userName,
					DisplayName = string.IsNullOrEmpty(displayName) ? userName : displayName,
					FacebookId = facebookId,
					Created = GSJson.DateText(DateTime.Now),
				};
				if (scriptData != null)
				{
					account.Email = scriptData.GetString("email");
					account.HomeVenue = scriptData.GetString("homeVenue");
				}
				accounts.Add(account);
				Save();
				response.NewPlayer = true;
			}
			else
			{
				response.NewPlayer = false;
			}

			current = account;
			response.UserId = account.Id;
			response.DisplayName = account.DisplayName;
		}

		internal static void ChangeUserDetails(string userName, string displayName, ChangeUserDetailsResponse response)
		{
			EnsureLoaded();
			if (current == null)
			{
				response.AddError("authentication", "NOTAUTHORIZED");
				return;
			}
			if (!string.IsNullOrEmpty(userName))
			{
				var other = Find(userName);
				if (other != null && other != current)
				{
					response.AddError("USERNAME", "TAKEN");
					return;
				}
				current.UserName = userName.Trim();
			}
			if (!string.IsNullOrEmpty(displayName))
				current.DisplayName = displayName;
			Save();
		}

		internal static void LogEvent(string eventKey, GSData attributes, LogEventResponse response)
		{
			EnsureLoaded();
			if (current == null)
			{
				response.AddError("authentication", "NOTAUTHORIZED");
				return;
			}

			Board board;
			if (eventKey == "LOAD_PLAYER_DATA")
			{
				response.ScriptData.BaseData["playerId"] = current.Id;
				response.ScriptData.BaseData["userName"] = current.UserName;
				response.ScriptData.BaseData["player"] = new GSData(current.Data.BaseData);
			}
			else if (eventKey == "SAVE_PLAYER_DATA")
			{
				var data = attributes.GetGSData("DATA");
				if (data == null)
				{
					response.AddError("DATA", "REQUIRED");
					return;
				}
				foreach (var pair in data.BaseData)
					current.Data.BaseData[pair.Key] = GSJson.Normalize(pair.Value);
				Save();
			}
			else if (eventKey != null && scoreEvents.TryGetValue(eventKey, out board))
			{
				PostScore(board, attributes, response);
			}
			else
			{
				response.AddError("eventKey", "INVALID");
			}
		}

		static void PostScore(Board board, GSData attributes, LogEventResponse response)
		{
			var score = attributes.GetLong("SCORE");
			if (!score.HasValue)
			{
				response.AddError("SCORE", "REQUIRED");
				return;
			}
			var shortCode = board.ShortCode;
			if (board.PartitionField != null)
			{
				var partition = attributes.GetString(board.PartitionField);
				if (string.IsNullOrEmpty(partition))
				{
					response.AddError(board.PartitionField, "REQUIRED");
					return;
				}
				shortCode = string.Format("{0}.{1}.{2}", board.ShortCode, board.PartitionField, partition);
			}

			List<Row> rows;
			if (!leaderboards.TryGetValue(shortCode, out rows))
			{
				rows = new List<Row>();
				leaderboards[shortCode] = rows;
			}
			var row = rows.FirstOrDefault(x => x.UserId == current.Id);
			if (row == null)
			{
				row = new Row { UserId = current.Id, Score = long.MinValue };
				rows.Add(row);
			}
			if (score.Value > row.Score)
			{
				row.Score = score.Value;
				row.When = GSJson.DateText(DateTime.Now);
			}
			foreach (var pair in attributes.BaseData)
			{
				if (pair.Key != "SCORE")
					row.Values.BaseData[pair.Key] = pair.Value;
			}
			Save();
		}

		internal static void ReadLeaderboard(string shortCode, long entryCount, LeaderboardDataResponse response)
		{
			EnsureLoaded();
			response.LeaderboardShortCode = shortCode;
			var baseCode = (shortCode ?? string.Empty).Split('.')[0];
			if (!scoreEvents.Values.Any(x => x.ShortCode == baseCode))
			{
				response.AddError("leaderboardShortCode", "INVALID");
				return;
			}
			var rows = Ranked(shortCode);
			var count = (int)Math.Max(0, Math.Min(entryCount, rows.Count));
			for (int i = 0; i < count; i++)
			{
				var values = new GSData(rows[i].Values.BaseData);
				values.BaseData["SCORE"] = rows[i].Score;
				response.Data.Add(new LeaderboardData(i + 1, rows[i].UserId, NameOf(rows[i].UserId), values));
			}
		}

		#endregion

		#region State

		static List<Row> Ranked(string shortCode)
		{
			List<Row> rows;
			if (shortCode == null || !leaderboards.TryGetValue(shortCode, out rows))
				return new List<Row>();
			return rows.OrderByDescending(x => x.Score).ThenBy(x => x.When, StringComparer.Ordinal).ToList();
		}

		static string NameOf(string userId)
		{
			var account = accounts.FirstOrDefault(x => x.Id == userId);
			return account == null ? string.Empty : account.UserName;
		}

		/// <summary>The e-mail the player saved last (profile edits), else the one given at registration.</summary>
		static string EmailOf(Account account)
		{
			var saved = account.Data.GetString("PlayerEmail");
			return string.IsNullOrEmpty(saved) ? account.Email : saved;
		}

		static Account Find(string userName)
		{
			EnsureLoaded();
			if (string.IsNullOrEmpty(userName))
				return null;
			var name = userName.Trim();
			return accounts.FirstOrDefault(x => string.Equals(x.UserName, name, StringComparison.OrdinalIgnoreCase));
		}

		static string NewId()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 24);
		}

		static void SetPassword(Account account, string password)
		{
			var salt = RandomNumberGenerator.GetBytes(16);
			account.Salt = Convert.ToBase64String(salt);
			account.PasswordHash = Hash(password, salt);
		}

		static bool PasswordMatches(Account account, string password)
		{
			if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(account.Salt))
				return false;
			var expected = Convert.FromBase64String(account.PasswordHash);
			var actual = Convert.FromBase64String(Hash(password, Convert.FromBase64String(account.Salt)));
			return CryptographicOperations.FixedTimeEquals(expected, actual);
		}

		static string Hash(string password, byte[] salt)
		{
			return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32));
		}

		static void EnsureLoaded()
		{
			if (accounts == null)
				Load();
		}

		static void Load()
		{
			accounts = new List<Account>();
			leaderboards = new Dictionary<string, List<Row>>();
			var path = FilePath;
			if (!File.Exists(path))
				return;

			var root = GSJson.ParseObject(File.ReadAllText(path));
			var players = root.GetGSData("players");
			if (players != null)
			{
				foreach (var pair in players.BaseData)
				{
					var p = pair.Value as GSData;
					if (p == null)
						continue;
					accounts.Add(new Account
					{
						Id = pair.Key,
						UserName = p.GetString("userName"),
						DisplayName = p.GetString("displayName"),
						Email = p.GetString("email"),
						HomeVenue = p.GetString("homeVenue"),
						FacebookId = p.GetString("facebookId"),
						Salt = p.GetString("passwordSalt"),
						PasswordHash = p.GetString("passwordHash"),
						Created = p.GetString("created"),
						Data = p.GetGSData("data") ?? new GSData(),
					});
				}
			}
			var boards = root.GetGSData("leaderboards");
			if (boards != null)
			{
				foreach (var pair in boards.BaseData)
				{
					var rows = new List<Row>();
					var list = pair.Value as List<object>;
					if (list != null)
					{
						foreach (var item in list.OfType<GSData>())
						{
							var row = new Row
							{
								UserId = item.GetString("userId"),
								Score = item.GetLong("SCORE") ?? 0,
								When = item.GetString("when"),
							};
							foreach (var v in item.BaseData)
							{
								if (v.Key != "userId" && v.Key != "SCORE" && v.Key != "when")
									row.Values.BaseData[v.Key] = v.Value;
							}
							rows.Add(row);
						}
					}
					leaderboards[pair.Key] = rows;
				}
			}
		}

		static void Save()
		{
			var players = new GSData();
			foreach (var a in accounts)
			{
				var p = new GSData();
				p.BaseData["userName"] = a.UserName;
				p.BaseData["displayName"] = a.DisplayName;
				p.BaseData["email"] = a.Email;
				p.BaseData["homeVenue"] = a.HomeVenue;
				p.BaseData["facebookId"] = a.FacebookId;
				p.BaseData["passwordSalt"] = a.Salt;
				p.BaseData["passwordHash"] = a.PasswordHash;
				p.BaseData["created"] = a.Created;
				p.BaseData["data"] = a.Data;
				players.BaseData[a.Id] = p;
			}
			var boards = new GSData();
			foreach (var pair in leaderboards)
			{
				var list = new List<object>();
				foreach (var r in pair.Value)
				{
					var item = new GSData();
					item.BaseData["userId"] = r.UserId;
					item.BaseData["SCORE"] = r.Score;
					item.BaseData["when"] = r.When;
					foreach (var v in r.Values.BaseData)
						item.BaseData[v.Key] = v.Value;
					list.Add(item);
				}
				boards.BaseData[pair.Key] = list;
			}
			var root = new GSData();
			root.BaseData["players"] = players;
			root.BaseData["leaderboards"] = boards;

			var path = FilePath;
			var dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			var temp = path + ".tmp";
			File.WriteAllText(temp, GSJson.WriteValue(root, true));
			File.Move(temp, path, true);
		}

		#endregion
	}
}
