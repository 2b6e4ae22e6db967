// Stand-in for the game's web server (PHP endpoints) and the rewards web API: one in-process
// handler behind WWW, routed by host and path, answering from stubs/data/server-seed.json and its
// own state, saved as server-state.json in the game's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using LitJson;
using Stubs.Web;

namespace Stubs.Server
{
	public static partial class WebServers
	{
		/// <summary>The servers' clock (UTC); a host may point it at the game's clock.</summary>
		public static Func<DateTime> Clock = () => DateTime.UtcNow;

		static readonly object gate = new object();
		static readonly Random random = new Random();
		static Seed seed;
		static State state;
		static string dataPath;

		public static string StatePath { get { return Path.Combine(dataPath, "server-state.json"); } }

		/// <summary>Registers the handler and loads the seed and the saved state of this run's data folder.</summary>
		public static void Install()
		{
			lock (gate)
			{
				dataPath = UnityEngine.EngineHost.DataPath;
				Directory.CreateDirectory(dataPath);
				seed = LoadSeed();
				state = LoadState();
			}
			WebRouter.Register(Handle);
		}

		/// <summary>Test hook: adds stars at a venue to the rewards player with that e-mail.</summary>
		public static void AddStars(string email, string venueId, int count)
		{
			lock (gate)
			{
				Player player = FindPlayerByEmail(email);
				if (player == null)
					throw new ArgumentException("No rewards player with e-mail " + email);
				StarRecord stars = GetStars(player.playerId, venueId);
				stars.total += count;
				stars.available += count;
				Save();
			}
		}

		/// <summary>Test hook: the right answer to a seeded question, by its text; null when unknown.</summary>
		public static string AnswerTo(string questionText)
		{
			lock (gate)
			{
				SeedQuestion question = seed.questions.FirstOrDefault(x => x.Question == questionText);
				return question == null ? null : question.Answer;
			}
		}

		static WebResponse Handle(WebRequest request)
		{
			Uri uri;
			if (!Uri.TryCreate(request.Url, UriKind.Absolute, out uri))
				return null;
			string host = uri.Host.ToLowerInvariant();
			string path = Uri.UnescapeDataString(uri.AbsolutePath);

			lock (gate)
			{
				if (seed == null)
					return null;
				try
				{
					if (path == "/updateAvatar.php")
						return UpdateAvatar(request);
					switch (host)
					{
						case "game-server.example":
						case "quiz-host.example":
						case "beacon-host.example":
						case "venue.quizhost.example":
						case "venue.trivia-backend.example":
						case "venue.example":
							return GameServer(request, path);
						case "rewards-api.example":
							return RewardsApi(request, path, ParseQuery(uri.Query));
					}
					return null;
				}
				catch (Exception e)
				{
					return Text(500, "error: " + e.Message);
				}
			}
		}

		#region Seed and state

		class Seed
		{
			public int endlessCount;
			public int sessionCount;
			public List<string> categories;
			public List<SeedVenue> venues;
			public List<SeedContest> contests;
			public List<SeedReward> rewards;
			public List<SeedPlayer> players;
			public List<SeedQuestion> questions;
		}

		class SeedVenue
		{
			public string id;
			public string name;
			public string shortName;
			public int maxStars;
			public List<string> beacons;
			public string greeting;
			public string promo;
			public string thanks;
			public string terms;
		}

		class SeedContest
		{
			public string code;
			public string venueId;
			public int triviaNight;
			public int waitSeconds;
			public int playSeconds;
		}

		class SeedReward
		{
			public string rewardId;
			public string venueId;
			public string description;
			public int starsRequired;
			public int redeemLimit;
		}

		class SeedPlayer
		{
			public string email;
			public string displayName;
			public string firstName;
		}

		// Field names are those of the game's QuestionModel, so a question goes out as it is.
		class SeedQuestion
		{
			public string Qid;
			public string Question;
			public string Answer;
			public string Option1;
			public string Option2;
			public string Option3;
			public string Option4;
			public bool IsBonus;
			public bool HasImage;
			public string Category;
		}

