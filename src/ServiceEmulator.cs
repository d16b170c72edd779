using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// The game server's logic, run inside the game while HttpHandler.useEmulator is on, and by the
/// server program for clients over HTTP. Each request is answered with its mode + 10000 and the
/// data list the matching D* class reads, result code first, built from the request and from what
/// earlier requests stored. The store (players, their records, uploaded levels) is static, in
/// memory, shared by every session and kept until the process ends; a session (an instance) only
/// knows which player logged in on it. The game itself uses one session, whose replies arrive, as a
/// server's would, on a later frame: HttpHandler's Update hands them on.
/// </summary>
public class ServiceEmulator
{
	public delegate void MsgCallback(int mode, ArrayList data);

	private const int RESULT_FAIL = 1;
	private const string NO_FB_ID = "-1";

	private static MsgCallback m_msgCallback = null;
	private static Queue<KeyValuePair<int, ArrayList>> m_replies = new Queue<KeyValuePair<int, ArrayList>>();
	private static ServiceEmulator m_local = new ServiceEmulator();

	private static Dictionary<string, Player> s_players = new Dictionary<string, Player>();
	private static int s_nextAccount = 10001;
	private static List<ExtraChapter> s_extraChapters = new List<ExtraChapter>();
	private static List<string> s_editLevels = new List<string>();
	private static int s_nextTicket = 1;
	private static System.Random s_random = new System.Random();

	/// <summary>
	/// The account logged in on this session, null before a login.
	/// </summary>
	private string m_sAccount = null;

	private class Player
	{
		public string account;
		public string fbId = NO_FB_ID;
		public string currentLevel = "Init";
		public Dictionary<string, object> avatar = new Dictionary<string, object>();
		public Dictionary<string, LevelRecord> levels = new Dictionary<string, LevelRecord>();
		public Dictionary<string, object> unlocks = new Dictionary<string, object>();
		public Dictionary<string, int> likes = new Dictionary<string, int>();
		public Dictionary<string, Ticket> tickets = new Dictionary<string, Ticket>();
		public List<string> gifts = new List<string>();
	}

	private class LevelRecord
	{
		public int score;
		public int star;
		public int exp;
		public int cup;
	}

	private class Ticket
	{
		public string productId;
		public bool used;
	}

	private class ExtraStage
	{
		public string stageName;
		public Dictionary<string, object> data;
		public int gold;
		public int difficulty;
	}

	private class ExtraChapter
	{
		public string name;
		public int number;
		public int version;
		public List<ExtraStage> stages = new List<ExtraStage>();
	}

	/// <summary>
	/// The callback gets every reply of the game's own session; one whose object has been
	/// destroyed is skipped.
	/// </summary>
	public static void addMsgCallback(MsgCallback callback)
	{
		m_msgCallback -= callback;
		m_msgCallback += callback;
	}

	/// <summary>
	/// Answers a request of the game's own session; the reply waits for the next Update.
	/// </summary>
	public static void receiveMsg(RPCRequest msg)
	{
		Dictionary<string, object> reply = m_local.handleMsg(msg.ToPack());
		m_replies.Enqueue(new KeyValuePair<int, ArrayList>((int)reply["mode"], (ArrayList)reply["params"]));
	}

	/// <summary>
	/// Hands the replies waiting to the callbacks, oldest first. A reply to a request sent from a
	/// callback waits for the next Update.
	/// </summary>
	public static void Update()
	{
		for (int count = m_replies.Count; count > 0; count--)
		{
			KeyValuePair<int, ArrayList> reply = m_replies.Dequeue();
			if (m_msgCallback == null)
				continue;
			foreach (MsgCallback callback in m_msgCallback.GetInvocationList())
			{
				UnityEngine.Object owner = callback.Target as UnityEngine.Object;
				if (callback.Target is UnityEngine.Object && owner == null)
					continue;
				callback(reply.Key, reply.Value);
			}
		}
	}

	/// <summary>
	/// Takes a request as RPCRequest.ToPack gives it ({"mode", "params"}) and gives the reply the
	/// same way. Nothing in the reply is shared with the store or the request.
	/// </summary>
	public Dictionary<string, object> handleMsg(Dictionary<string, object> pack)
	{
		int mode = Convert.ToInt32(pack["mode"], CultureInfo.InvariantCulture);
		ArrayList param = pack.ContainsKey("params") ? Copy(pack["params"]) as ArrayList : null;
		if (param == null)
			param = new ArrayList();

		Dictionary<string, object> reply = new Dictionary<string, object>();
		reply["mode"] = mode + 10000;
		reply["params"] = Answer(mode, param);
		return reply;
	}

