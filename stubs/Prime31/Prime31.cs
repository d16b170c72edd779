// Stand-in for Prime31's shared helpers: Utils.logObject, which writes an object to the log, and
// MonoBehaviourGUI, the base of its demo screens, which draws nothing here.
using System.Collections;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		/// <summary>
		/// A list is written as [item, item], one item a line, anything else through ToString.
		/// </summary>
		public static void logObject(object obj)
		{
			if (obj is IEnumerable && !(obj is string))
			{
				System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
				foreach (object item in (IEnumerable)obj)
				{
					items.Add(item == null ? "null" : item.ToString());
				}
				Debug.Log("[" + string.Join(",\n", items.ToArray()) + "]");
			}
			else
			{
				Debug.Log(obj == null ? "null" : obj.ToString());
			}
		}
	}

	public class MonoBehaviourGUI : MonoBehaviour
	{
	}
}

// P31RestKit is named only in `using` lines; this placeholder type lets the namespace exist.
namespace P31RestKit
{
	internal static class NamespacePlaceholder
	{
	}
}
