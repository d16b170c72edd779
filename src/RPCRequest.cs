using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One call to the game server: its mode and its parameter list, packed by ToPack as
/// {"mode": mode, "params": [...]} for RPCService to serialise.
/// </summary>
public class RPCRequest
{
	public int mode;
	/// <summary>
	/// Parameters in slot order. A slot never set stays null, so later slots keep their place.
	/// </summary>
	protected ArrayList m_params = new ArrayList();

	public RPCRequest(int mode)
	{
		this.mode = mode;
	}

	public Dictionary<string, object> ToPack()
	{
		Dictionary<string, object> pack = new Dictionary<string, object>();
		pack["mode"] = mode;
		pack["params"] = m_params;
		return pack;
	}

	public override string ToString()
	{
		return fastJSON.JSON.Instance.ToJSON(ToPack());
	}
}