	private ArrayList Answer(int mode, ArrayList param)
	{
		switch (mode)
		{
			case MessageMode.USYSTEM:			return CheckSystem(param);
			case MessageMode.ULOGIN:			return Login(param);
			case MessageMode.UANNOUNCEMENT:
				// The rows of the server's announcement list, as SetAnnouncementInfo reads them.
				ArrayList announcements = null;
				JsonHandler.instance.loadFile("ServerAnnouncement", (name, data) => announcements = data as ArrayList);
				return Reply(UtilityConfig.ANNOUNCEMENT_OK, announcements ?? new ArrayList());
			case MessageMode.UGLOBAL_VARIABLE:
				// Likewise no request sets global variables; every getter gives its default.
				return Reply(0, new Dictionary<string, object>());
			case MessageMode.ULEVEL_REQUEST:				return GetLevel(param);
			case MessageMode.URANDOMLEVEL_REQUEST:			return GetRandomLevel();
			case MessageMode.ULEVELLIST_REQUEST:			return GetLevelList(param);
			case MessageMode.UUPLOADLEVEL_REQUEST:			return UploadLevel(param);
			case MessageMode.UEDITLEVEL_REQUEST:			return GetEditLevel(param);
			case MessageMode.UEDITLEVELLIST_REQUEST:		return GetEditLevelList();
			case MessageMode.UUPLOADEDITLEVEL_REQUEST:		return UploadEditLevel(param);
			case MessageMode.UCDKEY:
				// The server holds no keys, so none is found.
				return Reply(DLogin.RETURN_DATA_NOTFIND);
		}

		Player player = CurrentPlayer();
		if (player == null)
		{
			// The session has no login: HttpHandler then starts the session again.
			return Reply(UtilityConfig.NETWORK_OS_ERROR);
		}

		switch (mode)
		{
			case MessageMode.UGIFTSYSTEM:					return GiftSystem(player, param);
			case MessageMode.UPLAYER_INFO:					return PlayerInfo(player);
			case MessageMode.UAVATAR:						return Avatar(player, param);
			case MessageMode.ULEVEL_UPDATE:					return LevelUpdate(player, param);
			case MessageMode.UALLFRIEND_LEVEL:				return AllFriendLevel(param);
			case MessageMode.ULEVEL_RANK:					return LevelRank(player, param);
			case MessageMode.UALL_LEVEL:					return AllLevel(player);
			case MessageMode.UGET_LEVEL_LIKERANK:			return GetLevelLikeRank(player, param);
			case MessageMode.UUPDATE_LEVEL_LIKERANK:		return UpdateLevelLikeRank(player, param);
			case MessageMode.UCHAPTER_UNLOCK:				return ChapterUnlock(player, param);
			case MessageMode.UEXTRA_RANK:					return ExtraRank(player, param);
			case MessageMode.UCHARGE_APPLE_REQUEST:			return Charge(player, param);
			case MessageMode.UCHARGE_GOOGLEPLAY_REQUEST:	return Charge(player, param);
			case MessageMode.UCHARGE_APPLE_CHECK_TICKET_REQUEST:
				return CheckTicket(player, ParamString(param, 0), ParamString(param, 1));
			case MessageMode.UCHARGE_GOOGLEPLAY_CHECK_TICKET_REQUEST:
				// The purchase record stands for the receipt.
				IDictionary purchase = Param(param, 1) as IDictionary;
				return CheckTicket(player, ParamString(param, 0), (purchase != null && purchase.Count > 0) ? fastJSON.JSON.Instance.ToJSON(purchase) : null);
			case MessageMode.UIAP_SYNC:
				return Reply(UtilityConfig.UPDATE_SUCCESS);
			case MessageMode.USEND_NOTIFICATIONS:			return SendNotification(param);
			case MessageMode.UCHEAT:						return Cheat(player, param);
			case MessageMode.ULOG_EVENT:
				return Reply(UtilityConfig.LOG_EVENT_OK);
			case MessageMode.ULOG_SYNC:						return LogSync(param);
			case MessageMode.ULOG_CLICK:
				// The click funnel ("Init", "Click-Play", ...) is the player's current level until
				// a stage is played.
				player.currentLevel = ParamString(param, 0);
				return Reply(0);
		}

		Debug.LogWarning("ServiceEmulator: no answer for mode " + mode);
		return Reply(RESULT_FAIL);
	}

	private Player CurrentPlayer()
	{
		if (m_sAccount != null && s_players.ContainsKey(m_sAccount))
			return s_players[m_sAccount];
		return null;
	}

