// Stand-in for the Facebook SDK for Unity (FB, FBResult, FacebookDelegate, InitDelegate,
// HideUnityDelegate, FbDebug, Facebook.HttpMethod): a sign-in service that reaches no network.
// FB.Init succeeds and nobody is logged in. Only the stand-in's own FB.StandInLogIn logs a user in,
// with the friends it is given; until then Login answers not logged in and the Graph calls, requests
// and feed posts come back with an error. Once a user is logged in, FB.API, FB.AppRequest and FB.Feed
// answer from that user, the friends and the requests held here, in the JSON shapes the Graph API
// gives. As in the SDK, every callback arrives on a later frame, never inside the call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Facebook.MiniJSON;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}
}

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}

	public FBResult(Texture2D texture)
	{
		Text = string.Empty;
		Texture = texture;
	}

	public string Error { get; private set; }
	public string Text { get; private set; }
	public Texture2D Texture { get; private set; }
}

public static class FbDebug
{
	public static void Log(string msg)
	{
		Debug.Log(msg);
	}
}

public static class FB
{
	private const string notLoggedIn = "An active access token must be used to query information about the current user.";

	private static string userId;
	private static string userName;
	private static List<KeyValuePair<string, string>> friends = new List<KeyValuePair<string, string>>();
	private static List<Dictionary<string, object>> inbox = new List<Dictionary<string, object>>();
	private static long nextId = 1;
	private static PluginCallbacks callbacks;

	/// <summary>
	/// Requests sent through AppRequest, oldest first: "to" (string[]), "message", "data".
	/// </summary>
	public static readonly List<Dictionary<string, object>> StandInSentRequests = new List<Dictionary<string, object>>();

	/// <summary>
	/// No app settings ship with the game, so the app id is empty.
	/// </summary>
	public static string AppId
	{
		get { return string.Empty; }
	}

	public static bool IsLoggedIn
	{
		get { return userId != null; }
	}

	/// <summary>
	/// Empty while nobody is logged in.
	/// </summary>
	public static string UserId
	{
		get { return userId ?? string.Empty; }
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		Debug.Log("FB.Init");
		if (onInitComplete != null)
		{
			callbacks = PluginCallbacks.Post(callbacks, "FacebookCallbacks", delegate { onInitComplete(); });
		}
	}

	/// <summary>
	/// App events go nowhere.
	/// </summary>
	public static void ActivateApp()
	{
	}

