/// <summary>
/// UI的枚举
/// </summary>
public enum UIType
{
	/// <summary>
	/// Members take implicit values in declaration order from 0, so UI_LOGIN is 0, UI_LOADING 1 and
	/// UI_PREDOWNLOAD 2; adding or moving an entry shifts every value after it, which matters
	/// wherever these numbers are stored or compared.
	/// </summary>
	[StringValue("LoginUI")]
	UI_LOGIN,
	[StringValue("LoadingUI")]
	UI_LOADING,
	[StringValue("PreDownloadUI")]
	UI_PREDOWNLOAD,

	/// <summary>
	/// Blank lines and comments between entries do not affect numbering: UI_MAIN follows
	/// UI_PREDOWNLOAD and so is 3.
	/// </summary>
	[StringValue("MainUI")]
	UI_MAIN,
	[StringValue("StageUI")]
	UI_STAGE,
	[StringValue("MenuUI")]
	UI_MENU,

	/// <summary>
	/// UI_MSGBOX (6) and the later UI_MessageBoxUI carry different strings, MsgBoxUI and
	/// MessageBoxUI, so they are two separate entries.
	/// </summary>
	[StringValue("MsgBoxUI")]
	UI_MSGBOX,

	[StringValue("BattleDeployUI")]
	UI_BATTLE_DEPLOY,
	[StringValue("BattleWaitingUI")]
	UI_BATTLE_WAITING,
	[StringValue("BattlePerformUI")]
	UI_BATTLE_PERFORM,
	[StringValue("BattleResultUI")]
	UI_BATTLE_RESULT,


	[StringValue("FriendlistUI")]
	UI_FRIENDLIST,
	[StringValue("OverviewUI")]
	UI_OVERVIEW,

	[StringValue("DeckUI")]
	UI_DECK,
	[StringValue("EnhanceUI")]
	UI_ENHANCE,
	[StringValue("EnhanceResultUI")]
	UI_ENHANCERESULT,
	[StringValue("CharacterUI")]
	UI_CHARACTER,
	[StringValue("LevelUpUI")]
	UI_LEVELUP,

	[StringValue("TurnUI")]
	UI_TURN,
	[StringValue("MaskUI")]
	UI_MASK,

	[StringValue("MainMenuUI")]
	UI_MainMenu,
	[StringValue("MainMenuTopUI")]
	UI_MainMenuTop,

	[StringValue("CardPanelUI")]
	UI_CardPanelUI,

	[StringValue("LineUpUI")]
	UI_LineUp,

	[StringValue("LineUpRoleUI")]
	UI_LineUpRole,

	[StringValue("LineUpDetailUI")]
	UI_LineUpDetail,

	[StringValue("PlayerInfoUI")]
	UI_PlayerInfo,

	//普通冒险
	[StringValue("PVEUI")]
	UI_PVE,
	[StringValue("PVEInfoUI")]
	UI_PVEINFO,

	[StringValue("EnhanceMainUI")]
	UI_ENHANCEMAINUI,
	[StringValue("EnhanceSubEnhanceUI")]
	UI_ENHANCESUBENHANCEUI,
	[StringValue("EnhanceSubEvoUI")]
	UI_ENHANCESUBEVOUI,
	[StringValue("EnhanceSubSummonMonsterUI")]
	UI_ENHANCESUBSUMMONMONSTERUI,

	[StringValue("ShopUI")]
	UI_ShopUI,
	[StringValue("FriendUI")]
	UI_FriendUI,
	[StringValue("BonusUI")]
	UI_BonusUI,
	[StringValue("FriendAddUI")]
	UI_FriendAddUI,

	[StringValue("PickUpUI")]
	UI_PickUpUI,
	[StringValue("PVPUI")]
	UI_PVP,

	[StringValue("BackpackUI")]
	UI_Backpack,
	[StringValue("MessageBoxUI")]
	UI_MessageBoxUI,
	[StringValue("SystemMessageUI")]
	UI_SystemMessageUI,