	#region System
	/// <summary>
	/// [system, param, platform]: "checkversion" with the client's version, "checklanguage" with
	/// its language, "checkextrachapter" with the versions of the extra chapters it holds.
	/// </summary>
	private ArrayList CheckSystem(ArrayList param)
	{
		string system = ParamString(param, 0);
		switch (system)
		{
			case "checkversion":
				if (CompareVersion(ParamString(param, 1), CurrentBundleVersion.version) < 0)
				{
					return Reply(UtilityConfig.SYSTEM_POST, Post(UtilityConfig.SYSTEM_VERSION_TOO_OLD));
				}
				int current = CurrentPost();
				if (current >= 0)
				{
					return Reply(UtilityConfig.SYSTEM_POST, Post(current));
				}
				return Reply(UtilityConfig.SYSTEM_OK, new Dictionary<string, object>());
			case "checklanguage":
				return Reply(UtilityConfig.SYSTEM_OK, new Dictionary<string, object>());
			case "checkextrachapter":
				IDictionary versions = Param(param, 1) as IDictionary;
				foreach (ExtraChapter chapter in s_extraChapters)
				{
					if (ClientVersion(versions, chapter.name) < chapter.version)
						return Reply(DSystem.RETURN_EXTRA_CHAPTER_UPDATE, new Dictionary<string, object>());
				}
				return Reply(UtilityConfig.SYSTEM_OK, new Dictionary<string, object>());
		}
		return Reply(RESULT_FAIL, new Dictionary<string, object>());
	}

	/// <summary>
	/// The post shown with a SYSTEM_POST reply, from the post table when it holds one under index.
	/// </summary>
	private static Dictionary<string, object> Post(int index)
	{
		ServerPost post = null;
		if (ServerPostManager.instance != null && ServerPostManager.instance.ServerPostList != null)
			post = ServerPostManager.instance.GetServerPost(index);

		Dictionary<string, object> data = new Dictionary<string, object>();
		data["index"] = index;
		data["ImageID"] = post != null ? Text(post.ImageID) : string.Empty;
		data["TitleTextID"] = post != null ? Text(post.TitleTextID) : string.Empty;
		data["TextID"] = post != null ? Text(post.TextID) : string.Empty;
		data["TextOverwrite"] = post != null ? Text(post.TextOverwrite) : string.Empty;
		data["ButtonID"] = post != null ? Text(post.ButtonID) : string.Empty;
		data["ExtraEvent"] = (post != null && post.ExtraEvent != null) ? Copy(post.ExtraEvent) : new ArrayList();
		data["Dialog"] = post != null ? Text(post.Dialog) : string.Empty;
		// The client runs the command as a SaveSlot JSON command when the post is confirmed; a post
		// without one carries the empty command.
		data["Command"] = (post != null && !string.IsNullOrEmpty(post.Command)) ? post.Command : "{}";
		data["NumHints"] = post != null ? post.NumHints : 0;
		data["NumArrows"] = post != null ? post.NumArrows : 0;
		data["NumChapterUnlock"] = post != null ? post.NumChapterUnlock : 0;
		data["NumCoins"] = post != null ? post.NumCoins : 0;
		data["NextCheck"] = post != null ? Text(post.NextCheck) : string.Empty;
		return data;
	}

