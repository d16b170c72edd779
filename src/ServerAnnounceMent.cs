/*
 * Holds a static queue of announcements and a panel that shows them one at a time.
 * SetAnnouncementInfo fills the queue once, from a localized client-version notice or from server
 * data, and skips show-once entries already marked in the save slot. Each panel's Start takes the
 * first queued entry, records it as seen, broadcasts its title and content, and removes it. When
 * the panel is closed, another panel is requested while entries remain, so the queue drains one
 * entry per shown panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One announcement entry; mType holds an AnnouncementType value stored as an int.
/// </summary>
public class AnnouncementInfo
{

    public string mId;
    public int mType;
    public string mTitle = string.Empty;
    public string mContent = string.Empty;

    public AnnouncementInfo(string id , int type , string title , string content)
    {
        mId = id;
        mType = type;
        mTitle = title;
        mContent = content;
    }
}



public class ServerAnnouncementPanel : MonoBehaviour
{

    /// <summary>
    /// The numeric values must match the "type" numbers in the server data parsed in
    /// SetAnnouncementInfo.
    /// </summary>
    private enum AnnouncementType
    {
        ALWAYS_SHOW = 0,
        SHOW_ONCE = 1,
        CLIENT_ANNOUNCEMENT = 2,
    }

    void Awake()
    {
        Telmeno.EventManager.AddEventListener (gameObject, "CloseAnnouncement", EventOnCloseAnnouncement);
    }

    void Start()
    {
        ShowAnnouncement();
    }

    void ShowAnnouncement()
    {
        if(announcementInfos.Count > 0)
        {
            // Only the first queued entry is handled: it is removed and the loop breaks at once,
            // so removing from the list does not disturb the enumeration.
            foreach(AnnouncementInfo info in announcementInfos)
            {
                if(info.mType == (int)AnnouncementType.SHOW_ONCE)
                {
                    // Marking the id here makes SetAnnouncementInfo skip this entry on later
                    // loads.
                    SaveSlot.instance.SaveData(SaveSlot.savetype.DISPOSABLE_ANNOUNCEMENT,1,"OnceAnnouncementID_"+info.mId);
                }
                if(info.mType == (int)AnnouncementType.CLIENT_ANNOUNCEMENT)
                {
                    SaveSlot.instance.SaveData(SaveSlot.savetype.DISPOSABLE_ANNOUNCEMENT,1,"VersionAnnouncement_"+CurrentBundleVersion.version);
                }
                if(info.mTitle != null)
                {
                    Telmeno.EventManager.Broadcast("SetCompensateTitle",this,true, info.mTitle,null, Vector2.zero);
                   
                }
                if(info.mContent != null)
                {
                    Telmeno.EventManager.Broadcast("SetCompensateContent",this,true, info.mContent,null, Vector2.zero);
                   
                }
                announcementInfos.Remove(info);
                break;
            }
        }
    }

    void OnDestroy()
    {
        Telmeno.EventManager.RemoveEventListener (gameObject, "CloseAnnouncement", EventOnCloseAnnouncement);
    }

    bool EventOnCloseAnnouncement(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        // While entries remain, broadcasting "ServerAnnouncementPanel" asks for another panel,
        // whose Start shows the next entry.
        if(announcementInfos.Count > 0)
        {
            haveSpwanedPanel = true;
            Telmeno.EventManager.Broadcast("ServerAnnouncementPanel",this,true, null,null, Vector2.zero);
        }
        else
            haveSpwanedPanel = false;
        return true;
    }

    public static bool CheckAnnouncmentExist()
    {
        if(announcementInfos.Count > 0)
        {
            return true;
        }
        return false;
    }


    private static List<AnnouncementInfo> announcementInfos = new List<AnnouncementInfo>();
    /// <summary>
    /// Set only after server data has been loaded, so a call that returns early for the version
    /// notice or for null data can be repeated.
    /// </summary>
    private static bool alreadySetted = false;
    private static bool haveSpwanedPanel = false;

    public static void SetAnnouncementInfo(ArrayList data = null)
    {
        if(alreadySetted)
        {
            return;
        }

        // The version announcement takes priority: when it is queued, the method returns here and
        // server entries are not loaded on this call.
        if(SaveSlot.instance.GetData(SaveSlot.savetype.DISPOSABLE_ANNOUNCEMENT,"VersionAnnouncement_"+CurrentBundleVersion.version).ToString() != "1")
        {
            string title = ConversationTextManager.GetTextNoGuarantee("ClientAnnounceTitle",true);
            string content = ConversationTextManager.GetTextNoGuarantee("ClientAnnounceDescription",true);
            // The version notice only appears for versions ending in ".0", such as "2.3.0" but not
            // "2.3.1", and only when both localized texts exist.
            if(CurrentBundleVersion.version.EndsWith(".0") && !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(content))
            {
                // Saving the flag now means the next call skips this branch and goes on to load
                // server entries, because alreadySetted is still false.
                SaveSlot.instance.SaveData(SaveSlot.savetype.DISPOSABLE_ANNOUNCEMENT,1,"VersionAnnouncement_"+CurrentBundleVersion.version);
                AnnouncementInfo info = new AnnouncementInfo("ClientAnnouncement",(int)AnnouncementType.CLIENT_ANNOUNCEMENT,title,content);
                announcementInfos.Add(info);
                haveSpwanedPanel = true;
                return;
            }
        }


        int count = 0;
        if(data != null)
        {
            count = data.Count;
        }
        else
        {
            return ;
        }
        for(int i = 0; i < count; i++)
        {
            Dictionary<string, object> dic = data[i] as Dictionary<string, object>;
            // Each element must be a dictionary with "id", "type", "title" and "content" keys, and
            // "type" must parse as an int.
            AnnouncementInfo info = new AnnouncementInfo(dic["id"].ToString(),int.Parse(dic["type"].ToString())
                                                         ,dic["title"].ToString(),dic["content"].ToString());

            if(info.mType == (int)AnnouncementType.SHOW_ONCE && SaveSlot.instance.GetData(SaveSlot.savetype.DISPOSABLE_ANNOUNCEMENT,"OnceAnnouncementID_"+info.mId).ToString() == "1")
                continue;
            announcementInfos.Add(info);
        }
        alreadySetted = true;
    }
    
}
