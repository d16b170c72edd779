/*
 * Holds numeric message identifiers for client–server traffic and a reply type that reads a system
 * message's fields. DSystem passes 920101, the same value as MessageMode.DSYSTEM, to its base and
 * exposes each payload field as a property that re-reads the stored data on every access.
 * MessageMode pairs each U code with a D code exactly 10000 higher, grouped by their middle
 * digits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reply object for code 920101; no property caches its value, so reading several fields repeats
/// the GetDictionary lookup and the parsing each time.
/// </summary>
public class DSystem : DMessageBase
{
	/// <summary>
	/// Public result codes; nothing in DSystem compares m_iResult against them.
	/// </summary>
	public const int RETURN_VERSION_ERR = 603;						// 版本错误
	public const int RETURN_CONNECT_VERSION_ERR = 604;				// 连线时版本错误
	public const int RETURN_EXTRA_CHAPTER_UPDATE = 1011;			// 檢查AWARD額外關卡是否更新
	//需要解析的内容
	public DSystem () : base (920101) { }
	/// <summary>
	/// Reads slot 0 of data through the base GetInt; slot 1 holds the dictionary that every named
	/// field below reads from.
	/// </summary>
	public int m_iResult { get { return GetInt (0, data); } }
	public IDictionary m_Data { get { return GetDictionary (1, data); } }
	/// <summary>
	/// Parses the entry's text, so an entry "3" gives 3, while non-numeric text throws
	/// FormatException and a null entry throws NullReferenceException from ToString.
	/// </summary>
	public int m_iIndex { get { return int.Parse (m_Data ["index"].ToString ()); } }
	/// <summary>
	/// String getters return the entry's ToString, so a numeric entry such as 5 comes back as "5",
	/// and a null entry throws NullReferenceException.
	/// </summary>
	public string m_sImageID { get { return m_Data ["ImageID"].ToString (); } }
	public string m_sTitleTextID { get { return m_Data ["TitleTextID"].ToString (); } }
	public string m_sTextID { get { return m_Data ["TextID"].ToString (); } }
	public string m_sTextOverwrite { get { return m_Data ["TextOverwrite"].ToString (); } }
	public string m_sButtonID { get { return m_Data ["ButtonID"].ToString (); } }
	/// <summary>
	/// Direct cast, which throws InvalidCastException unless the stored entry is an ArrayList; a
	/// null entry comes back as null.
	/// </summary>
	public ArrayList GetExtraEvent { get { return (ArrayList)m_Data ["ExtraEvent"]; } }
	public string m_sDialog { get { return m_Data ["Dialog"].ToString (); } }
	public string m_sCommand { get { return m_Data ["Command"].ToString (); } }
	/// <summary>
	/// These counts parse the same way as m_iIndex and fail the same way on bad or missing input.
	/// </summary>
	public int m_iNumHints { get { return int.Parse (m_Data ["NumHints"].ToString ()); } }
	public int m_iNumArrows { get { return int.Parse (m_Data ["NumArrows"].ToString ()); } }
	public int m_iNumChapterUnlock { get { return int.Parse (m_Data ["NumChapterUnlock"].ToString ()); } }
	public int m_iNumCoins { get { return int.Parse (m_Data ["NumCoins"].ToString ()); } }
	public string m_sNextCheck { get { return m_Data ["NextCheck"].ToString (); } }
}

/// <summary>
/// Codes take the form 9XGGNN, where X is 1 for U codes and 2 for their D counterparts, GG is the
/// section under each banner and NN numbers the message inside it; ULOGIN 910201 therefore pairs
/// with DLOGIN 920201.
/// </summary>
public class MessageMode
{
	// =================================================
	// 系統
	// =================================================
	public const int USYSTEM					= 910101;	//偵錯訊息
	/// <summary>
	/// Same value that the DSystem constructor passes to its base.
	/// </summary>
	public const int DSYSTEM					= 920101;	//偵錯訊息
	public const int UGIFTSYSTEM				= 910102;	//禮物相關
	public const int DGIFTSYSTEM				= 920102;	//禮物相關
	public const int UANNOUNCEMENT				= 910103;	//首屏公告
	public const int DANNOUNCEMENT				= 920103;	//首屏公告
	public const int UGLOBAL_VARIABLE			= 910104;	//全域系統变量
	public const int DGLOBAL_VARIABLE			= 920104;	//全域系統变量
	// =================================================
	// 玩家
	// =================================================
	public const int ULOGIN						= 910201;	//登入
	public const int DLOGIN						= 920201;	//登入
	public const int UPLAYER_INFO				= 910202;	//玩家資料
	public const int DPLAYER_INFO				= 920202;	//玩家資料
	public const int UAVATAR					= 910203;	//玩家頭像
	public const int DAVATAR					= 920203;	//玩家頭像
	// =================================================
	// 關卡
	// =================================================
	public const int ULEVEL_UPDATE				= 910301;	//關卡更新
	public const int DLEVEL_UPDATE				= 920301;	//關卡更新
	public const int UALLFRIEND_LEVEL			= 910302;	//更新朋友關卡進度
	public const int DALLFRIEND_LEVEL			= 920302;	//更新朋友關卡進度
	public const int ULEVEL_RANK				= 910303;	//取得朋友關卡排名
	public const int DLEVEL_RANK				= 920303;	//取得朋友關卡排名
	public const int UALL_LEVEL					= 910304;	//取得朋友關卡進度
	public const int DALL_LEVEL					= 920304;	//取得朋友關卡進度
	public const int UGET_LEVEL_LIKERANK		= 910305;	//取得讚名次
	public const int DGET_LEVEL_LIKERANK		= 920305;	//取得讚名次
	public const int UUPDATE_LEVEL_LIKERANK		= 910306;	//讚功能
	public const int DUPDATE_LEVEL_LIKERANK		= 920306;	//讚功能
	public const int UCHAPTER_UNLOCK			= 910307;	//一章过关奖励
	public const int DCHAPTER_UNLOCK			= 920307;	//一章过关奖励
	public const int UCHAPTER_RANK				= 910308;	//取得朋友章排名
	public const int DCHAPTER_RANK				= 920308;	//取得朋友章排名
	public const int UEXTRA_RANK				= 910309;	//取得朋友額外章排名
	public const int DEXTRA_RANK				= 920309;	//取得朋友額外章排名
	// =================================================
	// 商城
	// =================================================
	public const int UCHARGE_APPLE_REQUEST		= 910401;	//苹果付款流程 - 处理中的订单询问
	/// <summary>
	/// The names switch to REQUEST and RESPONSE here, but each pair still differs by exactly 10000,
	/// as 910401 and 920401 do.
	/// </summary>
	public const int DCHARGE_APPLE_RESPONSE		= 920401;	//苹果付款流程 - 处理中的订单询问
	public const int UCHARGE_APPLE_CHECK_TICKET_REQUEST			= 910402;	//苹果付款流程 - 验证码
	public const int DCHARGE_APPLE_CHECK_TICKET_RESPONSE		= 920402;	//苹果付款流程 - 验证码
	public const int UIAP_SYNC				= 910403;						//苹果IAP下的购买纪录同步
	public const int DIAP_SYNC				= 920403;						//苹果IAP下的购买纪录同步
	
	public const int UCHARGE_GOOGLEPLAY_REQUEST		= 910404;	//GooglePlay付款流程
	public const int DCHARGE_GOOGLEPLAY_RESPONSE	= 920404;	//GooglePlay付款流程
	public const int UCHARGE_GOOGLEPLAY_CHECK_TICKET_REQUEST	= 910405;	//GooglePlay付款流程 - 验证码
	public const int DCHARGE_GOOGLEPLAY_CHECK_TICKET_RESPONSE	= 920405;	//GooglePlay付款流程 - 验证码
	
	// =================================================
	// 交流
	// =================================================
	public const int USEND_NOTIFICATIONS		= 910501;	//发送讯息
	public const int DSEND_NOTIFICATIONS		= 920501;	//发送讯息
	// =================================================
	// 作弊
	// =================================================
	public const int UCHEAT						= 910600;	//作弊
	public const int DCHEAT						= 920600;	//作弊
	// =================================================
	// 关卡编辑器
	// =================================================
	public const int URANDOMLEVEL_REQUEST		= 910701;	//随机产生一个关卡
	public const int DRANDOMLEVEL_RESPONSE		= 920701;	//随机产生一个关卡
	public const int ULEVEL_REQUEST				= 910702;	//要求转发一个关卡
	public const int DLEVEL_RESPONSE			= 920702;	//要求转发一个关卡
	public const int ULEVELLIST_REQUEST			= 910703;	//要求转发一群关卡的数据
	public const int DLEVELLIST_RESPONSE		= 920703;	//要求转发一群关卡的数据
	public const int UUPLOADLEVEL_REQUEST		= 910704;	//上传关卡
	public const int DUPLOADLEVEL_RESPONSE		= 920704;	//上传关卡

	/// <summary>
	/// Edit-level codes stay in section 07 but start NN at 11, keeping them apart from 01 to 04
	/// above.
	/// </summary>
	public const int UEDITLEVEL_REQUEST			= 910711;	//要求转发一个关卡
	public const int DEDITLEVEL_RESPONSE		= 920711;	//要求转发一个关卡
	public const int UEDITLEVELLIST_REQUEST		= 910712;	//要求转发一群关卡的数据
	public const int DEDITLEVELLIST_RESPONSE	= 920712;	//要求转发一群关卡的数据
	public const int UUPLOADEDITLEVEL_REQUEST	= 910713;	//上传关卡
	public const int DUPLOADEDITLEVEL_RESPONSE	= 920713;	//上传关卡
	
	// =================================================
	// Cdkey
	// =================================================
	public const int UCDKEY						= 910801;	// Cdkey
	public const int DCDKEY						= 920801;	// Cdkey
	
	
	
	// =================================================
	// 銷售紀錄
	// =================================================
	public const int ULOG_EVENT					= 919901;	// 收集貨幣輸出輸入統計
	public const int DLOG_EVENT					= 929901;	// 收集貨幣輸出輸入統計
	public const int ULOG_SYNC					= 919902;	// 收集貨幣變更記錄
	public const int DLOG_SYNC					= 929902;	// 收集貨幣變更記錄
	public const int ULOG_CLICK					= 919903;	// CLICK數值統計
	public const int DLOG_CLICK					= 929903;	// CLICK數值統計
}
