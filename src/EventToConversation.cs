/*
 * Runs a scripted conversation read from DialogList. OnEvent takes a conversation ID in its string
 * parameter and shows entry 0, and the "NextConversation", "NextConversationForWait",
 * "SkipConversation" and "FinishDialog" events registered in Start step through it. ShowDialog
 * fires an entry's SendOnStart events and requests one panel per TextList item, DoNextEvent fires
 * the SendOnNext events of one text, and DoSkipEvent jumps ahead. The handlers share count (the
 * entry index), dialogcount (the text index within that entry) and isConversationOpen.
 */
using UnityEngine;
using System.Collections;

public class EventToConversation : Telmeno.EventListener
{
	private bool isConversationOpen = false;
	/// <summary>
	/// OnEvent sets isSameFrame and the next Update clears it, so all four step handlers ignore
	/// step events that arrive before then.
	/// </summary>
	private bool isSameFrame = false;
	
	public Telmeno.EventArray onFinishEvent;
	
	/// <summary>
	/// When ConversationID is empty, ShowDialog returns false and DoNextEvent does nothing.
	/// </summary>
	private string ConversationID = string.Empty;
	
	private int count = 0;
	private int dialogcount = 0;

	
	
	void Start()
	{
		Telmeno.EventManager.AddEventListener(gameObject, "NextConversation", new Telmeno.ParamEventDelegate(OnNextConversation));
		Telmeno.EventManager.AddEventListener(gameObject, "NextConversationForWait", new Telmeno.ParamEventDelegate(OnNextConversationForWait));
		Telmeno.EventManager.AddEventListener(gameObject, "SkipConversation", new Telmeno.ParamEventDelegate(OnSkipConversation));
		Telmeno.EventManager.AddEventListener(gameObject, "FinishDialog", new Telmeno.ParamEventDelegate(OnFinishDialog));		
	}

	void Update () 
	{
		if (isSameFrame)
			isSameFrame = false;
	}
	
	void OnDestroy()
	{
		Telmeno.EventManager.RemoveEventListener(gameObject, "NextConversation", new Telmeno.ParamEventDelegate(OnNextConversation));
		Telmeno.EventManager.RemoveEventListener(gameObject, "SkipConversation", new Telmeno.ParamEventDelegate(OnSkipConversation));
		Telmeno.EventManager.RemoveEventListener(gameObject, "NextConversationForWait", new Telmeno.ParamEventDelegate(OnNextConversationForWait));
		Telmeno.EventManager.RemoveEventListener(gameObject, "FinishDialog", new Telmeno.ParamEventDelegate(OnFinishDialog));
		
		Del();
	}

	void OnGUI()
	{
	}
	
	//=========================
	private void DoNextEvent(int index, int dialogindex)
	{
		// Follows list[index]["TextList"][dialogindex]["SendOnNext"] and broadcasts each item that
		// has an "Event" key. An entry or text index past its list does nothing.
		if (ConversationID != string.Empty)
			if (DialogList.instance != null)
			{
				object temp = DialogList.instance.GetDialogList(ConversationID);
				
				if (temp != null)
				{
					var list = temp as System.Collections.ArrayList;
					
					if (index < list.Count)
					{
						var content = (System.Collections.Generic.Dictionary<string, object>)(list[index]);
						if (content.ContainsKey("TextList"))
						{ 
							var textlist = content["TextList"] as System.Collections.ArrayList;
							if (dialogindex < textlist.Count)
							{
								var text = (System.Collections.Generic.Dictionary<string, object>)(textlist[dialogindex]);
								
								if (text.ContainsKey("SendOnNext"))
								{
									var sendevents = text["SendOnNext"] as System.Collections.ArrayList;
									for (int i=0; i<sendevents.Count; i++) 
									{
										var sendevent = (System.Collections.Generic.Dictionary<string, object>)(sendevents[i]);
										if (sendevent.ContainsKey("Event"))
										{
											string sendstring = string.Empty;
											bool sendbool = false;
											string sendEvent = (string)sendevent["Event"];
											
											if (sendevent.ContainsKey("Param"))
											{
												sendstring = (string)sendevent["Param"];
											}
											
											if (sendevent.ContainsKey("ParamBool"))
											{
												// ParamBool is stored as a string, and bool.Parse
												// accepts only "true" or "false" (in any case); any
												// other text throws FormatException.
												sendbool = bool.Parse((string)sendevent["ParamBool"]);
											}
											
											// Keys that are missing leave false and an empty
											// string, and each event is sent with null extra
											// parameters and a zero Vector2.
											Telmeno.EventManager.Broadcast(sendEvent, gameObject, sendbool, sendstring, null, Vector2.zero);
										}
									}
								}
							}
						}
					}
				}
			}
	}
	