		class State
		{
			public long created;
			public int nextPlayer = 1;
			public int nextRecord = 1;
			public int nextPos = 1;
			public List<Player> players = new List<Player>();
			public List<StarRecord> stars = new List<StarRecord>();
			public List<Registration> registrations = new List<Registration>();
			public List<Redemption> redemptions = new List<Redemption>();
			// contest code -> time (ms) its first cycle began: when it was first looked up
			public Dictionary<string, long> contestOrigins = new Dictionary<string, long>();
			// session id ("code-cycle") -> votes and drawn questions
			public Dictionary<string, Instance> sessions = new Dictionary<string, Instance>();
		}

		class Player
		{
			public string playerId;
			public string email;
			public string displayName;
			public string firstName;
			public long created;
		}

		class StarRecord
		{
			public string id;
			public string playerId;
			public string venueId;
			public int total;
			public int available;
			public int pending;
			public int redeemed;
		}

		class Registration
		{
			public string venueId;
			public string playerId;
			public string firstName;
			public string lastName;
			public string phoneNumber;
			public string birthDate;
			public int age;
			public string sex;
			public bool acceptedTos;
			public bool optInOffers;
		}

		class Redemption
		{
			public string id;
			public string playerId;
			public string rewardId;
			public string venueId;
			public string serverId;
			public string posRewardId;
			public int stars;
			public long time;
		}

		class Instance
		{
			public string code;
			public int cycle;
			// username -> categories voted for
			public Dictionary<string, List<string>> votes = new Dictionary<string, List<string>>();
			// drawn question ids, the swap reserve last; empty until the questions are first fetched
			public List<string> questions = new List<string>();
		}

		static Seed LoadSeed()
		{
			string file = Path.Combine(AppContext.BaseDirectory, "data", "server-seed.json");
			if (!File.Exists(file))
				file = Path.Combine(Path.GetDirectoryName(typeof(WebServers).Assembly.Location), "data", "server-seed.json");
			return JsonMapper.ToObject<Seed>(File.ReadAllText(file));
		}

		static State LoadState()
		{
			string file = Path.Combine(dataPath, "server-state.json");
			if (File.Exists(file))
			{
				try
				{
					return JsonMapper.ToObject<State>(File.ReadAllText(file));
				}
				catch (Exception)
				{
					// an unreadable state is started afresh from the seed
				}
			}
			var fresh = new State();
			fresh.created = NowMs();
			foreach (SeedPlayer p in seed.players)
				fresh.players.Add(new Player { playerId = NewPlayerId(fresh), email = p.email, displayName = p.displayName, firstName = p.firstName, created = fresh.created });
			state = fresh;
			Save();
			return fresh;
		}

		static void Save()
		{
			string file = StatePath;
			File.WriteAllText(file + ".tmp", JsonMapper.ToJson(state));
			File.Move(file + ".tmp", file, true);
		}

		static long NowMs()
		{
			return new DateTimeOffset(Clock().ToUniversalTime()).ToUnixTimeMilliseconds();
		}

		static string NewPlayerId(State s)
		{
			return string.Format("rp-{0:0000}", s.nextPlayer++);
		}

		#endregion

		#region Request and response helpers

		static Dictionary<string, string> ParseQuery(string query)
		{
			var result = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(query))
				return result;
			foreach (string pair in query.Substring(1).Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf('=');
				string key = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
				string value = eq < 0 ? string.Empty : Unescape(pair.Substring(eq + 1));
				if (!result.ContainsKey(key))
					result[key] = value;
			}
			return result;
		}

