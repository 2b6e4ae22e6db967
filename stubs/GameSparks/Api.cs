// Stand-in for the GameSparks SDK's request/response API (GameSparks.Api, .Api.Requests,
// .Api.Responses, .Api.Messages): the requests the game sends, with fluent setters and
// Send(callback), and the responses they get. Each request is handled at once by the in-process
// backend (Stubs.GameSparksBackend); its callback runs on a later frame (see GS.cs).
using System;
using System.Collections.Generic;
using GameSparks.Core;
using Stubs;

namespace GameSparks.Api
{
	/// <summary>What every answer of the service carries.</summary>
	public abstract class GSTypedResponse
	{
		GSData errors;

		/// <summary>The errors by field (e.g. "USERNAME": "TAKEN"), or null when there are none.</summary>
		public GSData Errors
		{
			get { return errors; }
			internal set { errors = value; }
		}

		public bool HasErrors { get { return errors != null && errors.BaseData.Count > 0; } }

		/// <summary>What the cloud code added to the answer (never null).</summary>
		public GSData ScriptData { get; internal set; }

		protected GSTypedResponse()
		{
			ScriptData = new GSData();
		}

		internal void AddError(string key, string value)
		{
			if (errors == null)
				errors = new GSData();
			errors.BaseData[key] = value;
		}
	}

	/// <summary>Base of the requests: sends to the backend and calls back on a later frame.</summary>
	public abstract class GSTypedRequest<TRequest, TResponse>
		where TRequest : GSTypedRequest<TRequest, TResponse>
		where TResponse : GSTypedResponse, new()
	{
		internal GSData scriptData;

		public TRequest SetScriptData(GSRequestData data)
		{
			scriptData = data == null ? null : new GSData(data.BaseData);
			return (TRequest)this;
		}

		internal abstract void Handle(TResponse response);

		public void Send(Action<TResponse> callback)
		{
			var response = new TResponse();
			try
			{
				Handle(response);
			}
			catch (Exception ex)
			{
				response.AddError("error", ex.Message);
			}
			if (callback != null)
				GSCallbacks.Post(() => callback(response));
		}
	}
}

namespace GameSparks.Api.Responses
{
	public class AuthenticationResponse : GameSparks.Api.GSTypedResponse
	{
		public string UserId { get; internal set; }
		public string DisplayName { get; internal set; }
		public bool? NewPlayer { get; internal set; }
	}

	public class RegistrationResponse : GameSparks.Api.GSTypedResponse
	{
		public string UserId { get; internal set; }
		public string DisplayName { get; internal set; }
		public bool? NewPlayer { get; internal set; }
	}

	public class FacebookConnectResponse : GameSparks.Api.GSTypedResponse
	{
		public string UserId { get; internal set; }
		public string DisplayName { get; internal set; }
		public bool? NewPlayer { get; internal set; }
	}

	public class ChangeUserDetailsResponse : GameSparks.Api.GSTypedResponse
	{
	}

	public class LogEventResponse : GameSparks.Api.GSTypedResponse
	{
	}

	/// <summary>One row of a leaderboard.</summary>
	public class LeaderboardData
	{
		readonly GSData values;

		internal LeaderboardData(long rank, string userId, string userName, GSData values)
		{
			Rank = rank;
			UserId = userId;
			UserName = userName;
			this.values = values ?? new GSData();
		}

		public long? Rank { get; private set; }
		public string UserId { get; private set; }
		public string UserName { get; private set; }

		/// <summary>A number posted with the score (e.g. "SCORE", "LEVEL"), or null.</summary>
		public long? GetNumberValue(string name)
		{
			return values.GetLong(name);
		}

		/// <summary>A text posted with the score (e.g. "SID"), or null.</summary>
		public string GetStringValue(string name)
		{
			return values.GetString(name);
		}
	}

	public class LeaderboardDataResponse : GameSparks.Api.GSTypedResponse
	{
		public LeaderboardDataResponse()
		{
			Data = new List<LeaderboardData>();
		}

		public string LeaderboardShortCode { get; internal set; }

		/// <summary>The rows, best first.</summary>
		public IList<LeaderboardData> Data { get; internal set; }
	}
}

namespace GameSparks.Api.Requests
{
	using GameSparks.Api.Responses;

	/// <summary>
	/// Logs a player in. Cloud code may answer it instead (the scriptData's "action"), in which case
	/// the answer comes back in Errors and nobody is logged in.
	/// </summary>
	public class AuthenticationRequest : GameSparks.Api.GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
	{
		string userName, password;

