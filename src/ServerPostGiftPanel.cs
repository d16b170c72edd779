/*
 * Shows a server post gift set beforehand through the static SetGiftInfo. Init pushes reward
 * counts into override texts, broadcasts title, content and button labels, runs the attached JSON
 * command and fires each extra event. Init runs on Start and again on "RiseComplete" when the
 * panel is taken from the recycle pool. On "ServerPostGiftOK" the follow-up check and dialog run,
 * then giftInfo is cleared.
 */
using UnityEngine;
using System.Collections.Generic;

public class ServerPostGiftPanel : MonoBehaviour {
	public static ServerPost giftInfo;
	private static Dictionary<string,int> gd;
	void Awake()
	{
		if (gameObject && RecyclePool.IsRecycleItem(gameObject.name))
		{
			Telmeno.EventManager.AddEventListener(gameObject, "RiseComplete", new Telmeno.ParamEventDelegate(OnRecycleEnd));
			Telmeno.EventManager.AddEventListener(gameObject, "SinkIntoRecyclePool", new Telmeno.ParamEventDelegate(OnRecycleStart));
		}
		Telmeno.EventManager.AddEventListener (gameObject, "ServerPostGiftOK", new Telmeno.ParamEventDelegate(OnServerPostGiftOK));
	}

	void Start()
	{
		Init();
	}
	void Init()
	{
		if(giftInfo != null)
		{ 
			if(giftInfo.NumHints != 0)
				ConversationTextManager.SetOverrideText("CompensateHint",(giftInfo.NumHints * 5).ToString());
			if(giftInfo.NumArrows != 0)
				ConversationTextManager.SetOverrideText("CompensateArrow",giftInfo.NumArrows.ToString());
			// The gold override text is set only when the session gold value is above zero.
			if(ServerSessionMgr.m_iGoldCoin >= 0)
            {
				if(ServerSessionMgr.m_iGoldCoin != 0)
				{
					ConversationTextManager.SetOverrideText("CompensateGold02",ServerSessionMgr.m_iGoldCoin.ToString());
				}
			}
			if(giftInfo.TitleTextID != null)
			{
				ConversationTextManager.SetOverrideText("ServerPostTitle", giftInfo.TitleTextID);
				string title = ConversationTextManager.GetText("ServerPostTitle",true);
				Telmeno.EventManager.Broadcast("SetCompensateTitle",this,true, title,null, Vector2.zero);
			}

			if(giftInfo.TextID != null)
			{
				// A non-empty TextOverwrite is broadcast as-is instead of being looked up by
				// TextID.
				if(!string.IsNullOrEmpty(giftInfo.TextOverwrite))
				{
					Telmeno.EventManager.Broadcast("SetCompensateContent",this,true, giftInfo.TextOverwrite,null, Vector2.zero);
				}
				else
				{
					ConversationTextManager.SetOverrideText("ServerPostContent", giftInfo.TextID);
					string text = ConversationTextManager.GetText("ServerPostContent",true);
					Telmeno.EventManager.Broadcast("SetCompensateContent",this,true, text,null, Vector2.zero);
				}
			}
			

			if(giftInfo.ButtonID != null)
			{
				string button = ConversationTextManager.GetText(giftInfo.ButtonID,true);
				Telmeno.EventManager.Broadcast("CompensateButton",this,true, button,null, Vector2.zero);
			}

			// An empty command and the literal command "Test" are never run.
			if(giftInfo.Command != null && giftInfo.Command != string.Empty && giftInfo.Command != "Test")
			{
				SaveSlot.instance.RunJsonCmd(giftInfo.Command);
			}
			if(giftInfo.ExtraEvent != null)
			{
				foreach(string cmd in giftInfo.ExtraEvent)
				{
					switch(cmd)
					{
					case "AddHints":
						// One "AddHints" broadcast per hint: NumHints 3 sends the event three
						// times.
						for (int i = 0; i < giftInfo.NumHints; i++) {
							Telmeno.EventManager.Broadcast(cmd,this,true, string.Empty,null, Vector2.zero);
						}
						break;
					case "AddArrows":
						for (int i = 0; i < giftInfo.NumArrows; i++) {
							Telmeno.EventManager.Broadcast(cmd,this,true, string.Empty,null, Vector2.zero);
						}
						break;
					case "AddCoins":
						if(giftInfo.NumCoins != 0)
							MoneyMgr.Add(giftInfo.NumCoins.ToString(),MoneyType.SYSTEM);
						break;
					default:
						// Any other name is broadcast once as an event of that name.
						Telmeno.EventManager.Broadcast(cmd,this,true, string.Empty,null, Vector2.zero);
						break;
					}

				}
			}
		}
	}

	void OnDestroy()
	{
		Telmeno.EventManager.RemoveEventListener (gameObject, "RiseComplete", new Telmeno.ParamEventDelegate(OnRecycleEnd));
		Telmeno.EventManager.RemoveEventListener (gameObject, "SinkIntoRecyclePool", new Telmeno.ParamEventDelegate(OnRecycleStart));
		Telmeno.EventManager.RemoveEventListener (gameObject, "ServerPostGiftOK", new Telmeno.ParamEventDelegate(OnServerPostGiftOK));
	}
	
	bool OnRecycleStart(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		return true;
	}
	
	bool OnRecycleEnd(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		// Rebuilds the display for a panel reused from the recycle pool.
		Init();
		return true;
	}

    public static void SetGiftInfo(ServerPost info)
    {
		giftInfo = info;
	}

	bool OnServerPostGiftOK(string eventID, System.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(giftInfo != null)
		{
			if(giftInfo.NextCheck != string.Empty)
			{
				ServerSessionMgr.CheckGiftSystem(giftInfo.NextCheck);
			}
			if(giftInfo.Dialog != string.Empty)
			{
				DialogSystem.RequestDialog(giftInfo.Dialog,ConversationTextManager.GetText("ReceiveSuccess",true),ConversationTextManager.GetText("Ok",true),string.Empty,new string[]{});
			}
			// Clearing giftInfo stops a later Init from granting the same gift again.
			giftInfo = null;
		}
		return true;
	}
}
