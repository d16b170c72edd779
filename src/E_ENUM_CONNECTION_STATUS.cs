/// <summary>
/// Checks passed to ServerSessionMgr.CheckNetWork, as its NetWorkType bit mask. Reaching the login
/// server needs the internet; whether the session has come far enough is tested against
/// E_ENUM_APPSTATUS.
/// </summary>
public static class E_ENUM_CONNECTION_STATUS
{
	public const int CONNECT_LOGIN_SERVER = (int)ServerSessionMgr.NetWorkType.Internet;
}