	/// <summary>
	/// Nobody can sign in through the dialog: the answer is whether a user is logged in.
	/// </summary>
	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["is_logged_in"] = IsLoggedIn;
		Answer(callback, new FBResult(Json.Serialize(answer)));
	}

	public static void Logout()
	{
		userId = null;
		userName = null;
		friends.Clear();
		inbox.Clear();
	}

	/// <summary>
	/// Answers "me", "me/picture" (a blank picture of the asked width and height), "me/apprequests",
	/// DELETE of a request id, and POST "me/photos". A leading "/" and a version such as "v2.1/" are
	/// ignored.
	/// </summary>
	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, WWWForm formData = null)
	{
		if (!IsLoggedIn)
		{
			Answer(callback, Failure(notLoggedIn));
			return;
		}

		string path = query;
		Dictionary<string, string> args = new Dictionary<string, string>();
		int mark = query.IndexOf('?');
		if (mark >= 0)
		{
			path = query.Substring(0, mark);
			foreach (string pair in query.Substring(mark + 1).Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
				{
					args[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
				}
			}
		}
		path = path.Trim('/');
		if (path.Length > 1 && path[0] == 'v' && char.IsDigit(path[1]) && path.IndexOf('/') > 0)
		{
			path = path.Substring(path.IndexOf('/') + 1);
		}

		FBResult result;
		if (method == Facebook.HttpMethod.DELETE)
		{
			result = DeleteRequest(path);
		}
		else if (method == Facebook.HttpMethod.POST)
		{
			result = path == "me/photos" ? Posted(NewId()) : Failure("Unsupported post request.");
		}
		else if (path == "me")
		{
			string fields;
			result = new FBResult(Json.Serialize(Profile(args.TryGetValue("fields", out fields) ? fields : string.Empty)));
		}
		else if (path == "me/picture")
		{
			result = new FBResult(new Texture2D(Number(args, "width", 50), Number(args, "height", 50)));
		}
		else if (path == "me/apprequests")
		{
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["data"] = new List<object>(inbox.ToArray());
			result = new FBResult(Json.Serialize(answer));
		}
		else
		{
			result = Failure("Unsupported get request.");
		}
		Answer(callback, result);
	}

	/// <summary>
	/// With "to", the request goes to those ids; without it the friend selector would open, and it
	/// goes to every friend not in excludeIds, at most maxRecipients. With nobody to send to, the
	/// answer is cancelled. The answer is {"request": id, "to": [ids]}.
	/// </summary>
	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		if (!IsLoggedIn)
		{
			Answer(callback, Failure(notLoggedIn));
			return;
		}

		List<string> recipients = new List<string>();
		if (to != null && to.Length > 0)
		{
			recipients.AddRange(to);
		}
		else
		{
			List<string> excluded = new List<string>(excludeIds ?? new string[0]);
			foreach (KeyValuePair<string, string> friend in friends)
			{
				if (!excluded.Contains(friend.Key) && (maxRecipients == null || recipients.Count < maxRecipients.Value))
				{
					recipients.Add(friend.Key);
				}
			}
		}

		Dictionary<string, object> answer = new Dictionary<string, object>();
		if (recipients.Count == 0)
		{
			answer["cancelled"] = true;
		}
		else
		{
			Dictionary<string, object> sent = new Dictionary<string, object>();
			sent["to"] = recipients.ToArray();
			sent["message"] = message;
			sent["data"] = data;
			StandInSentRequests.Add(sent);

			answer["request"] = NewId();
			answer["to"] = recipients;
		}
		Answer(callback, new FBResult(Json.Serialize(answer)));
	}

	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		if (!IsLoggedIn)
		{
			Answer(callback, Failure(notLoggedIn));
			return;
		}

		Answer(callback, Posted(userId + "_" + NewId()));
	}

	/// <summary>
	/// The stand-in's own: logs this user in, with these friends, as a sign-in would. Replaces any
	/// earlier user, friends and received requests.
	/// </summary>
	public static void StandInLogIn(string userId, string userName, params (string id, string name)[] friends)
	{
		Logout();
		FB.userId = userId;
		FB.userName = userName;
		foreach ((string id, string name) friend in friends)
		{
			FB.friends.Add(new KeyValuePair<string, string>(friend.id, friend.name));
		}
	}

	/// <summary>
	/// The stand-in's own: a request sent to the logged-in user by fromId (a friend, or any id),
	/// listed by "me/apprequests" until deleted. Returns its request id.
	/// </summary>
	public static string StandInReceiveRequest(string fromId, string message, string data)
	{
		Dictionary<string, object> from = new Dictionary<string, object>();
		from["id"] = fromId;

		Dictionary<string, object> request = new Dictionary<string, object>();
		request["id"] = NewId() + "_" + UserId;
		request["from"] = from;
		request["message"] = message;
		request["data"] = data ?? string.Empty;
		request["created_time"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "+0000";
		inbox.Add(request);
		return (string)request["id"];
	}

	/// <summary>
	/// The stand-in's own: back to the start, nobody logged in, nothing sent, no callback waiting.
	/// </summary>
	public static void StandInReset()
	{
		Logout();
		StandInSentRequests.Clear();
		if (callbacks != null)
		{
			callbacks.Clear();
		}
		nextId = 1;
	}

	private static void Answer(FacebookDelegate callback, FBResult result)
	{
		if (callback != null)
		{
			callbacks = PluginCallbacks.Post(callbacks, "FacebookCallbacks", delegate { callback(result); });
		}
	}

	/// <summary>
	/// The answer to a post: its id.
	/// </summary>
	private static FBResult Posted(string id)
	{
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["id"] = id;
		return new FBResult(Json.Serialize(answer));
	}

	private static FBResult Failure(string message)
	{
		Dictionary<string, object> error = new Dictionary<string, object>();
		error["message"] = message;
		error["type"] = "OAuthException";
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["error"] = error;
		return new FBResult(Json.Serialize(answer), message);
	}

	private static string NewId()
	{
		return (100000000000000 + nextId++).ToString(CultureInfo.InvariantCulture);
	}

	private static int Number(Dictionary<string, string> args, string key, int fallback)
	{
		string text;
		int number;
		if (args.TryGetValue(key, out text) && int.TryParse(text, out number) && number > 0)
		{
			return number;
		}
		return fallback;
	}

	/// <summary>
	/// The user's id and name and, when the fields ask for friends (as "friends.limit(n)..."), the
	/// first n friends with their ids and names. The user has no gender or birthday to give.
	/// </summary>
	private static Dictionary<string, object> Profile(string fields)
	{
		Dictionary<string, object> profile = new Dictionary<string, object>();
		profile["id"] = userId;
		profile["name"] = userName;
		Match asked = Regex.Match(fields, @"friends(\.limit\((\d+)\))?");
		if (asked.Success)
		{
			int limit = asked.Groups[2].Success ? int.Parse(asked.Groups[2].Value, CultureInfo.InvariantCulture) : int.MaxValue;
			List<object> list = new List<object>();
			foreach (KeyValuePair<string, string> friend in friends)
			{
				if (list.Count < limit)
				{
					Dictionary<string, object> entry = new Dictionary<string, object>();
					entry["id"] = friend.Key;
					entry["name"] = friend.Value;
					list.Add(entry);
				}
			}
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["data"] = list;
			profile["friends"] = data;
		}
		return profile;
	}

	private static FBResult DeleteRequest(string id)
	{
		foreach (Dictionary<string, object> request in inbox)
		{
			if ((string)request["id"] == id)
			{
				inbox.Remove(request);
				return new FBResult("true");
			}
		}
		return Failure("Unsupported delete request.");
	}
}
