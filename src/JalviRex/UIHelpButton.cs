/*
 * Turns a GUITexture into a touch button. Each frame, Update follows one finger whose touch began
 * inside the texture and darkens the texture while that finger is held. It calls the handlers
 * registered for its GameObject with true on press and with false on release inside the texture.
 * Handlers sit in a static dictionary keyed by GameObject instance ID.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JalviRex
{		
	public class UIHelpButton : UIRect {

		public delegate void onButtonHit ( bool hit );  //声明函数指针类型
		/// <summary>
		/// Shared by every button. A key can be left holding null once all its handlers are
		/// removed, which is why Update checks for null before calling.
		/// </summary>
		public static Dictionary<int, onButtonHit> onButtonHitDic = new Dictionary<int, onButtonHit>();

		public bool m_autoFixAspect = true;
		public bool m_autoChangeColor = true;

		private bool bPressed = false;
		private Color m_colorBackup;
		private int touchFingerID;

		void Start()
		{
			if ( guiTexture && guiTexture.texture )
			{
				m_colorBackup = guiTexture.color;

				if ( m_autoFixAspect )
				{
					// Runs only while the x and y scale are both zero, meaning the size is still
					// held in pixels. For example, on 800x600 an inset of (100,50,200,100) becomes
					// the point (200,100) with scale (0.25, 0.1667), because the y term works out
					// to 100/600.
					if ( guiTexture.transform.localScale.x == 0 && guiTexture.transform.localScale.y == 0 )
					{
						Rect pixelRect = guiTexture.pixelInset;
						guiTexture.pixelInset = new Rect( pixelRect.width / 2 + pixelRect.x, pixelRect.height / 2 + pixelRect.y, 0, 0);
						
						float aspectRatio = (float)Screen.width / Screen.height;
						float baseWidth = (float)Screen.width;
						guiTexture.transform.localScale = new Vector3( pixelRect.width / baseWidth, aspectRatio * pixelRect.height / baseWidth, 1.0f );
					}
				}
			}
			Init();
		}

		void OnEnable()
		{

		}

		void OnDisable()
		{

		}

		public static void Register( GameObject obj, onButtonHit func )
		{
			if ( obj && func != null )
			{
				int id = obj.GetInstanceID();
				onButtonHit val;
				if ( onButtonHitDic.TryGetValue( id, out val ) )
				{
					// A second registration for the same object chains the new handler after the
					// existing ones.
					onButtonHitDic[id] = (onButtonHit)System.Delegate.Combine( onButtonHitDic[id], func );
				}
				else
				{
					onButtonHitDic.Add( id, func );
				}
			}
		}
    
		public static void UnRegister( GameObject obj, onButtonHit func )
		{
			if ( obj && func != null )
			{
				int id = obj.GetInstanceID();
				onButtonHit val;
				if ( onButtonHitDic.TryGetValue( id, out val ) )
				{
					onButtonHitDic[id] = (onButtonHit)System.Delegate.Remove( onButtonHitDic[id], func );
					print( "UnReg"+id );
				}
			}
		}
	
		void Update () {
			bool bPressBegin = false;
			bool bPressEnd = false;
			bool bPressExit = false;

			if ( bPressed )
			{
				// With no touches left the press ends as a release. If the tracked finger is gone
				// but other touches remain, the button stays pressed.
				if ( DORTARENControl.touches.Count <= 0 )
				{
					bPressEnd = true;
				}
				else
				{
                    DORTARENTouch finger;
					if ( DORTARENControl.touches.TryGetValue( touchFingerID, out finger ) )
					{
						if ( !guiTexture.HitTest(finger.position) )
						{
							bPressExit = true;
						}
						else
						{
							if ( finger.phase == TouchPhase.Ended )
							{
								bPressEnd = true;
							}
						}
					}
				}
			}
			else
			{
				// If several touches begin on the button in one frame, the last one enumerated
				// becomes the tracked finger.
				foreach ( var finger in DORTARENControl.touches.Values )
				{
					if ( guiTexture.HitTest( finger.position ) )
					{
						if ( finger.phase == TouchPhase.Began )
						{
							touchFingerID = finger.fingerId;
							bPressBegin = true;
						    finger.locked = true;
						}
					}
				}
			}

			// Sliding the finger off the texture cancels the press, and no handlers are called.
			if ( bPressExit )
			{
				bPressed = false;
				if ( m_autoChangeColor )
				{
					guiTexture.color = m_colorBackup;
				}				
			}
			else
			{
				if ( bPressEnd )
				{
					bPressed = false;
					if ( m_autoChangeColor )
					{
						guiTexture.color = m_colorBackup;
					}
					
					onButtonHit func;
					if ( onButtonHitDic.TryGetValue(gameObject.GetInstanceID(),out func))
					{
						if ( func != null )
						{
							func( false );
						}
					}
				}
				else if ( bPressBegin )
				{
					bPressed = true;
					if ( m_autoChangeColor )
					{
						guiTexture.color = Color.grey * 0.5f;
					}
					
					onButtonHit func;
					if ( onButtonHitDic.TryGetValue(gameObject.GetInstanceID(),out func))
					{
						if ( func != null )
						{
							func( true );
						}
					}
				}
			}
		}
	}
}
