using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A reply as RPCService reads it: the decoded output, the error number (0 when the call went
/// through, RPCError codes or the server's own otherwise) and the error text.
/// </summary>
public class RPCResponse
{
	public Dictionary<string, object> output;
	public int errno;
	public string errstr;

	public RPCResponse(Dictionary<string, object> output, int errno, string errstr)
	{
		this.output = output;
		this.errno = errno;
		this.errstr = errstr;
	}

	/// <summary>
	/// A field of the output, e.g. "mode" or "params"; null when the output lacks it.
	/// </summary>
	public object this[string key]
	{
		get
		{
			if (output != null && output.ContainsKey(key))
			{
				return output[key];
			}
			return null;
		}
	}

	public override string ToString()
	{
		return "errno: " + errno + ", errstr: " + errstr + ", output: " + fastJSON.JSON.Instance.ToJSON(output);
	}
}