	/// <summary>
	/// Returns false when there is no conversation, no DialogList, or no list for the ID, and also
	/// after showing the last entry.
	/// </summary>
	private bool ShowDialog(int index)
	{
		if (ConversationID != string.Empty)
			if (DialogList.instance != null)
			{
				
				object temp = DialogList.instance.GetDialogList(ConversationID);
				if (temp != null)
				{
					var list = temp as System.Collections.ArrayList;
					
					if (index < list.Count)
					{
						var content = (System.Collections.Generic.Dictionary<string, object>)(list[index]);
						
						if (content.ContainsKey("SendOnStart"))
						{
							var cenents = content["SendOnStart"] as System.Collections.ArrayList;
							for (int i=0; i<cenents.Count; i++)
							{
								var cenent = (System.Collections.Generic.Dictionary<string, object>)(cenents[i]);
								if (cenent.ContainsKey("Event"))
								{
									string sendstring = string.Empty;
									bool sendbool = false;
									
									string sendEvent = (string)cenent["Event"];
									
									
									if (cenent.ContainsKey("Param"))
									{
										sendstring = (string)cenent["Param"];
									}
									if (cenent.ContainsKey("ParamBool"))
									{
										sendbool = bool.Parse((string)cenent["ParamBool"]);
									}
									
									Telmeno.EventManager.Broadcast(sendEvent, gameObject, sendbool, sendstring, null, Vector2.zero);
								}
							}	
						}
						
						if (content.ContainsKey("TextList"))
						{ 
							var textlist = content["TextList"] as System.Collections.ArrayList;
							
							// Every TextList item that has a TextID is requested at once, and each
							// request passes "NextConversation" and "SkipConversation" as its
							// event names. The "DialogConversation" panel is used when there is no
							// PanelType.
							for (int j=0; j<textlist.Count; j++)
							{
								var text = (System.Collections.Generic.Dictionary<string, object>)(textlist[j]);
								if (text.ContainsKey("TextID"))
								{
									string CT = (string)text["TextID"];
									string val = ConversationTextManager.GetText(CT, true);
									
									if (text.ContainsKey("PanelType"))
										DialogSystem.RequestDialog((string)text["PanelType"], val, "NextConversation", "SkipConversation");
									else
										DialogSystem.RequestDialog("DialogConversation", val, "NextConversation", "SkipConversation");
								}
							}
						}
						
						// Example: with 3 entries, index 2 is shown and then false is returned, so
						// the caller closes the conversation while that last entry is on screen.
						if (index+1 >= list.Count)		return false;
						
					}
				}
				else
					return false;
			}
			else
			{
				return false;
			}
		else
		{
			return false;
		}
		
		
		return true;
	}
	
	/// <summary>
	/// Resets both indices and restarts at entry 0 even when a conversation is already open.
	/// Because ShowDialog's result is ignored here, a single-entry conversation still stays marked
	/// open.
	/// </summary>
	protected override bool OnEvent(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		count = 0;
		dialogcount=0;
		ConversationID = paramString;
				
		if (ConversationID != string.Empty)
		{
			ShowDialog(count);
			isConversationOpen = true;
			isSameFrame = true;
		}
		
		return true;
	}
	
	protected bool OnFinishDialog(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		// Advances to the next entry. When ShowDialog returns false, the conversation closes and
		// count goes back to 0, so later step events are ignored.
		if (isConversationOpen && !isSameFrame)
		{
			count++;
			dialogcount=0;
			if (!ShowDialog(count))
			{
				isConversationOpen = false;
				count = 0;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Scans the entries after count. For each SendOnStart item with an Event, it broadcasts the
	/// item when OnSkip is exactly "true", and it returns that entry's index at the first StopSkip
	/// of exactly "true". It returns 0 when no stop is found.
	/// </summary>
	private int DoSkipEvent()
	{
		if (DialogList.instance != null)
		{
			object temp = DialogList.instance.GetDialogList(ConversationID);
			
			if (temp != null)
			{
				var list = temp as System.Collections.ArrayList;
				
				for (int i=count+1; i<list.Count; i++)
				{
					var content = (System.Collections.Generic.Dictionary<string, object>)(list[i]);
					
					if (content.ContainsKey("SendOnStart"))
					{
						var cenents = content["SendOnStart"] as System.Collections.ArrayList;
						for (int j=0; j<cenents.Count; j++)
						{
							var cenent = (System.Collections.Generic.Dictionary<string, object>)(cenents[j]);
							if (cenent.ContainsKey("Event"))
							{
								if (cenent.ContainsKey("OnSkip"))
								{
									string skip = (string)cenent["OnSkip"];
									if (skip == "true")
									{
										string sendstring = string.Empty;
										bool sendbool = false;
										
										string sendEvent = (string)cenent["Event"];
										
										
										if (cenent.ContainsKey("Param"))
										{
											sendstring = (string)cenent["Param"];
										}
										if (cenent.ContainsKey("ParamBool"))
										{
											sendbool = bool.Parse((string)cenent["ParamBool"]);
										}
										
										Telmeno.EventManager.Broadcast(sendEvent, gameObject, sendbool, sendstring, null, Vector2.zero);
									}
								}
								
								if (cenent.ContainsKey("StopSkip"))
								{
									string stop = (string)cenent["StopSkip"];
									
									if (stop == "true")
									{
										// Returning here skips the rest of this entry's items, but
										// OnSkip events earlier in the same entry have already
										// been sent.
										return i;
									}

								}
							}
						}	
					}
				}
			}
		}
		
		
		return 0;
	}
	
	protected bool OnSkipConversation(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (isConversationOpen && !isSameFrame)
		{
			// Every open dialog is removed before the skip scan, whether or not a stop is found.
			DialogSystem.RemoveAllDialog();
			count = DoSkipEvent();
			dialogcount = 0;
			// A result of 0 means no StopSkip was found, so the conversation closes.
			if (count == 0)
			{
				isConversationOpen = false;
			}
		}
		return true;
	}
	
	protected bool OnNextConversation(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		// Only the SendOnNext events of the current text are fired. count is left unchanged;
		// entries advance only through FinishDialog, NextConversationForWait or SkipConversation.
		if (isConversationOpen && !isSameFrame)
		{
			DoNextEvent(count, dialogcount);
			dialogcount++;
		}
		return true;
	}
	
	protected bool OnNextConversationForWait(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (isConversationOpen && !isSameFrame)
		{
			count++;
			dialogcount=0;
			if (!ShowDialog(count))
			{
				isConversationOpen = false;
				count = 0;
				dialogcount = 0;
			}
		
		}
		return true;
	}
}
