/// <summary>
/// Session states compared with ServerSessionMgr.GetCurrState(). LOGIN_PROCESS is the login state
/// and every state after it.
/// </summary>
public static class E_ENUM_APPSTATUS
{
	public const ServerSessionMgr.ServerSessionState LOGIN_PROCESS = ServerSessionMgr.ServerSessionState.LOGIN;
}