	//精英冒险
	[StringValue("PVEKillLionInfoUI")]
	UI_PVEKillLionInfoUI,
	[StringValue("PVEKillLionUI")]
	UI_PVEKillLionUI,
	[StringValue("PVEKillLionRewardUI")]
	UI_PVEKillLionRewardUI,
	//世界BOSSUI
	[StringValue("PVEWorldBossUI")]
	UI_PVEWorldBossUI,

	//爬塔
	[StringValue("TowerUI")]
	UI_Tower,
	[StringValue("Tower_GetCardUI")]
	UI_Tower_GetCard,
	[StringValue("Tower_RankUI")]
	UI_Tower_Rank,

	[StringValue("PVEMenuUI")]
	UI_PVEMENU,

	//高倍
	[StringValue("HighRewardUI")]
	UI_HIGHREWARD,

	/// <summary>
	/// The attached string is not always the member name in UI-suffixed form: UI_COMBOPK carries
	/// ComboPK, UI_ActivityMain carries ActivityMainPanel and UI_Tower_GetCard carries
	/// Tower_GetCardUI, so neither can be rebuilt from the other.
	/// </summary>
	[StringValue("ComboPK")]
	UI_COMBOPK,
	[StringValue("ComboPKRank")]
	UI_COMBOPKRANK,

	[StringValue("GodWeaponUI")]
	UI_GODWEAPON,

	[StringValue("PlayerListUI")]
	UI_PLAYERLIST,

	[StringValue("ListUI")]
	UI_ListUI,

	[StringValue("MailSystemUI")]
	UI_MailSystem,

	[StringValue("PaddingUI")]
	UI_Padding,

	[StringValue("ActivityMainPanel")]
	UI_ActivityMain,

	[StringValue("CreatePlayerUI")]
	UI_CreatePlayer,

	[StringValue("OthersUI")]
	UI_Others,

	[StringValue("SettingUI")]
	UI_SettingUI,

	/// <summary>
	/// These eight Activity...Mid entries are contiguous and hold values 62 through 69.
	/// </summary>
	[StringValue("ActivityWorldBossMidUI")]
	UI_ActivityWorldBossMid,
	[StringValue("ActivityRecruitMidUI")]
	UI_ActivityRecruitMid,
	[StringValue("ActivityPKMidUI")]
	UI_ActivityPKMid,
	[StringValue("ActivityHighMoneyMidUI")]
	UI_ActivityHighMoneyMid,
	[StringValue("ActivityHighExpMidUI")]
	UI_ActivityHighExpMid,
	[StringValue("ActivityHighMaterialMidUI")]
	UI_ActivityHighMaterialMid,
	[StringValue("ActivityDrawCardMidUI")]
	UI_ActivityDrawCardMid,
	[StringValue("ActivityKillLionMidUI")]
	UI_ActivityKillLionMid,

	[StringValue("HelpOutUI")]
	UI_HelpOut,

	[StringValue("CdKeyUI")]
	UI_CdKeyUI,
	[StringValue("EvoNewUI")]
	UI_EvoNew,

	[StringValue("TutorialUI")]
	UI_TutorialUI,

	[StringValue("HolyAuntUI")]
	UI_HolyAuntUI,

	[StringValue("ChickenUI")]
	UI_ChickenUI,


	[StringValue("LoginBonusUI")]
	UI_LoginBonus,
	[StringValue("AnnouncementUI")]
	UI_Announcement,

	[StringValue("MissionUI")]
	UI_Mission,

	/// <summary>
	/// UI_GodWeaponMid is the last entry with a string, at 79; UI_MAX_NUM after it has no
	/// StringValue and equals 80, the number of entries before it, so new entries must go above it
	/// for that count to stay right.
	/// </summary>
	[StringValue("GodWeaponMidUI")]
	UI_GodWeaponMid,

	//最大数量枚枚值
	UI_MAX_NUM,
}
