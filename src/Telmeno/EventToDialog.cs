/*
 * Opens a dialog panel when the event's bool is true and closes the last panel it opened when the
 * bool is false.
 */
using UnityEngine;

namespace Telmeno
{
	public class EventToDialog : EventListener
	{		
		public string dialogName;
		public string textOverride;
		public string textID;
		
		public string extraEventYes;
		public string extraEventNo;
		
		/// <summary>
		/// Holds -1 until a dialog has been opened, and keeps only the most recent ID.
		/// </summary>
		int dialogID = -1;
		
		protected override bool OnEvent(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
		{
			// Later sources override earlier ones: the event string, then textOverride, then the
			// text looked up by textID when that lookup is not null.
			string sValue = (paramString != null && paramString != string.Empty) ? paramString : string.Empty;
			
			if (textOverride != null && textOverride != string.Empty)
				sValue = textOverride;
			
			if (textID != null && textID != string.Empty)
			{
				string text = ConversationTextManager.GetTextNoGuarantee(textID, true);
				
				if (text != null)
					sValue = text;
			}
			
			if (paramBool)
			{
				dialogID = DialogSystem.RequestDialog(dialogName, sValue, extraEventYes, extraEventNo);
				Debug.Log("Open Dialog " + dialogID);
			}
			else
			{
				Debug.Log("Close Dialog " + dialogID);
				DialogSystem.RemoveDialog(dialogID);
			}

			return true;
		}
	}
}
