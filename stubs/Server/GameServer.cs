// Stand-in for the game's web server (PHP endpoints): questions, categories and votes, venues,
// beacon venues, contests with their countdown, images and the avatar upload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs.Web;

namespace Stubs.Server
{
	public static partial class WebServers
	{
		static WebResponse GameServer(WebRequest request, string path)
		{
			if (path.StartsWith("/images/"))
				return Image(path);

			if (request.Method != "POST")
				return Text(405, "Method Not Allowed");

			switch (path)
			{
				case "/endless.php":
					return EndlessQuestions();
				case "/fetchQuestions.php":
					return SessionQuestions(FormValue(request, "SessionID"));
				case "/category.php":
					if (FormValue(request, "Category") != null)
						return Vote(FormValue(request, "SessionID"), FormValue(request, "Username"), FormValue(request, "Category"));
					return Json(200, seed.categories);
				case "/venue.php":
					return Json(200, seed.venues.Select(x => Obj("Vid", x.id, "Vname", x.name, "MaxStars", x.maxStars)).ToList());
				case "/beacons.php":
					return Json(200, seed.venues.Where(x => x.beacons != null && x.beacons.Count > 0)
						.Select(x => Obj("Vid", x.id, "Vname", x.name, "MaxStars", x.maxStars, "Beacons", x.beacons,
							"GreetingMessage", x.greeting, "PromoMessage", x.promo, "ThanksMessage", x.thanks)).ToList());
				case "/fetchSession_1.php":
					return FindSession(seed.contests.FirstOrDefault(x => string.Equals(x.code, (FormValue(request, "SessionId") ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)),
						"No contest with this code");
				case "/findSessionByVenue.php":
					return FindSession(seed.contests.FirstOrDefault(x => x.venueId == FormValue(request, "VenueID")),
						"No contest at this venue");
			}
			return Text(404, "Not Found");
		}

		static WebResponse Image(string path)
		{
			string file = Path.GetFileNameWithoutExtension(path);
			if (path.EndsWith(".png"))
			{
				if (path.StartsWith("/images/category/"))
				{
					bool selected = file.EndsWith("_select");
					string name = selected ? file.Substring(0, file.Length - "_select".Length) : file;
					if (seed.categories.Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase)))
						return selected ? Png(250, 200, 60) : Png(200, 200, 200);
				}
				else if (path.StartsWith("/images/question/q"))
				{
					SeedQuestion question = seed.questions.FirstOrDefault(x => "q" + x.Qid == file);
					if (question != null && question.HasImage)
						return Png(180, 210, 240);
				}
				else if (path.StartsWith("/images/venue/venue"))
				{
					if (FindVenue(file.Substring("venue".Length)) != null)
						return Png(120, 60, 40);
				}
			}
			return Text(404, "Not Found");
		}

		static WebResponse EndlessQuestions()
		{
			List<SeedQuestion> picked = seed.questions.OrderBy(x => random.Next()).Take(seed.endlessCount).ToList();
			return Json(200, picked);
		}

		#region Contests

		/// <summary>
		/// A contest runs in cycles from its first look-up: a countdown of waitSeconds, then a game
		/// of playSeconds, then the next cycle's countdown. While a game runs, the next one is offered.
		/// </summary>
		static WebResponse FindSession(SeedContest contest, string notFound)
		{
			if (contest == null)
				return Json(200, Obj("error", notFound));

			long now = NowMs();
			long origin;
			if (!state.contestOrigins.TryGetValue(contest.code, out origin))
			{
				origin = now;
				state.contestOrigins[contest.code] = origin;
			}
			long wait = contest.waitSeconds * 1000L;
			long cycleLength = wait + contest.playSeconds * 1000L;
			long elapsed = Math.Max(0, now - origin);
			int cycle = (int)(elapsed / cycleLength);
			long phase = elapsed % cycleLength;
			double remain;
			if (phase < wait)
			{
				remain = (wait - phase) / 1000.0;
			}
			else
			{
				cycle++;
				remain = (cycleLength - phase + wait) / 1000.0;
			}

			string sessionId = contest.code + "-" + cycle;
			if (!state.sessions.ContainsKey(sessionId))
			{
				state.sessions[sessionId] = new Instance { code = contest.code, cycle = cycle };
				// only the last few cycles of a contest are kept
				foreach (string old in state.sessions.Where(x => x.Value.code == contest.code && x.Value.cycle < cycle - 2).Select(x => x.Key).ToList())
					state.sessions.Remove(old);
			}
			Save();

			SeedVenue venue = FindVenue(contest.venueId);
			return Json(200, Obj("SessionId", sessionId, "TimeRemain", Math.Round(remain, 2), "TriviaNight", contest.triviaNight,
				"VenueID", contest.venueId, "ShortName", venue == null ? string.Empty : venue.shortName));
		}

