using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HttpHandler : MonoBehaviour
{
	public bool useEmulator = true;
	
	public bool showDebug = true;
	public bool showServerSelect = true;
	public int m_iMaxNumConcurrentRequests = 1;
	
	private bool m_bInit = false;
	public bool m_bAsync = false;
	
	private Dictionary<int, TimeoutCallbackData> m_dicMsgTimeoutCB = new Dictionary<int, TimeoutCallbackData>();
	private List<int> m_aMsgTimeoutCBRemoval = new List<int>();
	
	private class TimeoutCallbackData
	{
		public VoidDelegate m_cb;
		public object m_objParam;
		public float m_fSecond;
		
		public TimeoutCallbackData(VoidDelegate callback, object param = null, float countdownSec = 30){
			m_cb = callback;
			m_objParam = param;
			m_fSecond = countdownSec;
		}
	}
	
	public enum ServerType{
		DevServer		= 0,
		DemoServer		= 1,
		MappingServer	= 2,
		UCloudServer	= 3,
		TestAccount		= 4 ,
		
	}
	public ServerType serverType = ServerType.DevServer;
	
	// your reference to the singleton instance
	private static HttpHandler m_instance = null;

	private string m_url;
	public string URL{
		get{return m_url;}
	}
	
	public enum ErrorType
	{
		NONE = 0,
		DATA_ERROR = 1,
		CONNECTION_ERROR = 2,
		SESSION_ERROR = 3,
	}
	
	public ErrorType errorType	= ErrorType.NONE;
	
	public Queue requestQueue;			// request queue
	private bool bWaitingResonse = false;	// waiting for response

	public delegate void VoidDelegate( object obj );
	private VoidDelegate httpErrorCallback = null;
	
	public void RegisterHttpErrorCallback(VoidDelegate callback)
	{
		httpErrorCallback = callback;
	}

	private RPCService m_server;
	private ServiceEmulator m_emulator;
	
	private RPCRequest prevRequest;
	
	private bool uiInitFinished = false;

	private NetworkReachability previousNetworkStatus, currentNetworkStatus;

    public NetworkReachability GetCurrNetworkStatus()
    {
        return currentNetworkStatus;
    }

	#region Awake/Update/OnGUI
	private void Awake()
	{
        if (m_instance == null)
        {
            m_instance = this;
            m_instance.Init();
        }
		
	}

	public GameObject WaitingUI;
	public GameObject WaitingInst = null;
	public void Init()
	{
		if(m_bInit)
			return;
		
		ServiceEmulator.addMsgCallback(receiveMsgFromEmulator);
		
		RPCOptions opt = new RPCOptions();
		opt.maxNumConcurrentRequests = m_iMaxNumConcurrentRequests;
		m_server = new RPCService(opt);
		m_server.setMonoBehaviour(this);
		m_server.addEventListener("complete", CompleteHandler);
		m_server.addEventListener("ioerror", IOErrorHandler);
		m_server.addEventListener("error", ErrorHandler);
		
		requestQueue = new Queue();
		
		UIManager.instance.registerInitFinishedCB(onUIManagerInitFinished);
		
		WaitingInst = null;

		m_bInit = true;
		
	}
	
	public bool IsInit()
	{
		if (!m_bInit) Init();
		return m_bInit;
	}
	
	
	private void Update(){
		
		if(m_bAsync) HttpMessageManager.Update(m_server);
		if(useEmulator) ServiceEmulator.Update();
		
		if(bWaitingResonse)
		{
		}
		else if(requestQueue != null && requestQueue.Count > 0)
		{
			SendNext();
		}
		
		foreach(KeyValuePair<int, TimeoutCallbackData> msgTimeoutCB in m_dicMsgTimeoutCB){
			TimeoutCallbackData tcd = msgTimeoutCB.Value;
			tcd.m_fSecond -= Time.deltaTime;
			
			if(tcd.m_fSecond <= 0){
				m_aMsgTimeoutCBRemoval.Add(msgTimeoutCB.Key);
			}
		}
		
		foreach(int key in m_aMsgTimeoutCBRemoval){
			TimeoutCallbackData tcd = m_dicMsgTimeoutCB[key];
			m_dicMsgTimeoutCB.Remove(key);
			tcd.m_cb(tcd.m_objParam);
		}
		
		m_aMsgTimeoutCBRemoval.Clear();
	}
	
	private void OnGUI()
	{
		#if UNITY_EDITOR
		GUI.enabled = true;
		#endif
		
		if(showDebug)
		{
			string connectionMode = getConnectionMode();
			GUILayout.Label ("Connection mode: " + connectionMode);
			
			if (connectionMode == "Server")
			{
				GUILayout.Label ("Server URL: " + m_url);
			}
		}
	}
	
	private void OnDestroy(){
		UIManager.instance.unregisterInitFinishedCB(onUIManagerInitFinished);
	}
	
	
    //returns true if has valid network status
    public bool CheckNetwork()
    {
        NetworkReachability status = GetCurrNetworkStatus();
        if (status == NetworkReachability.NotReachable)
        {
            return false;
        }
        return true;
    }
	#endregion
	
	#region Network Unsable
	public void checkNetworkStatus()
	{
		if(useEmulator) return;

		currentNetworkStatus = Application.internetReachability;
		
		if(currentNetworkStatus != previousNetworkStatus)
		{
			
			previousNetworkStatus = currentNetworkStatus;
			onNetworkChanged(currentNetworkStatus);
		}

        if (GetCurrNetworkStatus () != NetworkReachability.NotReachable) {
            onNetworkhange();
		}
	}
	
	private void onNetworkChanged(NetworkReachability changeStatus)
	{
        Debug.Log("aa onNetworkChanged GetCurrState: " + ServerSessionMgr.GetCurrState());
        Debug.Log("aa onNetworkChanged changeStatus: " + changeStatus.ToString());
        if (changeStatus == NetworkReachability.NotReachable)
        {
            ShowConnectionError();
        }
        else
        {
            onNetworkhange();
        }
	}

    private void onNetworkhange()
    {
        if (Application.loadedLevelName == "MainMenu")
        {
            if (!PurchaseManager.IsBuying())
                if (ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.NETWORK_ERROR)
                    ServerSessionMgr.SetErrorState();
        }
        else
        {
            if (PuzzleGameF.Instance != null)
            {
                if (PuzzleGameF.Instance.currState == PuzzleGameF.GameState.Lose || PuzzleGameF.Instance.currState == PuzzleGameF.GameState.Result)
                {
                    if (!PurchaseManager.IsBuying())
                        if (ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.NETWORK_ERROR)
                            ServerSessionMgr.SetErrorState();
                }
            }
        }
    }
	#endregion
	
	private void onUIManagerInitFinished()
	{
		uiInitFinished = true;
	}
	
	#region URL Related
	
	private string getConnectionMode()
	{
		if(useEmulator)
			return "Emulator";
		else
		{
			if(serverType == ServerType.DemoServer)
				return "DemoServer";
			else if(serverType == ServerType.DevServer)
				return "DevServer";
			else
				return "Error";
		}
	}
	
	public void setURL(string url)
	{
		if(!useEmulator)
		{
			if (currentNetworkStatus == NetworkReachability.NotReachable) {
				ShowConnectionError();
			}
			else{
				Debug.Log("Set URL: " + url);
				m_url = url;
				m_server.useService(url);
			}
		}
		
	}
	
	public void setKeyExchangeResponse(string data)
	{

		if(!useEmulator)
		{
			if (currentNetworkStatus == NetworkReachability.NotReachable) {
				ShowConnectionError();
			}
			else{
				Debug.Log("aa 4");
				m_server._key_exchange_response(data);
			}
		}
	}
	#endregion
	
	public static HttpHandler instance{
		get{return m_instance;}
	}
	
	public bool IsWaitResonse()
	{
		return bWaitingResonse;
	}
	
	public void Send(UMessageBase msgBase, VoidDelegate timeoutCB = null){
		RPCRequest msg = msgBase;
		if(timeoutCB != null){
			int id = msg.mode + 10000;
			if(!m_dicMsgTimeoutCB.ContainsKey(id)){
				Debug.Log("Add timeout callback: responseID=" + id);
				m_dicMsgTimeoutCB.Add(id, new TimeoutCallbackData(timeoutCB, msg));
			}else{
				Debug.Log("Repeat msg ID: responseID=" + id);
			}
		}
		
		if( useEmulator ) {
			ServiceEmulator.receiveMsg(msg);
		}
		else {
			Append( msg );
		}
	}
	
	public void Append( RPCRequest msg ) {
		requestQueue.Enqueue(msg);
	}
	
	public void ClearQueue(){
		requestQueue.Clear();
	}
	
	public void SendNext() {
		if(requestQueue.Count > 0) {
			RPCRequest msg = (RPCRequest)requestQueue.Dequeue();
			
			Debug.Log("*****Request " + msg.mode  + " Start Time: "+ Time.time);
			
			m_server.send( msg, m_bAsync );

			Debug.Log("Request data: " + msg.ToString());
			
			prevRequest = msg;
			
			bWaitingResonse = true;
		}
	}
	
	public IEnumerator ReSend() {
		yield return new WaitForSeconds(2);
		
		if(prevRequest != null) {
			Debug.Log("*****Request " + prevRequest.mode  + " Start Time: "+ Time.time);
			
			m_server.send( prevRequest, m_bAsync );

			Debug.Log("Request data: " + prevRequest.ToString());
			
			bWaitingResonse = true;
		}

	}
	
	public void RemoveTimeoutCB(int mode){
		if(m_dicMsgTimeoutCB.ContainsKey(mode)){
			m_dicMsgTimeoutCB.Remove(mode);
		}
	}
	
	private void CompleteHandler( RPCResponse callback ){

		ArrayList data = null;
		
		Debug.Log ("Response data: " + callback.ToString());
		
		try {
			data = callback["params"] as ArrayList;
		} catch(Exception){ data = null;}
		
		if( data == null ) {
			Debug.Log("Response data is null");
			bWaitingResonse = false;
			return;
		}
		
		int resCode = Int32.Parse(data[0].ToString());
		
		if (resCode != 0)
		{
			Debug.Log("****Important***** Response error: " + resCode);
			if(resCode == 998 || resCode == 999 )
			{
				ClearQueue();
				ServerSessionMgr.SetErrorState();
			}
			
			if(resCode == 996)
				ServerSessionMgr.SetInitFailState();
		}
		
		int mode = Int32.Parse(callback["mode"].ToString());
		RemoveTimeoutCB(mode);
		MessageDispatcher.instance.Dispatch (mode, data);
		
		errorType = ErrorType.NONE;
		bWaitingResonse = false;
		
		Debug.Log("*****Respond " + mode  + " End Time: "+ Time.time);
	}
	
	private void receiveMsgFromEmulator(int mode, ArrayList data)
	{
		Debug.Log("data: " + ContainerToString.getArrayContent(data));
		
		RemoveTimeoutCB(mode);
		MessageDispatcher.instance.Dispatch (mode, data);
	}
	
	private void IOErrorHandler( RPCResponse callbck )
	{
		Debug.Log(callbck.errno);
		Debug.Log(callbck.errstr);
		
		ShowError("Network Error", ErrorType.DATA_ERROR);
		StartReSend();
		ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.INIT_FAIL);
	}
	
	public void StartReSend()
	{
		bWaitingResonse = prevRequest != null;
		StartCoroutine(ReSend());
	}
	
	private void ErrorHandler( RPCResponse callbck ){
		
		Debug.LogWarning("ErrorHandler: errno=" + callbck.errno + "; errstr=" + callbck.errstr);
		
		ClearQueue();
		ShowError("Network Error", ErrorType.SESSION_ERROR);
		ServerSessionMgr.SetErrorState();
	}
	
	public void ShowConnectionError()
	{
		ClearQueue();
		ShowError("Can't connect to network", ErrorType.CONNECTION_ERROR);
		Debug.LogWarning("Connection Fail");
		ServerSessionMgr.SetNetworkErrorState();
	}
	
	public void MessageTimeOut()
	{
		bWaitingResonse = false;
	}
	
	public void MessageTimeOutError()
	{
		ClearQueue();
		bWaitingResonse = false;
		ServerSessionMgr.SetInitFailState();
	}
	
	private void ShowError(string str , ErrorType type)
	{
		errorType = type;
		
		errorType = ErrorType.NONE;
		bWaitingResonse = false;
		
		if(!uiInitFinished)
			return;
	}
	
	private void onErrorConfirmButtonClick(GameObject go)
	{
		if(errorType == ErrorType.DATA_ERROR)
		{
			UIManager.instance.unloadAllUIGObj();
			StageManager.instance.changeStage(StageType.STAGE_LOGIN,null,true);
		}
	}
	
	public bool ServerSet
	{
		get{return serverSet;}
		set{serverSet = value;}
	}
	
	private bool serverSet = false;
	
	public bool emulator
	{
		get{return useEmulator;}
		set
		{
			if(value)
			{
				Debug.Log("Get data from Emulator");
			}
			else
			{
				Debug.Log("Get data from Server: " + m_url);
			}
			
			useEmulator = value;
		}
	}
	
	public void setServer(string ServerTypeString)
	{
		currentNetworkStatus = Application.internetReachability;
		previousNetworkStatus = currentNetworkStatus;
		
		if(!serverSet)
		{
			setURL(ServerTypeString);
			serverSet = true;
		}
	}
}
