// Stand-in plumbing: WWW (the engine stand-in) hands every request here, in process; nothing goes
// on the network. The server stand-ins register a handler; a null answer means no server is there.
using System;
using System.Collections.Generic;

namespace Stubs.Web
{
	public class WebRequest
	{
		public string Url;
		public string Method;                      // "GET" or "POST"
		public Dictionary<string, string> Form;    // WWWForm fields (POST), else empty
		public Dictionary<string, byte[]> Files;   // WWWForm binary fields, by field name
		public byte[] Body;                        // raw post data (WWW(url, bytes, headers)), else null
		public Dictionary<string, string> Headers;

		public Uri Uri { get { return new Uri(Url); } }
		public string Path { get { return Uri.AbsolutePath; } }
	}

	public class WebResponse
	{
		public int Status = 200;
		public byte[] Body = new byte[0];
		public Dictionary<string, string> Headers = new Dictionary<string, string>();
	}

	public static class WebRouter
	{
		static readonly List<Func<WebRequest, WebResponse>> handlers = new List<Func<WebRequest, WebResponse>>();

		public static void Register(Func<WebRequest, WebResponse> handler)
		{
			if (!handlers.Contains(handler))
				handlers.Add(handler);
		}

		public static void Clear()
		{
			handlers.Clear();
		}

		/// <summary>The first handler that answers; null when no server serves that host and path.</summary>
		public static WebResponse Send(WebRequest request)
		{
			foreach (var handler in handlers)
			{
				var response = handler(request);
				if (response != null)
					return response;
			}
			return null;
		}
	}
}
