// Stand-in for the Facebook SDK for Unity and the Graph API (Facebook.Unity): answers from one
// player's social graph, read by FB.Init from the JSON file that the FB_GRAPH_FILE setting names.
// What the player sends, deletes and posts is recorded in that graph, in memory, and logged. The
// graph's "latency" is how many seconds of game time each Graph API answer takes (none by default),
// and with "cancel_dialogs" the player cancels the login, request and invite dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate ();

	public delegate void FacebookDelegate<T> (T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}

	public enum OGActionType
	{
		SEND,
		ASKFOR,
	}

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	public interface IAppRequestResult : IResult
	{
	}

	public interface IAppInviteResult : IResult
	{
	}

	class Result : ILoginResult, IGraphResult, IAppRequestResult, IAppInviteResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public Texture2D Texture { get; set; }
		public bool Cancelled { get; set; }

		public static Result Ok (JsonNode answer)
		{
			return new Result { RawResult = answer.ToJsonString () };
		}

		public static Result Fail (string error)
		{
			return new Result { Error = error, RawResult = new JsonObject { ["error"] = new JsonObject { ["message"] = error } }.ToJsonString () };
		}

		public static Result Cancel (string dialog)
		{
			Debug.Log ("Facebook: " + dialog + " dialog cancelled");
			return new Result { Cancelled = true, RawResult = new JsonObject { ["cancelled"] = true }.ToJsonString () };
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
	}

	public static class FB
	{
		static JsonObject graph;
		static HashSet<string> granted;
		static int sentRequests;

		// The graph as the stand-in holds it now, with "sent_requests" and "posts" recorded.
		public static JsonObject Graph { get { return graph; } }

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		/// <summary>
		/// The graph is read from a file and onInitComplete runs before Init returns, whereas the
		/// SDK sets up with the app's id and may call back later.
		/// </summary>
		public static void Init (InitDelegate onInitComplete)
		{
			graph = JsonNode.Parse (File.ReadAllText (Environment.GetEnvironmentVariable ("FB_GRAPH_FILE") ?? "stubs/Facebook/graph.json")).AsObject ();
			AccessToken.CurrentAccessToken = null;
			granted = new HashSet<string> ();
			if (graph ["saved_session"] is JsonArray permissions)
				StartSession (Strings (permissions));
			onInitComplete ();
		}

		public static void ActivateApp ()
		{
			// Only writes a log line, while the SDK also reports an app activation event to
			// Facebook.
			Debug.Log ("Facebook: app activated");
		}

		public static void LogInWithReadPermissions (IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn (permissions, callback);
		}

		/// <summary>
		/// Takes the same path as the read login: requested permissions are granted whatever their
		/// kind, minus those the graph lists as declined, whereas the SDK keeps read and publish
		/// logins apart.
		/// </summary>
		public static void LogInWithPublishPermissions (IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn (permissions, callback);
		}

		static void LogIn (IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string error = (string)graph ["login_error"];
			if (error != null) {
				Debug.Log ("Facebook: login failed: " + error);
				callback (Result.Fail (error));
				return;
			}
			if (Cancelling) {
				callback (Result.Cancel ("login"));
				return;
			}
			StartSession (permissions.Except (Strings (graph ["declined_permissions"])));
			Debug.Log ("Facebook: logged in " + AccessToken.CurrentAccessToken.UserId + " with " + string.Join (",", granted));
			callback (Result.Ok (new JsonObject { ["access_token"] = AccessToken.CurrentAccessToken.TokenString }));
		}

		static void StartSession (IEnumerable<string> permissions)
		{
			string id = (string)graph ["player"] ["id"];
			AccessToken.CurrentAccessToken = new AccessToken { UserId = id, TokenString = "fb-token-" + id };
			granted.UnionWith (permissions);
		}

		public static void LogOut ()
		{
			AccessToken.CurrentAccessToken = null;
			granted.Clear ();
			Debug.Log ("Facebook: logged out");
		}

		public static void API (string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData = null)
		{
			Result answer = Answer (query, method, formData == null ? new Dictionary<string, string> () : formData.fields);
			// No HTTP request is made. The answer is worked out from the in-memory graph at call
			// time and handed over after the graph's latency in game time, so later changes to the
			// graph do not alter it.
			Engine.After ((float?)graph ["latency"] ?? 0, () => callback (answer));
		}

		/// <summary>
		/// actionType, objectId and title are ignored, and no dialog opens; the callback runs
		/// before AppRequest returns.
		/// </summary>
		public static void AppRequest (string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			callback (SendRequest (message, to, data));
		}

		public static void AppRequest (string message, IEnumerable<string> to, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			callback (SendRequest (message, to, data));
		}

		public static class Mobile
		{
			/// <summary>
			/// No invite dialog opens and previewImageUrl is ignored; the callback runs at once.
			/// </summary>
			public static void AppInvite (Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
			{
				Debug.Log ("Facebook: app invite " + appLinkUrl + (IsLoggedIn ? "" : " refused, no one is logged in"));
				callback (!IsLoggedIn ? Result.Fail ("No one is logged in") : Cancelling ? Result.Cancel ("app invite") : Result.Ok (new JsonObject { ["didComplete"] = true }));
			}
		}

		// One request per recipient; with no recipient the dialog is cancelled and nothing is sent.
		static Result SendRequest (string message, IEnumerable<string> to, string data)
		{
			string[] recipients = to == null ? new string[0] : to.ToArray ();
			if (!IsLoggedIn)
				return Result.Fail ("No one is logged in");
			if (recipients.Length == 0 || Cancelling)
				return Result.Cancel ("request");
			string id = (++sentRequests).ToString ();
			foreach (string recipient in recipients) {
				Records ("sent_requests").Add (new JsonObject { ["request"] = id, ["to"] = recipient, ["message"] = message, ["data"] = data });
				Debug.Log ("Facebook: request " + id + " to " + recipient + ": " + message + " [" + data + "]");
			}
			return Result.Ok (new JsonObject { ["request"] = id, ["to"] = new JsonArray (recipients.Select (r => (JsonNode)r).ToArray ()) });
		}

		static Result Answer (string query, HttpMethod method, Dictionary<string, string> form)
		{
			string[] parts = query.TrimStart ('/').Split ('?');
			Dictionary<string, string> args = (parts.Length > 1 ? parts [1] : "").Split ('&')
				.Select (a => a.Split ('=')).Where (a => a.Length == 2).ToDictionary (a => a [0], a => a [1]);
			string[] path = parts [0].Split ('/');
			if (!IsLoggedIn)
				return Result.Fail ("An active access token must be used to query information about the current user.");
			string me = AccessToken.CurrentAccessToken.UserId;
			string node = path [0] == "me" ? me : path [0];
			string edge = path.Length > 1 ? path [1] : "";
			Dictionary<string, string> people = People ();

			if (method == HttpMethod.DELETE && edge == "") {
				JsonNode request = Records ("apprequests").FirstOrDefault (r => (string)r ["id"] == node);
				if (request == null)
					return Result.Fail ("Object with ID '" + node + "' does not exist");
				Records ("apprequests").Remove (request);
				Debug.Log ("Facebook: request " + node + " deleted");
				return Result.Ok (new JsonObject { ["success"] = true });
			}
			if (method == HttpMethod.POST && (edge == "scores" || edge == "feed")) {
				if (!granted.Contains ("publish_actions"))
					return Result.Fail ("(#200) Requires extended permission: publish_actions");
				if (!people.ContainsKey (node))
					return Result.Fail ("Object with ID '" + node + "' does not exist");
				if (edge == "scores") {
					Records ("scores").Remove (Records ("scores").FirstOrDefault (s => (string)s ["user_id"] == node));
					Records ("scores").Add (new JsonObject { ["user_id"] = node, ["name"] = people [node], ["score"] = int.Parse (form ["score"]) });
					Debug.Log ("Facebook: score of " + node + " is " + form ["score"]);
					return Result.Ok (new JsonObject { ["success"] = true });
				}
				string postId = node + "_" + (Records ("posts").Count + 1);
				Records ("posts").Add (new JsonObject { ["id"] = postId, ["link"] = form ["link"], ["description"] = form ["description"] });
				Debug.Log ("Facebook: posted " + postId + ": " + form ["description"]);
				return Result.Ok (new JsonObject { ["id"] = postId });
			}
			if (method != HttpMethod.GET)
				return Result.Fail ("Unsupported " + method + " request: /" + parts [0]);

			if (node == me && edge == "") {
				string fields = args.TryGetValue ("fields", out string f) ? f : "id";
				Match friends = Regex.Match (fields, @"^friends\.limit\((\d+)\)");
				if (friends.Success)
					return Result.Ok (new JsonObject { ["friends"] = new JsonObject { ["data"] = Data (Records ("friends").Take (int.Parse (friends.Groups [1].Value)).Select (p => p.DeepClone ())) } });
				JsonObject player = new JsonObject ();
				foreach (string field in fields.Split (','))
					player [field] = graph ["player"] [field]?.DeepClone ();
				return Result.Ok (player);
			}
			if (node == "app" && edge == "scores")
				return Result.Ok (new JsonObject { ["data"] = Data (Records ("scores").OrderByDescending (s => (int?)s ["score"] ?? 0).Select (s => new JsonObject {
					["score"] = s ["score"]?.DeepClone (),
					["user"] = new JsonObject { ["id"] = (string)s ["user_id"], ["name"] = (string)s ["name"] } })) });
			if (node == me && edge == "apprequests")
				return Result.Ok (new JsonObject { ["data"] = Data (Records ("apprequests").Select (r => {
					JsonObject request = new JsonObject { ["id"] = (string)r ["id"], ["from"] = new JsonObject { ["id"] = (string)r ["from_id"], ["name"] = (string)r ["from_name"] }, ["message"] = (string)r ["message"] };
					if (!string.IsNullOrEmpty ((string)r ["data"]))
						request ["data"] = (string)r ["data"];
					return request;
				})) });
			if (node == me && edge == "invitable_friends")
				return Result.Ok (new JsonObject { ["data"] = Data (Records ("invitable_friends").Select (i => new JsonObject {
					["id"] = (string)i ["id"],
					["name"] = (string)i ["name"],
					["picture"] = new JsonObject { ["data"] = new JsonObject { ["url"] = (string)i ["picture_url"] } } })) });
			if (node == me && edge == "permissions")
				return Result.Ok (new JsonObject { ["data"] = Data (granted.Select (p => new JsonObject { ["permission"] = p, ["status"] = "granted" })) });
			if (edge == "picture") {
				if (!people.ContainsKey (node))
					return Result.Fail ("Object with ID '" + node + "' does not exist");
				// Gives a blank texture of the requested width and height with an empty RawResult,
				// where the Graph API returns the picture itself.
				return new Result { RawResult = "", Texture = new Texture2D (int.Parse (args ["width"]), int.Parse (args ["height"])) { name = node } };
			}
			return Result.Fail ("Unknown path components: /" + parts [0]);
		}

		static bool Cancelling { get { return (bool?)graph ["cancel_dialogs"] ?? false; } }

		// Everyone the graph knows, by id: the player, the friends, the scores' users and the requests' senders.
		static Dictionary<string, string> People ()
		{
			Dictionary<string, string> people = new Dictionary<string, string> ();
			foreach (JsonNode score in Records ("scores"))
				people [(string)score ["user_id"]] = (string)score ["name"];
			foreach (JsonNode request in Records ("apprequests"))
				people [(string)request ["from_id"]] = (string)request ["from_name"];
			foreach (JsonNode person in Records ("friends").Append (graph ["player"]))
				people [(string)person ["id"]] = person ["first_name"] + " " + person ["last_name"];
			return people;
		}

		static JsonArray Records (string key)
		{
			return (JsonArray)(graph [key] ??= new JsonArray ());
		}

		static JsonArray Data (IEnumerable<JsonNode> items)
		{
			return new JsonArray (items.ToArray ());
		}

		static IEnumerable<string> Strings (JsonNode list)
		{
			return list == null ? new string[0] : list.AsArray ().Select (p => (string)p).ToArray ();
		}
	}
}

namespace Facebook.MiniJSON
{
	// Placeholder: CanvasManager imports this namespace and uses nothing from it.
	public static class Json
	{
	}
}
