/*
 * String constants naming the two outcomes of a URL load: completion or I/O error.
 */
using UnityEngine;

namespace BrimeviaLib
{
	#region URLLoader
	public class URLEvent
	{
		public const string COMPLETE = "complete";
		public const string IOERROR  = "ioerror";
	}
	#endregion
}
