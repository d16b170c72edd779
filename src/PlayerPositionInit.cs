/*
 * Places the player marker on the child object named by the saved player position, offset by
 * m_posOffset. When logged in to Facebook, it also applies the player's picture or broadcasts a
 * request to reload it. The work runs in Update until m_bSet is set, after which it is done once
 * and for all.
 */
using UnityEngine;
using Telmeno;
using System;

public class PlayerPositionInit : MonoBehaviour
{
	/// <summary>
	/// Static and false in the code here; if it were true, a missing position child would leave
	/// m_bSet false and the lookup would repeat every frame.
	/// </summary>
	static private bool m_forceShowPlayerPos = false;

	public GameObject m_playerTexture;
	public Vector3 m_posOffset;

	bool m_bSet;

	int m_debugPlayerPos;

	// Use this for initialization
	void Start ()
	{
		if (SaveSlot.instance == null)
			return;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(m_bSet == false){
				string targetName = Convert.ToString(SaveSlot.instance.GetData(SaveSlot.savetype.PLAYER_POSITION, null, 0));
				Transform player = this.transform.FindChild(targetName);

				if(player != null && m_playerTexture != null){
					// The marker is placed whether or not the picture was available; a missing
					// picture only triggers OnReLoadPicture.
					if(FB.IsLoggedIn == true && FB.UserId != string.Empty)
					{
						object[] param = new object[1];
						param[0] = FBMgr.instance.GetFriendPicture(FB.UserId);
						if(param[0] != null){
							EventManager.SendObjectEvent(m_playerTexture, "SetPlayerTexture", this.gameObject, true, string.Empty, param);
						} else {
							EventManager.Broadcast("OnReLoadPicture", this, true, FB.UserId);							
						}
					}
					
					m_playerTexture.transform.position = player.position;
					m_playerTexture.transform.localPosition += m_posOffset;
					m_bSet = true;
				}
				else
				{
					//なんでKeys用はplayerTextureを最初から表示するようにしないかというと、
					//Debug Skipで飛んで貰うことを最初から想定するといきなり表示がちらつくから。
					if (m_forceShowPlayerPos == false) {
						// When no child matches the saved name, the marker is hidden and the
						// search stops.
						EventManager.SendObjectEvent(m_playerTexture, "HidePlayerTexture", this.gameObject, true, string.Empty);
						m_bSet = true;
					}
				}
		}
	}
}