		public AuthenticationRequest SetUserName(string value)
		{
			userName = value;
			return this;
		}

		public AuthenticationRequest SetPassword(string value)
		{
			password = value;
			return this;
		}

		internal override void Handle(AuthenticationResponse response)
		{
			GameSparksBackend.Authenticate(userName, password, scriptData, response);
		}
	}

	/// <summary>Makes an account and logs it in.</summary>
	public class RegistrationRequest : GameSparks.Api.GSTypedRequest<RegistrationRequest, RegistrationResponse>
	{
		string userName, password, displayName;

		public RegistrationRequest SetUserName(string value)
		{
			userName = value;
			return this;
		}

		public RegistrationRequest SetPassword(string value)
		{
			password = value;
			return this;
		}

		public RegistrationRequest SetDisplayName(string value)
		{
			displayName = value;
			return this;
		}

		internal override void Handle(RegistrationResponse response)
		{
			GameSparksBackend.Register(userName, password, displayName, scriptData, response);
		}
	}

	/// <summary>
	/// Logs in the player whose account is connected to the Facebook login of this access token.
	/// With no such account one is made (with the user name given), unless told not to.
	/// </summary>
	public class FacebookConnectRequest : GameSparks.Api.GSTypedRequest<FacebookConnectRequest, FacebookConnectResponse>
	{
		string accessToken, userName, displayName;
		bool doNotCreateNewPlayer;

		public FacebookConnectRequest SetAccessToken(string value)
		{
			accessToken = value;
			return this;
		}

		public FacebookConnectRequest SetDoNotCreateNewPlayer(bool value)
		{
			doNotCreateNewPlayer = value;
			return this;
		}

		public FacebookConnectRequest SetUserName(string value)
		{
			userName = value;
			return this;
		}

		public FacebookConnectRequest SetDisplayName(string value)
		{
			displayName = value;
			return this;
		}

		internal override void Handle(FacebookConnectResponse response)
		{
			GameSparksBackend.FacebookConnect(accessToken, doNotCreateNewPlayer, userName, displayName, scriptData, response);
		}
	}

	/// <summary>Changes the logged-in player's user name and display name.</summary>
	public class ChangeUserDetailsRequest : GameSparks.Api.GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
	{
		string userName, displayName;

		public ChangeUserDetailsRequest SetUserName(string value)
		{
			userName = value;
			return this;
		}

		public ChangeUserDetailsRequest SetDisplayName(string value)
		{
			displayName = value;
			return this;
		}

		internal override void Handle(ChangeUserDetailsResponse response)
		{
			GameSparksBackend.ChangeUserDetails(userName, displayName, response);
		}
	}

	/// <summary>Runs a cloud event of the logged-in player with its attributes.</summary>
	public class LogEventRequest : GameSparks.Api.GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		string eventKey;
		readonly GSData attributes = new GSData();

		public LogEventRequest SetEventKey(string value)
		{
			eventKey = value;
			return this;
		}

		public LogEventRequest SetEventAttribute(string name, string value)
		{
			attributes.BaseData[name] = value;
			return this;
		}

		public LogEventRequest SetEventAttribute(string name, long value)
		{
			attributes.BaseData[name] = value;
			return this;
		}

		public LogEventRequest SetEventAttribute(string name, GSData value)
		{
			attributes.BaseData[name] = value == null ? null : new GSData(value.BaseData);
			return this;
		}

		internal override void Handle(LogEventResponse response)
		{
			GameSparksBackend.LogEvent(eventKey, attributes, response);
		}
	}

	/// <summary>Reads the top rows of a leaderboard ("CODE" or a partition "CODE.FIELD.value").</summary>
	public class LeaderboardDataRequest : GameSparks.Api.GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
	{
		string shortCode;
		long entryCount = 50;

		public LeaderboardDataRequest SetLeaderboardShortCode(string value)
		{
			shortCode = value;
			return this;
		}

		public LeaderboardDataRequest SetEntryCount(long value)
		{
			entryCount = value;
			return this;
		}

		internal override void Handle(LeaderboardDataResponse response)
		{
			GameSparksBackend.ReadLeaderboard(shortCode, entryCount, response);
		}
	}
}

namespace GameSparks.Api.Messages
{
	/// <summary>
	/// A message the service pushes to the player. The scripts import this namespace but handle no
	/// message; the backend stand-in sends none.
	/// </summary>
	public abstract class GSMessage
	{
		public GSData Data { get; protected set; }
	}
}
