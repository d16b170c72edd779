/// <summary>
/// Settings RPCService reads when it is built and on each request. timeout is in seconds (URLLoader
/// turns it into milliseconds). type "bson" packs requests and replies as BSON; any other value
/// packs them as JSON.
/// </summary>
public class RPCOptions
{
	public int maxNumConcurrentRequests = 1;
	public int timeout = 30;
	public string type = "json";
}
