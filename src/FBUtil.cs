/*
 * Static helpers that parse Graph API JSON replies and write the results into the shared FBMgr
 * instance. DeserializeJSONReqs filters incoming app requests, saves new ones to the save slot and
 * deletes handled ones on the server. The profile and friends parsers fill the name, gender,
 * birthday and friend caches. Values are read from MiniJSON dictionaries with direct casts, and
 * some expected keys are read without checks.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;

public class FBUtil : MonoBehaviour
{
    /// <summary>
    /// Member names travel as the reqtype string through ToString in FBMgr.SendReq, so DelAcceptReq
    /// matches these exact names.
    /// </summary>
    public enum FB_RequestType
    {
        ask_life,
        life,
        ask_energy,
        energy,
        ask_unlock,
        unlock,
    }

    static void SendNotificationsCallback(FBResult result)
    {

    }



    /// <summary>
    /// Posts a feed story with the given fields; properties is an empty dictionary when
    /// IncludeFeedProperties is true and null otherwise.
    /// </summary>
    public static void feedReq(string FeedToId, string FeedLink, string FeedLinkName, string FeedLinkCaption, string FeedLinkDescription, string FeedPicture, string FeedMediaSource, string FeedActionName, string FeedActionLink, string FeedReference, bool IncludeFeedProperties)
    {

        Dictionary<string, string[]> feedProperties = new Dictionary<string, string[]>();
        var feedPropertiesToUse = (IncludeFeedProperties) ? feedProperties : null;

        FB.Feed(
            toId: FeedToId,
            link: FeedLink,
            linkName: FeedLinkName,
            linkCaption: FeedLinkCaption,
            linkDescription: FeedLinkDescription,
            picture: FeedPicture,
            mediaSource: FeedMediaSource,
            actionName: FeedActionName,
            actionLink: FeedActionLink,
            reference: FeedReference,
            properties: feedPropertiesToUse);
    }

    /// <summary>
    /// For each request with an id, the save key starts as the sender ID. When the data has both
    /// reqtype and unlockkey, it gains "_" + reqtype + unlockkey; for example, sender 111 asking
    /// for key 5 gives "111_ask_unlock5". Three checks then run in order, and each one deletes the
    /// request on the server and skips it.
    /// </summary>
    public static void DeserializeJSONReqs(string response)
    {
        Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;
        object _data_dic_data;

        if (dict.TryGetValue("data", out _data_dic_data))
        {
            foreach (object _data_dic in (List<object>)_data_dic_data)
            {
                Dictionary<string, object> dict_data = (Dictionary<string, object>)_data_dic;
                object _dic_id;
                if (dict_data.TryGetValue("id", out _dic_id))
                {
                    string _ret_data = (string)dict_data["data"];
                    Debug.Log("data:" + _ret_data);
                    Dictionary<string, object> _dic_from = (Dictionary<string, object>)dict_data["from"];
                    string _n_from = (string)_dic_from["id"];

                    string _savekey = _n_from;
                    string _unlockkey = string.Empty;
                    Dictionary<string, object> dicData = Json.Deserialize(_ret_data) as Dictionary<string, object>;
                    if (dicData != null)
                    {
                        if (dicData.ContainsKey("reqtype"))
                        {
                            if (dicData.ContainsKey("unlockkey"))
                            {
                                _savekey = _savekey + "_" + (string)dicData["reqtype"] + (string)dicData["unlockkey"];
                                string reqtype = (string)dicData["reqtype"];
                                if (reqtype == "unlock")
                                {
                                    // Only a received unlock gift sets _unlockkey; for every other
                                    // type it stays empty.
                                    _unlockkey = (string)dicData["unlockkey"];
                                }

                            }
                        }
                    }

                    if (SaveSlot.instance.IsUnlockKeyAlreadyHave(_unlockkey, _n_from))
                    {
                        FBMgr.instance.DelReq((string)_dic_id);
                        Debug.Log("Del already have req key:" + _n_from + "unlockkey" + _unlockkey);
                        continue;
                    }

                    // A received key whose chapter check returns 2 or 0 is deleted and skipped.
                    if (!_unlockkey.Equals(string.Empty) && ((CheckUnlock.instance.Chapter(_unlockkey) == 2) || (CheckUnlock.instance.Chapter(_unlockkey) == 0)))
                    {
                        FBMgr.instance.DelReq((string)_dic_id);
                        Debug.Log("Del already req id:" + _dic_id + "unlockkey" + _unlockkey);
                        continue;
                    }

                    // A request with a save key already stored counts as a duplicate.
                    if (SaveSlot.instance.IsSameFBReq(_savekey))
                    {
                        FBMgr.instance.DelReq((string)_dic_id);
                        Debug.Log("Del same req id:" + _dic_id + "unlockkey" + _unlockkey);
                        continue;
                    }
                    // At the limit the request is neither saved nor deleted, so it stays on the
                    // server and returns on the next fetch.
                    if (SaveSlot.instance.GetFBReqCount() < FBMgr.instance.m_FbReqLimit)
                    {
                        SaveSlot.instance.SaveData(SaveSlot.savetype.FB_REQ, _data_dic, _savekey);
                        FBMgr.instance.DelReq((string)_dic_id);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Copies gender, birthday and name into FBMgr, but only those present in the reply.
    /// </summary>
    public static void DeserializeJSONProfile(string response)
    {
        Debug.Log("DeserializeJSONProfile" + response);
        var dict = Json.Deserialize(response) as Dictionary<string, object>;
        if (dict.ContainsKey("gender"))
        {
            string gender = (string)dict["gender"];
            FBMgr.instance.m_sgender = gender;
        }

        if (dict.ContainsKey("birthday"))
        {
            string birthday = (string)dict["birthday"];
            FBMgr.instance.m_sbrithday = birthday;
        }
        if (dict.ContainsKey("name"))
        {
            string myname = (string)dict["name"];
            FBMgr.instance.m_sFbName = myname;
            Debug.Log("myname" + myname);
        }

    }

    /// <summary>
    /// Rebuilds the ID and name caches from friends.data; cached pictures are kept. Returns the raw
    /// friend list, which is empty when the reply has no friends key.
    /// </summary>
    public static List<object> DeserializeJSONFriends(string response)
    {

        FBMgr.instance.AllFriendsID.Clear();
        FBMgr.instance.AllFriendsName.Clear();
        
        var dict = Json.Deserialize(response) as Dictionary<string, object>;
        object _ret_friend;
        List<object> friendslist = new List<object>();
        if (dict.TryGetValue("friends", out _ret_friend))
        {
            friendslist = (List<object>)(((Dictionary<string, object>)_ret_friend)["data"]);
        }
        if (friendslist != null && friendslist.Count > 0)
        {
            for (int i = 0; i < friendslist.Count; i++)
            {
                Dictionary<string, object> friends = (Dictionary<string, object>)friendslist[i];
                FBMgr.instance.AllFriendsID.Add((string)friends["id"]);
                if (!FBMgr.instance.AllFriendsName.ContainsKey((string)friends["id"]))
                {
                    FBMgr.instance.AllFriendsName.Add((string)friends["id"], (string)friends["name"]);
                }
            }
        }

        // When logged in, the player's own ID is added too, named "Me" unless a name already
        // exists.
        if (FBMgr.instance.CheckLogin())
        {
            FBMgr.instance.AllFriendsID.Add(FB.UserId);
            if (!FBMgr.instance.AllFriendsName.ContainsKey(FB.UserId))
            {
                FBMgr.instance.AllFriendsName.Add(FB.UserId, "Me");
            }
        }
        return friendslist;
    }

    /// <summary>
    /// A null texture is ignored, so any earlier picture remains.
    /// </summary>
    public static void GetPicture(Texture myPic)
    {
        if (myPic != null)
        {
            FBMgr.instance.m_spicture = myPic;
        }
    }





}
