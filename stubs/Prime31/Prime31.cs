// Stand-in for Prime31's shared helpers: Utils.logObject, which writes an object to the log, and
// MonoBehaviourGUI, the base of its demo screens, which draws nothing here.
using System.Collections;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		/// <summary>
		/// A list is written one item a line, anything else through ToString.
		/// </summary>
		public static void logObject(object obj)
		{
			if (obj is IEnumerable && !(obj is string))
			{
				System.Text.StringBuilder text = new System.Text.StringBuilder();
				foreach (object item in (IEnumerable)obj)
				{
					text.AppendLine(item == null ? "null" : item.ToString());
				}
				Debug.Log(text.ToString());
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