		static WebResponse Vote(string sessionId, string username, string category)
		{
			Instance session;
			if (string.IsNullOrEmpty(sessionId) || !state.sessions.TryGetValue(sessionId, out session))
				return Text(404, "error: session not found");
			string name = seed.categories.FirstOrDefault(x => string.Equals(x, (category ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
			if (name == null)
				return Text(400, "error: unknown category");
			if (session.questions.Count > 0)
				return Text(200, "Voting is closed");

			username = username ?? string.Empty;
			List<string> votes;
			if (!session.votes.TryGetValue(username, out votes))
			{
				votes = new List<string>();
				session.votes[username] = votes;
			}
			if (votes.Contains(name))
				return Text(200, "Vote already counted");
			if (votes.Count >= 2)
				return Text(409, "error: two categories already chosen");
			votes.Add(name);
			Save();
			return Text(200, "Vote counted");
		}

		/// <summary>
		/// Drawn once per session, when first fetched: the most-voted categories come first, the rest
		/// in an order fixed by the session id; the last question is the swap reserve.
		/// </summary>
		static WebResponse SessionQuestions(string sessionId)
		{
			Instance session;
			if (string.IsNullOrEmpty(sessionId) || !state.sessions.TryGetValue(sessionId, out session))
				return Text(404, "error: session not found");

			if (session.questions.Count == 0)
			{
				var order = new Random(StableHash(sessionId));
				Dictionary<string, int> tally = seed.categories.ToDictionary(x => x, x => session.votes.Values.Count(v => v.Contains(x)));
				List<string> categories = seed.categories
					.Select((name, index) => new { name, index, shuffle = order.Next() })
					.OrderByDescending(x => tally[x.name])
					.ThenBy(x => tally[x.name] > 0 ? x.index : x.shuffle)
					.Select(x => x.name).ToList();
				List<SeedQuestion> pool = categories
					.SelectMany(c => seed.questions.Where(q => q.Category == c).OrderBy(q => order.Next()))
					.Take(seed.sessionCount).ToList();
				List<SeedQuestion> played = pool.Take(pool.Count - 1).OrderBy(q => order.Next()).ToList();
				played.Add(pool.Last());
				session.questions = played.Select(q => q.Qid).ToList();
				Save();
			}
			return Json(200, session.questions.Select(id => seed.questions.First(q => q.Qid == id)).ToList());
		}

		static int StableHash(string text)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char c in text)
					hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		#endregion

		static WebResponse UpdateAvatar(WebRequest request)
		{
			if (request.Method != "POST")
				return Text(405, "Method Not Allowed");
			string token = FormValue(request, "Avatar");
			if (string.IsNullOrEmpty(token))
				return Text(400, "error: missing avatar token");
			byte[] image;
			if (request.Files == null || !request.Files.TryGetValue("AvatarImage", out image) || image == null
				|| image.Length < 8 || image[0] != 137 || image[1] != 80 || image[2] != 78 || image[3] != 71)
				return Text(400, "error: AvatarImage must be a PNG");

			string folder = Path.Combine(dataPath, "server-avatars");
			Directory.CreateDirectory(folder);
			string name = new string(token.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_').ToArray());
			File.WriteAllBytes(Path.Combine(folder, name + ".png"), image);
			return Text(200, "Avatar updated");
		}
	}
}
