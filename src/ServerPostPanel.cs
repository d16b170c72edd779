/*
 * Shows a server-sent post whose text ids sit in the static postInfo, which SetPostInfo must fill
 * before the panel starts. Init turns the ids into localized title and content and broadcasts
 * them. Pooled panels rerun Init when they rise from the recycle pool, and the OK event acts on
 * the post and then clears it.
 */
using UnityEngine;
using Telmeno;

public class ServerPostPanel : MonoBehaviour {
	/// <summary>
	/// Shared by all panels; once it is cleared, Init broadcasts nothing.
	/// </summary>
	public	static	ServerPost	postInfo;
	void	Awake() {
		if (gameObject) {
			if (RecyclePool.IsRecycleItem(gameObject.name)) {
				EventManager.AddEventListener(gameObject, "RiseComplete", OnRecycleEnd);
				EventManager.AddEventListener(gameObject, "SinkIntoRecyclePool", OnRecycleStart);
			}
		}
		EventManager.AddEventListener(gameObject, "ServerPostOK", OnServerPostOK);
	}
	void	Start() {
		Init();
	}
	void	Init() {
		if (postInfo != null) {
			if (postInfo.TitleTextID != null) {
				ConversationTextManager.SetOverrideText("ServerPostTitle", postInfo.TitleTextID);
				string tTitle = ConversationTextManager.GetText("ServerPostTitle", true);
				EventManager.Broadcast("SetServerPostTitle", this, true, tTitle);
			}
			if (postInfo.TextID != null) {
				ConversationTextManager.SetOverrideText("ServerPostContent", postInfo.TextID);
				string tContent = ConversationTextManager.GetText("ServerPostContent", true);
				EventManager.Broadcast("SetServerPostContent", this, true, tContent);
			}
		}
	}
	void	OnDestroy() {
		EventManager.RemoveEventListener(gameObject, "RiseComplete", OnRecycleEnd);
		EventManager.RemoveEventListener(gameObject, "SinkIntoRecyclePool", OnRecycleStart);
		EventManager.RemoveEventListener(gameObject, "ServerPostOK", OnServerPostOK);
	}
	bool	OnRecycleStart(System.String eventID, Object origSource, bool paramBool, System.String paramString, object[] paramEX) {
		return true;
	}
	bool	OnRecycleEnd(System.String eventID, Object origSource, bool paramBool, System.String paramString, object[] paramEX) {
		Init();
		return true;
	}
	public	static void	SetPostInfo(ServerPost info) {
		postInfo = info;
	}
	/// <summary>
	/// Opens a fixed external page and runs the post's JSON command unless it is null or the
	/// literal Test. It then passes NextCheck on to the gift check when that is not empty.
	/// </summary>
	bool	OnServerPostOK(System.String eventID, System.Object origSource, bool paramBool, System.String paramString, object[] paramEX) {
		Application.OpenURL("http://www.studio.example/redirect.php?game=AP");
		if (postInfo != null) {
			if (postInfo.Command != null && postInfo.Command != "Test") {
				SaveSlot.instance.RunJsonCmd(postInfo.Command);
			}
			if (postInfo.NextCheck != string.Empty) {
				ServerSessionMgr.CheckGiftSystem(postInfo.NextCheck);
			}
		}
		postInfo = null;
		return	true;
	}
	void	Update() {
	}
}
