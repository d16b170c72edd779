/*
 * Runs the avatar store screen for two characters. It answers UI events, rebuilds a scroll view of
 * suit, hat or clothes icons for the current character and part tab, dresses a 3D model, and picks
 * a select, selected, buy or need-unlock button for the highlighted item. Every stored choice goes
 * through SaveSlot under keys built from characterName, avatarParts and selectData, so those
 * fields must be set before a key property is read. The panel broadcasts AvatarPanelInit and then
 * AvatarPanelReady; later clicks, centering, purchase and unlock events update selectData and the
 * buttons. The static CostumeExchange applies the same saved outfit to a player object outside the
 * store.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Telmeno;

public class AvatarStoreSystem : MonoBehaviour{
	/// <summary>
	/// The numeric values are passed to the suit and item managers as character keys, while the
	/// enum names are compared with characterName, so both the numbers and the spelling matter.
	/// </summary>
	enum CharacterID{
		Gretel = 1,
		Hansel = 2
	};
	/// <summary>
	/// The numbers double as the avatarParts tab index and as the AvaPart values that WearOutfit
	/// and GenerateDefaultData compare against. The names are built into save keys and into the
	/// "Show...PartSelected" events.
	/// </summary>
	enum AvatarParts{
		Suits = 0,
		Hat = 1,
		Clothes = 2
	};
	/// <summary>
	/// The order matters because Rand is resolved with Random.Range(0, 4), which yields Idle, Run,
	/// RunEat or Custume and never Rand itself.
	/// </summary>
	enum AnimationIndex{
		Idle,
		Run,
		RunEat,
		Custume,
		Rand
	};
	/// <summary>
	/// The values are stored as integers under SAVESLOT_AVATAR_UNLOCKED. AutoUnlock writes 1, 2 or
	/// 3 for suit, hat or clothes, and an unsaved key reads back as 0, which is None. NoLock is
	/// only ever returned directly by CheckUnlockState.
	/// </summary>
	enum UnlockState{
		None,
		SuitUnlock,
		HatUnlock,
		ClothesUnlock,
		NoLock
	};
	/// <summary>
	/// These four names are both button states and event IDs. CheckButtonState returns one of them,
	/// and ShowSelectButton broadcasts the chosen one normally while sending the other three with
	/// false.
	/// </summary>
	public const string EVENT_SHOW_BUTTON_SELECT = "ShowAvatarSelect";
	public const string EVENT_SHOW_BUTTON_SELECTED = "ShowAvatarSelected";
	public const string EVENT_SHOW_BUTTON_NEED_UNLOCK = "ShowAvatarNeedUnlock";
	public const string EVENT_SHOW_BUTTON_BUY = "ShowAvatarBuyButton";
	
	/// <summary>
	/// This multiplies the horizontal drag distance in CharacterRotate; 1 turns the model half a
	/// degree per unit of drag.
	/// </summary>
	public float ScrollSpeed = 1f;
	
	/// <summary>
	/// The value is saved as a bool, so it reads back as the text "True" or "False". The code
	/// treats "0" as never saved.
	/// </summary>
	public string SAVESLOT_AVATAR_SELECT_SUIT{
		get{
			return characterName + "_SelectSuit";
		}
	}
	/// <summary>
	/// The key follows the current tab. For example, characterName "Hansel" with avatarParts 1
	/// gives "HanselHat_SelectID", which is the same key as SAVESLOT_AVATAR_HAT_SELECTID.
	/// </summary>
	public string SAVESLOT_AVATAR_SELECTID{
		get{
			return characterName + ((AvatarParts)avatarParts).ToString() + "_SelectID";
		}
	}
	public string SAVESLOT_AVATAR_SUIT_SELECTID{
		get{
			return characterName + AvatarParts.Suits.ToString() + "_SelectID";
		}
	}
	public string SAVESLOT_AVATAR_HAT_SELECTID{
		get{
			return characterName + AvatarParts.Hat.ToString() + "_SelectID";
		}
	}
	public string SAVESLOT_AVATAR_CLOTHES_SELECTID{
		get{
			return characterName + AvatarParts.Clothes.ToString() + "_SelectID";
		}
	}
	/// <summary>
	/// The key is per item, built from characterName plus the highlighted ID, so selectData must be
	/// set before this is read.
	/// </summary>
	public string SAVESLOT_AVATAR_UNLOCKED{
		get{
			return characterName + selectData.selectID + "_Unlocked";
		}
	}
	/// <summary>
	/// This key is not per character; it holds the name of the character shown last.
	/// </summary>
	public string SAVESLOT_CHARACTER_SELECTED{
		get{
			return "CharacterSelected";
		}
	}
	
	
	/// <summary>
	/// The "0" test short-circuits before bool.Parse, so a never-saved key yields false instead of
	/// a parse exception.
	/// </summary>
	public bool isWearingSuit{
		get{
			string ret = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_SELECT_SUIT, 0).ToString();
			
			
			if(ret != "0" && bool.Parse(ret)){
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// These three flags test only the open tab, not what the character wears.
	/// </summary>
	public bool inSuitPart{
		get{
			if(avatarParts == (int)AvatarParts.Suits){
				return true;
			}
			return false;
		}
	}
	public bool inHatPart{
		get{
			if(avatarParts == (int)AvatarParts.Hat){
				return true;
			}
			return false;
		}
	}
	public bool inClothesPart{
		get{
			if(avatarParts == (int)AvatarParts.Clothes){
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// UpdateCharacter instantiates the prefabObj of the entry whose characterName matches the
	/// current one.
	/// </summary>
	public CharacterData[] m_characterData;
	/// <summary>
	/// These are the icon prefabs for each character and part that UpdatePartsScrollView clones
	/// into the scroll view. AvatarTutorial is the prefab StartTutorial instantiates.
	/// </summary>
	public GameObject GretelSuit;
	public GameObject GretelHat;
	public GameObject GretelClothes;
	public GameObject HanselSuit;
	public GameObject HanselHat;
	public GameObject HanselClothes;
	public GameObject AvatarTutorial;
	
	/// <summary>
	/// When true, OnDestroy and every UpdatePartsScrollView call Resources.UnloadUnusedAssets.
	/// </summary>
	public static bool AutoUnloadUnusedAssets = false;
	
	/// <summary>
	/// EventChangeCharacter swaps these two, so they must always hold the two different character
	/// names. Start may load characterName from the save first.
	/// </summary>
	string characterName = "Gretel";
	string prevCharacterName = "Hansel";
	
	/// <summary>
	/// Holds the tab index: 0 suits, 1 hat, 2 clothes. It starts at 0 and EventChangeParts changes
	/// it.
	/// </summary>
	int avatarParts;
	/// <summary>
	/// Read once in Awake and compared with UnlockStarNum, so stars earned while the panel is open
	/// are not counted.
	/// </summary>
	int playerTotalStar;
	
	/// <summary>
	/// scaledOutfit is the icon currently enlarged, 1.1 for suits and 1.2 for items. It is reset to
	/// scale 1 before another icon takes its place.
	/// </summary>
	GameObject characterObj;
	GameObject scaledOutfit;
	UIScrollView scrollView;
	
	/// <summary>
	/// Icons are stored in the same order as the manager list they came from. UpdateAllAvatarIcon
	/// indexes them by position, so the list must be rebuilt whenever the tab or character changes.
	/// </summary>
	List<GameObject> AvatarIcons;
	
	/// <summary>
	/// The highlighted item, which is not necessarily the worn one. It stays null until the first
	/// selection, and several methods return early on that null.
	/// </summary>
	SelectData selectData;
	/// <summary>
	/// Holds the paramString of the last outfit click, so a repeated click on the same icon is
	/// ignored.
	/// </summary>
	string lastID;
	/// <summary>
	/// Set on press and refreshed on each drag, so each drag event rotates by the distance moved
	/// since the previous one.
	/// </summary>
	Vector2 lastTouchPosition = Vector2.zero;
	public const string AVATAR_ATLAS_PATH = "Atlas/Avatar Item Atlas/E_Avatar_all";
	
	GameObject tutorialManager;
	bool inTutorial;
	/// <summary>
	/// Static, so GetPurchasedItemID can read it after the store is gone. It holds one AvaID, or a
	/// suit's item IDs joined by "|".
	/// </summary>
	static string PurchasedItemID;
	
	/// <summary>
	/// Zero means not yet computed. The getter then sums four lists: items and suits for both
	/// characters. For example, 10 + 12 items and 3 + 4 suits give 29. If the total is truly 0, it
	/// is recomputed on every call.
	/// </summary>
	static int avatarItemAmount;
	public static int AvatarItemAmount{
		get{
			if(avatarItemAmount != 0){
				return avatarItemAmount;
			}
			avatarItemAmount += AvatarItemManager.instance.GetAvatarItemList((int)AvatarStoreSystem.CharacterID.Gretel).Count;
			avatarItemAmount += AvatarItemManager.instance.GetAvatarItemList((int)AvatarStoreSystem.CharacterID.Hansel).Count;
			avatarItemAmount += AvatarSuitManager.instance.GetAvatarSuitList((int)AvatarStoreSystem.CharacterID.Gretel).Count;
			avatarItemAmount += AvatarSuitManager.instance.GetAvatarSuitList((int)AvatarStoreSystem.CharacterID.Hansel).Count;
			
			return avatarItemAmount;
		}
	}
	
	/// <summary>
	/// Returns the result of the most recent purchase; OnPurchaseAvatarItem empties it before
	/// refilling it.
	/// </summary>
	public static string GetPurchasedItemID(){
		return PurchasedItemID;
	}
	
	/// <summary>
	/// The sixteen listeners registered here match one for one the ones OnDestroy removes. The
	/// tutorial's two extra listeners are handled separately in StartTutorial and FinishTutorial.
	/// </summary>
	void Awake(){
		
		EventManager.AddEventListener(gameObject, "AvatarPanelInit", EventAvatarPanelInit);
		EventManager.AddEventListener(gameObject, "AvatarPanelReady", EventAvatarPanelReady);
		EventManager.AddEventListener(gameObject, "OnChangeCharacterClick", EventChangeCharacter);
		EventManager.AddEventListener(gameObject, "OnAvatarPartsClick", EventChangeParts);
		EventManager.AddEventListener(gameObject, "OnAvatarOutfitClick", EventChangeOutfit);
		EventManager.AddEventListener(gameObject, "OnCharacterAvatarClick", EventCharacterAvatarClick);
		EventManager.AddEventListener(gameObject, "OnCharacterAvatarDrag", EventCharacterAvatarDrag);
		EventManager.AddEventListener(gameObject, "OnCharacterAvatarPress", EventCharacterAvatarPress);
		EventManager.AddEventListener(gameObject, "OnBuyAvatarButtonClick", EventBuyAvatarButtonClick);
		EventManager.AddEventListener(gameObject, "OnSelectAvatarButtonClick", EventSelectAvatarButtonClick);
		EventManager.AddEventListener(gameObject, "OnNeedUnlockAvatarButtonClick", EventNeedUnlockAvatarButtonClick);
		EventManager.AddEventListener(gameObject, "AvatarItemMoveCentered", EventAvatarItemMoveCentered);
		EventManager.AddEventListener(gameObject, "PurchaseAvatarItem", OnPurchaseAvatarItem);
		EventManager.AddEventListener(gameObject, "CancelPurchased", OnCancelPurchased);
		EventManager.AddEventListener(gameObject, "SetMoneyLabel", OnMoneyUpdate);
		EventManager.AddEventListener(gameObject, "GetFbDataFinish", EventOnLoginToFBComplete);
		
		// The star total is captured once; see playerTotalStar.
		playerTotalStar = LevelInfoManager.instance.GetPlayerTotalStar();
	}
	
	// Use this for initialization
	void Start () {
		// Restores the last shown character. If the save holds "Hansel", prevCharacterName becomes
		// "Gretel" and characterName becomes "Hansel". A value of "0" means nothing was saved, and
		// the defaults stay.
		string selectedCharacterName = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_CHARACTER_SELECTED, 0).ToString();
		if(selectedCharacterName != "0" && selectedCharacterName != characterName){
			prevCharacterName = characterName;
			characterName = selectedCharacterName;
		}
		// Writing the name back ensures the key exists after the first run. The broadcast then
		// names the character that is not shown, here "SetGretelIconActivate".
		SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, characterName, SAVESLOT_CHARACTER_SELECTED);
		EventManager.Broadcast("Set"+prevCharacterName+"IconActivate", gameObject);
	}
	
	void Update(){
	}
	
	/// <summary>
	/// Removes the listeners Awake added, then destroys the objects this component spawned.
	/// </summary>
	void OnDestroy(){
		EventManager.RemoveEventListener(gameObject, "AvatarPanelInit", EventAvatarPanelInit);
		EventManager.RemoveEventListener(gameObject, "AvatarPanelReady", EventAvatarPanelReady);
		EventManager.RemoveEventListener(gameObject, "OnChangeCharacterClick", EventChangeCharacter);
		EventManager.RemoveEventListener(gameObject, "OnAvatarPartsClick", EventChangeParts);
		EventManager.RemoveEventListener(gameObject, "OnAvatarOutfitClick", EventChangeOutfit);
		EventManager.RemoveEventListener(gameObject, "OnCharacterAvatarClick", EventCharacterAvatarClick);
		EventManager.RemoveEventListener(gameObject, "OnCharacterAvatarDrag", EventCharacterAvatarDrag);
		EventManager.RemoveEventListener(gameObject, "OnCharacterAvatarPress", EventCharacterAvatarPress);
		EventManager.RemoveEventListener(gameObject, "OnBuyAvatarButtonClick", EventBuyAvatarButtonClick);
		EventManager.RemoveEventListener(gameObject, "OnSelectAvatarButtonClick", EventSelectAvatarButtonClick);
		EventManager.RemoveEventListener(gameObject, "OnNeedUnlockAvatarButtonClick", EventNeedUnlockAvatarButtonClick);
		EventManager.RemoveEventListener(gameObject, "AvatarItemMoveCentered", EventAvatarItemMoveCentered);
		EventManager.RemoveEventListener(gameObject, "PurchaseAvatarItem", OnPurchaseAvatarItem);
		EventManager.RemoveEventListener(gameObject, "CancelPurchased", OnCancelPurchased);
		EventManager.RemoveEventListener(gameObject, "SetMoneyLabel", OnMoneyUpdate);
		EventManager.RemoveEventListener(gameObject, "GetFbDataFinish", EventOnLoginToFBComplete);
		
		Destroy(characterObj);
		Destroy(scaledOutfit);
		DestroyAvatarIcons();
		if(tutorialManager != null){
			Destroy(tutorialManager);
		}
		// This is the same static switch UpdatePartsScrollView checks.
		if(AutoUnloadUnusedAssets){
			Resources.UnloadUnusedAssets();
		}
	}
	
	/*****************************************************************************************************/
	
	bool EventAvatarPanelInit(string eventID, System.Object origSource, bool paramBool, string paramString, System.Object[] paramEX){
		// The icon list must exist before anything calls DestroyAvatarIcons. origSource is the
		// panel, whose child UIScrollView is cached here, and its UICenterOnChild finish callback
		// is routed to OnAvatarItemCentered.
		AvatarIcons = new List<GameObject>();
		
		scrollView = ((GameObject)origSource).GetComponentInChildren<UIScrollView>();
		scrollView.GetComponent<UICenterOnChild>().onFinished = OnAvatarItemCentered;
		
		// Each call returns early once that character has saved data, so defaults are seeded only
		// on the first visit.
		GenerateDefaultData(CharacterID.Gretel);
		GenerateDefaultData(CharacterID.Hansel);
		
		HideSelectButton();
		EventManager.Broadcast("SetPartsName", gameObject, true, string.Empty);
		EventManager.Broadcast("HideAvatarPartSelected", gameObject);
		// With avatarParts 0 this broadcasts "ShowSuitsPartSelected".
		EventManager.Broadcast("Show"+((AvatarParts)avatarParts).ToString()+"PartSelected", gameObject);
			
		return true;
	}
	bool EventAvatarPanelReady(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// The tutorial runs while its UNLOCK flag still reads "0". StartTutorial must run before
		// UpdatePartsScrollView so that inTutorial turns off dragging and centering.
		if(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "AvatarStoreSystemTutorial", 0).ToString() == "0"){
			StartTutorial();
		}
		
		UpdatePartsScrollView();
		// UpdateCharacter creates characterObj, which UpdateAvatar and PlayAnimation then use, so
		// the order cannot change.
		UpdateCharacter();
		UpdateAvatar();
		PlayAnimation(AnimationIndex.Idle);
		
		return true;
	}
	bool EventChangeParts(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// paramString is the tab number, so "2" opens clothes; int.Parse throws on anything
		// non-numeric. The icons are rebuilt before the tab highlight moves.
		avatarParts = int.Parse(paramString);
		UpdatePartsScrollView();
		
		EventManager.Broadcast("HideAvatarPartSelected", gameObject);
		EventManager.Broadcast("Show"+((AvatarParts)avatarParts).ToString()+"PartSelected", gameObject);
		return true;
	}
	bool EventChangeCharacter(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// The swap turns a Gretel view into Hansel and broadcasts "SetGretelIconActivate" for the
		// character just left.
		string tempName = prevCharacterName;
		prevCharacterName = characterName;
		characterName = tempName; //swap
		
		SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, characterName, SAVESLOT_CHARACTER_SELECTED);
		EventManager.Broadcast("Set"+prevCharacterName+"IconActivate", gameObject);
		
		// The enlarged icon is destroyed with the rest. The icons are rebuilt for the new name,
		// and the model is then respawned and dressed.
		Destroy(scaledOutfit);
		DestroyAvatarIcons();
		UpdatePartsScrollView();
		UpdateCharacter();
		UpdateAvatar();
		PlayAnimation(AnimationIndex.Idle);
		return true;
	}
	bool EventChangeOutfit(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// During the tutorial, clicks sent with paramBool false are ignored.
		if(!paramBool && inTutorial){
			return true;
		}
		if(lastID == paramString){
			return true;
		}
		lastID = paramString;
		
		// The previously enlarged icon goes back to scale 1 before the clicked icon becomes
		// scaledOutfit.
		if(scaledOutfit != null){
			scaledOutfit.transform.localScale = Vector3.one;
		}
		scaledOutfit = ((GameObject)origSource);
		
		// Whether the selection is a suit follows the open tab, and paramString carries the
		// AvaSuitID or AvaID that UpdatePartsScrollView wrote into the icon's click event.
		selectData = new SelectData(inSuitPart, paramString);
		
		AvatarSuit suitData = null;
		AvatarItem itemData = null;
		CostumeExchange cx = characterObj.GetComponent<CostumeExchange>();
		string partsName = string.Empty;
		
		int count = 0;
		
		// Previewing a suit puts each of its items on the model. ChangeCostume receives AvaPart
		// and the AvaSuit code without its first character. Nothing is saved until WearOutfit
		// runs.
		if(selectData.selectSuit){
			suitData = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
			partsName = suitData.AvaSuitName;
			count = suitData.AvaSuitItem.Count;
			for(int i = 0; i < count; i ++){
				string id = suitData.AvaSuitItem[i].ToString();
				itemData = AvatarItemManager.instance.GetAvatarItem(id);
				
				cx.ChangeCostume(itemData.AvaPart, itemData.AvaSuit.Substring(1));
			}
			((GameObject)origSource).transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
		}else{
			itemData = AvatarItemManager.instance.GetAvatarItem(selectData.selectID);
			partsName = itemData.AvaName;
			cx.ChangeCostume(itemData.AvaPart, itemData.AvaSuit.Substring(1));
			((GameObject)origSource).transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
		}
		
		EventManager.Broadcast("SetPartsName", gameObject, true, ConversationTextManager.GetText(partsName, true));
		
		// Outside the tutorial, the buttons are refreshed by the centering path through
		// EventAvatarItemMoveCentered and SelectAvatarItem. With centering off in the tutorial,
		// this call does that job.
		if(inTutorial){
			UpdateSelectButton();
		}
		
		PlayAnimation(AnimationIndex.Custume);
		EventManager.Broadcast("SoundSelectAvatar", gameObject);
		return true;
	}
	bool EventCharacterAvatarClick(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		PlayAnimation(AnimationIndex.Rand);
		return true;
	}
	bool EventCharacterAvatarDrag(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// Only the touch stored under key 0 is used. The model turns by the movement since the
		// last press or drag, and nothing happens when that touch is missing.
		DORTARENTouch touch;
		if(DORTARENControl.touches.TryGetValue(0, out touch)){
			Vector2 delta = touch.position - lastTouchPosition;
			CharacterRotate(delta);
			lastTouchPosition = touch.position;
		}
		
		return true;
	}
	bool EventCharacterAvatarPress(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// Sets the starting point so the first drag delta is not measured from an old position.
		DORTARENTouch touch;
		if(DORTARENControl.touches.TryGetValue(0, out touch)){
			lastTouchPosition = touch.position;
		}
		return true;
	}
	bool EventBuyAvatarButtonClick(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// The Yes/No dialog is given the event names PurchaseAvatarItem and CancelPurchased for
		// its two answers. For a free ("0") price entry, CheckCanBuyAvatar itself already
		// broadcasts PurchaseAvatarItem before returning true.
		if(CheckCanBuyAvatar()){
			DialogSystem.RequestDialog("DialogYesNo",
										ConversationTextManager.GetText("PurchaseConfirm", true),
										"PurchaseAvatarItem", "CancelPurchased");
		}
		return true;
	}
	bool EventSelectAvatarButtonClick(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		WearOutfit();
		return true;
	}
	bool EventNeedUnlockAvatarButtonClick(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// Only items whose UnlockStage mentions "Facebook" react here. With the network up and a
		// login present it unlocks at once; otherwise it asks for a login, whose GetFbDataFinish
		// event later calls AutoUnlock.
		bool auto = false;
		
		if(selectData.selectSuit){
			AvatarSuit data = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
			// "0" means there is no stage requirement, and IndexOf finds "Facebook" anywhere in
			// the stage code.
			if(data.UnlockStage != "0" && data.UnlockStage.IndexOf("Facebook") != -1){
				auto = true;
			}
		}else{
			AvatarItem data = AvatarItemManager.instance.GetAvatarItem(selectData.selectID);
			if(data.UnlockStage != "0" && data.UnlockStage.IndexOf("Facebook") != -1){
				auto = true;
			}
		}
		if(auto){
			if(ServerSessionMgr.CheckNetWork(1, false)){
				if(FBMgr.instance.CheckLogin()){
					AutoUnlock();
				}else{
					EventManager.Broadcast("FacebookLogin", null, true, string.Empty);
				}
			}
				
				
		}
		return true;
	}
	bool EventAvatarItemMoveCentered(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// paramString is the centered icon's name, which UpdatePartsScrollView set to its ID, so
		// SelectAvatarItem receives the ID directly.
		UICenterOnChild center = scrollView.GetComponent<UICenterOnChild>();
		if(scaledOutfit != null){
			scaledOutfit.transform.localScale = Vector3.one;
		}
		scaledOutfit = center.centeredObject;
		
		if(inSuitPart){
			scaledOutfit.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
		}else{
			scaledOutfit.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
		}
		
		SelectAvatarItem(paramString);
		return true;
	}
	bool OnCancelPurchased(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		
		
		return true;
	}
	bool OnPurchaseAvatarItem(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// Each bought ID is saved with value 0 under AVATAR_ITEM. Ownership checks elsewhere treat
		// any value other than the -1 default as owned. A suit with items "101" and "102" leaves
		// PurchasedItemID as "101|102".
		PurchasedItemID = string.Empty;
		
		ArrayList types = null;
		ArrayList costs = null;
		if(selectData.selectSuit){
			AvatarSuit suitData = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
			ArrayList items = suitData.AvaSuitItem;
			for(int i = 0; i < items.Count; i ++){
				SaveSlot.instance.SaveData(SaveSlot.savetype.AVATAR_ITEM, 0, items[i].ToString());
				if(i != 0){
					PurchasedItemID += "|";
				}
				PurchasedItemID += items[i].ToString();
			}
			types = suitData.BuyType;
			costs = suitData.BuyPrice;
		}else{
			SaveSlot.instance.SaveData(SaveSlot.savetype.AVATAR_ITEM, 0, selectData.selectID);
			AvatarItem itemData = AvatarItemManager.instance.GetAvatarItem(selectData.selectID);
			PurchasedItemID = itemData.AvaID;
			types = itemData.BuyType;
			costs = itemData.BuyPrice;
		}
		
		// Money is taken only for "C" price entries. During the tutorial it comes from the SYSTEM
		// money type, the granted-coin record goes back to 0 and the tutorial is marked done.
		// Otherwise it comes from the AVATAR type and is logged.
		for(int i = 0; i < types.Count; i ++){
			if(types[i].ToString() == "C"){
				if(inTutorial){
					SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 0, "AvatarStoreSystemTutorialGetCoin");
					SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "AvatarStoreSystemTutorial");
					MoneyMgr.Sub(costs[i].ToString(), MoneyType.SYSTEM, true);
					
					APAnalytics.LogAvatarTutorialComplete();
				}else{
					MoneyMgr.Sub(costs[i].ToString(), MoneyType.AVATAR, true);
					APAnalytics.LogBuyAvatarByCoin(selectData.selectID, costs[i].ToString());
				}
				
				EventManager.Broadcast("SoundBuyAvatar", gameObject);
			}
		}
		
		ServerSessionMgr.UploadAvatar();
	
		return true;
	}
	bool OnMoneyUpdate(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		// A change in money can change whether the buy button is enabled, so the buttons are
		// re-evaluated; this does nothing while selectData is null.
		UpdateSelectButton();
		return true;
	}
	bool EventOnLoginToFBComplete(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		
		// AutoUnlock re-checks the requirements itself, so a login that does not satisfy them
		// changes nothing.
		AutoUnlock();
		
		
		return true;
	}
	/// <summary>
	/// Listened to only during the tutorial. It adds paramString coins and records the same amount,
	/// which OnPurchaseAvatarItem later resets to 0; paramString must be numeric.
	/// </summary>
	bool EventNeedCoinToPurchaseHatTutorial(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		MoneyMgr.Add(paramString, MoneyType.SYSTEM, true);
		SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, int.Parse(paramString), "AvatarStoreSystemTutorialGetCoin");
		return true;
	}
	bool EventFinishAvatarTutorial(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX){
		FinishTutorial();
		return true;
	}
	
	/*****************************************************************************************************/
	
	void SelectAvatarItem(string id = null){
		// Only highlights the item, shows its translated name and refreshes the buttons; nothing
		// is worn until WearOutfit.
		selectData = new SelectData(inSuitPart, id);
		
		string selectName = string.Empty;
		if(inSuitPart){
			selectName = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID).AvaSuitName;
		}else{
			selectName = AvatarItemManager.instance.GetAvatarItem(selectData.selectID).AvaName;
		}
		EventManager.Broadcast("SetPartsName", gameObject, true, ConversationTextManager.GetText(selectName, true));
		
		UpdateSelectButton();
	}
	
	void OnAvatarItemCentered(){
		// The UICenterOnChild callback is turned into an event carrying the centered icon's name,
		// so it is handled like the other UI input.
		EventManager.Broadcast("AvatarItemMoveCentered", gameObject, true, scrollView.GetComponent<UICenterOnChild>().centeredObject.name);
	}
	void AutoUnlock(){
		// The value saved follows the open tab: 1 for suit, 2 for hat, 3 for clothes, which match
		// the UnlockState numbers. CheckButtonState then sees the unlocked state and offers
		// buying.
		if(CheckCanUnlockAvatar()){
			if(inSuitPart){
				SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, 1, SAVESLOT_AVATAR_UNLOCKED);
			}else if(inHatPart){
				SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, 2, SAVESLOT_AVATAR_UNLOCKED);
			}else if(inClothesPart){
				SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, 3, SAVESLOT_AVATAR_UNLOCKED);
			}
			
			UpdateSelectButton();
		}
	}
	/// <summary>
	/// Used for items that cost nothing. It records ownership and adds to PurchasedItemID the same
	/// way OnPurchaseAvatarItem does, takes no money, shows the select button and logs the cost, 0
	/// by default.
	/// </summary>
	void AutoBuy(int cost = 0){
		if(selectData.selectSuit){
			AvatarSuit suitData = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
			ArrayList items = suitData.AvaSuitItem;
			for(int i = 0; i < items.Count; i ++){
				SaveSlot.instance.SaveData(SaveSlot.savetype.AVATAR_ITEM, 0, items[i].ToString());
				if(i != 0){
					PurchasedItemID += "|";
				}
				PurchasedItemID += items[i].ToString();
			}
		}else{
			SaveSlot.instance.SaveData(SaveSlot.savetype.AVATAR_ITEM, 0, selectData.selectID);
			AvatarItem itemData = AvatarItemManager.instance.GetAvatarItem(selectData.selectID);
			PurchasedItemID = itemData.AvaID;
		}
		
		
		ShowSelectButton(EVENT_SHOW_BUTTON_SELECT);
		APAnalytics.LogBuyAvatarByCoin(selectData.selectID, cost.ToString());
		
		ServerSessionMgr.UploadAvatar();
	}
	void WearOutfit(){
		// The worn hat and clothes IDs are read before anything is overwritten, so they can be
		// updated in AVATAR_ITEM afterwards.
		if(selectData == null){
			return;
		}
		
		string prevHatID = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_HAT_SELECTID, 0).ToString();
		string prevClothesID = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_CLOTHES_SELECTID, 0).ToString();
		
		
		// Wearing a single item saves false here, which sends UpdateAvatar down the separate hat
		// and clothes path.
		SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, selectData.selectSuit, SAVESLOT_AVATAR_SELECT_SUIT);
		SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, selectData.selectID, SAVESLOT_AVATAR_SELECTID);
		
		// Wearing a suit also writes its items into the hat and clothes keys, matched by AvaPart 1
		// and 2, so the separate keys always reflect the worn pieces.
		if(selectData.selectSuit){
			AvatarSuit data = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
			
			int itemCount = data.AvaSuitItem.Count;
			for(int i = 0; i < itemCount; i ++){ //hat clothes count=2
				string id = data.AvaSuitItem[i].ToString();
				AvatarItem itemData = AvatarItemManager.instance.GetAvatarItem(id);
				if(itemData.AvaPart == 1){
					SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, itemData.AvaID, SAVESLOT_AVATAR_HAT_SELECTID);
				}else if(itemData.AvaPart == 2){
					SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, itemData.AvaID, SAVESLOT_AVATAR_CLOTHES_SELECTID);
				}
			}
		}
		
		// The old hat is rewritten to 0 and the current hat to 1, and the same is done for
		// clothes. If the hat did not change, its 0 is overwritten by 1, so the order of these
		// writes matters.
		SaveSlot.instance.SaveData(SaveSlot.savetype.AVATAR_ITEM, 0, prevHatID);
		prevHatID = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_HAT_SELECTID, 0).ToString();
		SaveSlot.instance.SaveData(SaveSlot.savetype.AVATAR_ITEM, 1, prevHatID);
		SaveSlot.instance.SaveData(SaveSlot.savetype.AVATAR_ITEM, 0, prevClothesID);
		prevClothesID = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_CLOTHES_SELECTID, 0).ToString();
		SaveSlot.instance.SaveData(SaveSlot.savetype.AVATAR_ITEM, 1, prevClothesID);
		
		
		ShowSelectButton(EVENT_SHOW_BUTTON_SELECTED);
		UpdateAvatar();
		UpdateAllAvatarIcon();
		PlayAnimation(AnimationIndex.Custume);
	}
	
	void PlayAnimation(AnimationIndex animIndex = AnimationIndex.Rand){
		// Returns without playing when the model has no MotionPlayer. The Animation handler is
		// looked up lazily the first time.
		MotionPlayer player = characterObj.GetComponent<MotionPlayer>();
		if(player == null){
			return;
		}
		if(player.m_animHandler == null){
			player.m_animHandler = player.GetComponentInChildren<Animation>();
		}
		
		if(animIndex == AnimationIndex.Rand){
			// Range with int bounds excludes 4, giving an index from 0 to 3.
			animIndex = (AnimationIndex)UnityEngine.Random.Range(0, 4);
		}
        
		AnimationClip clip = player.m_animClip.Idle;
		int index = 0;
		switch(animIndex){
			case AnimationIndex.Idle:
				// Half the time idle plays a random IdleAction and sets the restore timer to its
				// length. Otherwise the plain Idle clip plays and the timer is left unchanged.
				if(UnityEngine.Random.Range(0, 2) == 0){
					index = UnityEngine.Random.Range(0, player.m_animClip.IdleAction.Length);                    
					clip = player.m_animClip.IdleAction[index];
					player.m_restoreAnimTimer = player.m_animClip.IdleAction[index].length;
				}
			break;
			case AnimationIndex.Run:
				index = UnityEngine.Random.Range(0, player.m_animClip.Run.Length);
				clip = player.m_animClip.Run[index];
				player.m_restoreAnimTimer = player.m_animClip.Run[index].length;
			break;
			case AnimationIndex.RunEat:
				clip = player.m_animClip.RunEat;
				player.m_restoreAnimTimer = player.m_animClip.RunEat.length;
			break;
			case AnimationIndex.Custume:
				clip = player.m_animClip.Costume;
				player.m_restoreAnimTimer = player.m_animClip.Costume.length;
			break;
		}
		// The chosen clip goes out as the event's object parameter, with the model as the source.
		EventManager.Broadcast("PlayAnimation", characterObj, true, string.Empty, new UnityEngine.Object[]{ clip });
	}
	
	void UpdatePartsScrollView(){
		// Any name other than "Hansel" maps to Gretel's ID.
		DestroyAvatarIcons();
		
		int characterID = (int)CharacterID.Gretel;
		if(characterName == CharacterID.Hansel.ToString()){
			characterID = (int)CharacterID.Hansel;
		}
		
		List<AvatarSuit> suits = null;
		List<AvatarItem> items = null;
		int count = 0;
		if(inSuitPart){
			suits = AvatarSuitManager.instance.GetAvatarSuitList(characterID);
			count = suits.Count;
		}else{
			items = AvatarItemManager.instance.GetAvatarItemList(characterID, avatarParts);
			count = items.Count;
		}
		int centerIndex = -1;
		// centerIndex ends as the last icon whose "Using" marker is on, meaning the item currently
		// worn.
		for(int i = 0; i < count; i ++){
			GameObject avatarIcon = null;
			switch(avatarParts){
				case (int)AvatarParts.Suits:
					if(characterName == CharacterID.Hansel.ToString()){
						avatarIcon = NGUITools.AddChild(scrollView.gameObject, HanselSuit);
					}else{
						avatarIcon = NGUITools.AddChild(scrollView.gameObject, GretelSuit);
					}
				break;
				case (int)AvatarParts.Hat:
					if(characterName == CharacterID.Hansel.ToString()){
						avatarIcon = NGUITools.AddChild(scrollView.gameObject, HanselHat);
					}else{
						avatarIcon = NGUITools.AddChild(scrollView.gameObject, GretelHat);
					}
				break;
				case (int)AvatarParts.Clothes:
					if(characterName == CharacterID.Hansel.ToString()){
						avatarIcon = NGUITools.AddChild(scrollView.gameObject, HanselClothes);
					}else{
						avatarIcon = NGUITools.AddChild(scrollView.gameObject, GretelClothes);
					}
				break;
			}
			AvatarIcons.Add(avatarIcon);
			
			AvatarSuit sdata = suits != null ? suits[i] : null;
			AvatarItem idata = items != null ? items[i] : null;
			if(UpdateAvatarIcon(sdata, idata, avatarIcon)){
				centerIndex = i;
			}
			
			// Icons sit 170 units apart starting at -100: i = 0 gives -100 and i = 2 gives 240.
			// Item icons sit 20 units higher than suit icons.
			float posX = i * 170 - 100;
			if(inSuitPart){
				avatarIcon.transform.localPosition = new Vector3(posX, 0, 0);
			}else{
				avatarIcon.transform.localPosition = new Vector3(posX, 20, 0);
			}
			
			if(inSuitPart){
				avatarIcon.name = sdata.AvaSuitID;
			}else{
				avatarIcon.name = idata.AvaID;
			}
			
			// The icon's ID is written into the first OnAvatarOutfitClick event found, so a click
			// sends the ID to EventChangeOutfit as paramString.
			NGUIToEvent[] nguiToEvents = avatarIcon.GetComponentsInChildren<NGUIToEvent>();
			foreach(NGUIToEvent e in nguiToEvents){
				bool isFound = false;
				EventArray eventArray = e.eventOnNGUI;
				foreach(EventElement ee in eventArray.eventArray){
					if(ee.eventID == "OnAvatarOutfitClick"){
						ee.paramString = avatarIcon.name;
						isFound = true;
						break;
					}
				}
				if(isFound){
					break;
				}
			}
			
		}
		
		// In the tutorial, dragging is off and nothing is centered. Otherwise the worn icon, or
		// else the first, is centered, so the list needs at least one entry.
		if(inTutorial){
			DisableScrollViewDrag();
		} else {
			UICenterOnChild center = scrollView.GetComponent<UICenterOnChild>();
			if( centerIndex > -1 ){
				center.CenterOn(AvatarIcons[centerIndex].transform);
			} else {
				center.CenterOn(AvatarIcons[0].transform);
			}
		}
		
		
		if(AutoUnloadUnusedAssets){
			Resources.UnloadUnusedAssets();
		}
		
		
	}
	void UpdateCharacter(){
		// MotionPlayer.instance is cleared before the old model is destroyed. Gretel stands at z
		// -2 with scale 1.1, and the other character at z -1.5; both are turned 180 degrees. With
		// no matching entry, the old model stays.
		foreach(CharacterData data in m_characterData){
			if(data.characterName == characterName){
				if(characterObj != null){
					MotionPlayer.instance = null;
					Destroy(characterObj);
				}
				Vector3 position = new Vector3(20, 0, -1.5f);
				if(characterName == "Gretel"){
					position = new Vector3(20, 0, -2f);
				}
				characterObj = (GameObject)Instantiate(
					data.prefabObj,
					position,
					data.prefabObj.transform.rotation
				);
				if(characterObj != null){
					characterObj.transform.Rotate(new Vector3(0, 180));
					if(characterName == "Gretel"){
						characterObj.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
					}
				}
				break;
			}
		}
		
		EventManager.Broadcast("SetCharacterName", gameObject, true, ConversationTextManager.GetText(characterName, true));
	}
	void UpdateAvatar(){
		// Applies the saved outfit to characterObj. A suit-flag value of "0" means nothing is
		// saved, and the model keeps its prefab look.
		CostumeExchange cx = characterObj.GetComponent<CostumeExchange>();
		
		AvatarSuit suits = null;
		AvatarItem items = null;
		
		string suitData = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_SELECT_SUIT, 0).ToString();
		if(suitData == "0")
			return;
		if(isWearingSuit){
			string suitID = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_SUIT_SELECTID, 0).ToString();
			if(suitID == "0")
				return;
			suits = AvatarSuitManager.instance.GetAvatarSuit(suitID);
			int itemCount = suits.AvaSuitItem.Count;
			for(int i = 0; i < itemCount; i ++){
				string id = suits.AvaSuitItem[i].ToString();
				items = AvatarItemManager.instance.GetAvatarItem(id);
				
				cx.ChangeCostume(items.AvaPart, items.AvaSuit.Substring(1));
			}
			
			EventManager.Broadcast("SetPartsName", gameObject, true, ConversationTextManager.GetText(suits.AvaSuitName, true));
		}else{
			// Hat and clothes are applied independently, and either one is skipped when its key is
			// still "0".
			string hatData = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_HAT_SELECTID, 0).ToString();
			
			if(hatData != "0"){
				items = AvatarItemManager.instance.GetAvatarItem(hatData);
				cx.ChangeCostume(items.AvaPart, items.AvaSuit.Substring(1));
			}
			
			string clothesData = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_CLOTHES_SELECTID, 0).ToString();
			
			if(clothesData != "0"){
				items = AvatarItemManager.instance.GetAvatarItem(clothesData);
				cx.ChangeCostume(items.AvaPart, items.AvaSuit.Substring(1));
			}
			
		}
	}
	void HideSelectButton(){
		EventManager.Broadcast("HideAvatarSelectButton", gameObject);
	}
	void ShowSelectButton(string eventID = ""){
		// For example, ShowSelectButton(EVENT_SHOW_BUTTON_BUY) sends the other three events with
		// false and then the buy event. The default "" hides all four and then broadcasts an empty
		// ID.
		if(eventID != EVENT_SHOW_BUTTON_SELECT){
			EventManager.Broadcast(EVENT_SHOW_BUTTON_SELECT, gameObject, false);
		}
		if(eventID != EVENT_SHOW_BUTTON_SELECTED){
			EventManager.Broadcast(EVENT_SHOW_BUTTON_SELECTED, gameObject, false);
		}
		if(eventID != EVENT_SHOW_BUTTON_NEED_UNLOCK){
			EventManager.Broadcast(EVENT_SHOW_BUTTON_NEED_UNLOCK, gameObject, false);
		}
		if(eventID != EVENT_SHOW_BUTTON_BUY){
			EventManager.Broadcast(EVENT_SHOW_BUTTON_BUY, gameObject, false);
		}
		EventManager.Broadcast(eventID, gameObject);
		
	}
	void UpdateSelectButtonContent(string buttonState){
		switch(buttonState){
			// A suit's coin price drops to the total of its unowned items once any item is owned.
			// List price 250 with items of 100 and 200 and the 100 item owned shows 200. A price
			// of 0, or a "0" price type, buys at once through AutoBuy.
			case EVENT_SHOW_BUTTON_BUY:
				if(selectData.selectSuit){
					AvatarSuit suitData = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
					ArrayList types = suitData.BuyType;
					for(int i = 0; i < types.Count; i ++){
						ArrayList items = suitData.AvaSuitItem;
						
						
						if(types[i].ToString() == "C"){
							int cost = 0;
							int purchased = 0;
							for(int j = 0; j < items.Count; j ++){
								AvatarItem itemData = AvatarItemManager.instance.GetAvatarItem(items[j].ToString());
								ArrayList itype = itemData.BuyType;
								
								if(SaveSlot.instance.GetData(SaveSlot.savetype.AVATAR_ITEM, items[j].ToString(), -1).ToString() != "-1"){
									for(int k = 0; k < itype.Count; k ++){
										if(itype[k].ToString() == "C"){
											purchased += int.Parse(itemData.BuyPrice[k].ToString());
										}
									}
								}else{
									for(int k = 0; k < itype.Count; k ++){
										if(itype[k].ToString() == "C"){
											cost += int.Parse(itemData.BuyPrice[k].ToString());
										}
									}
								}
							}
							int buyPrice = int.Parse(suitData.BuyPrice[i].ToString());
							if(purchased > 0){
								buyPrice = cost;
							}
							if(buyPrice != 0){
								EventManager.Broadcast("SetAvatarCoinCost", gameObject, true, buyPrice.ToString());
								EventManager.Broadcast("SetAvatarCoinEnable", gameObject);
							}else{
								AutoBuy();
							}
						}else if(types[i].ToString() == "0"){
							AutoBuy();
						}
					}
					
				}else{
					AvatarItem itemData = AvatarItemManager.instance.GetAvatarItem(selectData.selectID);
					ArrayList types = itemData.BuyType;
					
					for(int i = 0; i < types.Count; i ++){
						if(types[i].ToString() == "C"){
							if((int)itemData.BuyPrice[i] != 0){
								EventManager.Broadcast("SetAvatarCoinCost", gameObject, true, itemData.BuyPrice[i].ToString());
								EventManager.Broadcast("SetAvatarCoinEnable", gameObject);
							}else{
								AutoBuy();
							}
						}else if(types[i].ToString() == "0"){
							AutoBuy();
						}
					}
				}
				// The check's result sets the enable state, "1" when affordable. For free entries
				// the check itself also broadcasts a purchase.
				if(CheckCanBuyAvatar()){
					EventManager.Broadcast("SetBuyAvatarButtonDisable", gameObject, true, "1");
				}else{
					EventManager.Broadcast("SetBuyAvatarButtonDisable", gameObject, false, "0");
				}
			break;
			case EVENT_SHOW_BUTTON_NEED_UNLOCK:
				// Star gates show "have/need", for example "12/30". For stage gates, a Facebook
				// code shows the login text; other codes reaching the Substring(0, 5) test must be
				// at least five characters long.
				if(selectData.selectSuit){
					AvatarSuit suitData = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
					if(suitData.UnlockStarNum > 0){
						EventManager.Broadcast("SetNeedStarToUnlock", gameObject);
						EventManager.Broadcast("SetAvatarUnlockMsg", gameObject, true, string.Empty);
						if(LevelInfoManager.instance != null){
							EventManager.Broadcast("SetAvatarUnlockStarNum", gameObject, true, playerTotalStar.ToString()+"/"+suitData.UnlockStarNum.ToString());
						}
					}else if(suitData.UnlockStage != "0"){
						string chapterName = string.Empty;
						if(LevelInfoManager.instance != null){
							LevelInfo levelInfo = LevelInfoManager.instance.GetLevelInfo(suitData.UnlockStage);
							if(levelInfo != null){
								chapterName = levelInfo.Chapter;
							}
						}
						if(suitData.UnlockStage.IndexOf("Facebook") != -1){
							EventManager.Broadcast("SetAvatarUnlockMsg", gameObject, true, ConversationTextManager.GetText("FacebookLoginDesc", true));
						}else if(suitData.UnlockStage.Substring(0, 5) != "Extra"){
							ConversationTextManager.SetOverrideText("UnlockStage", ConversationTextManager.GetText(chapterName, true));
							EventManager.Broadcast("SetAvatarUnlockMsg", gameObject, true, ConversationTextManager.GetText("QualificationStageText", true));
						}else{
							ConversationTextManager.SetOverrideText("UnlockStage", suitData.UnlockStage.Substring(0, suitData.UnlockStage.IndexOf("-")));
							EventManager.Broadcast("SetAvatarUnlockMsg", gameObject, true, ConversationTextManager.GetText("QualificationStageAllStarText", true));
						}
						EventManager.Broadcast("SetNeedStarToUnlock", gameObject, false);
						EventManager.Broadcast("SetAvatarUnlockStarNum", gameObject, true, string.Empty);
					}
				}else{
					AvatarItem itemData = AvatarItemManager.instance.GetAvatarItem(selectData.selectID);
					if(itemData.UnlockStarNum > 0){
						EventManager.Broadcast("SetNeedStarToUnlock", gameObject);
						EventManager.Broadcast("SetAvatarUnlockMsg", gameObject, true, string.Empty);
						if(LevelInfoManager.instance != null){
							EventManager.Broadcast("SetAvatarUnlockStarNum", gameObject, true, playerTotalStar.ToString()+"/"+itemData.UnlockStarNum.ToString());
						}
					}else if(itemData.UnlockStage != "0"){
						string chapterName = string.Empty;
						if(LevelInfoManager.instance != null){
							LevelInfo levelInfo = LevelInfoManager.instance.GetLevelInfo(itemData.UnlockStage);
							if(levelInfo != null){
								chapterName = levelInfo.Chapter;
							}
						}
						if(itemData.UnlockStage.IndexOf("Facebook") != -1){
							EventManager.Broadcast("SetAvatarUnlockMsg", gameObject, true, ConversationTextManager.GetText("FacebookLoginDesc", true));
						}else if(itemData.UnlockStage.Substring(0, 5) != "Extra"){
							ConversationTextManager.SetOverrideText("UnlockStage", ConversationTextManager.GetText(chapterName, true));
							EventManager.Broadcast("SetAvatarUnlockMsg", gameObject, true, ConversationTextManager.GetText("QualificationStageText", true));
						}else{
							ConversationTextManager.SetOverrideText("UnlockStage", itemData.UnlockStage.Substring(0, itemData.UnlockStage.IndexOf("-")));
							EventManager.Broadcast("SetAvatarUnlockMsg", gameObject, true, ConversationTextManager.GetText("QualificationStageAllStarText", true));
						}
						EventManager.Broadcast("SetNeedStarToUnlock", gameObject, false);
						EventManager.Broadcast("SetAvatarUnlockStarNum", gameObject, true, string.Empty);
					}
				}
				// If the requirement is already met, the item unlocks right away and the buttons
				// are refreshed again.
				if(CheckCanUnlockAvatar()){
					AutoUnlock();
				}
			break;
		}
		
		
	}
	void UpdateSelectButton(){
		if(selectData == null){
			return;
		}
		// This reads the saved ID for the open tab. On the suit tab, a matching suit ID counts as
		// selected only while the suit flag is true, because its pieces may have been replaced one
		// at a time.
		string currentItem = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_SELECTID, 0).ToString();
		if(selectData.selectID == currentItem){
			if(inSuitPart && isWearingSuit){
				ShowSelectButton(EVENT_SHOW_BUTTON_SELECTED);
			}else if(inSuitPart && !isWearingSuit){
				string state = CheckButtonState();
				ShowSelectButton(state);
				UpdateSelectButtonContent(state);
				
			}else if(!inSuitPart){
				ShowSelectButton(EVENT_SHOW_BUTTON_SELECTED);
			}
			
		}else{
			string state = CheckButtonState();
			ShowSelectButton(state);
			UpdateSelectButtonContent(state);
		}
	}
	string CheckButtonState(){
		// For a suit: if every item is owned or the suit is NoLock, it returns select; a stored 1
		// returns buy; anything else needs unlock. A two-item suit with one item owned and state 1
		// gives buy. Single items work the same, with 2 or 3 meaning buy.
		UnlockState ulState = CheckUnlockState();
		
		if(selectData.selectSuit){
			AvatarSuit suitData = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
			ArrayList items = suitData.AvaSuitItem;
			int itemCount = items.Count;
			int purchasedCount = 0;
			for(int i = 0; i < itemCount; i ++){
				if(SaveSlot.instance.GetData(SaveSlot.savetype.AVATAR_ITEM, items[i].ToString(), -1).ToString() != "-1"){
					purchasedCount ++;
				}
			}
			if(purchasedCount == itemCount || ulState == UnlockState.NoLock){
				return EVENT_SHOW_BUTTON_SELECT;
			}else if(ulState == UnlockState.SuitUnlock){
				return EVENT_SHOW_BUTTON_BUY;
			}else{
				return EVENT_SHOW_BUTTON_NEED_UNLOCK;
			}
		}else{
			if(SaveSlot.instance.GetData(SaveSlot.savetype.AVATAR_ITEM, selectData.selectID, -1).ToString() != "-1"
				 || ulState == UnlockState.NoLock){
				return EVENT_SHOW_BUTTON_SELECT;
			}else if(ulState == UnlockState.HatUnlock || ulState == UnlockState.ClothesUnlock){
				return EVENT_SHOW_BUTTON_BUY;
			}else{
				return EVENT_SHOW_BUTTON_NEED_UNLOCK;
			}
		}
	}
	/// <summary>
	/// Refreshes sprites and "Using" markers without recreating icons. It relies on AvatarIcons
	/// matching this list's order and length for the same tab and character.
	/// </summary>
	void UpdateAllAvatarIcon(){
		int characterID = (int)CharacterID.Gretel;
		if(characterName == CharacterID.Hansel.ToString()){
			characterID = (int)CharacterID.Hansel;
		}
		
		List<AvatarSuit> suits = null;
		List<AvatarItem> items = null;
		int count = 0;
		if(inSuitPart){
			suits = AvatarSuitManager.instance.GetAvatarSuitList(characterID);
			count = suits.Count;
		}else{
			items = AvatarItemManager.instance.GetAvatarItemList(characterID, avatarParts);
			count = items.Count;
		}
		for(int i = 0; i < count; i ++){
			AvatarSuit sdata = suits != null ? suits[i] : null;
			AvatarItem idata = items != null ? items[i] : null;
			UpdateAvatarIcon(sdata, idata, AvatarIcons[i]);
		}
	}
	bool UpdateAvatarIcon(AvatarSuit suit, AvatarItem item, GameObject avatarIcon){
		// Sprites named "head" and "body" take the suit's icons, "Using" is the worn marker, and
		// any other name takes item.IconID. A suit prefab therefore needs only suit-named sprites,
		// and an item prefab only the other names. The method returns whether the marker ended up
		// on.
		UISprite[] sprites = avatarIcon.GetComponentsInChildren<UISprite>();
		bool isCentered = false;
		foreach(UISprite sprite in sprites){
			switch(sprite.name){
				case "head":
					sprite.atlas = Resources.Load(AVATAR_ATLAS_PATH, typeof(UIAtlas)) as UIAtlas;
					sprite.spriteName = suit.IconIDHead;
					sprite.enabled = true;
				break;
				case "body":
					sprite.atlas = Resources.Load(AVATAR_ATLAS_PATH, typeof(UIAtlas)) as UIAtlas;
					sprite.spriteName = suit.IconIDBody;
					sprite.enabled = true;
				break;
				case "Using":
					string currentHat = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_HAT_SELECTID, 0).ToString();
					string currentClothes = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_CLOTHES_SELECTID, 0).ToString();
					
					if(inSuitPart && isWearingSuit){
						string currentSuit = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_SUIT_SELECTID, 0).ToString();
						if(suit.AvaSuitID == currentSuit){
							sprite.enabled = true;
						}else{
							sprite.enabled = false;
						}
					} else if(inSuitPart && !isWearingSuit){
						// With no suit worn, the marker is on when every item of the suit matches
						// the current hat or clothes: two of two matching gives on. An item list
						// with no entries stays off.
						List<AvatarItem> items2 = AvatarItemManager.instance.GetAvatarItemBySuitID(suit.AvaSuitID);
						int count = 0;
						for(int j = 0; j < items2.Count; j ++){
							if(items2[j].AvaID == currentHat || items2[j].AvaID == currentClothes){
								count++;
							}
						}
						if(count != 0 && count == items2.Count){
							sprite.enabled = true;
						}else{
							sprite.enabled = false;
						}
					}else if(!inSuitPart){
						if(item.AvaPart == (int)AvatarParts.Hat && item.AvaID == currentHat){
							sprite.enabled = true;
						}else if(item.AvaPart == (int)AvatarParts.Clothes && item.AvaID == currentClothes){
							sprite.enabled = true;
						}else{
							sprite.enabled = false;
						}
					}
					isCentered = sprite.enabled;
				break;
				default:
					sprite.atlas = Resources.Load(AVATAR_ATLAS_PATH, typeof(UIAtlas)) as UIAtlas;
					sprite.spriteName = item.IconID;
					sprite.enabled = true;
				break;
			}
		}
		return isCentered;
	}
	bool CheckCanBuyAvatar(){
		// Price entries are checked in order. A "C" entry returns true when the parsed balance
		// covers it, using the same reduced suit price as the button display; a shortfall moves on
		// to the next entry. A "0" entry starts the purchase at once.
		if(selectData.selectSuit){
			AvatarSuit suitData = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
			ArrayList types = suitData.BuyType;
			for(int i = 0; i < types.Count; i ++){
			if(types[i].ToString() == "C"){ //our money
					int cost = 0;
					int purchased = 0;
					ArrayList items = suitData.AvaSuitItem;
					for(int j = 0; j < items.Count; j ++){
						AvatarItem itemData = AvatarItemManager.instance.GetAvatarItem(items[j].ToString());
						ArrayList itype = itemData.BuyType;
						
						if(SaveSlot.instance.GetData(SaveSlot.savetype.AVATAR_ITEM, items[j].ToString(), -1).ToString() != "-1"){
							//Check if owned
							for(int k = 0; k < itype.Count; k ++){
								if(itype[k].ToString() == "C"){
									purchased += int.Parse(itemData.BuyPrice[k].ToString());
								}
							}
						}else{
							for(int k = 0; k < itype.Count; k ++){
								if(itype[k].ToString() == "C"){
									cost += int.Parse(itemData.BuyPrice[k].ToString());
								}
							}
						}
					}
					int buyPrice = int.Parse(suitData.BuyPrice[i].ToString());
					if(purchased > 0){
						buyPrice = cost;
					}
					
					int has = int.Parse(MoneyMgr.Get());
					if(has >= buyPrice){
						return true;
					}
				}else if(types[i].ToString() == "0"){ //coin price is 0
					ShowSelectButton(EVENT_SHOW_BUTTON_SELECT);
					EventManager.Broadcast("PurchaseAvatarItem", gameObject);
					return true;
				}
			}
		}else{
			AvatarItem itemData = AvatarItemManager.instance.GetAvatarItem(selectData.selectID);
			for(int i = 0; i < itemData.BuyType.Count; i ++){
				if(itemData.BuyType[i].ToString() == "C"){ //our money
					int has = int.Parse(MoneyMgr.Get());
					if(has >= int.Parse(itemData.BuyPrice[i].ToString())){
						return true;
					}
				}else if(itemData.BuyType[i].ToString() == "0"){ //coin price is 0
					ShowSelectButton(EVENT_SHOW_BUTTON_SELECT);
					EventManager.Broadcast("PurchaseAvatarItem", gameObject);
					return true;
				}
			}
		}
		return false;
	}
	bool CheckCanUnlockAvatar(){
		// Without LevelInfoManager nothing unlocks. A star requirement and a stage requirement
		// must both pass; "0" or an empty stage means no stage requirement.
		if(LevelInfoManager.instance == null){
			return false;
		}
		
		string check = string.Empty;
		int star = 0;
		if(selectData.selectSuit){
			AvatarSuit suitData = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
			check = suitData.UnlockStage;
			star = suitData.UnlockStarNum;
		}else{
			AvatarItem itemData = AvatarItemManager.instance.GetAvatarItem(selectData.selectID);
			check = itemData.UnlockStage;
			star = itemData.UnlockStarNum;
		}
		
		if(star > 0 && star > playerTotalStar){
			return false;
		}
		if(check != "0" && check != string.Empty){
			// The chapter prefix selects the saved list of Extra stages, and each stage's stars
			// are capped at 3. It passes only with full marks: four stages at 3, 3, 3, 2 give 11
			// against 12 and fail, while an empty list gives 0 == 0 and passes.
			if(check.Substring(0,5) == "Extra"){
				string chapterName = check.Substring(0, check.IndexOf("-"));
				ArrayList extraStages = SaveSlot.instance.GetData(SaveSlot.savetype.EXTRA_STAGES_IN_CHAPTER_LIST, chapterName, 0) as ArrayList;
				
				if(extraStages == null){
					return false;
				}
				
				int count = 0;
				int totalStar = 0;
				foreach(Dictionary<string, object> stage in extraStages){
					string stageName = Convert.ToString(stage["stage_name"]);
					count = count + 1;
					int star2 = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, stageName, 0));
					if(star2 > 3){
						star2 = 3;
					}
					totalStar = totalStar + star2;
				}
				
				if(totalStar == (count * 3)){
					return true;
				}
				
				return false;
				
			}else if(check.IndexOf("Facebook") != -1){
				if(ServerSessionMgr.CheckNetWork(1 , false) && FBMgr.instance.CheckLogin()){
					return true;
				}
				return false;
			}else{
				// Other stage codes unlock once the chapter following the stage's chapter is open.
				LevelInfo levelInfo = LevelInfoManager.instance.GetLevelInfo(check);
				if(levelInfo != null){
					if(CheckUnlock.instance.Chapter(levelInfo.NextChapter) >= 1){ //unlock
						return true;
					}else{
						return false;
					}
				}else{
					return false;
				}
			}
		}else{
			return true;
		}
	}
	UnlockState CheckUnlockState(){
		if(selectData.selectSuit){
			AvatarSuit suitData = AvatarSuitManager.instance.GetAvatarSuit(selectData.selectID);
			
			// An item with no stars, no stage and a first price type of "0" is NoLock; BuyType
			// must not be empty. Otherwise the stored number is cast, and an unsaved 0 becomes
			// None.
			if(suitData.UnlockStarNum == 0 && suitData.UnlockStage == "0" && suitData.BuyType[0].ToString() == "0"){
				return UnlockState.NoLock;
			}
		}else{
			AvatarItem itemData = AvatarItemManager.instance.GetAvatarItem(selectData.selectID);
			if(itemData.UnlockStarNum == 0 && itemData.UnlockStage == "0" && itemData.BuyType[0].ToString() == "0"){
				return UnlockState.NoLock;
			}
		}
		
		string unlockState = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, SAVESLOT_AVATAR_UNLOCKED, 0).ToString();
		return (UnlockState)(int.Parse(unlockState));
	}
	void DestroyAvatarIcons(){
		// Clears the list as well as the objects, so UpdateAllAvatarIcon cannot index destroyed
		// icons.
		foreach(GameObject a in AvatarIcons){
			Destroy(a);
		}
		AvatarIcons.Clear();
	}
	void GenerateDefaultData(CharacterID id){
		// Builds the same key patterns as the SAVESLOT properties from the given character instead
		// of characterName. The first suit in the list becomes the default, and it must include a
		// hat item and a clothes item because both IDs are read; if an AvaPart repeats, the last
		// item wins.
		string character = id.ToString();
		if(SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, character+"_SelectSuit", 0).ToString() != "0"){
			return;
		}
		
		AvatarSuit suits = AvatarSuitManager.instance.GetAvatarSuitList((int)id)[0];
		
		AvatarItem hat = null;
		AvatarItem clothes = null;
		List<AvatarItem> items = AvatarItemManager.instance.GetAvatarItemBySuitID(suits.AvaSuitID);
		foreach(AvatarItem item in items){
			if(item.AvaPart == (int)AvatarParts.Hat){
				hat = item;
			}else if(item.AvaPart == (int)AvatarParts.Clothes){
				clothes = item;
			}
		}
		SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, true, character+"_SelectSuit");
		SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, suits.AvaSuitID, character+AvatarParts.Suits.ToString()+"_SelectID");
		SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, hat.AvaID, character+AvatarParts.Hat.ToString()+"_SelectID");
		SaveSlot.instance.SaveData(SaveSlot.savetype.CHARACTER_COSTUME, clothes.AvaID, character+AvatarParts.Clothes.ToString()+"_SelectID");
	}
	void DisableScrollViewDrag(bool disable = true){
		// Disabling turns off the UIScrollView and removes UICenterOnClick from every icon;
		// passing false turns them back on.
		scrollView.enabled = !disable;
		
		foreach(GameObject icon in AvatarIcons){
			if(disable){
				UICenterOnClick uic = icon.GetComponent<UICenterOnClick>();
				Destroy(uic);
			}else{
				icon.AddComponent<UICenterOnClick>();
			}
		}
	}
	void StartTutorial(){
		// inTutorial is set before anything else, so the UpdatePartsScrollView call that follows
		// in AvatarPanelReady skips centering. The two listeners added here are removed in
		// FinishTutorial.
		inTutorial = true;
		EventManager.AddEventListener(gameObject, "NeedCoinToPurchaseHatTutorial", EventNeedCoinToPurchaseHatTutorial);
		EventManager.AddEventListener(gameObject, "FinishAvatarTutorial", EventFinishAvatarTutorial);
		tutorialManager = (GameObject)Instantiate(AvatarTutorial);
		EventManager.Broadcast("AvatarStoreSystemLocker", gameObject);
		EventManager.Broadcast("StartAvatarTutorial1", gameObject);
	}
	void FinishTutorial(){
		inTutorial = false;
		EventManager.RemoveEventListener(gameObject, "NeedCoinToPurchaseHatTutorial", EventNeedCoinToPurchaseHatTutorial);
		EventManager.RemoveEventListener(gameObject, "FinishAvatarTutorial", EventFinishAvatarTutorial);
		if(tutorialManager != null){
			Destroy(tutorialManager);
		}
		EventManager.Broadcast("AvatarStoreSystemLocker", gameObject, false);
		DisableScrollViewDrag(false);
		
		// A tutorial purchase already sets the flag to 1 and logs completion, so this logs only if
		// that did not happen.
		if(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "AvatarStoreSystemTutorial", 0).ToString() == "0"){
			APAnalytics.LogAvatarTutorialComplete();
		}
		SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "AvatarStoreSystemTutorial");
	}
	
	/*****************************************************************************************************/
	public static void CostumeExchange(GameObject playerObj){
		// Dresses any player object from the save, using MotionPlayer.m_myCharacterName as the
		// character. The literal "Suits", "Hat" and "Clothes" keys must stay in step with the
		// AvatarParts names; otherwise it follows the same logic as UpdateAvatar.
		CostumeExchange exchange = playerObj.GetComponent<CostumeExchange>();
		MotionPlayer motionPlayer = playerObj.GetComponent<MotionPlayer>();
		
		string characterName = motionPlayer.m_myCharacterName;
		
		AvatarSuit suits = null;
		AvatarItem items = null;
		
		string suitData = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, characterName+"_SelectSuit", 0).ToString();
		if(suitData == "0")
			return;
		if(suitData != "0" && bool.Parse(suitData)){
			string suitID = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, characterName+"Suits_SelectID", 0).ToString();
			if(suitID == "0")
				return;
			suits = AvatarSuitManager.instance.GetAvatarSuit(suitID);
			int itemCount = suits.AvaSuitItem.Count;
			for(int i = 0; i < itemCount; i ++){
				string id = suits.AvaSuitItem[i].ToString();
				items = AvatarItemManager.instance.GetAvatarItem(id);
				
				exchange.ChangeCostume(items.AvaPart, items.AvaSuit.Substring(1));
			}
		}else{
			string hatData = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, characterName+"Hat_SelectID", 0).ToString();
			
			if(hatData != "0"){
				
				items = AvatarItemManager.instance.GetAvatarItem(hatData);
				exchange.ChangeCostume(items.AvaPart, items.AvaSuit.Substring(1));
			}
			
			string clothesData = SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, characterName+"Clothes_SelectID", 0).ToString();
			
			if(clothesData != "0"){
				items = AvatarItemManager.instance.GetAvatarItem(clothesData);
				exchange.ChangeCostume(items.AvaPart, items.AvaSuit.Substring(1));
			}
		}
	}
	/*****************************************************************************************************/
	
	void CharacterRotate(Vector2 delta){
		// Only horizontal motion turns the model, by -0.5 × delta.x × ScrollSpeed degrees of yaw
		// applied before the current rotation: delta.x 20 at speed 1 gives -10 degrees.
		if(characterObj != null){
			characterObj.transform.localRotation = Quaternion.Euler(0, -0.5f * delta.x * ScrollSpeed, 0) * characterObj.transform.localRotation;
		}
	}
	void OnDrag(Vector2 delta){
		// Clearing the click notification keeps a drag on this object from also being handled as a
		// click.
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
		CharacterRotate(delta);
	}
}
