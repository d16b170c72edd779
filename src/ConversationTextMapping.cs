/*
 * Sets the UILabel on the same GameObject to the text ConversationTextManager returns for textKey,
 * with prefixText put in front. When NetworkCheck is on and ServerSessionMgr.CheckNetWork returns
 * false, the key gets a "_NoNetWork" suffix instead. Lookups run from Awake and OnEnable, limited
 * by runOnce, and on every "ResetAllText" event, for which Start registers and OnDestroy
 * unregisters.
 */
using UnityEngine;
using Telmeno;

public class ConversationTextMapping : MonoBehaviour 
{
	public string prefixText;

	public string textKey;

	public bool NetworkCheck;
	
	public bool runOnce = true;
	private bool alreadyRun;
		
	void Start(){
		EventManager.AddEventListener(this.gameObject, "ResetAllText", OnResetAllText);
	}
	
	void OnDestroy(){
		EventManager.RemoveEventListener(this.gameObject, "ResetAllText", OnResetAllText);
	}
		
	bool OnResetAllText( string eventID, object origSource, bool paramBool, string paramString, object[] paramEX){
		FindAndReplaceText();
		return true;
	}
	
	void Awake()
	{
		// With runOnce set, this first call marks alreadyRun, so OnEnable and later re-enables
		// skip the lookup; the event handler ignores the flag.
		if(!runOnce || !alreadyRun) FindAndReplaceText();
	}
	
	void OnEnable()
	{
		if(!runOnce || !alreadyRun) FindAndReplaceText();
	}
	
	public void FindAndReplaceText()
	{
		alreadyRun = true;
		UILabel uiText = GetComponent<UILabel>();
	    if(uiText != null)
	    {
			string processedText;

			if(this.NetworkCheck == true)
			{
				bool externalNetWork = ServerSessionMgr.CheckNetWork(7, true);
				if(externalNetWork == true)
				{
					processedText = GetText(textKey);
				}
				else
				{
					processedText = GetText (textKey + "_NoNetWork");
				}
			}
			else
			{
				processedText = GetText(textKey);
			}
	
			if (processedText != null && prefixText != null && prefixText != string.Empty) {
				processedText = processedText.Insert (0, prefixText);
			}

			uiText.text = processedText;
			uiText.UpdateNGUIText();
			if (processedText != null) 
			{
				uiText.text = processedText;
			} 
			else if (ConversationTextManager.GetTextNoGuarantee(string.Empty, true) == null) 
			{
				uiText.text = "!" + textKey + "!";
			}    
		}
	}
	
	public static string GetText(string key){
		string text = ConversationTextManager.GetTextNoGuarantee(key, true);
		return text;
	}
}