		static string Unescape(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		static string FormValue(WebRequest request, string name)
		{
			string value;
			if (request.Form != null && request.Form.TryGetValue(name, out value))
				return value;
			return null;
		}

		static JsonData ReadJsonBody(WebRequest request)
		{
			if (request.Body == null || request.Body.Length == 0)
				return null;
			return JsonMapper.ToObject(Encoding.UTF8.GetString(request.Body));
		}

		static WebResponse Text(int status, string text, string contentType = "text/plain; charset=utf-8")
		{
			var response = new WebResponse { Status = status, Body = Encoding.UTF8.GetBytes(text) };
			response.Headers["Content-Type"] = contentType;
			return response;
		}

		static WebResponse Json(int status, object value)
		{
			return Text(status, JsonMapper.ToJson(value), "application/json");
		}

		static WebResponse Png(byte r, byte g, byte b)
		{
			var response = new WebResponse { Body = BlankPng(64, 64, r, g, b) };
			response.Headers["Content-Type"] = "image/png";
			return response;
		}

		static Dictionary<string, object> Obj(params object[] keysAndValues)
		{
			var result = new Dictionary<string, object>();
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
				result[(string)keysAndValues[i]] = keysAndValues[i + 1];
			return result;
		}

		static SeedVenue FindVenue(string venueId)
		{
			return seed.venues.FirstOrDefault(x => x.id == venueId);
		}

		static Player FindPlayer(string playerId)
		{
			return state.players.FirstOrDefault(x => x.playerId == playerId);
		}

		static Player FindPlayerByEmail(string email)
		{
			if (string.IsNullOrEmpty(email))
				return null;
			return state.players.FirstOrDefault(x => string.Equals(x.email, email.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		static StarRecord GetStars(string playerId, string venueId)
		{
			StarRecord stars = state.stars.FirstOrDefault(x => x.playerId == playerId && x.venueId == venueId);
			if (stars == null)
			{
				stars = new StarRecord { id = playerId + ":" + venueId, playerId = playerId, venueId = venueId };
				state.stars.Add(stars);
			}
			return stars;
		}

		#endregion

		#region Blank PNG

		static readonly Dictionary<uint, byte[]> pngCache = new Dictionary<uint, byte[]>();
		static uint[] crcTable;

		/// <summary>A valid PNG of one plain colour (8-bit RGB).</summary>
		static byte[] BlankPng(int width, int height, byte r, byte g, byte b)
		{
			uint key = (uint)(r << 16 | g << 8 | b);
			byte[] cached;
			if (width == 64 && height == 64 && pngCache.TryGetValue(key, out cached))
				return cached;

			var raw = new byte[height * (1 + width * 3)];
			for (int y = 0; y < height; y++)
			{
				int row = y * (1 + width * 3);
				raw[row] = 0;
				for (int x = 0; x < width; x++)
				{
					raw[row + 1 + x * 3] = r;
					raw[row + 2 + x * 3] = g;
					raw[row + 3 + x * 3] = b;
				}
			}
			byte[] compressed;
			using (var ms = new MemoryStream())
			{
				using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
					z.Write(raw, 0, raw.Length);
				compressed = ms.ToArray();
			}

			var header = new byte[13];
			WriteBigEndian(header, 0, (uint)width);
			WriteBigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 2;

			using (var png = new MemoryStream())
			{
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				WriteChunk(png, "IHDR", header);
				WriteChunk(png, "IDAT", compressed);
				WriteChunk(png, "IEND", new byte[0]);
				byte[] bytes = png.ToArray();
				if (width == 64 && height == 64)
					pngCache[key] = bytes;
				return bytes;
			}
		}

		static void WriteChunk(Stream stream, string type, byte[] data)
		{
			var length = new byte[4];
			WriteBigEndian(length, 0, (uint)data.Length);
			stream.Write(length, 0, 4);
			byte[] typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			stream.Write(typeAndData, 0, typeAndData.Length);
			var crc = new byte[4];
			WriteBigEndian(crc, 0, Crc32(typeAndData));
			stream.Write(crc, 0, 4);
		}

		static void WriteBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		static uint Crc32(byte[] data)
		{
			if (crcTable == null)
			{
				crcTable = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					crcTable[n] = c;
				}
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
				crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		#endregion
	}
}
