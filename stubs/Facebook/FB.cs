// Stand-in for the Facebook SDK for Unity: sign-in and Graph answers, on the next frame, from the JSON file named by FACEBOOK_GRAPH.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod { GET, POST }

	public class FBResult
	{
		public FBResult(string text, string error)
		{
			Text = text;
			Error = error;
		}

		public string Text { get; private set; }

		public string Error { get; private set; }
	}

	/// <summary>
	/// The file: {"me": {"id": …, "first_name": …, "name": …}, "&lt;object id&gt;": {…}}, read at each call.
	/// </summary>
	public static class FB
	{
		static readonly List<string> scopes = new List<string>();
		static int photos;

		/// <summary>
		/// A fixed id here, where the SDK returns the app id set in its settings.
		/// </summary>
		public static string AppId { get { return "1"; } }

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return UserId != ""; } }

		public static string UserId { get; private set; } = "";

		public static string AccessToken { get; private set; } = "";

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			onInitComplete();
		}

		/// <summary>
		/// Empty here, where the SDK logs an app activation event to Facebook.
		/// </summary>
		public static void ActivateApp() { }

		public static void Login(string scope, FacebookDelegate callback)
		{
			JObject graph = Graph();
			if (graph != null) {
				UserId = (string)graph["me"]["id"];
				AccessToken = "token" + UserId;
				scopes.AddRange(scope.Split(','));
			}
			Answer("Login " + scope, callback, graph == null ? null : new JObject { ["user_id"] = UserId, ["access_token"] = AccessToken });
		}

		public static void Logout()
		{
			UserId = AccessToken = "";
			scopes.Clear();
		}

		/// <summary>
		/// /v2.2/me/permissions, /v2.2/me?fields=…, /v2.2/&lt;id or me&gt;/picture?…, ?ids=a,b and POST
		/// /v2.2/me/photos (with publish_actions granted); anything else is an error.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData = null)
		{
			JObject graph = Graph() ?? new JObject();
			string path = query.Split('?')[0].Replace("/v2.2", "");
			JObject answer = null;
			if (method == HttpMethod.POST) {
				if (path == "/me/photos" && scopes.Contains("publish_actions")) {
					answer = new JObject { ["id"] = "photo" + ++photos };
				}
			} else if (path == "/me/permissions") {
				answer = new JObject { ["data"] = new JArray(scopes.Distinct().Select(s => new JObject { ["permission"] = s, ["status"] = "granted" })) };
			} else if (path == "/me" && graph["me"] != null) {
				answer = (JObject)graph["me"];
				answer["friends"] = answer["friends"] ?? new JObject { ["data"] = new JArray() };
			} else if (path.EndsWith("/picture")) {
				answer = new JObject { ["data"] = new JObject { ["url"] = "https://graph.invalid" + path } };
			} else if (query.StartsWith("?ids=")) {
				answer = new JObject();
				foreach (string id in query.Substring(5).Split(',')) {
					answer[id] = graph[id];
					if (graph[id] == null) {
						answer = null;
						break;
					}
				}
			}
			Answer(method + " " + query, callback, answer);
		}

		public static void AppRequest(string message, string title = "", FacebookDelegate callback = null)
		{
			// Opens no dialog and always answers cancelled, where the SDK shows the request
			// dialog; Feed below does the same in place of the share dialog.
			Answer("AppRequest", callback, new JObject { ["cancelled"] = true });
		}

		public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "",
			string linkDescription = "", string picture = "", FacebookDelegate callback = null)
		{
			Answer("Feed", callback, new JObject { ["cancelled"] = true });
		}

		static JObject Graph()
		{
			string path = Environment.GetEnvironmentVariable("FACEBOOK_GRAPH");
			return path != null && File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
		}

		static void Answer(string call, FacebookDelegate callback, JObject answer)
		{
			string error = answer == null ? "Facebook " + call + " failed" : null;
			Debug.Log(error ?? "Facebook " + call);
			if (callback != null) {
				Engine.StartCoroutine(null, Later(callback, new FBResult(error == null ? answer.ToString() : new JObject { ["error"] = error }.ToString(), error)));
			}
		}

		/// <summary>
		/// As from the network, the answer comes on a later frame.
		/// </summary>
		static IEnumerator Later(FacebookDelegate callback, FBResult result)
		{
			yield return null;
			callback(result);
		}
	}
}