	/// <summary>
	/// The post of the post table whose StartTime has come and whose StopTime has not ("yyyy-MM-dd
	/// HH:mm:ss"), the lowest index first; -1 when there is none.
	/// </summary>
	private static int CurrentPost()
	{
		if (ServerPostManager.instance == null || ServerPostManager.instance.ServerPostList == null)
			return -1;
		DateTime now = DateTime.Now;
		int current = -1;
		foreach (DictionaryEntry entry in ServerPostManager.instance.ServerPostList)
		{
			ServerPost post = entry.Value as ServerPost;
			DateTime start, stop;
			if (post == null || !DateTime.TryParseExact(Text(post.StartTime), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
				|| !DateTime.TryParseExact(Text(post.StopTime), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out stop))
				continue;
			int index = Convert.ToInt32(entry.Key, CultureInfo.InvariantCulture);
			if (start <= now && now < stop && (current < 0 || index < current))
				current = index;
		}
		return current;
	}

	/// <summary>
	/// Compares dotted versions number by number: "1.2.10" is after "1.2.9".
	/// </summary>
	private static int CompareVersion(string a, string b)
	{
		string[] pa = Text(a).Split('.');
		string[] pb = Text(b).Split('.');
		for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
		{
			int na = 0, nb = 0;
			if (i < pa.Length)
				int.TryParse(pa[i], out na);
			if (i < pb.Length)
				int.TryParse(pb[i], out nb);
			if (na != nb)
				return na < nb ? -1 : 1;
		}
		return 0;
	}

	/// <summary>
	/// The version the client holds of a chapter, 0 when it holds none.
	/// </summary>
	private static int ClientVersion(IDictionary versions, string chapter)
	{
		if (versions != null && versions.Contains(chapter) && versions[chapter] != null)
			return Convert.ToInt32(versions[chapter], CultureInfo.InvariantCulture);
		return 0;
	}
	#endregion

	#region Player
	/// <summary>
	/// [machine id, FB id, save slot id, platform]. The player is the one of the FB id, else the one
	/// of the save slot (an account this server does not know is taken on under that id), else a
	/// new one; an FB id not seen before is bound to the player. have_acc tells whether the player
	/// was on record before.
	/// </summary>
	private ArrayList Login(ArrayList param)
	{
		string fbId = ParamString(param, 1);
		string slot = ParamString(param, 2);

		bool withFb = !string.IsNullOrEmpty(fbId) && fbId != NO_FB_ID;

		Player player = null;
		bool haveAcc = false;
		if (withFb)
		{
			player = FindByFbId(fbId);
			haveAcc = player != null;
		}
		if (player == null && !string.IsNullOrEmpty(slot))
		{
			haveAcc = s_players.TryGetValue(slot, out player);
			// A slot already bound to another FB id is not given to this one.
			if (haveAcc && withFb && player.fbId != NO_FB_ID)
			{
				player = null;
				haveAcc = false;
			}
			else if (!haveAcc)
			{
				player = NewPlayer(slot);
			}
		}
		if (player == null)
			player = NewPlayer(null);

		if (withFb)
			player.fbId = fbId;
		m_sAccount = player.account;

		Dictionary<string, object> data = new Dictionary<string, object>();
		data["ui_id"] = player.account;
		data["fb_id"] = player.fbId;
		data["have_acc"] = haveAcc;
		return Reply(UtilityConfig.LOGIN_SUCCESS, data);
	}

	private static Player NewPlayer(string account)
	{
		if (account == null)
		{
			while (s_players.ContainsKey(s_nextAccount.ToString()))
				s_nextAccount++;
			account = s_nextAccount.ToString();
			s_nextAccount++;
		}
		Player player = new Player();
		player.account = account;
		s_players[account] = player;
		return player;
	}

	private static Player FindByFbId(string fbId)
	{
		foreach (Player player in s_players.Values)
		{
			if (player.fbId == fbId)
				return player;
		}
		return null;
	}

	/// <summary>
	/// current_level, the EXP of all levels together and the avatar.
	/// </summary>
	private ArrayList PlayerInfo(Player player)
	{
		int exp = 0;
		foreach (LevelRecord record in player.levels.Values)
			exp += record.exp;
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["current_level"] = player.currentLevel;
		data["exp"] = exp;
		data["avatar"] = Copy(player.avatar);
		return Reply(UtilityConfig.GET_PLAYER_INFO_SUCCESS, data);
	}

	private ArrayList Avatar(Player player, ArrayList param)
	{
		Dictionary<string, object> avatar = Param(param, 0) as Dictionary<string, object>;
		if (avatar == null)
			return Reply(UtilityConfig.GET_AVATAR_FAIL);
		player.avatar = avatar;
		return Reply(UtilityConfig.GET_AVATAR_SUCCESS);
	}

	/// <summary>
	/// [level, score, star, exp, cup]: the level keeps the best of each; it becomes the player's
	/// current level.
	/// </summary>
	private ArrayList LevelUpdate(Player player, ArrayList param)
	{
		string level = ParamString(param, 0);
		if (string.IsNullOrEmpty(level))
			return Reply(RESULT_FAIL);
		LevelRecord record;
		if (!player.levels.TryGetValue(level, out record))
		{
			record = new LevelRecord();
			player.levels[level] = record;
		}
		record.score = Math.Max(record.score, ParamInt(param, 1));
		record.star = Math.Max(record.star, ParamInt(param, 2));
		record.exp = Math.Max(record.exp, ParamInt(param, 3));
		record.cup = Math.Max(record.cup, ParamInt(param, 4));
		player.currentLevel = level;
		return Reply(UtilityConfig.SET_LEVEL_SUCCESS);
	}

	/// <summary>
	/// All level records, then all unlock records, of the player.
	/// </summary>
	private ArrayList AllLevel(Player player)
	{
		ArrayList levels = new ArrayList();
		foreach (KeyValuePair<string, LevelRecord> level in player.levels)
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["level"] = level.Key;
			entry["score"] = level.Value.score;
			entry["star"] = level.Value.star;
			entry["exp"] = level.Value.exp;
			entry["cup"] = level.Value.cup;
			levels.Add(entry);
		}
		ArrayList unlocks = new ArrayList();
		foreach (KeyValuePair<string, object> unlock in player.unlocks)
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["chapter"] = unlock.Key;
			entry["unlock_state"] = unlock.Value;
			unlocks.Add(entry);
		}
		return Reply(UtilityConfig.LOGIN_SUCCESS, levels, unlocks);
	}

	private ArrayList ChapterUnlock(Player player, ArrayList param)
	{
		string chapter = ParamString(param, 0);
		if (string.IsNullOrEmpty(chapter))
			return Reply(RESULT_FAIL, new Dictionary<string, object>());
		player.unlocks[chapter] = ParamInt(param, 1);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["chapter"] = chapter;
		data["unlock_state"] = player.unlocks[chapter];
		return Reply(0, data);
	}

	/// <summary>
	/// "stage clear" wipes the player's level records.
	/// </summary>
	private ArrayList Cheat(Player player, ArrayList param)
	{
		string command = Text(ParamString(param, 0)).Trim().ToLower();
		if (command == "stage clear" && player.levels.Count > 0)
		{
			player.levels.Clear();
			return Reply(UtilityConfig.CHEAT_DB_UPDATED);
		}
		return Reply(UtilityConfig.CHEAT_DB_NO_UPDATE);
	}

	/// <summary>
	/// [system, param]: "checkgift" with the current post's NextCheck gives that post's gift, once
	/// per player: a SaveSlot JSON command for each of its coins, hints and arrows.
	/// </summary>
	private ArrayList GiftSystem(Player player, ArrayList param)
	{
		if (ParamString(param, 0) != "checkgift")
			return Reply(UtilityConfig.GIFT_SYSTEM_FAIL, new ArrayList());
		string check = Text(ParamString(param, 1));
		int current = CurrentPost();
		ServerPost post = current >= 0 ? ServerPostManager.instance.GetServerPost(current) : null;
		ArrayList gifts = new ArrayList();
		if (post != null && check != string.Empty && check == post.NextCheck && !player.gifts.Contains(check))
		{
			player.gifts.Add(check);
			AddGift(gifts, "MONEY", post.NumCoins);
			AddGift(gifts, "HINT_COUNT", post.NumHints);
			AddGift(gifts, "ARROW_COUNT", post.NumArrows);
		}
		return Reply(UtilityConfig.GIFT_SYSTEM_OK, gifts);
	}

	/// <summary>
	/// A gift adding the amount to the save type, as SaveSlot's Add command; none for 0.
	/// </summary>
	private static void AddGift(ArrayList gifts, string type, int amount)
	{
		if (amount == 0)
			return;
		Dictionary<string, object> gift = new Dictionary<string, object>();
		gift["json"] = "{\"Add\":{\"Type\":\"" + type + "\",\"Value_int\":\"" + amount.ToString(CultureInfo.InvariantCulture) + "\"}}";
		gifts.Add(gift);
	}

	/// <summary>
	/// [from FB id, to FB id, request id]: the receiver must be a player of this server.
	/// </summary>
	private ArrayList SendNotification(ArrayList param)
	{
		if (FindByFbId(Text(ParamString(param, 1))) == null)
			return Reply(DSendNotifications.RETURN_ACC_NOTFOUND);
		return Reply(DSendNotifications.RETURN_LOGIN_SUCCESS);
	}

	/// <summary>
	/// [platform, table, rows]: the reply names the table whose rows were taken.
	/// </summary>
	private ArrayList LogSync(ArrayList param)
	{
		string table = ParamString(param, 1);
		if (string.IsNullOrEmpty(table) || !(Param(param, 2) is ArrayList))
			return Reply(UtilityConfig.LOG_SYNC_FAIL, Text(table));
		return Reply(UtilityConfig.LOG_SYNC_OK, table);
	}
	#endregion

	#region Friends and ranks
	private ArrayList AllFriendLevel(ArrayList param)
	{
		ArrayList friends = Param(param, 0) as ArrayList;
		if (friends == null || friends.Count == 0)
			return Reply(UtilityConfig.FRIEND_LEVEL_NO_DATA, new ArrayList());
		ArrayList list = new ArrayList();
		foreach (object friend in friends)
		{
			Player player = friend != null ? FindByFbId(friend.ToString()) : null;
			if (player == null)
				continue;
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["fb_id"] = player.fbId;
			entry["stage_level"] = player.currentLevel;
			list.Add(entry);
		}
		return Reply(UtilityConfig.GET_ALL_FRIEND_LEVEL_OK, list);
	}

	/// <summary>
	/// [friends, level]: the player and the friends who have a score on the level, best first.
	/// </summary>
	private ArrayList LevelRank(Player player, ArrayList param)
	{
		string level = Text(ParamString(param, 1));
		ArrayList list = new ArrayList();
		foreach (Player one in Circle(player, Param(param, 0) as ArrayList))
		{
			LevelRecord record;
			if (one.levels.TryGetValue(level, out record))
				list.Add(RankEntry(one.fbId, record.score));
		}
		SortByScore(list);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["level"] = level;
		data["stage_list"] = list;
		return Reply(list.Count > 0 ? UtilityConfig.GET_LEVEL_RANK_SUCCESS : UtilityConfig.GET_LEVEL_RANK_NO_DATA, data);
	}

	/// <summary>
	/// [friends]: the player and the friends ranked by their scores on the extra stages together.
	/// </summary>
	private ArrayList ExtraRank(Player player, ArrayList param)
	{
		ArrayList list = new ArrayList();
		foreach (Player one in Circle(player, Param(param, 0) as ArrayList))
		{
			bool played = false;
			int score = 0;
			foreach (KeyValuePair<string, LevelRecord> level in one.levels)
			{
				if (FindStage(level.Key) != null)
				{
					played = true;
					score += level.Value.score;
				}
			}
			if (played)
				list.Add(RankEntry(one.fbId, score));
		}
		SortByScore(list);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["stage_list"] = list;
		return Reply(list.Count > 0 ? UtilityConfig.GET_EXTRA_LEVEL_RANK_SUCCESS : UtilityConfig.GET_EXTRA_LEVEL_RANK_NO_DATA, data);
	}

	/// <summary>
	/// The player, when known on FB, and the friends who play; each once.
	/// </summary>
	private static List<Player> Circle(Player player, ArrayList friends)
	{
		List<Player> circle = new List<Player>();
		if (player.fbId != NO_FB_ID)
			circle.Add(player);
		if (friends != null)
		{
			foreach (object friend in friends)
			{
				Player one = friend != null ? FindByFbId(friend.ToString()) : null;
				if (one != null && !circle.Contains(one))
					circle.Add(one);
			}
		}
		return circle;
	}

	private static Dictionary<string, object> RankEntry(string fbId, int score)
	{
		Dictionary<string, object> entry = new Dictionary<string, object>();
		entry["fb_id"] = fbId;
		entry["score"] = score;
		return entry;
	}

	/// <summary>
	/// Best score first; equal scores keep the order they were found in.
	/// </summary>
	private static void SortByScore(ArrayList list)
	{
		List<Dictionary<string, object>> sorted = list.Cast<Dictionary<string, object>>().OrderByDescending(entry => (int)entry["score"]).ToList();
		list.Clear();
		list.AddRange(sorted);
	}

	/// <summary>
	/// [player account or nothing, level]: how many players like the level, and the player's own
	/// value.
	/// </summary>
	private ArrayList GetLevelLikeRank(Player player, ArrayList param)
	{
		string level = ParamString(param, 1);
		if (string.IsNullOrEmpty(level))
			return Reply(UtilityConfig.GET_LEVEL_LIKE_RANK_FAIL, new Dictionary<string, object>());
		Player asked = player;
		string account = ParamString(param, 0);
		if (!string.IsNullOrEmpty(account) && s_players.ContainsKey(account))
			asked = s_players[account];

		int likes = 0;
		foreach (Player one in s_players.Values)
		{
			int value;
			if (one.likes.TryGetValue(level, out value) && value > 0)
				likes++;
		}
		int own;
		asked.likes.TryGetValue(level, out own);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["level"] = level;
		data["like"] = likes;
		data["likerank"] = own;
		return Reply(UtilityConfig.GET_LEVEL_LIKE_RANK_OK, data);
	}

	private ArrayList UpdateLevelLikeRank(Player player, ArrayList param)
	{
		string level = ParamString(param, 0);
		if (string.IsNullOrEmpty(level))
			return Reply(UtilityConfig.UPDTAE_LEVEL_LIKE_RANK_FAIL);
		player.likes[level] = ParamInt(param, 1);
		return Reply(UtilityConfig.UPDTAE_LEVEL_LIKE_RANK_OK);
	}
	#endregion

	#region Purchase
	/// <summary>
	/// [product id]: opens a ticket for the purchase and gives its id.
	/// </summary>
	private ArrayList Charge(Player player, ArrayList param)
	{
		string productId = ParamString(param, 0);
		if (string.IsNullOrEmpty(productId))
			return Reply(RESULT_FAIL, string.Empty);
		string ticketId = player.account + "-" + s_nextTicket;
		s_nextTicket++;
		Ticket ticket = new Ticket();
		ticket.productId = productId;
		player.tickets[ticketId] = ticket;
		return Reply(UtilityConfig.UPDATE_SUCCESS, ticketId);
	}

	/// <summary>
	/// A ticket is accepted once: it must be the player's, not used yet, and come with the store's
	/// receipt.
	/// </summary>
	private ArrayList CheckTicket(Player player, string ticketId, string receipt)
	{
		Ticket ticket;
		if (ticketId == null || !player.tickets.TryGetValue(ticketId, out ticket) || ticket.used || string.IsNullOrEmpty(receipt))
			return Reply(RESULT_FAIL);
		ticket.used = true;
		return Reply(UtilityConfig.UPDATE_SUCCESS);
	}
	#endregion

	#region Levels
	/// <summary>
	/// [mode, stage name]: the uploaded stage of that name; with no name, one picked at random.
	/// </summary>
	private ArrayList GetLevel(ArrayList param)
	{
		string stageName = ParamString(param, 1);
		ExtraStage stage = null;
		if (string.IsNullOrEmpty(stageName))
		{
			List<ExtraStage> all = new List<ExtraStage>();
			foreach (ExtraChapter chapter in s_extraChapters)
				all.AddRange(chapter.stages);
			if (all.Count > 0)
				stage = all[s_random.Next(all.Count)];
		}
		else
		{
			stage = FindStage(stageName);
		}
		if (stage == null)
			return Reply(UtilityConfig.GET_LEVEL_FAIL, new Dictionary<string, object>());
		return Reply(UtilityConfig.GET_LEVEL_SUCCESS, Copy(stage.data));
	}

	/// <summary>
	/// A row of the random level table picked at random, in the fields DRandomLevel reads.
	/// </summary>
	private ArrayList GetRandomLevel()
	{
		ArrayList infos = new ArrayList(RandomLevelInfoManager.instance.RandomLevelInfoList.Values);
		Dictionary<string, object> data = new Dictionary<string, object>();
		if (infos.Count == 0)
			return Reply(UtilityConfig.GET_LEVEL_FAIL, data);
		object info = infos[s_random.Next(infos.Count)];
		foreach (System.Reflection.FieldInfo field in typeof(RandomLevelInfo).GetFields())
			data[field.Name] = field.GetValue(info);
		return Reply(UtilityConfig.GET_LEVEL_SUCCESS, data);
	}

	/// <summary>
	/// [mode, chapter versions]: the first chapter the client lacks or holds an older version of,
	/// with its stages; UpdateChapterCount counts the chapters still to fetch, this one included,
	/// and ContinueUpdated tells the client to ask again.
	/// </summary>
	private ArrayList GetLevelList(ArrayList param)
	{
		IDictionary versions = Param(param, 1) as IDictionary;
		List<ExtraChapter> pending = new List<ExtraChapter>();
		foreach (ExtraChapter chapter in s_extraChapters)
		{
			if (ClientVersion(versions, chapter.name) < chapter.version)
				pending.Add(chapter);
		}
		if (pending.Count == 0)
			return Reply(UtilityConfig.GET_LEVEL_LIST_NO_DATA, new Dictionary<string, object>());

		ExtraChapter next = pending[0];
		int coin = 0;
		int difficult = 0;
		ArrayList stages = new ArrayList();
		foreach (ExtraStage stage in next.stages)
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["chapter_name"] = next.name;
			entry["stage_name"] = stage.stageName;
			entry["json"] = fastJSON.JSON.Instance.ToJSON(stage.data);
			entry["coin"] = stage.gold;
			entry["difficult"] = stage.difficulty;
			stages.Add(entry);
			coin += stage.gold;
			difficult = Math.Max(difficult, stage.difficulty);
		}

		Dictionary<string, object> setting = new Dictionary<string, object>();
		setting["number"] = next.number;
		setting["name"] = next.name;
		setting["coin"] = coin;
		setting["difficult"] = difficult;
		setting["pic"] = next.number;
		setting["music"] = next.number;
		setting["newChapter"] = ClientVersion(versions, next.name) == 0 ? 1 : 0;
		setting["reward_type"] = string.Empty;
		setting["reward"] = string.Empty;
		setting["version"] = next.version;

		Dictionary<string, object> data = new Dictionary<string, object>();
		data["ExtraChapter"] = setting;
		data["ExtraStageList"] = stages;
		data["UpdateChapterCount"] = pending.Count;
		data["ContinueUpdated"] = pending.Count > 1;
		return Reply(UtilityConfig.GET_LEVEL_LIST_OK, data);
	}

	/// <summary>
	/// [chapter, stage, level data, gold, difficulty]: the stage joins (or replaces its namesake
	/// in) the chapter, and the chapter's version goes up.
	/// </summary>
	private ArrayList UploadLevel(ArrayList param)
	{
		string chapterName = ParamString(param, 0);
		string stageName = ParamString(param, 1);
		Dictionary<string, object> data = Param(param, 2) as Dictionary<string, object>;
		if (string.IsNullOrEmpty(chapterName) || string.IsNullOrEmpty(stageName) || data == null)
			return Reply(UtilityConfig.NEW_LEVEL_ID_FAIL);

		ExtraChapter chapter = s_extraChapters.Find(c => c.name == chapterName);
		if (chapter == null)
		{
			chapter = new ExtraChapter();
			chapter.name = chapterName;
			chapter.number = s_extraChapters.Count + 1;
			s_extraChapters.Add(chapter);
		}
		ExtraStage stage = chapter.stages.Find(s => s.stageName == stageName);
		if (stage == null)
		{
			stage = new ExtraStage();
			stage.stageName = stageName;
			chapter.stages.Add(stage);
		}
		stage.data = data;
		stage.gold = ParamInt(param, 3);
		stage.difficulty = ParamInt(param, 4);
		chapter.version++;
		return Reply(UtilityConfig.NEW_LEVEL_ID_OK);
	}

	private static ExtraStage FindStage(string stageName)
	{
		foreach (ExtraChapter chapter in s_extraChapters)
		{
			ExtraStage stage = chapter.stages.Find(s => s.stageName == stageName);
			if (stage != null)
				return stage;
		}
		return null;
	}

	/// <summary>
	/// [level id]: edited levels are numbered from 1 in upload order.
	/// </summary>
	private ArrayList GetEditLevel(ArrayList param)
	{
		int id;
		if (int.TryParse(ParamString(param, 0), out id) && id >= 1 && id <= s_editLevels.Count)
			return Reply(UtilityConfig.GET_EDIT_LEVEL_DATA, s_editLevels[id - 1]);
		return Reply(UtilityConfig.GET_EDIT_LEVEL_NO_DATA, string.Empty);
	}

	private ArrayList GetEditLevelList()
	{
		ArrayList ids = new ArrayList();
		for (int i = 1; i <= s_editLevels.Count; i++)
			ids.Add(i.ToString());
		return Reply(ids.Count > 0 ? UtilityConfig.GET_EDIT_LEVEL_LIST_DATA : UtilityConfig.GET_EDIT_LEVEL_LIST_NO_DATA, ids);
	}

	private ArrayList UploadEditLevel(ArrayList param)
	{
		string levelData = ParamString(param, 0);
		if (string.IsNullOrEmpty(levelData))
			return Reply(UtilityConfig.UPDATE_EDIT_LEVEL_FAIL);
		s_editLevels.Add(levelData);
		return Reply(UtilityConfig.UPDATE_EDIT_LEVEL_OK);
	}
	#endregion

	#region Helpers
	private static ArrayList Reply(int result, params object[] fields)
	{
		ArrayList data = new ArrayList();
		data.Add(result);
		data.AddRange(fields);
		return data;
	}

	private static object Param(ArrayList param, int index)
	{
		return index < param.Count ? param[index] : null;
	}

	private static string ParamString(ArrayList param, int index)
	{
		object value = Param(param, index);
		return value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
	}

	/// <summary>
	/// A number of any type or its text; 0 when missing.
	/// </summary>
	private static int ParamInt(ArrayList param, int index)
	{
		object value = Param(param, index);
		return value != null ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : 0;
	}

	private static string Text(string value)
	{
		return value ?? string.Empty;
	}

	/// <summary>
	/// A deep copy in the types a decoded reply has: dictionaries as Dictionary&lt;string, object&gt;,
	/// lists and arrays as ArrayList.
	/// </summary>
	private static object Copy(object value)
	{
		IDictionary dictionary = value as IDictionary;
		if (dictionary != null)
		{
			Dictionary<string, object> copy = new Dictionary<string, object>();
			foreach (DictionaryEntry entry in dictionary)
				copy[entry.Key.ToString()] = Copy(entry.Value);
			return copy;
		}
		IList list = value as IList;
		if (list != null)
		{
			ArrayList copy = new ArrayList();
			foreach (object item in list)
				copy.Add(Copy(item));
			return copy;
		}
		return value;
	}
	#endregion
}
