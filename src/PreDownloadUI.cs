/*
 * Drives the loading screen shown during pre-download. init caches the named UI objects and zeroes
 * the progress slider. The other methods switch between the checking, downloading and initialising
 * indicators and update the bar and its text. init must run before the show, hide and progress
 * methods, since they use the cached objects.
 */
using UnityEngine;

public class PreDownloadUI : UIBase {
	
	const string LOADING_BG 					= "SLB_PreDownload_Background";
	const string LOADING_SIGN_1					= "SLB_Loading_Sign1";			/* 标志1 */
	const string LOADING_SIGN_2					= "SLB_Loading_Sign2";			/* 标志2 */
	const string LOADING_BAR 					= "SLB_Loading_Bar";			/* 进度条 */
	const string LOADING_PROGRESS_TEXT 			= "SLB_Loading_Text";			/* x of x 字符串 */
	const string LOADING_PROG_INFO_DOWNLOAD 	= "SLB_Loading_Info_Downloading";
	const string LOADING_PROG_INFO_INIT 		= "SLB_Loading_Info_Initializing";
	const string LOADING_PROG_INFO_CHECK 		= "SLB_Loading_Info";
	
	private GameObject loadingBG;
	private GameObject loadingBar;
	private GameObject loadingProgText;
	private GameObject loadingProgInfo;
	private GameObject loadingProgInfoDownloading;
	private GameObject loadingProgInfoInitializing;
	private GameObject loadingInk;
	
	private Vector3 oriBGScale;
	
	public PreDownloadUI(){
	}	
	
	public override void init (){
		
		loadingBG 					= getUnitByName(LOADING_BG);
		loadingBar 					= getUnitByName(LOADING_BAR);
		loadingProgText 			= getUnitByName(LOADING_PROGRESS_TEXT);	
		loadingProgInfo 			= getUnitByName(LOADING_PROG_INFO_CHECK);
		loadingProgInfoDownloading 	= getUnitByName(LOADING_PROG_INFO_DOWNLOAD);
		loadingProgInfoInitializing = getUnitByName(LOADING_PROG_INFO_INIT);
		loadingInk					= getUnitByName("FX_GameInitialLoding_Ink");
		oriBGScale = loadingBG.transform.localScale;
		
		loadingBar.GetComponent<UISlider>().value = 0.0f;
		
	}	
	
	/// <summary>
	/// Places the screen at z -40 after the base show; showUIwithoutBG uses -50 instead.
	/// </summary>
	public override void showUI(){
		base.showUI ();
		Vector3 temp = UIGameObject.transform.localPosition;
		temp.z = -40;
		UIGameObject.transform.localPosition = temp;
	}
	
	public void showUIwithoutBG(){
		Vector3 temp = UIGameObject.transform.localPosition;
		temp.z = -50;
		UIGameObject.transform.localPosition = temp;
		// These calls pass a unit name, so they use UIBase's per-unit showUI rather than the
		// override above.
		showUI(LOADING_SIGN_1);
		showUI(LOADING_SIGN_2);
		hideUI(LOADING_BG);
	}
	
	public void ShowDownloadingUI(){
		loadingBar.SetActive (true);
		loadingProgInfo.SetActive (false);
		loadingProgInfoInitializing.SetActive(false);
		loadingProgInfoDownloading.SetActive (true);
		loadingInk.SetActive(false);
	}
	
	public void HideDownloadingUI(){
		loadingBar.SetActive (false);
		loadingProgText.SetActive (false);
		// The particle system under the word effect is cleared before its parent object is
		// deactivated.
		loadingProgInfo.transform.FindChild("FX_GameInitialLoding_Word02").FindChild("Loding02").particleSystem.Clear();
		loadingProgInfo.SetActive (false);
		loadingProgInfoInitializing.SetActive(true);
		loadingProgInfoDownloading.SetActive (false);
		loadingInk.SetActive(true);
	}
	
	public void setLoadingProgress( int currentLoadNum, int maxLoadNum, string _info = "" ){
		loadingProgInfo.transform.FindChild("FX_GameInitialLoding_Word02").FindChild("Loding02").particleSystem.Clear();
		loadingProgInfo.SetActive (false);
		loadingProgInfoInitializing.transform.FindChild("FX_GameInitialLoding_Word01").FindChild("Loding01").particleSystem.Clear();
		loadingProgInfoInitializing.SetActive(false);
		loadingProgInfoDownloading.SetActive (true);
		// Example: 3 of 12 gives a slider value of 0.25 and the text "3/12". With maxLoadNum 0,
		// float division does not throw but yields infinity or NaN.
		float progressRate = (float)currentLoadNum / (float)maxLoadNum;
		loadingBar.GetComponent<UISlider>().value = progressRate;
		loadingProgText.GetComponent<UILabel>().text = currentLoadNum.ToString() + "/" + maxLoadNum.ToString();
	}	
}
