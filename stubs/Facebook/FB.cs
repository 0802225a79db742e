// Stand-in for the Facebook SDK for Unity: sign-in and Graph calls answered at once from a local JSON file (FACEBOOK_GRAPH).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate(FBResult result);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    /// <summary>
    /// Answer of an SDK call: Text is the JSON body, Error is null on success and a message on
    /// failure (Text then holds a JSON error object).
    /// </summary>
    public class FBResult
    {
        public FBResult(string text, string error = null)
        {
            Text = text;
            Error = error;
        }

        public string Text { get; private set; }

        public string Error { get; private set; }

        public override string ToString()
        {
            return Error != null ? "FBResult(error: " + Error + ")" : "FBResult(" + Text + ")";
        }
    }

    /// <summary>
    /// The account ("me") and the Graph objects come from the JSON file named by the environment
    /// variable FACEBOOK_GRAPH: {"me": {"id": …, "first_name": …, "name": …}, "&lt;object id&gt;": {…}}.
    /// The file is read again at every Login. Every callback runs before the call returns.
    /// </summary>
    public static class FB
    {
        public const string GraphFileVariable = "FACEBOOK_GRAPH";

        static readonly object gate = new object();
        static bool initialized;
        static string userId = "";
        static string accessToken = "";
        static readonly List<string> grantedScopes = new List<string>();
        static JObject graph;          // the loaded file plus objects created while running
        static long nextObjectId = 900000000000001;

        public static string AppId {
            get { return "100000000000042"; }
        }

        public static bool IsInitialized {
            get { lock (gate) { return initialized; } }
        }

        public static bool IsLoggedIn {
            get { lock (gate) { return userId.Length > 0; } }
        }

        /// <summary>The signed-in account's id, or "" when logged out.</summary>
        public static string UserId {
            get { lock (gate) { return userId; } }
        }

        /// <summary>The session's token, or "" when logged out.</summary>
        public static string AccessToken {
            get { lock (gate) { return accessToken; } }
        }

        public static void Init(InitDelegate onInitComplete)
        {
            lock (gate) {
                initialized = true;
            }
            Log("initialized (app " + AppId + ")");
            if (onInitComplete != null) {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            Log("app activation logged");
        }

        /// <summary>
        /// Logs in as the file's "me" account and adds the comma list of scopes to the granted
        /// ones. Without a readable file (or without me.id) the answer is an error and the session
        /// stays as it was.
        /// </summary>
        public static void Login(string scope = "", FacebookDelegate callback = null)
        {
            FBResult result;
            lock (gate) {
                string problem;
                JObject loaded = LoadGraphFile(out problem);
                JObject me = loaded == null ? null : loaded["me"] as JObject;
                string meId = me == null ? null : IdText(me["id"]);
                if (loaded == null) {
                    result = ErrorResult("Login failed: " + problem);
                } else if (string.IsNullOrEmpty(meId)) {
                    result = ErrorResult("Login failed: the graph file has no \"me\" object with an id");
                } else {
                    graph = loaded;
                    if (userId != meId) {
                        grantedScopes.Clear();
                    }
                    userId = meId;
                    accessToken = NewToken();
                    foreach (string s in SplitScopes(scope)) {
                        if (!grantedScopes.Contains(s)) {
                            grantedScopes.Add(s);
                        }
                    }
                    var answer = new JObject {
                        ["is_logged_in"] = true,
                        ["user_id"] = userId,
                        ["access_token"] = accessToken,
                        ["granted_scopes"] = string.Join(",", grantedScopes)
                    };
                    result = new FBResult(answer.ToString(Formatting.None));
                }
            }
            Log("Login(" + scope + ") -> " + result);
            Answer(callback, result);
        }

        public static void Logout()
        {
            lock (gate) {
                userId = "";
                accessToken = "";
                grantedScopes.Clear();
            }
            Log("logged out");
        }

        /// <summary>
        /// Answers the Graph queries the game makes: /me?fields=…, /me/permissions,
        /// /&lt;id or me&gt;/picture?…, ?ids=a,b and POST /me/photos. Anything else is an error.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData = null)
        {
            FBResult result;
            lock (gate) {
                result = AnswerGraphQuery(query ?? "", method, formData);
            }
            Log("API(" + method + " " + query + ") -> " + result);
            Answer(callback, result);
        }

        /// <summary>
        /// There is no dialog: with recipients in `to` the request is sent at once; without them
        /// nobody can be picked, so the answer is a cancelled dialog.
        /// </summary>
        public static void AppRequest(string message, string[] to = null, string data = "", string title = "", FacebookDelegate callback = null)
        {
            FBResult result;
            lock (gate) {
                if (userId.Length == 0) {
                    result = ErrorResult("AppRequest needs a logged-in user");
                } else if (to == null || to.Length == 0) {
                    result = new FBResult(new JObject { ["cancelled"] = true }.ToString(Formatting.None));
                } else {
                    var answer = new JObject {
                        ["request"] = NewObjectId(),
                        ["to"] = new JArray(to.Cast<object>().ToArray())
                    };
                    result = new FBResult(answer.ToString(Formatting.None));
                }
            }
            Log("AppRequest(\"" + title + "\": " + message + ") -> " + result);
            Answer(callback, result);
        }

        /// <summary>There is no dialog: for a logged-in user the story is posted at once.</summary>
        public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "",
                                string linkDescription = "", string picture = "", FacebookDelegate callback = null)
        {
            FBResult result;
            lock (gate) {
                if (userId.Length == 0) {
                    result = ErrorResult("Feed needs a logged-in user");
                } else {
                    string owner = string.IsNullOrEmpty(toId) ? userId : toId;
                    string postId = owner + "_" + NewObjectId();
                    EnsureGraph()[postId] = new JObject {
                        ["id"] = postId,
                        ["from"] = new JObject { ["id"] = userId },
                        ["link"] = link ?? "",
                        ["name"] = linkName ?? "",
                        ["caption"] = linkCaption ?? "",
                        ["description"] = linkDescription ?? "",
                        ["picture"] = picture ?? ""
                    };
                    result = new FBResult(new JObject { ["id"] = postId }.ToString(Formatting.None));
                }
            }
            Log("Feed(" + link + ") -> " + result);
            Answer(callback, result);
        }

        // ---- Graph queries -------------------------------------------------------------------

        static readonly Regex VersionSegment = new Regex(@"^v\d+(\.\d+)?$");

        static FBResult AnswerGraphQuery(string query, HttpMethod method, WWWForm form)
        {
            int mark = query.IndexOf('?');
            string path = mark < 0 ? query : query.Substring(0, mark);
            Dictionary<string, string> parameters = ParseQueryString(mark < 0 ? "" : query.Substring(mark + 1));

            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (segments.Count > 0 && VersionSegment.IsMatch(segments[0])) {
                segments.RemoveAt(0);
            }

            if (segments.Count == 0 && parameters.ContainsKey("ids")) {
                return method == HttpMethod.GET ? ObjectsByIds(parameters["ids"]) : UnsupportedQuery(method, query);
            }
            if (segments.Count == 1 && segments[0] == "me" && method == HttpMethod.GET) {
                return Profile();
            }
            if (segments.Count == 2 && segments[0] == "me" && segments[1] == "permissions" && method == HttpMethod.GET) {
                return Permissions();
            }
            if (segments.Count == 2 && segments[1] == "picture" && method == HttpMethod.GET) {
                return Picture(segments[0], parameters);
            }
            if (segments.Count == 2 && segments[0] == "me" && segments[1] == "photos" && method == HttpMethod.POST) {
                return PostPhoto(form);
            }
            return UnsupportedQuery(method, query);
        }

        static FBResult UnsupportedQuery(HttpMethod method, string query)
        {
            return ErrorResult("Unsupported Graph request: " + method + " " + query);
        }

        static FBResult Profile()
        {
            if (userId.Length == 0) {
                return ErrorResult("An active access token must be used to query information about the current user");
            }
            JObject me = (JObject)EnsureGraph()["me"].DeepClone();
            me["id"] = userId;

            // The file may list friends as an array or as {"data": [...]}; the answer always has
            // friends.data.
            JToken friendsInFile = me["friends"];
            JArray friends = friendsInFile as JArray
                             ?? (friendsInFile is JObject ? friendsInFile["data"] as JArray : null)
                             ?? new JArray();
            me["friends"] = new JObject { ["data"] = friends };
            return new FBResult(me.ToString(Formatting.None));
        }

        static FBResult Permissions()
        {
            if (userId.Length == 0) {
                return ErrorResult("An active access token must be used to query information about the current user");
            }
            var data = new JArray();
            foreach (string scope in grantedScopes) {
                data.Add(new JObject { ["permission"] = scope, ["status"] = "granted" });
            }
            return new FBResult(new JObject { ["data"] = data }.ToString(Formatting.None));
        }

        static FBResult Picture(string id, Dictionary<string, string> parameters)
        {
            if (id == "me") {
                if (userId.Length == 0) {
                    return ErrorResult("An active access token must be used to query information about the current user");
                }
                id = userId;
            }

            // A "picture" url in the file (a string or {"data": {"url": …}}) wins; otherwise one is
            // made up from the id and the requested size.
            string url = null;
            JObject obj = FindObject(id);
            if (obj != null) {
                JToken picture = obj["picture"];
                if (picture != null && picture.Type == JTokenType.String) {
                    url = (string)picture;
                } else if (picture is JObject && picture["data"] is JObject && picture["data"]["url"] != null) {
                    url = (string)picture["data"]["url"];
                }
            }
            if (url == null) {
                url = "https://graph.facebook.invalid/" + Uri.EscapeDataString(id) + "/picture";
                var size = new List<string>();
                foreach (string key in new[] { "width", "height", "type" }) {
                    if (parameters.ContainsKey(key) && parameters[key].Length > 0) {
                        size.Add(key + "=" + Uri.EscapeDataString(parameters[key]));
                    }
                }
                if (size.Count > 0) {
                    url += "?" + string.Join("&", size);
                }
            }
            var data = new JObject { ["url"] = url, ["is_silhouette"] = false };
            return new FBResult(new JObject { ["data"] = data }.ToString(Formatting.None));
        }

        static FBResult ObjectsByIds(string idList)
        {
            string[] ids = idList.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
            if (ids.Length == 0) {
                return ErrorResult("The ids parameter names no object");
            }
            if (EnsureGraph().Count == 0 && graph == null) {
                return ErrorResult("No Graph objects: " + GraphFileVariable + " names no readable file");
            }
            var answer = new JObject();
            foreach (string id in ids) {
                JObject obj = FindObject(id);
                if (obj == null) {
                    return ErrorResult("(#803) Some of the aliases you requested do not exist: " + id);
                }
                answer[id] = obj.DeepClone();
            }
            return new FBResult(answer.ToString(Formatting.None));
        }

        static FBResult PostPhoto(WWWForm form)
        {
            if (userId.Length == 0) {
                return ErrorResult("An active access token must be used to post for the current user");
            }
            if (!grantedScopes.Contains("publish_actions")) {
                return ErrorResult("(#200) Requires extended permission: publish_actions");
            }
            if (form == null || !form.fields.Values.Any(v => v is byte[] && ((byte[])v).Length > 0)) {
                return ErrorResult("(#324) Requires upload file");
            }
            string photoId = NewObjectId();
            object message;
            form.fields.TryGetValue("message", out message);
            EnsureGraph()[photoId] = new JObject {
                ["id"] = photoId,
                ["from"] = new JObject { ["id"] = userId },
                ["name"] = message as string ?? ""
            };
            return new FBResult(new JObject { ["id"] = photoId }.ToString(Formatting.None));
        }

        /// <summary>An object by id: a top-level entry of the file, or the "me" object by its id.
        /// The copy handed back always has its id as a string.</summary>
        static JObject FindObject(string id)
        {
            JObject g = EnsureGraph();
            JObject obj = g[id] as JObject;
            if (obj == null) {
                JObject me = g["me"] as JObject;
                if (me != null && IdText(me["id"]) == id) {
                    obj = me;
                }
            }
            if (obj == null) {
                return null;
            }
            obj = (JObject)obj.DeepClone();
            obj["id"] = IdText(obj["id"]) ?? id;
            return obj;
        }

        // ---- helpers -------------------------------------------------------------------------

        /// <summary>The loaded graph; loads the file the first time (an empty graph if there is none).</summary>
        static JObject EnsureGraph()
        {
            if (graph == null) {
                string problem;
                graph = LoadGraphFile(out problem);
                if (graph == null) {
                    Log(problem);
                    return new JObject();
                }
            }
            return graph;
        }

        static JObject LoadGraphFile(out string problem)
        {
            problem = null;
            string path = Environment.GetEnvironmentVariable(GraphFileVariable);
            if (string.IsNullOrEmpty(path)) {
                problem = "no Facebook account: " + GraphFileVariable + " is not set";
                return null;
            }
            if (!File.Exists(path)) {
                problem = "no Facebook account: " + path + " (" + GraphFileVariable + ") does not exist";
                return null;
            }
            try {
                using (var reader = new JsonTextReader(new StreamReader(path))) {
                    reader.DateParseHandling = DateParseHandling.None;
                    JObject loaded = JToken.ReadFrom(reader) as JObject;
                    if (loaded == null) {
                        problem = path + " does not hold a JSON object";
                    }
                    return loaded;
                }
            } catch (Exception e) when (e is JsonException || e is IOException || e is UnauthorizedAccessException) {
                problem = "cannot read " + path + ": " + e.Message;
                return null;
            }
        }

        static string IdText(JToken id)
        {
            if (id == null || id.Type == JTokenType.Null || id.Type == JTokenType.Object || id.Type == JTokenType.Array) {
                return null;
            }
            string text = id.ToString(Formatting.None).Trim('"');
            return text.Length == 0 ? null : text;
        }

        static IEnumerable<string> SplitScopes(string scope)
        {
            return (scope ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);
        }

        static Dictionary<string, string> ParseQueryString(string queryString)
        {
            var parameters = new Dictionary<string, string>();
            foreach (string part in queryString.Split('&')) {
                if (part.Length == 0) {
                    continue;
                }
                int eq = part.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? part : part.Substring(0, eq));
                string value = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
                parameters[key] = value;
            }
            return parameters;
        }

        static string NewToken()
        {
            return "EAAB" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        }

        static string NewObjectId()
        {
            return (nextObjectId++).ToString();
        }

        static FBResult ErrorResult(string message)
        {
            var error = new JObject {
                ["message"] = message,
                ["type"] = "StandInException",
                ["code"] = 100
            };
            return new FBResult(new JObject { ["error"] = error }.ToString(Formatting.None), message);
        }

        static void Answer(FacebookDelegate callback, FBResult result)
        {
            if (callback != null) {
                callback(result);
            }
        }

        static void Log(string message)
        {
            Console.Error.WriteLine("[Facebook stand-in] " + message);
        }
    }
}
