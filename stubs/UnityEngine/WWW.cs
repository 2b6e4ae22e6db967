// Stand-in for the Unity engine: WWW and WWWForm; a request is answered in process by Stubs.Web.WebRouter, nothing goes on the network.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Stubs.Web;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly Dictionary<string, string> fields = new Dictionary<string, string>();
		internal readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

		public void AddField(string fieldName, string value)
		{
			fields[fieldName] = value ?? string.Empty;
		}

		public void AddField(string fieldName, int i)
		{
			fields[fieldName] = i.ToString();
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			files[fieldName] = contents;
		}

		internal Dictionary<string, string> headers
		{
			get
			{
				var h = new Dictionary<string, string>();
				h["Content-Type"] = files.Count > 0 ? "multipart/form-data" : "application/x-www-form-urlencoded";
				return h;
			}
		}
	}

	/// <summary>Sent at construction and done at once; "yield return www" resumes the next frame.</summary>
	public class WWW : IDisposable
	{
		readonly WebResponse response;
		readonly string url;
		Texture2D tex;

		public WWW(string url) : this(url, "GET", null, null, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, "POST", form.fields, form.files, null, form.headers)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
			: this(url, postData == null ? "GET" : "POST", null, null, postData, headers)
		{
		}

		WWW(string url, string method, Dictionary<string, string> form, Dictionary<string, byte[]> files, byte[] body, Dictionary<string, string> headers)
		{
			this.url = url;
			var request = new WebRequest
			{
				Url = url,
				Method = method,
				Form = form == null ? new Dictionary<string, string>() : new Dictionary<string, string>(form),
				Files = files == null ? new Dictionary<string, byte[]>() : new Dictionary<string, byte[]>(files),
				Body = body,
				Headers = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers)
			};
			try
			{
				response = WebRouter.Send(request);
				if (response == null)
					error = "Cannot resolve destination host";
			}
			catch (Exception e)
			{
				EngineHost.ReportException(e);
				error = "500 Internal Server Error";
			}
			if (response != null && response.Status >= 400)
				error = response.Status + " " + ReasonPhrase(response.Status);
			isDone = true;
		}

		static string ReasonPhrase(int status)
		{
			if (!Enum.IsDefined(typeof(System.Net.HttpStatusCode), status))
				return "Error";
			return Regex.Replace(((System.Net.HttpStatusCode)status).ToString(), "(?<=[a-z])(?=[A-Z])", " ");
		}

		public bool isDone { get; private set; }

		/// <summary>Null when the request went through (whatever its body), else e.g. "404 Not Found".</summary>
		public string error { get; private set; }

		public byte[] bytes
		{
			get { return response == null ? new byte[0] : response.Body ?? new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		/// <summary>A texture loaded from the PNG body (8x8 when the body is not a PNG, as Unity's error texture).</summary>
		public Texture2D texture
		{
			get
			{
				if (tex == null)
				{
					tex = new Texture2D(8, 8) { name = url };
					tex.LoadImage(bytes);
				}
				return tex;
			}
		}

		/// <summary>As Unity's: releases the request; here nothing is held outside managed memory.</summary>
		public void Dispose()
		{
		}
	}
}
