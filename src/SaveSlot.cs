/*
 * Keeps a player's save data in Unity PlayerPrefs, one set of keys per account slot, where each
 * key is the current slot name followed by a savetype member name. Scalar values are stored as
 * PlayerPrefs ints or strings. Per-stage and per-id values live in in-memory dictionaries that
 * InitDir loads from fastJSON text, and every change through UpdateDictionary re-serializes the
 * whole dictionary. Callers go through the lazily created instance, whose getter runs Init once,
 * and SaveData, GetData and DelData send each savetype to its storage form. RunJsonCmd and
 * RunSaveSlotCmd apply Save, Add, Del and If commands parsed from JSON, and FB_REQ entries also
 * drive request counters kept in ServerSessionMgr.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;
using Facebook.MiniJSON;

/// <summary>
/// Plain class, not a MonoBehaviour, reached through the static instance. Its constructor is the
/// implicit public one, so an object made with new and never given Init keeps m_bInit false, and
/// every prefixed storage helper below then writes nothing and returns false, empty or zero.
/// </summary>
public class SaveSlot 
{
	/// <summary>
	/// Each member's ToString name is the PlayerPrefs key suffix, so renaming a member orphans the
	/// data already stored under the old name. Numeric values are never persisted, but GetDump and
	/// GetSaveTypeFromString loop from FIRST_STARTUP up to SAVE_SLOT_MAX, so those two must stay
	/// first and last. A new member needs cases in SaveData, GetData, DelData, CopySlot and
	/// GetDump, and also a field plus an InitDir block if it is dictionary-backed.
	/// </summary>
	public enum savetype
	{
		FIRST_STARTUP,
		HEART_COUNT,
		HEART_TIMER,
		HIGH_SCORE,
		EXP,
		STARFOUND,
		UNLOCK,
		CHALLENGE_CLEAR,
		CLEAR_TIME,
		CHALLENGEPIECE,
		FARM_MAP,
		TOTAL_HIGH_SCORE,
		HISTORY_HIGH_SCORE,
		ENTERED_STORY,
		LEVEL,
		PLAYER_POSITION,
		UNLOCK_CHAPTER_FBIDs,
		PURCHASE_RECORDs,
		ENERGY_IN_ENERGY_SPRITE,
		ENERGY_SPRITE_TIMER,
		HINT_COUNT,
		ARROW_COUNT,
		SEND_FRIEND_ENERGY,
		PLAY_TIME,
		FB_REQ,
		CURRENT_PLAYING_STAGE2,
		SETTING_NOTIFY_ENERGYBOOK,
		SETTING_NOTIFY_FULLENERGY,
		CHALLENGE_GRADE,

		//money saving
		CURRENT_VERSION,
		MONEY,
		AVATAR_ITEM,
		CHARACTER_COSTUME,

		EXTRA_CHAPTER_SETTING_LIST,
		EXTRA_STAGE_LIST,
		EXTRA_STAGES_IN_CHAPTER_LIST,
		SKIPTOKEN_COUNT,
		DISPOSABLE_ANNOUNCEMENT,
		MAP_POSITION,
		NUMBER_OF_ITEMS,
		/// <summary>
		/// Sentinel that ends the enum loops. GetSaveTypeFromString returns it for an unknown name,
		/// and SaveData, GetData and DelData send it to their error-log default branch.
		/// </summary>
		SAVE_SLOT_MAX
	};

    /// <summary>
    /// Set once by Init. Every prefixed read and write checks it before touching PlayerPrefs.
    /// </summary>
    private bool m_bInit = false;

    /// <summary>
    /// Each dictionary mirrors the JSON object stored under its savetype name in the current slot,
    /// keyed by the levelname argument (a stage name, chapter name, request id and so on).
    /// UpdateDictionary and DelDictionaryData rewrite the stored text from the whole dictionary
    /// after each change.
    /// </summary>
    private Dictionary<string, object> m_HighScore;
    private Dictionary<string, object> m_Exp;
    private Dictionary<string, object> m_StarFound;
    private Dictionary<string, object> m_Unlock;
    private Dictionary<string, object> m_ChallengeClear;
    private Dictionary<string, object> m_ClearTime;
    private Dictionary<string, object> m_HistoryHighScore;
    private Dictionary<string, object> m_EnteredStory;

    private Dictionary<string, object> m_UnlockChapterFBIDs;
    private Dictionary<string, object> m_PurchaseRecords;
    private Dictionary<string, object> m_FBReqs;
    private Dictionary<string, object> m_CurrentPlayingStage;
    private Dictionary<string, object> m_challengeGrade;

    private Dictionary<string, object> m_avatarItem;
    private Dictionary<string, object> m_characterCostume;
    private Dictionary<string, object> m_ExtraChapterSettings;
    private Dictionary<string, object> m_ExtraStages;
    private Dictionary<string, object> m_ExtraStagesInChapterList;
    private Dictionary<string, object> m_DisposableAnnouncementList;
    private Dictionary<string, object> m_NumberOfItems;

    /// <summary>
    /// Prefix for every per-slot key: with "OffLineSlot" as the slot, LEVEL is stored as
    /// "OffLineSlotLEVEL". Init replaces it with the persisted CurrSaveSlot value when one exists.
    /// </summary>
    private string m_currslot = "OffLineSlot";

    /// <summary>
    /// The slot used before the server has given an account.
    /// </summary>
    public const string OffLineSlot = "OffLineSlot";

    /// <summary>
    /// Created on the first read of instance. Later reads return the same object, so the Init guard
    /// runs only once per process.
    /// </summary>
    private static SaveSlot m_instance = null;
    public static SaveSlot instance{
        get
        {
            if (m_instance == null){
                m_instance = new SaveSlot();
                m_instance.Init();
            }
            return m_instance;
        }
    }

    public string GetCurrSlot()
    {
        return m_currslot;
    }

    /// <summary>
    /// Null, empty and "-1" are ignored, so the slot and all loaded data stay as they were. The
    /// accepted slot is written under the unprefixed key CurrSaveSlot, and the next Init reopens
    /// it. InitDir only replaces a dictionary whose key holds text in the new slot; the other
    /// dictionaries keep their current contents.
    /// </summary>
    public void SetCurrSlot(string slot)
    {
        if (slot != null && slot != string.Empty && slot != "-1")
        {
            m_currslot = slot;
            PlayerPrefs.SetString("CurrSaveSlot", m_currslot);

            InitDir();
        }
    }

    /// <summary>
    /// Idempotent through m_bInit, which is set before any storage helper runs because those
    /// helpers return early while it is false. The order matters: slot name first, then empty
    /// dictionaries, then InitDir, so loaded data lands under the right prefix and every field is
    /// non-null even when nothing is stored.
    /// </summary>
    public void Init()
    {
        if (m_bInit)
            return;
        m_bInit = true;

        // CurrSaveSlot itself has no slot prefix, because it is what chooses the prefix.
        if (PlayerPrefs.HasKey("CurrSaveSlot"))
        {
            m_currslot = PlayerPrefs.GetString("CurrSaveSlot");
        }
        else
        {
            // First run: the default offline slot name is persisted so later launches find the
            // key.
            PlayerPrefs.SetString("CurrSaveSlot", m_currslot);
        }

        // Every dictionary starts empty, so types with no stored text still give a usable, empty
        // dictionary after InitDir.
        m_HighScore = new Dictionary<string, object>();
        m_Exp = new Dictionary<string, object>();
        m_StarFound = new Dictionary<string, object>();
        m_Unlock = new Dictionary<string, object>();
        m_ChallengeClear = new Dictionary<string, object>();
        m_ClearTime = new Dictionary<string, object>();
        m_HistoryHighScore = new Dictionary<string, object>();
        m_EnteredStory = new Dictionary<string, object>();

        m_UnlockChapterFBIDs = new Dictionary<string, object>();
        m_PurchaseRecords = new Dictionary<string, object>();
        m_FBReqs = new Dictionary<string, object>();
        m_CurrentPlayingStage = new Dictionary<string, object>();
        m_challengeGrade = new Dictionary<string, object>();
        m_avatarItem = new Dictionary<string, object>();
        m_characterCostume = new Dictionary<string, object>();
        m_ExtraChapterSettings = new Dictionary<string, object>();
        m_ExtraStages = new Dictionary<string, object>();
        m_ExtraStagesInChapterList = new Dictionary<string, object>();
        m_DisposableAnnouncementList = new Dictionary<string, object>();
        m_NumberOfItems = new Dictionary<string, object>();

        InitDir();
    }

    /// <summary>
    /// Reloads each dictionary-backed type from the current slot. GetString returns an empty string
    /// for a key that was never written, and in that case the field keeps whatever it held before,
    /// which after Init is an empty dictionary. Stored text is parsed by fastJSON into a new
    /// dictionary that replaces the field, so references handed out earlier by the getters no
    /// longer track it.
    /// </summary>
    public void InitDir()
    {
        string jsondata;
        savetype type;

        type = savetype.HIGH_SCORE;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_HighScore = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.EXP;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_Exp = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.STARFOUND;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_StarFound = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.UNLOCK;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_Unlock = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.CHALLENGE_CLEAR;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_ChallengeClear = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.CLEAR_TIME;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_ClearTime = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.HISTORY_HIGH_SCORE;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_HistoryHighScore = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.ENTERED_STORY;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_EnteredStory = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.UNLOCK_CHAPTER_FBIDs;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_UnlockChapterFBIDs = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.PURCHASE_RECORDs;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_PurchaseRecords = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.FB_REQ;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_FBReqs = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }
        // Recounts the request counters in ServerSessionMgr right after FB_REQ is loaded, so
        // GetFBReqCount and GetGiftReqCount match the new slot's requests.
        CalTotalReq();

        type = savetype.CURRENT_PLAYING_STAGE2;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_CurrentPlayingStage = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.CHALLENGE_GRADE;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_challengeGrade = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        // When AVATAR_ITEM has stored text, that text replaces the defaults entirely. Otherwise
        // four fixed ids are set to 1 in memory only; they reach storage the next time any
        // AVATAR_ITEM entry is saved and the whole dictionary is serialized.
        type = savetype.AVATAR_ITEM;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_avatarItem = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }
        else
        {
            if (!m_avatarItem.ContainsKey("1001"))
                m_avatarItem.Add("1001", 1);
            if (!m_avatarItem.ContainsKey("1002"))
                m_avatarItem.Add("1002", 1);
            if (!m_avatarItem.ContainsKey("2001"))
                m_avatarItem.Add("2001", 1);
            if (!m_avatarItem.ContainsKey("2002"))
                m_avatarItem.Add("2002", 1);
        }

        type = savetype.CHARACTER_COSTUME;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_characterCostume = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.EXTRA_CHAPTER_SETTING_LIST;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_ExtraChapterSettings = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.EXTRA_STAGE_LIST;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_ExtraStages = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.EXTRA_STAGES_IN_CHAPTER_LIST;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_ExtraStagesInChapterList = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.DISPOSABLE_ANNOUNCEMENT;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_DisposableAnnouncementList = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }

        type = savetype.NUMBER_OF_ITEMS;
        jsondata = GetString(type.ToString());
        if (jsondata != string.Empty)
        {
            m_NumberOfItems = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
        }
    }

    public bool IsInit()
    {
        return m_bInit;
    }

    /// <summary>
    /// Common path for every dictionary write. The entry is set or overwritten, then the entire
    /// dictionary is serialized and stored under the type's name, so storage always holds all
    /// entries. For example, saving HIGH_SCORE 50 for "Stage01-02" when memory already holds
    /// "Stage01-01":100 writes both entries. A null key or dictionary returns without writing
    /// anything.
    /// </summary>
    private void UpdateDictionary(savetype type, Dictionary<string, object> dir, string key, int savevalue)
    {
        if (key == null || dir == null)
            return;
        dir[key] = savevalue;
        JSONParamters jp = new JSONParamters();
        jp.SerializeNullValues = false;
        string getdata = JSON.Instance.ToJSON(dir, jp);
        SetString(type.ToString(), getdata);
    }

    /// <summary>
    /// Same as the int overload. SaveData uses it only for CLEAR_TIME, whose float values are
    /// stored as JSON numbers.
    /// </summary>
    private void UpdateDictionary(savetype type, Dictionary<string, object> dir, string key, float savevalue)
    {
        if (key == null || dir == null)
            return;
        dir[key] = savevalue;
        JSONParamters jp = new JSONParamters();
        jp.SerializeNullValues = false;
        string getdata = JSON.Instance.ToJSON(dir, jp);
        SetString(type.ToString(), getdata);
    }

    /// <summary>
    /// Used for values passed through uncast, such as nested dictionaries and lists. Unlike the
    /// other two overloads, it leaves SerializeNullValues at the JSONParamters default.
    /// </summary>
    private void UpdateDictionary(savetype type, Dictionary<string, object> dir, string key, object savevalue)
    {
        if (key == null || dir == null)
            return;
        dir[key] = savevalue;
        JSONParamters jp = new JSONParamters();
        string getdata = JSON.Instance.ToJSON(dir, jp);
        SetString(type.ToString(), getdata);
    }

    /// <summary>
    /// Storage is rewritten only when the key was present, so deleting a missing entry costs
    /// nothing. key must not be null, because Dictionary.ContainsKey throws ArgumentNullException
    /// on null.
    /// </summary>
    private void DelDictionaryData(savetype type, Dictionary<string, object> dir, string key)
    {
        if (dir.ContainsKey(key))
        {
            dir.Remove(key);
            JSONParamters jp = new JSONParamters();
            jp.SerializeNullValues = false;
            string getdata = JSON.Instance.ToJSON(dir, jp);
            SetString(type.ToString(), getdata);
        }
    }

    /// <summary>
    /// Returns null, which GetData turns into its default value, unless key is non-null and the
    /// type's prefixed key already exists in PlayerPrefs. Entries that exist only in memory, such
    /// as the avatar defaults added by InitDir, are therefore not returned until that type has been
    /// written once. The null-dictionary branch parses the stored text for this one lookup and does
    /// not keep the result.
    /// </summary>
    private object GetDictionaryData(savetype type, Dictionary<string, object> dir, string key)
    {
        object ch = null;
        if (key != null && HasKey(type.ToString()))
        {
            if (dir != null)
            {
                if (dir.ContainsKey(key))
                    ch = dir[key];
            }
            else
            {
                string jsondata = GetString(type.ToString());
                if (jsondata != string.Empty)
                {
                    dir = JSON.Instance.Parse(jsondata) as Dictionary<string, object>;
                    if (dir.ContainsKey(key))
                        ch = dir[key];
                }
            }
        }
        return ch;
    }

    /// <summary>
    /// levelname is the dictionary key for dictionary-backed types and is ignored by scalar types.
    /// Called without it for a dictionary type, UpdateDictionary gets a null key and writes
    /// nothing.
    /// </summary>
    public void SaveData(savetype type, object savevalue, string levelname = null)
    {
        switch (type)
        {
            case savetype.FIRST_STARTUP:
            case savetype.HEART_COUNT:
            case savetype.CHALLENGEPIECE:
                // Each cast unboxes savevalue, and an unbox must match the exact boxed type: a
                // boxed long or double passed for an int type throws InvalidCastException.
                SetInt(type.ToString(), (int)savevalue);
                break;
            case savetype.HEART_TIMER:
            case savetype.MONEY:
                SetString(type.ToString(), (string)savevalue);
                break;
            case savetype.HIGH_SCORE:
                UpdateDictionary(type, m_HighScore, levelname, (int)savevalue);
                break;
            case savetype.EXP:
                UpdateDictionary(type, m_Exp, levelname, (int)savevalue);
                break;
            case savetype.STARFOUND:
                UpdateDictionary(type, m_StarFound, levelname, (int)savevalue);
                break;
            case savetype.UNLOCK:
                UpdateDictionary(type, m_Unlock, levelname, (int)savevalue);
                break;
            case savetype.CHALLENGE_CLEAR:
                UpdateDictionary(type, m_ChallengeClear, levelname, (int)savevalue);
                break;
            case savetype.CLEAR_TIME:
                UpdateDictionary(type, m_ClearTime, levelname, (float)savevalue);
                break;
            case savetype.FARM_MAP:
                SetString(type.ToString(), (string)savevalue);
                break;
            case savetype.TOTAL_HIGH_SCORE:
                // Accumulates rather than replaces: a stored 300 plus savevalue 50 is written as
                // 350. GetData supplies a boxed 0 when the key is absent.
                SetInt(savetype.TOTAL_HIGH_SCORE.ToString(), (int)GetData(savetype.TOTAL_HIGH_SCORE) + (int)savevalue);
                break;
            case savetype.HISTORY_HIGH_SCORE:
                UpdateDictionary(type, m_HistoryHighScore, levelname, (int)savevalue);
                break;
            case savetype.ENTERED_STORY:
                UpdateDictionary(type, m_EnteredStory, levelname, (int)savevalue);
                break;
            case savetype.LEVEL:
                SetInt(savetype.LEVEL.ToString(), (int)savevalue);
                break;
            case savetype.PLAYER_POSITION:
                SetString(type.ToString(), (string)savevalue);
                break;
            case savetype.UNLOCK_CHAPTER_FBIDs:
                // Values go through the object overload uncast, so any JSON-serializable value,
                // such as a list of ids, is accepted.
                UpdateDictionary(type, m_UnlockChapterFBIDs, levelname, savevalue);
                break;
            case savetype.PURCHASE_RECORDs:
                UpdateDictionary(type, m_PurchaseRecords, levelname, savevalue);
                // Adding a purchase record can turn on the IsPaidUser flag kept in the UNLOCK
                // dictionary.
                CheckAndSyncIsPaidUser();
                break;
            case savetype.ENERGY_IN_ENERGY_SPRITE:
                SetInt(type.ToString(), (int)savevalue);
                break;
            case savetype.ENERGY_SPRITE_TIMER:
                SetString(type.ToString(), (string)savevalue);
                break;
            case savetype.HINT_COUNT:
                SetInt(type.ToString(), (int)savevalue);
                break;
            case savetype.ARROW_COUNT:
                SetInt(type.ToString(), (int)savevalue);
                break;
            case savetype.SEND_FRIEND_ENERGY:
                SetString(type.ToString(), (string)savevalue);
                break;
            case savetype.PLAY_TIME:
                SetString(type.ToString(), (string)savevalue);
                break;
            case savetype.FB_REQ:
                UpdateDictionary(type, m_FBReqs, levelname, savevalue);
                break;
            case savetype.CURRENT_PLAYING_STAGE2:
                UpdateDictionary(type, m_CurrentPlayingStage, levelname, savevalue);
                break;
            case savetype.SETTING_NOTIFY_ENERGYBOOK:
            case savetype.SETTING_NOTIFY_FULLENERGY:
                SetString(type.ToString(), (string)savevalue);
                break;
            case savetype.CHALLENGE_GRADE:
                UpdateDictionary(type, m_challengeGrade, levelname, (int)savevalue);
                break;
            case savetype.CURRENT_VERSION:
                SetString(type.ToString(), (string)savevalue);
                break;
            case savetype.AVATAR_ITEM:
                UpdateDictionary(type, m_avatarItem, levelname, savevalue);
                break;
            case savetype.CHARACTER_COSTUME:
                UpdateDictionary(type, m_characterCostume, levelname, savevalue);
                break;
            case savetype.EXTRA_CHAPTER_SETTING_LIST:
                UpdateDictionary(type, m_ExtraChapterSettings, levelname, savevalue);
                break;
            case savetype.EXTRA_STAGE_LIST:
                UpdateDictionary(type, m_ExtraStages, levelname, savevalue);
                break;
            case savetype.EXTRA_STAGES_IN_CHAPTER_LIST:
                UpdateDictionary(type, m_ExtraStagesInChapterList, levelname, savevalue);
                break;
            case savetype.SKIPTOKEN_COUNT:
                SetInt(type.ToString(), (int)savevalue);
                break;
            case savetype.DISPOSABLE_ANNOUNCEMENT:
                UpdateDictionary(type, m_DisposableAnnouncementList, levelname, (int)savevalue);
                break;
            case savetype.MAP_POSITION:
                SetString(type.ToString(), (string)savevalue);
                break;
            case savetype.NUMBER_OF_ITEMS:
                UpdateDictionary(type, m_NumberOfItems, levelname, (int)savevalue);
                break;
            // With every other member handled above, only SAVE_SLOT_MAX reaches this branch, which
            // is also what an unknown command type name resolves to.
            default:
                Debug.LogError("SaveSlot: you don't add enum value!!");
                break;
        }
    }

    /// <summary>
    /// Scalar types delete their whole PlayerPrefs key. Dictionary types remove one entry and
    /// rewrite the rest, so they need a non-null levelname. FARM_MAP, TOTAL_HIGH_SCORE, LEVEL,
    /// PLAYER_POSITION and MAP_POSITION have no case here, so they fall to the error log and
    /// nothing is deleted.
    /// </summary>
    public void DelData(savetype type, string levelname = null)
    {
        switch (type)
        {
            case savetype.FIRST_STARTUP:
            case savetype.HEART_COUNT:
            case savetype.HEART_TIMER:
            case savetype.MONEY:
                if (HasKey(type.ToString()))
                    DelKey(type.ToString());
                break;
            case savetype.HIGH_SCORE:
                DelDictionaryData(type, m_HighScore, levelname);
                break;
            case savetype.EXP:
                DelDictionaryData(type, m_Exp, levelname);
                break;
            case savetype.STARFOUND:
                DelDictionaryData(type, m_StarFound, levelname);
                break;
            case savetype.UNLOCK:
                DelDictionaryData(type, m_Unlock, levelname);
                break;
            case savetype.CHALLENGE_CLEAR:
                DelDictionaryData(type, m_ChallengeClear, levelname);
                break;
            case savetype.CLEAR_TIME:
                DelDictionaryData(type, m_ClearTime, levelname);
                break;
            case savetype.CHALLENGEPIECE:
                if (HasKey(type.ToString()))
                    DelKey(type.ToString());
                break;
            case savetype.HISTORY_HIGH_SCORE:
                DelDictionaryData(type, m_HistoryHighScore, levelname);
                break;
            case savetype.ENTERED_STORY:
                DelDictionaryData(type, m_EnteredStory, levelname);
                break;
            case savetype.UNLOCK_CHAPTER_FBIDs:
                DelDictionaryData(type, m_UnlockChapterFBIDs, levelname);
                break;
            case savetype.PURCHASE_RECORDs:
                DelDictionaryData(type, m_PurchaseRecords, levelname);
                break;
            case savetype.ENERGY_IN_ENERGY_SPRITE:
            case savetype.ENERGY_SPRITE_TIMER:
            case savetype.HINT_COUNT:
            case savetype.ARROW_COUNT:
            case savetype.SEND_FRIEND_ENERGY:
            case savetype.PLAY_TIME:
            case savetype.SETTING_NOTIFY_ENERGYBOOK:
            case savetype.SETTING_NOTIFY_FULLENERGY:
            case savetype.CURRENT_VERSION:
            case savetype.SKIPTOKEN_COUNT:
                if (HasKey(type.ToString()))
                    DelKey(type.ToString());
                break;
            case savetype.FB_REQ:
                DelDictionaryData(type, m_FBReqs, levelname);
                break;
            case savetype.CURRENT_PLAYING_STAGE2:
                // Unlike the other dictionary types, this clears the whole stored value and
                // ignores levelname. The field gets a new dictionary, so a reference obtained
                // earlier from GetDataDirctionary keeps the old entries.
                DelKey(type.ToString());
                m_CurrentPlayingStage = new Dictionary<string, object>();
                break;
            case savetype.CHALLENGE_GRADE:
                DelDictionaryData(type, m_challengeGrade, levelname);
                break;
            case savetype.AVATAR_ITEM:
                DelDictionaryData(type, m_avatarItem, levelname);
                break;
            case savetype.CHARACTER_COSTUME:
                DelDictionaryData(type, m_characterCostume, levelname);
                break;
            case savetype.EXTRA_CHAPTER_SETTING_LIST:
                DelDictionaryData(type, m_ExtraChapterSettings, levelname);
                break;
            case savetype.EXTRA_STAGE_LIST:
                DelDictionaryData(type, m_ExtraStages, levelname);
                break;
            case savetype.EXTRA_STAGES_IN_CHAPTER_LIST:
                DelDictionaryData(type, m_ExtraStagesInChapterList, levelname);
                break;
            case savetype.DISPOSABLE_ANNOUNCEMENT:
                DelDictionaryData(type, m_DisposableAnnouncementList, levelname);
                break;
            case savetype.NUMBER_OF_ITEMS:
                DelDictionaryData(type, m_NumberOfItems, levelname);
                break;
            default:
                Debug.LogError("SaveSlot: you don't add enum value!!");
                break;
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy. Changes made through it alter memory only and reach
    /// storage when the next UpdateDictionary or DelDictionaryData call for that type serializes
    /// the dictionary. Scalar types return null.
    /// </summary>
    public Dictionary<string, object> GetDataDirctionary(savetype type)
    {
        switch (type)
        {
            case savetype.HIGH_SCORE:
                return m_HighScore;
            case savetype.EXP:
                return m_Exp;
            case savetype.STARFOUND:
                return m_StarFound;
            case savetype.UNLOCK:
                return m_Unlock;
            case savetype.CHALLENGE_CLEAR:
                return m_ChallengeClear;
            case savetype.CLEAR_TIME:
                return m_ClearTime;
            case savetype.HISTORY_HIGH_SCORE:
                return m_HistoryHighScore;
            case savetype.ENTERED_STORY:
                return m_EnteredStory;
            case savetype.UNLOCK_CHAPTER_FBIDs:
                return m_UnlockChapterFBIDs;
            case savetype.PURCHASE_RECORDs:
                return m_PurchaseRecords;
            case savetype.FB_REQ:
                return m_FBReqs;
            case savetype.CURRENT_PLAYING_STAGE2:
                return m_CurrentPlayingStage;
            case savetype.CHALLENGE_GRADE:
                return m_challengeGrade;
            case savetype.AVATAR_ITEM:
                return m_avatarItem;
            case savetype.CHARACTER_COSTUME:
                return m_characterCostume;
            case savetype.EXTRA_CHAPTER_SETTING_LIST:
                return m_ExtraChapterSettings;
            case savetype.EXTRA_STAGE_LIST:
                return m_ExtraStages;
            case savetype.EXTRA_STAGES_IN_CHAPTER_LIST:
                return m_ExtraStagesInChapterList;
            case savetype.DISPOSABLE_ANNOUNCEMENT:
                return m_DisposableAnnouncementList;
            case savetype.NUMBER_OF_ITEMS:
                return m_NumberOfItems;
        }
        return null;
    }

    /// <summary>
    /// The result's runtime type depends on the case: int for the PlayerPrefs int types, string for
    /// string types, and whatever fastJSON produced for dictionary entries. Callers such as
    /// SaveSlotGetInt convert through strings for that reason.
    /// </summary>
    public object GetData(savetype type, string levelname = null, int defaulvalue = 0)
    {
        // Holds the boxed default for absent scalar keys and for types whose case does not assign
        // it.
        object ch = (object)defaulvalue;
        switch (type)
        {
            case savetype.FIRST_STARTUP:
            case savetype.HEART_COUNT:
                if (HasKey(type.ToString()))
                    ch = GetInt(type.ToString(), defaulvalue);
                break;
            case savetype.HEART_TIMER:
            case savetype.MONEY:
                if (HasKey(type.ToString()))
                    ch = GetString(type.ToString());
                break;
            case savetype.HIGH_SCORE:
                ch = GetDictionaryData(type, m_HighScore, levelname);
                break;
            case savetype.EXP:
                ch = GetDictionaryData(type, m_Exp, levelname);
                break;
            case savetype.STARFOUND:
                ch = GetDictionaryData(type, m_StarFound, levelname);
                break;
            case savetype.UNLOCK:
                ch = GetDictionaryData(type, m_Unlock, levelname);
                break;
            case savetype.CHALLENGE_CLEAR:
                ch = GetDictionaryData(type, m_ChallengeClear, levelname);
                break;
            case savetype.CLEAR_TIME:
                ch = GetDictionaryData(type, m_ClearTime, levelname);
                break;
            case savetype.CHALLENGEPIECE:
                if (HasKey(type.ToString()))
                    ch = GetInt(type.ToString(), defaulvalue);
                break;
            case savetype.FARM_MAP:
                if (HasKey(type.ToString()))
                    ch = GetString(type.ToString());
                break;
            case savetype.TOTAL_HIGH_SCORE:
                if (HasKey(type.ToString()))
                    ch = GetInt(type.ToString(), defaulvalue);
                break;
            case savetype.HISTORY_HIGH_SCORE:
                ch = GetDictionaryData(type, m_HistoryHighScore, levelname);
                break;
            case savetype.LEVEL:
                // No HasKey check here, because PlayerPrefs.GetInt already returns defaulvalue for
                // an absent key once the slot is initialized.
                ch = GetInt(type.ToString(), defaulvalue);
                break;
            // PLAYER_POSITION, and MAP_POSITION below, fall back to the starting stage name
            // instead of the numeric default.
            case savetype.PLAYER_POSITION:
                if (HasKey(type.ToString()))
                    ch = GetString(type.ToString());
                else
                    ch = "Stage01-01";
                break;
            case savetype.ENTERED_STORY:
                ch = GetDictionaryData(type, m_EnteredStory, levelname);
                break;
            case savetype.UNLOCK_CHAPTER_FBIDs:
                ch = GetDictionaryData(type, m_UnlockChapterFBIDs, levelname);
                break;
            case savetype.PURCHASE_RECORDs:
                ch = GetDictionaryData(type, m_PurchaseRecords, levelname);
                break;
            case savetype.ENERGY_IN_ENERGY_SPRITE:
                if (HasKey(type.ToString()))
                    ch = GetInt(type.ToString(), defaulvalue);
                break;
            case savetype.ENERGY_SPRITE_TIMER:
                if (HasKey(type.ToString()))
                    ch = GetString(type.ToString());
                break;
            case savetype.HINT_COUNT:
                if (HasKey(type.ToString()))
                    ch = GetInt(type.ToString(), defaulvalue);
                break;
            case savetype.ARROW_COUNT:
                if (HasKey(type.ToString()))
                    ch = GetInt(type.ToString(), defaulvalue);
                break;
            case savetype.SEND_FRIEND_ENERGY:
                if (HasKey(type.ToString()))
                    ch = GetString(type.ToString());
                break;
            case savetype.PLAY_TIME:
                if (HasKey(type.ToString()))
                    ch = GetString(type.ToString());
                break;
            case savetype.FB_REQ:
                ch = GetDictionaryData(type, m_FBReqs, levelname);
                break;
            case savetype.CURRENT_PLAYING_STAGE2:
                ch = GetDictionaryData(type, m_CurrentPlayingStage, levelname);
                break;
            case savetype.SETTING_NOTIFY_ENERGYBOOK:
            case savetype.SETTING_NOTIFY_FULLENERGY:
            case savetype.CURRENT_VERSION:
                // These three return GetString directly, so an absent key gives an empty string
                // rather than defaulvalue.
                ch = GetString(type.ToString());
                break;
            case savetype.CHALLENGE_GRADE:
                ch = GetDictionaryData(type, m_challengeGrade, levelname);
                break;
            case savetype.AVATAR_ITEM:
                ch = GetDictionaryData(type, m_avatarItem, levelname);
                break;
            case savetype.CHARACTER_COSTUME:
                ch = GetDictionaryData(type, m_characterCostume, levelname);
                break;
            case savetype.EXTRA_CHAPTER_SETTING_LIST:
                ch = GetDictionaryData(type, m_ExtraChapterSettings, levelname);
                break;
            case savetype.EXTRA_STAGE_LIST:
                ch = GetDictionaryData(type, m_ExtraStages, levelname);
                break;
            case savetype.EXTRA_STAGES_IN_CHAPTER_LIST:
                ch = GetDictionaryData(type, m_ExtraStagesInChapterList, levelname);
                break;
            case savetype.SKIPTOKEN_COUNT:
                if (HasKey(type.ToString()))
                {
                    ch = GetInt(type.ToString(), defaulvalue);
                }
                break;
            case savetype.DISPOSABLE_ANNOUNCEMENT:
                ch = GetDictionaryData(type, m_DisposableAnnouncementList, levelname);
                break;
            case savetype.MAP_POSITION:
                if (HasKey(type.ToString()))
                    ch = GetString(type.ToString());
                else
                    ch = "Stage01-01";
                break;
            case savetype.NUMBER_OF_ITEMS:
                ch = GetDictionaryData(type, m_NumberOfItems, levelname);
                break;
            default:
                Debug.LogError("SaveSlot: you don't add enum value!!");
                break;
        }
        // Catches the null that GetDictionaryData returns for a missing entry, so a missing
        // HIGH_SCORE for a stage reads as defaulvalue.
        if (ch == null)
        {
            ch = (object)defaulvalue;
        }
        return ch;
    }

    /// <summary>
    /// Every per-slot check and access goes through the prefix, for example HasKey("LEVEL") on slot
    /// "OffLineSlot" tests "OffLineSlotLEVEL". All of these helpers do nothing or return false or
    /// zero before Init.
    /// </summary>
    public bool HasKey(string key)
    {
        if (m_bInit)
        {
            key = m_currslot + key;
            return PlayerPrefs.HasKey(key);
        }
        return false;
    }

    private void SetString(string key, string setvalue)
    {
        if (m_bInit)
        {
            key = m_currslot + key;
            PlayerPrefs.SetString(key, setvalue);
        }
    }

    private void SetInt(string key, int setvalue)
    {
        if (m_bInit)
        {
            key = m_currslot + key;
            PlayerPrefs.SetInt(key, setvalue);
        }
    }

    private void SetFloat(string key, float setvalue)
    {
        if (m_bInit)
        {
            key = m_currslot + key;
            PlayerPrefs.SetFloat(key, setvalue);
        }
    }

    private string GetString(string key)
    {
        if (m_bInit)
        {
            key = m_currslot + key;
            return PlayerPrefs.GetString(key);
        }
        return string.Empty;
    }

    /// <summary>
    /// Before Init this returns 0, not defaultvalue.
    /// </summary>
    private int GetInt(string key, int defaultvalue = 0)
    {
        if (m_bInit)
        {
            key = m_currslot + key;
            return PlayerPrefs.GetInt(key, defaultvalue);
        }
        return 0;
    }

    private float GetFloat(string key)
    {
        if (m_bInit)
        {
            key = m_currslot + key;
            return PlayerPrefs.GetFloat(key);
        }
        return 0.0f;
    }

    private void DelKey(string key)
    {
        if (m_bInit)
        {
            key = m_currslot + key;
            PlayerPrefs.DeleteKey(key);
        }
    }

    private void CopyInt(savetype type, string fromslot, string toslot)
    {
        // The copy helpers bypass the slot-prefix helpers and the init check. A missing source key
        // is not written, so the target reads its default (a new account starts with full energy).
        if (!PlayerPrefs.HasKey(fromslot + type.ToString())) return;
        int valueInt = PlayerPrefs.GetInt(fromslot + type.ToString());
        PlayerPrefs.SetInt(toslot + type.ToString(), valueInt);
    }

    private void CopyString(savetype type, string fromslot, string toslot)
    {
        if (!PlayerPrefs.HasKey(fromslot + type.ToString())) return;
        string valueString = PlayerPrefs.GetString(fromslot + type.ToString());
        PlayerPrefs.SetString(toslot + type.ToString(), valueString);
    }

    /// <summary>
    /// Copies raw PlayerPrefs values from one slot prefix to another. Dictionary types are copied
    /// as their stored JSON text. Neither the current slot nor the in-memory dictionaries change;
    /// InitDir, for example through SetCurrSlot, has to run before the copied data is visible
    /// through this object.
    /// </summary>
    public void CopySlot(string fromSlot, string toSlot)
    {
        CopyInt(savetype.FIRST_STARTUP, fromSlot, toSlot);
        CopyInt(savetype.HEART_COUNT, fromSlot, toSlot);
        CopyString(savetype.HEART_TIMER, fromSlot, toSlot);
        CopyString(savetype.HIGH_SCORE, fromSlot, toSlot);
        CopyString(savetype.EXP, fromSlot, toSlot);
        CopyString(savetype.STARFOUND, fromSlot, toSlot);
        CopyString(savetype.UNLOCK, fromSlot, toSlot);
        CopyString(savetype.CHALLENGE_CLEAR, fromSlot, toSlot);
        CopyString(savetype.CLEAR_TIME, fromSlot, toSlot);
        CopyInt(savetype.CHALLENGEPIECE, fromSlot, toSlot);
        CopyString(savetype.FARM_MAP, fromSlot, toSlot);
        CopyInt(savetype.TOTAL_HIGH_SCORE, fromSlot, toSlot);
        CopyString(savetype.HISTORY_HIGH_SCORE, fromSlot, toSlot);
        CopyString(savetype.ENTERED_STORY, fromSlot, toSlot);
        CopyInt(savetype.LEVEL, fromSlot, toSlot);
        CopyString(savetype.PLAYER_POSITION, fromSlot, toSlot);
        CopyString(savetype.UNLOCK_CHAPTER_FBIDs, fromSlot, toSlot);
        CopyString(savetype.PURCHASE_RECORDs, fromSlot, toSlot);

        CopyInt(savetype.ENERGY_IN_ENERGY_SPRITE, fromSlot, toSlot);
        CopyString(savetype.ENERGY_SPRITE_TIMER, fromSlot, toSlot);
        CopyInt(savetype.HINT_COUNT, fromSlot, toSlot);
        CopyInt(savetype.ARROW_COUNT, fromSlot, toSlot);
        CopyString(savetype.SEND_FRIEND_ENERGY, fromSlot, toSlot);
        CopyString(savetype.FB_REQ, fromSlot, toSlot);
        CopyString(savetype.CURRENT_PLAYING_STAGE2, fromSlot, toSlot);
        CopyString(savetype.SETTING_NOTIFY_ENERGYBOOK, fromSlot, toSlot);
        CopyString(savetype.SETTING_NOTIFY_FULLENERGY, fromSlot, toSlot);
        CopyString(savetype.CHALLENGE_GRADE, fromSlot, toSlot);
        CopyString(savetype.CURRENT_VERSION, fromSlot, toSlot);
        CopyString(savetype.MONEY, fromSlot, toSlot);
        CopyString(savetype.AVATAR_ITEM, fromSlot, toSlot);
        CopyString(savetype.CHARACTER_COSTUME, fromSlot, toSlot);
        CopyString(savetype.EXTRA_CHAPTER_SETTING_LIST, fromSlot, toSlot);
        CopyString(savetype.EXTRA_STAGE_LIST, fromSlot, toSlot);
        CopyString(savetype.EXTRA_STAGES_IN_CHAPTER_LIST, fromSlot, toSlot);
        CopyInt(savetype.SKIPTOKEN_COUNT, fromSlot, toSlot);
        CopyString(savetype.DISPOSABLE_ANNOUNCEMENT, fromSlot, toSlot);
        CopyString(savetype.MAP_POSITION, fromSlot, toSlot);

        CopyString(savetype.SAVE_SLOT_MAX, fromSlot, toSlot);
        CopyString(savetype.NUMBER_OF_ITEMS, fromSlot, toSlot);
    }

    /// <summary>
    /// Empties the in-memory dictionaries only; nothing in PlayerPrefs is deleted, so the next
    /// InitDir reloads the stored data. The avatar defaults are cleared as well.
    /// </summary>
    public void ClearSlotData()
    {
        m_HighScore.Clear();
        m_Exp.Clear();
        m_StarFound.Clear();
        m_Unlock.Clear();
        m_ChallengeClear.Clear();
        m_ClearTime.Clear();
        m_HistoryHighScore.Clear();
        m_EnteredStory.Clear();
        m_UnlockChapterFBIDs.Clear();
        m_PurchaseRecords.Clear();
        m_FBReqs.Clear();
        m_challengeGrade.Clear();
        m_CurrentPlayingStage.Clear();
        m_avatarItem.Clear();
        m_characterCostume.Clear();
        m_ExtraChapterSettings.Clear();
        m_ExtraStages.Clear();
        m_ExtraStagesInChapterList.Clear();
        m_DisposableAnnouncementList.Clear();
        m_NumberOfItems.Clear();
    }

    /// <summary>
    /// A chapter's value is searched only when it is an ArrayList; any other type counts as not
    /// found.
    /// </summary>
    public bool IsUnlockKeyAlreadyHave(string chaptername, string fbid)
    {
        if (m_UnlockChapterFBIDs.ContainsKey(chaptername))
        {
            System.Collections.ArrayList al = m_UnlockChapterFBIDs[chaptername] as System.Collections.ArrayList;
            if ((al != null) && (al.Contains(fbid)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same ArrayList rule as IsUnlockKeyAlreadyHave. A missing chapter or a non-list value gives
    /// 0.
    /// </summary>
    public int GetNumUnlockChapterRecords(string chaptername)
    {
        int num = 0;
        if (m_UnlockChapterFBIDs == null)
        {
            Debug.LogError("Missing m_UnlockChapterFBIDs");
            return 0;
        }
        if (m_UnlockChapterFBIDs.ContainsKey(chaptername))
        {
            System.Collections.ArrayList al = m_UnlockChapterFBIDs[chaptername] as System.Collections.ArrayList;
            if (al != null)
                num = al.Count;
        }
        return num;
    }

    /// <summary>
    /// Returns the live dictionary; Clear and other changes made through it are not written to
    /// storage by themselves.
    /// </summary>
    public Dictionary<string, System.Object> GetUnlockChapterFBIDs()
    {
        return m_UnlockChapterFBIDs;
    }

    public void ClearUnlockChapterData()
    {
        m_UnlockChapterFBIDs.Clear();
    }

    public Dictionary<string, object> GetPurchaseRecords()
    {
        return m_PurchaseRecords;
    }

    //extra stages
    public Dictionary<string, object> GetExtraStagesInChapterList()
    {
        return m_ExtraStagesInChapterList;
    }

    public void ClearExtraStagesInChapterList()
    {
        m_ExtraStagesInChapterList.Clear();
    }

    public Dictionary<string, System.Object> GetFBreqs()
    {
        return m_FBReqs;
    }

    /// <summary>
    /// True only when this exact request id is already stored.
    /// </summary>
    public bool IsSameFBReq(string key)
    {
        if (m_FBReqs != null && m_FBReqs.ContainsKey(key))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Finds the gift entry (lettertype "2") with the oldest created_time, passes its id to
    /// FBMgr.instance.DelAcceptRequest and returns true, or returns false when no gift qualifies.
    /// Each value must be a dictionary whose "data" is a JSON string; entries without "data" are
    /// skipped. Keys must parse as int, or int.Parse throws.
    /// </summary>
    public bool IsDelOldFBReq()
    {
        if (m_FBReqs != null)
        {
            // The search starts from the current time, so only entries created earlier than now,
            // or at exactly the same moment, can be chosen.
            System.DateTime old_datetime = System.DateTime.Now;
            int key_old = 0;
            foreach (KeyValuePair<string, object> entry in m_FBReqs)
            {
                System.Collections.Generic.Dictionary<string, object> bstvalue = entry.Value as System.Collections.Generic.Dictionary<string, object>;
                object dataValue;
                if (bstvalue.TryGetValue("data", out dataValue))
                {
                    System.Collections.Generic.Dictionary<string, object> dictdata = Json.Deserialize((string)dataValue) as System.Collections.Generic.Dictionary<string, object>;
                    if (dictdata != null && dictdata.ContainsKey("lettertype"))
                    {
                        string lettertype = dictdata["lettertype"].ToString();
                        // lettertype is compared as text, so a MiniJSON number 2 matches through
                        // ToString.
                        if (string.Compare(lettertype, "2") == 0)
                        {
                            System.DateTime that_datetime = System.Convert.ToDateTime((string)bstvalue["created_time"]);

                            // Equal times fall to the smaller numeric id. Gifts "101" and "99"
                            // both created at 10:00 end with key_old 99, whichever comes first.
                            if (System.DateTime.Compare(old_datetime, that_datetime) > 0)
                            {
                                old_datetime = that_datetime;
                                key_old = int.Parse(entry.Key);
                            }
                            else if (System.DateTime.Compare(old_datetime, that_datetime) == 0)
                            {
                                int key_int = int.Parse(entry.Key);
                                if (key_old > key_int)
                                {
                                    key_old = key_int;
                                }
                            }
                        }
                    }
                }
            }
            // 0 is the value for nothing found, because key_old only changes when a gift
            // qualifies.
            if (key_old != 0)
            {
                FBMgr.instance.DelAcceptRequest(System.Convert.ToString(key_old));
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The direct cast throws InvalidCastException if the stored record is not a dictionary. A
    /// missing ticket id returns null.
    /// </summary>
    public Dictionary<string, object> GetAPurchaseRecord(string sTickID)
    {
        if (m_PurchaseRecords.ContainsKey(sTickID))
        {
            return (Dictionary<string, object>)m_PurchaseRecords[sTickID];
        }
        return null;
    }

    /// <summary>
    /// Counts every stored request, including entries without "data", which the other two counters
    /// skip.
    /// </summary>
    public int GetTotalReqCount()
    {
        if (m_FBReqs != null)
            return m_FBReqs.Count;
        else
            return 0;
    }

    /// <summary>
    /// Reads the static counter written by CalTotalReq. m_FBReqs only decides whether the counter
    /// or 0 is returned.
    /// </summary>
    public int GetFBReqCount()
    {
        if (m_FBReqs != null)
            return ServerSessionMgr.m_currFbReqs;
        else
            return 0;
    }

    public int GetGiftReqCount()
    {
        if (m_FBReqs != null)
            return ServerSessionMgr.m_currGiftReqs;
        else
            return 0;
    }

    /// <summary>
    /// Resets and refills both counters. An entry whose "data" has lettertype "1", or lacks
    /// lettertype, counts as a request; any other lettertype counts as a gift; an entry without
    /// "data" counts as neither. With lettertype "1", lettertype "2" and no lettertype, the counts
    /// are 2 requests and 1 gift. Each value must be a dictionary with a string "data", or the cast
    /// or the Deserialize call throws.
    /// </summary>
    public void CalTotalReq()
    {
        ServerSessionMgr.m_currFbReqs = 0;
        ServerSessionMgr.m_currGiftReqs = 0;
        if (m_FBReqs == null)
            return;

        foreach (KeyValuePair<string, object> entry in m_FBReqs)
        {
            System.Collections.Generic.Dictionary<string, object> bstvalue = entry.Value as System.Collections.Generic.Dictionary<string, object>;
            object dataValue;
            if (bstvalue.TryGetValue("data", out dataValue))
            {
                System.Collections.Generic.Dictionary<string, object> dictdata = Json.Deserialize((string)dataValue) as System.Collections.Generic.Dictionary<string, object>;
                if (dictdata != null && dictdata.ContainsKey("lettertype"))
                {
                    string lettertype = dictdata["lettertype"].ToString();
                    if (string.Compare(lettertype, "1") == 0)
                    {
                        ServerSessionMgr.m_currFbReqs++;
                    }
                    else
                    {
                        ServerSessionMgr.m_currGiftReqs++;
                    }
                }
                else
                {
                    ServerSessionMgr.m_currFbReqs++;
                }
            }
        }
    }

    /// <summary>
    /// Any purchase record at all counts, whatever its status field holds.
    /// </summary>
    public bool IsPaidUser()
    {
        if (m_PurchaseRecords.Count > 0)
        {
            return true;
        }
        return false;
    }

    //side menu
    public Dictionary<string, object> GetAvatarItem()
    {
        return m_avatarItem;
    }

    public Dictionary<string, object> GetCharacterCostume()
    {
        return m_characterCostume;
    }
    //side menu

    public void CheckAndSyncIsPaidUser()
    {
        // The flag is read through UNLOCK, so it defaults to 0 until stored; int.Parse of ToString
        // accepts both a boxed int and a JSON long. It is only ever raised from 0 to 1: once
        // saved, later calls neither save again nor notify ServerSessionMgr.
        int isPaidUser = int.Parse(instance.GetData(SaveSlot.savetype.UNLOCK, "IsPaidUser", 0).ToString());
        if (IsPaidUser() && (isPaidUser == 0))
        {
            instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "IsPaidUser");

            ServerSessionMgr.UpdateChapterLock("IsPaidUser", 1);
        }
    }

    /// <summary>
    /// Builds a "NAME:value" line for each stored key in the current slot, logging each line and
    /// then the whole text. Int types are read with GetInt and the rest as raw strings.
    /// SETTING_NOTIFY_ENERGYBOOK, SETTING_NOTIFY_FULLENERGY, AVATAR_ITEM and CHARACTER_COSTUME
    /// match no case and are left out of the dump even when stored.
    /// </summary>
    public string GetDump()
    {
        string dump = string.Empty;
        for (savetype i = savetype.FIRST_STARTUP; i < savetype.SAVE_SLOT_MAX; i++)
        {
            if (HasKey(i.ToString()))
            {
                switch (i)
                {
                    case savetype.FIRST_STARTUP:
                    case savetype.HEART_COUNT:
                    case savetype.CHALLENGEPIECE:
                    case savetype.TOTAL_HIGH_SCORE:
                    case savetype.LEVEL:
                    case savetype.ENERGY_IN_ENERGY_SPRITE:
                    case savetype.HINT_COUNT:
                    case savetype.ARROW_COUNT:
                    case savetype.SKIPTOKEN_COUNT:
                        {
                            string str = i.ToString() + ":" + GetInt(i.ToString()).ToString() + "\n";
                            Debug.Log(str);
                            dump = dump + str;
                        }
                        break;

                    case savetype.HEART_TIMER:
                    case savetype.HIGH_SCORE:
                    case savetype.EXP:
                    case savetype.STARFOUND:
                    case savetype.UNLOCK:
                    case savetype.CHALLENGE_CLEAR:
                    case savetype.CLEAR_TIME:
                    case savetype.FARM_MAP:
                    case savetype.HISTORY_HIGH_SCORE:
                    case savetype.ENTERED_STORY:
                    case savetype.PLAYER_POSITION:
                    case savetype.UNLOCK_CHAPTER_FBIDs:
                    case savetype.PURCHASE_RECORDs:
                    case savetype.ENERGY_SPRITE_TIMER:
                    case savetype.SEND_FRIEND_ENERGY:
                    case savetype.PLAY_TIME:
                    case savetype.FB_REQ:
                    case savetype.CURRENT_PLAYING_STAGE2:
                    case savetype.CHALLENGE_GRADE:
                    case savetype.CURRENT_VERSION:
                    case savetype.MONEY:
                    case savetype.EXTRA_CHAPTER_SETTING_LIST:
                    case savetype.EXTRA_STAGE_LIST:
                    case savetype.EXTRA_STAGES_IN_CHAPTER_LIST:
                    case savetype.DISPOSABLE_ANNOUNCEMENT:
                    case savetype.MAP_POSITION:
                    case savetype.NUMBER_OF_ITEMS:
                        {
                        string str = i.ToString() + ":" + GetString(i.ToString()) + "\n";
                        Debug.Log(str);
                        dump = dump + str;
                        }
                    break;
                }
            }
        } 
        Debug.Log(dump);
        return dump;
    }

    /// <summary>
    /// Exact, case-sensitive match on member names: "HEART_COUNT" maps to the member, while
    /// "heart_count" returns SAVE_SLOT_MAX.
    /// </summary>
    public savetype GetSaveTypeFromString(string type)
    {
        for (savetype i = savetype.FIRST_STARTUP; i < savetype.SAVE_SLOT_MAX; i++)
        {
            if (type == i.ToString())
            {
                return i;
            }
        }
        return savetype.SAVE_SLOT_MAX;
    }

    /// <summary>
    /// Checked in a fixed order: Value_int, then Value_float, then Value_string, then Value_object,
    /// and the first one present wins. The numeric fields must be JSON strings, since they are cast
    /// to string before conversion: "Value_int":"10" gives boxed 10, while a bare JSON number
    /// throws InvalidCastException. float.Parse uses the current culture. No value field gives
    /// null.
    /// </summary>
    private object GetSaveSlotCmdValue(Dictionary<string, object> Param)
    {
        object value = null;

        if (Param.ContainsKey("Value_int"))
        {
            value = System.Convert.ToInt32((string)Param["Value_int"]);
        }
        else if (Param.ContainsKey("Value_float"))
        {
            value = float.Parse((string)Param["Value_float"]);
        }
        else if (Param.ContainsKey("Value_string"))
        {
            value = (string)Param["Value_string"];
        }
        else if (Param.ContainsKey("Value_object"))
        {
            value = Param["Value_object"];
        }

        return value;
    }

    /// <summary>
    /// Goes through text so boxed int, long and digit strings all convert: a stored HIGH_SCORE of
    /// 120 becomes "120" and then 120. Text that is not an integer, such as an empty setting
    /// string, throws FormatException.
    /// </summary>
    public int SaveSlotGetInt(SaveSlot.savetype type, string key, int defaultvalue = 0)
    {
        object currValue = instance.GetData(type, key, defaultvalue);
        int temp = 0;
        temp = System.Convert.ToInt32(System.Convert.ToString(currValue));
        return temp;
    }

    /// <summary>
    /// defaultvalue is an int, so a missing entry parses as "0" and gives 0.
    /// </summary>
    public float SaveSlotGetFloat(SaveSlot.savetype type, string key, int defaultvalue = 0)
    {
        object currValue = instance.GetData(type, key, defaultvalue);
        float temp = 0;
        temp = float.Parse(System.Convert.ToString(currValue));
        return temp;
    }

    /// <summary>
    /// A missing entry yields "0", because GetData falls back to its int default of 0.
    /// </summary>
    public string SaveSlotGetString(SaveSlot.savetype type, string key)
    {
        object currValue = instance.GetData(type, key, 0);
        string temp = string.Empty;
        temp = System.Convert.ToString(currValue);
        return temp;
    }

    /// <summary>
    /// value must be a dictionary, or the TryGetValue call throws NullReferenceException. Returns
    /// "1" for lettertype 1, "2" for any other lettertype, and null when there is no "data" or no
    /// lettertype, which RunSaveSlotCmd treats as a request.
    /// </summary>
    public string GetLetterTypeFromValue(object value)
    {
        Dictionary<string, object> bstvalue = value as Dictionary<string, object>;
        object dataValue;
        if (bstvalue.TryGetValue("data", out dataValue))
        {
            System.Collections.Generic.Dictionary<string, object> dictdata = Json.Deserialize((string)dataValue) as System.Collections.Generic.Dictionary<string, object>;
            if (dictdata != null && dictdata.ContainsKey("lettertype"))
            {
                string lettertype = dictdata["lettertype"].ToString();
                if (string.Compare(lettertype, "1") == 0)
                    return "1";
                else //gift
                    return "2";
            }
        }
        return null;
    }

    //前端用的SaveSlotCmd
    public void RunSaveSlotCmd(KeyValuePair<string, object> entry)
    {
        // entry.Key selects the command: Save, Add or Del. Any other key, including a nested If,
        // does nothing here. Param must be a JSON object.
        Dictionary<string, object> Param = entry.Value as Dictionary<string, object>;
        if (entry.Key == "Save")
        {
            //ex.{"Save":{"Type":"HEART_COUNT","Value_int":10}}
            if (Param.ContainsKey("Type"))
            {
                savetype type = GetSaveTypeFromString((string)Param["Type"]);
                object value = GetSaveSlotCmdValue(Param);
                if (Param.ContainsKey("Key")) //stageName
                {
                    string key = (string)Param["Key"];
                    // An id already stored is overwritten with no limit check. A new request or
                    // gift is stored only while its counter is below the matching FBMgr limit. A
                    // gift over the limit is stored only if IsDelOldFBReq found an older gift to
                    // hand to FBMgr for deletion.
                    if (type == savetype.FB_REQ) //special handling for the request
                    {
                        if (IsSameFBReq(key))
                        {
                            instance.SaveData(type, value, key);
                        }
                        else
                        {
                            string lettertype = GetLetterTypeFromValue(value);
                            if (lettertype == null || lettertype == "1")
                            {
                                if (instance.GetFBReqCount() < FBMgr.instance.m_FbReqLimit)
                                {
                                    instance.SaveData(type, value, key);
                                }
                            }
                            else //gift
                            {
                                if (instance.GetGiftReqCount() < FBMgr.instance.m_GiftReqLimit)
                                {
                                    instance.SaveData(type, value, key);
                                }
                                else if (IsDelOldFBReq())
                                {
                                    instance.SaveData(type, value, key);
                                }
                            }
                        }
                        // Recounts after every FB_REQ save attempt, whether or not it was stored,
                        // so the limits checked by the next command see current numbers.
                        instance.CalTotalReq();
                    }
                    else
                    {
                        instance.SaveData(type, value, key);
                    }
                }
                else //某些人會有key 某些人沒有key ex. num_of_heart
                {
                    // Without Key, dictionary types receive a null levelname and are not written.
                    instance.SaveData(type, value);
                }
            }
        }
        else if (entry.Key == "Add")
        {
            //ex. {"Add":{"Type":"HEART_COUNT","Value_int":1}}
            savetype type = GetSaveTypeFromString((string)Param["Type"]);
            // Add needs "Type" and one Value_ field. A missing Type throws, and a missing value
            // fails at GetType. Only int and float values are summed: a stored HEART_COUNT of 4
            // plus "Value_int":"1" saves 5. The sum then passes through SaveData's cast for that
            // type, so Value_int only works for types SaveData stores as int, and Value_float only
            // for CLEAR_TIME. MONEY is digits of any length: MoneyMgr adds to it and logs the coins.
            object value = GetSaveSlotCmdValue(Param);
            if (type == savetype.MONEY)
            {
                MoneyMgr.Add(value.ToString(), MoneyType.SYSTEM);
                return;
            }
            if ((value.GetType() == typeof(int)) || value.GetType() == typeof(float)) //只有int / float可以做加法
            {
                string key = string.Empty;
                if (Param.ContainsKey("Key")) //stageName
                    key = (string)Param["Key"];
                if (value.GetType() == typeof(int))
                {
                    // When the command has no Key, the empty key is used both for this read and
                    // for the save below, so dictionary types read and update an entry under that
                    // key.
                    int currValue = SaveSlotGetInt(type, key);
                    int getValue = (int)value;
                    currValue += getValue;
                    value = currValue;
                }
                else
                {
                    float currValue = SaveSlotGetFloat(type, key);
                    float getValue = (float)value;
                    currValue += getValue;
                    value = currValue;
                }
                instance.SaveData(type, value, key);
            }
        }
        else if (entry.Key == "Del")
        {
            //ex. {"Del":{"Type":"FB_REQ","Key":"12345"}}
            if (Param.ContainsKey("Type"))
            {
                // The same DelData rules apply: dictionary types need Key, and types without a
                // DelData case only log an error.
                savetype type = GetSaveTypeFromString((string)Param["Type"]);
                if (Param.ContainsKey("Key"))
                {
                    string key = (string)Param["Key"];
                    instance.DelData(type, key);
                }
                else
                {
                    instance.DelData(type);
                }
            }
        }
    }

    /// <summary>
    /// Plain numeric comparison. Any operator other than the six listed returns false, which
    /// RunJsonCmd treats as taking Else.
    /// </summary>
    public bool CheckLogic(string logic, int x, int y)
    {
        switch (logic)
        {
            case ">":
                return (x > y);
            case "<":
                return (x < y);
            case "==":
                return (x == y);
            case ">=":
                return (x >= y);
            case "<=":
                return (x <= y);
            case "!=":
                return (x != y);
            default:
                return false;
        }
    }

    public bool CheckLogic(string logic, float x, float y)
    {
        switch (logic)
        {
            case ">":
                return (x > y);
            case "<":
                return (x < y);
            case "==":
                return (x == y);
            case ">=":
                return (x >= y);
            case "<=":
                return (x <= y);
            case "!=":
                return (x != y);
            default:
                return false;
        }
    }

    /// <summary>
    /// Ordering operators compare lengths, not text: "&gt;" on "1000" and "999" is true because 4
    /// &gt; 3, and on "abc" and "xyz" it is false. Only == and != compare content.
    /// </summary>
    public bool CheckLogic(string logic, string x, string y)
    {
        switch (logic)
        {
            case ">":
                return (x.Length > y.Length);
            case "<":
                return (x.Length < y.Length);
            case "==":
                return (x == y);
            case ">=":
                return (x.Length >= y.Length);
            case "<=":
                return (x.Length <= y.Length);
            case "!=":
                return (x != y);
            default:
                return false;
        }
    }

    /// <summary>
    /// The comparison is chosen by the runtime type of value: int, float or string. Any other type,
    /// such as a Value_object holding a dictionary, returns false, and a null value throws at
    /// GetType.
    /// </summary>
    public bool CheckJsonLogic(string operator_string, SaveSlot.savetype typeenum, string key, object value)
    {
        bool check_then = false;
        if (value.GetType() == typeof(int))
        {
            int currValue = SaveSlotGetInt(typeenum, key);
            if (CheckLogic(operator_string, currValue, (int)value))
            {
                check_then = true;
            }
        }
        else if (value.GetType() == typeof(float))
        {
            float currValue = SaveSlotGetFloat(typeenum, key);
            if (CheckLogic(operator_string, currValue, (float)value))
            {
                check_then = true;
            }
        }
        else if (value.GetType() == typeof(string))
        {
            string currValue = SaveSlotGetString(typeenum, key);
            if (CheckLogic(operator_string, currValue, (string)value))
            {
                check_then = true;
            }
        }

        return check_then;
    }

    /// <summary>
    /// Top-level keys are Save, Add, Del and If. An If needs Type, a value, Operator and the Then
    /// or Else object for the branch taken. For example,
    /// {"If":{"Type":"HEART_COUNT","Value_int":"5","Operator":"&lt;","Then":{"Add":{"Type":"HEART_COUNT","Value_int":"1"}},"Else":{}}}
    /// with 3 hearts stored saves 4.
    /// </summary>
    public void RunJsonCmd(string jsoncmd)
    {
        Dictionary<string, object> outerdict = JSON.Instance.Parse(jsoncmd) as Dictionary<string, object>;

        foreach (KeyValuePair<string, object> entry in outerdict)
        {
            if (entry.Key == "If")
            {
                Dictionary<string, object> Param = entry.Value as Dictionary<string, object>;

                // A missing Type throws KeyNotFoundException here, before Operator is checked.
                savetype typeenum = GetSaveTypeFromString((string)Param["Type"]);
                object value = GetSaveSlotCmdValue(Param);

                // An If without Operator is skipped entirely: neither Then nor Else runs.
                if (Param.ContainsKey("Operator"))
                {
                    string key = string.Empty;
                    if (Param.ContainsKey("Key"))
                        key = (string)Param["Key"];

                    bool check_then = CheckJsonLogic((string)Param["Operator"], typeenum, key, value);
                    
                    //if pass the If 
                    if (check_then)
                    {
                        // Then is a map of commands, so it can hold at most one each of Save, Add
                        // and Del, and each is passed to RunSaveSlotCmd. The branch taken must be
                        // present, because a missing or non-object branch makes the foreach throw.
                        Dictionary<string, object> dictThen = Param["Then"] as Dictionary<string, object>;
                        foreach (KeyValuePair<string, object> entry1 in dictThen)
                        {
                            RunSaveSlotCmd(entry1);
                        }
                    }
                    else
                    {
                        // Else must be present even when empty, because a failed check always
                        // enumerates it.
                        Dictionary<string, object> dictElse = Param["Else"] as Dictionary<string, object>;
                        foreach (KeyValuePair<string, object> entry1 in dictElse)
                        {
                            RunSaveSlotCmd(entry1);
                        }
                    }
                }
            }
            else
            {
                // Non-If entries run directly, so a plain {"Save":{...}} or several commands side
                // by side work without a condition.
                RunSaveSlotCmd(entry);
            }
        }
    }

    public void ResetPurchaseRecordStatus()
    {
        string sTickID = string.Empty;
        Dictionary<string, object> tickInfo = instance.GetAPurchaseRecord(sTickID);
        if (tickInfo != null)
        {
            if (tickInfo.ContainsKey("status"))
            {
                tickInfo["status"] = "false";
                instance.SaveData(savetype.PURCHASE_RECORDs, tickInfo, sTickID);
            }
        }
    }

    //extra stages
    public IDictionary GetStageSetting(string chapterName, string stageName)
    {
        // A chapter's value is cast directly to ArrayList, so a non-list value throws. The first
        // stage dictionary whose stage_name text matches is returned live; null means the chapter
        // or stage was not found.
        if (m_ExtraStagesInChapterList.ContainsKey(chapterName))
        {
            ArrayList list = (ArrayList)m_ExtraStagesInChapterList[chapterName];
            
            foreach (IDictionary dict in list)
            {
                if (dict.Contains("stage_name") && dict["stage_name"].ToString() == stageName)
                {
                    return dict;
                }
            }
        }        
        return null;
    }

    /// <summary>
    /// Returns the first chapter whose list contains stageName, or an empty string. Unlike
    /// GetStageSetting, every list item must be a Dictionary&lt;string, object&gt; that contains
    /// stage_name, or the cast or indexer throws.
    /// </summary>
    public string FindExtraStageInChapter(string stageName)
    {
        foreach (KeyValuePair<string, object> entry in m_ExtraStagesInChapterList)
        {
            ArrayList levelList = (ArrayList)entry.Value;

            foreach (Dictionary<string, object> value in levelList)
            {
                if (System.Convert.ToString(value["stage_name"]) == stageName)
                    return entry.Key;
            }
        }
        return string.Empty;
    }
}
