/*
 * Keeps a static map from each UIRect to the screen rect of its GUITexture, filled by Init when a
 * texture exists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JalviRex
{
	public class UIRect : MonoBehaviour {
	
		static Dictionary<UIRect,Rect> rectMap;
	
		public UIRect()
		{
		}
	
		protected void Init()
		{
			if ( rectMap == null )
			{
				rectMap = new Dictionary<UIRect,Rect>();
			}
		
			if ( guiTexture )
			{
				rectMap.Add( this, guiTexture.GetScreenRect() );
			}
		}
	}
}
