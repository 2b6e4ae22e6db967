// Stands in for the Facebook SDK for Unity (Facebook.Unity): init, login with read permissions,
// the Graph API calls for the player's profile and picture, and the share-link dialog. It signs in
// only the account the run gives it (FACEBOOK_ACCOUNT="id;Full Name;email", or
// Stubs.Services.FacebookStandIn.SetAccount from a test); with none, the login is cancelled.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
		IDictionary<string, object> ResultDictionary { get; }
		UnityEngine.Texture2D Texture { get; }
	}

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}

	public class AccessToken
	{
		internal AccessToken(string tokenString, string userId) { TokenString = tokenString; UserId = userId; }
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
	}

	class Result : ILoginResult, IGraphResult, IShareResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public UnityEngine.Texture2D Texture { get; set; }
		public string PostId { get; set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; internal set; }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) UnityEngine.EngineHost.Call(() => onInitComplete());
		}

		/// <summary>
		/// No login dialog appears in this stub, unlike the Facebook SDK: the permissions are
		/// ignored, and the run's account is signed in at once with a made-up token, or the login
		/// comes back cancelled when no account is set.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var result = new Result();
			var account = Stubs.Services.FacebookStandIn.Account;
			if (!IsInitialized)
				result.Error = "FB.Init has not been called";
			else if (account == null)
			{
				result.Cancelled = true;
				UnityEngine.EngineHost.Say("facebook login: cancelled (no account given)");
			}
			else
			{
				AccessToken.CurrentAccessToken = new AccessToken("fbtoken-" + account.Id + "-" + Guid.NewGuid().ToString("N").Substring(0, 8), account.Id);
				result.AccessToken = AccessToken.CurrentAccessToken;
				UnityEngine.EngineHost.Say("facebook login: " + account.Name);
			}
			if (callback != null) UnityEngine.EngineHost.Call(() => callback(result));
		}

		/// <summary>
		/// Graph API of the signed-in user: "/me?fields=..." gives id, name, email (those asked
		/// for); "/me/picture..." gives a square picture (width/height from the query, default 128).
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			var result = new Result();
			var account = Stubs.Services.FacebookStandIn.Account;
			string path = query.Split('?')[0].TrimEnd('/');
			var args = ParseQuery(query);
			// The HTTP method is ignored, and no request reaches the Graph API. Only the signed-in
			// account's /me and /me/picture are answered, and any other path gets a 404 error
			// text.
			if (!IsLoggedIn || account == null || account.Id != AccessToken.CurrentAccessToken.UserId)
				result.Error = "401 Unauthorized: no signed-in user";
			else if (path == "/me" || path == "me")
			{
				string fields;
				if (!args.TryGetValue("fields", out fields)) fields = "id,name";
				var data = new Dictionary<string, object>();
				foreach (var f in fields.Split(','))
				{
					switch (f.Trim())
					{
						case "id": data["id"] = account.Id; break;
						case "name": data["name"] = account.Name; break;
						case "email": if (!string.IsNullOrEmpty(account.Email)) data["email"] = account.Email; break;
					}
				}
				result.ResultDictionary = data;
			}
			else if (path == "/me/picture" || path == "me/picture")
			{
				int w = 128, h = 128;
				string v;
				if (args.TryGetValue("width", out v)) int.TryParse(v, out w);
				if (args.TryGetValue("height", out v)) int.TryParse(v, out h);
				// A new texture of the asked size stands in for the account's profile photo, and
				// no image is downloaded.
				result.Texture = new UnityEngine.Texture2D(w, h, UnityEngine.TextureFormat.ARGB32, false);
				result.ResultDictionary = new Dictionary<string, object>();
			}
			else
				result.Error = "404 Not Found: " + path;
			if (callback != null) UnityEngine.EngineHost.Call(() => callback(result));
		}

		public static void ShareLink(Uri contentURL, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			var result = new Result();
			// No share dialog is shown in this stub, unlike the SDK. While logged in, the link is
			// recorded at once, with a post id of the account id, an underscore and the share
			// count (the second share by account 42 gives 42_2); otherwise the result is
			// cancelled.
			if (!IsLoggedIn)
				result.Cancelled = true;
			else
			{
				result.PostId = Stubs.Services.FacebookStandIn.RecordShare(contentURL, contentTitle, contentDescription);
			}
			if (callback != null) UnityEngine.EngineHost.Call(() => callback(result));
		}

		static Dictionary<string, string> ParseQuery(string query)
		{
			var args = new Dictionary<string, string>();
			int q = query.IndexOf('?');
			if (q < 0) return args;
			foreach (var pair in query.Substring(q + 1).Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0) args[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
			}
			return args;
		}
	}
}

namespace Stubs.Services
{
	public static class FacebookStandIn
	{
		public class FacebookAccount
		{
			public string Id, Name, Email;
		}

		public class LinkShare
		{
			public string Url, Title, Description, PostId;
		}

		/// <summary>The account Facebook signs in; null = none (login cancelled).</summary>
		public static FacebookAccount Account { get; private set; }

		/// <summary>Links shared in this run (for tests).</summary>
		public static readonly List<LinkShare> Shares = new List<LinkShare>();

		/// <summary>Tests: the account the run gives (null id = none).</summary>
		public static void SetAccount(string id, string name, string email)
		{
			Account = string.IsNullOrEmpty(id) ? null : new FacebookAccount { Id = id, Name = name ?? string.Empty, Email = email ?? string.Empty };
		}

		/// <summary>"id;Full Name;email" (name and e-mail optional); empty or null = no account.</summary>
		internal static void Reset(string setting)
		{
			Shares.Clear();
			Facebook.Unity.AccessToken.CurrentAccessToken = null;
			Facebook.Unity.FB.IsInitialized = false;
			Account = null;
			if (string.IsNullOrWhiteSpace(setting)) return;
			var parts = setting.Split(';');
			SetAccount(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : null, parts.Length > 2 ? parts[2].Trim() : null);
		}

		static string AccessTokenUser()
		{
			var token = Facebook.Unity.AccessToken.CurrentAccessToken;
			return token == null ? "0" : token.UserId;
		}

		internal static string RecordShare(Uri url, string title, string description)
		{
			var share = new LinkShare { Url = url == null ? string.Empty : url.ToString(), Title = title, Description = description, PostId = (Account == null ? AccessTokenUser() : Account.Id) + "_" + (Shares.Count + 1) };
			Shares.Add(share);
			UnityEngine.EngineHost.Say("facebook share: " + share.Url + (string.IsNullOrEmpty(title) ? "" : " \"" + title + "\""));
			return share.PostId;
		}
	}
}
