/*
 * Starts subsystems one stage at a time: save slot, server session, Facebook, Flurry, stream
 * assets, then finish. Each frame Update either enters the current stage, starting its work and
 * setting m_bCallInit, or polls that stage for completion, which sets m_nextInitState. When the
 * next stage differs, LeaveState clears m_bCallInit, so the following frame enters the new stage.
 * The Facebook stage jumps straight to INIT_FLURRY, so INIT_GA is never reached.
 */
using UnityEngine;
using Telmeno;

public class InitMgr : MonoBehaviour {

	public enum InitSystemType
	{
		INIT_START = 0,
		INIT_SAVE_SLOT,
		INIT_SERVER_MGR,
		INIT_FB,
		INIT_GA,
		INIT_FLURRY,
		INIT_STREAM_ASSETS,
		INIT_FINISH
	};
	
	/// <summary>
	/// Set by the first instance to wake; later instances leave it unchanged.
	/// </summary>
	private static InitMgr m_instance = null;
	private InitSystemType m_currInitState;
	/// <summary>
	/// INIT_START has no work, so the first frame moves on to INIT_SAVE_SLOT at once.
	/// </summary>
	private InitSystemType m_nextInitState = InitSystemType.INIT_SAVE_SLOT;
	
	/// <summary>
	/// True once the current stage's entry work has started; from then on Update polls instead of
	/// entering.
	/// </summary>
	private bool m_bCallInit = false;
	
	public static bool m_bLoadStramAssets = false;
	
	public InitSystemType GetCurrState()
	{
		return m_currInitState;
	}
	
	public static InitMgr instance
	{
		get
		{
			return m_instance;
		}
	}
	void Awake()
	{
		if(m_instance == null)
			m_instance = this;
	}
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(m_bCallInit)
		{
			UpdateState();
		}
		else
		{
			EnterState();
		}
		
		// Only switches stages here, after this frame's enter or poll, so each stage is entered on
		// the frame after the switch.
		if(m_currInitState != m_nextInitState)
		{	
			LeaveState();
			m_currInitState = m_nextInitState;
		}
	}
	
	void UpdateState()
	{
		switch(m_currInitState)
		{
			case InitSystemType.INIT_START:
				break;
			case InitSystemType.INIT_SAVE_SLOT:
				if(SaveSlot.instance != null)
				{
					if(SaveSlot.instance.IsInit() == true)
					{
						// Adding 1 relies on the enum's declaration order to pick the next stage.
						m_nextInitState = m_currInitState + 1;
					}
				}
				break;
			case InitSystemType.INIT_SERVER_MGR:
				// Any of these server states ends the stage, whether it succeeded or failed, so
				// startup continues offline or after errors.
				if (ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.INIT_FAIL||
					ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.NETWORK_ERROR||
					ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.VERSION_ERROR||
					ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.PLAYING||
					ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.INIT_FINISH) {
						m_nextInitState = m_currInitState + 1;
				}
				break;
			case InitSystemType.INIT_FB:
				if (FBMgr.instance != null) {
                    if (FBMgr.instance.isInited || FBMgr.instance.isInitFail) {
                        // Success and failure both continue, going directly to Flurry.
                        m_nextInitState = InitSystemType.INIT_FLURRY;
                    }                    
                }				
				break;
            case InitSystemType.INIT_GA:
                {
                    m_nextInitState = m_currInitState + 1;

                    break;
                }
			case InitSystemType.INIT_FLURRY:
				{
					m_nextInitState = m_currInitState + 1;
					
					break;
				}
			case InitSystemType.INIT_STREAM_ASSETS:
				{
					m_nextInitState = m_currInitState + 1;
					break;
				}
			case InitSystemType.INIT_FINISH:
				{
				}
				break;		
			default:
				break;
		}
	}
	
	void LeaveState()
	{
		m_bCallInit = false;
	}
	
	
	void EnterState()
	{
		if(m_bCallInit == false)
		{
			switch(m_currInitState)
			{
				case InitSystemType.INIT_START:
					{
						break;
					}
				case InitSystemType.INIT_SAVE_SLOT:
					// If SaveSlot has no instance yet, m_bCallInit stays false and entry is tried
					// again on the next frame.
					if(SaveSlot.instance != null)
					{
						SaveSlot.instance.Init();
						m_bCallInit = true;
					}
					break;
				case InitSystemType.INIT_SERVER_MGR:
					ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.WAIT_INIT);
					m_bCallInit = true;
					break;
				
				case InitSystemType.INIT_FB:
					// Without a network the FB init is marked failed, so the poll sees isInitFail
					// and moves on without a connection attempt.
					if (HttpHandler.instance.CheckNetwork())
					{
						if (FBMgr.instance != null)
						{
	                        FBMgr.instance.SetNextState(FBMgr.FB_State.INIT);
	                        m_bCallInit = true;
						}
					}
					else
					{
						if (FBMgr.instance != null)
						{
							FBMgr.instance.isInitFail = true; // skip if no network
                            m_bCallInit = true;
						}
					}
					
					break;
                case InitSystemType.INIT_GA:
                    {
                        m_bCallInit = true;

                        break;
                    }
				case InitSystemType.INIT_FLURRY:
					{
						EventManager.Broadcast("Start_Flurry",this);
						m_bCallInit = true;
						
						break;
					}
				case InitSystemType.INIT_STREAM_ASSETS:
					{
						m_bCallInit = true;
						
						break;
					}
				case InitSystemType.INIT_FINISH:
					
					// Broadcasts completion once the server reaches one of these four states.
					// Until then entry repeats every frame, including while the server state is
					// INIT_FINISH. After the broadcast this stage does nothing more.
					if(ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.INIT_FAIL||
						ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.NETWORK_ERROR||
						ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.VERSION_ERROR||
						ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.PLAYING) 
					{
						EventManager.Broadcast("UIGameInitComplete", this);
						m_bCallInit = true;
					}
					
					
					break;
			}
		}
	}
}
