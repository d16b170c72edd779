/*
 * Passes itself to UISystem.Block on start and to UISystem.Unblock on destroy, so the block lasts
 * as long as the object.
 */
using UnityEngine;

namespace Telmeno
{
	public class UIBlocker : MonoBehaviour
	{
		public string UIID = string.Empty;
		public string[] blockUIs;

		public void Setup(string _UIID, string[] _blockUIs)
		{
			if(_blockUIs != null)
			{
				blockUIs = _blockUIs;
			}
			UIID = _UIID;
		}

		void Start()
		{
			UISystem.Block(this);
		}

		void OnDestroy()
		{
			UISystem.Unblock(this);
		}
	}
}
