using UnityEngine;

/// <summary>
/// Shows a Facebook user's picture on this object's UITexture. A picture not loaded yet is asked
/// for once, and put on when it arrives.
/// </summary>
public class ChangeTexture : MonoBehaviour
{
	string m_fbId;

	public void SetTexture(string fbId)
	{
		m_fbId = fbId;
		Apply(FBMgr.instance.GetFriendPicture(fbId));
	}

	void Update()
	{
		Texture tex;
		if (m_fbId != null && FBMgr.instance.AllFriendsPicture.TryGetValue(m_fbId, out tex))
			Apply(tex);
	}

	void Apply(Texture tex)
	{
		if (tex == null)
			return;
		UITexture uiTexture = GetComponent<UITexture>();
		if (uiTexture != null)
			uiTexture.mainTexture = tex;
		m_fbId = null;
	}
}
