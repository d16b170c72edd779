/*
 * Shows a string of digits, colons and slashes as a row of NGUI sprites from a number atlas, each
 * placed by a fixed per-glyph advance width. init finds or creates an "Align_Pivot" child, clears
 * its children, creates one sprite per character, then calls updateNumber to set sprite names and
 * x positions. setNumber rebuilds the sprites only when the string length changes. Alignment
 * shifts the pivot after layout. Because the component runs in edit mode, m_bGenerateNow lets the
 * inspector trigger a rebuild from Update.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UINumber : MonoBehaviour
{
	private const string NUMBER_PREFIX = "SOG_Main_number_";
	
	/// <summary>
	/// Horizontal advance in pixels added after each glyph. These widths set both the spacing and
	/// the total width used for alignment.
	/// </summary>
	private const int SPRITE_LENGTH_0 = 31;
	private const int SPRITE_LENGTH_1 = 27;
	private const int SPRITE_LENGTH_2 = 29;
	private const int SPRITE_LENGTH_3 = 29;
	private const int SPRITE_LENGTH_4 = 30;
	private const int SPRITE_LENGTH_5 = 29;
	private const int SPRITE_LENGTH_6 = 30;
	private const int SPRITE_LENGTH_7 = 29;
	private const int SPRITE_LENGTH_8 = 31;
	private const int SPRITE_LENGTH_9 = 27;
	private const int SPRITE_LENGTH_COLON = 16;
	private const int SPRITE_LENGTH_SLASH = 31;
	
	public string	m_sNumberString = string.Empty;

	public const int ALIGN_LEFT 	= 101;
	public const int ALIGN_CENTER 	= 102;
	public const int ALIGN_RIGHT 	= 103;	
	
	public float m_fScale = 1.0f;
	
	/// <summary>
	/// When set, for example in the inspector, the next Update rebuilds or refreshes the number and
	/// then clears the flag.
	/// </summary>
	public bool m_bGenerateNow = false;
	public NumberAlign m_eAlignment = NumberAlign.LEFT;
	
	/// <summary>
	/// Serialized so a number already built in the editor is not rebuilt again by Start.
	/// </summary>
	[SerializeField]
	private bool m_bHasInit = false;
	[SerializeField]
	private string numberName = "MainUICustomText";
	[SerializeField]
	private Transform alignPivot;
	[SerializeField]
	private List<UISprite> spriteList;
	
	private int spriteDepth = 20;
	
	
	
	public enum NumberAlign
    {
       LEFT,
       RIGHT,
       CENTER
    };



	/// <summary>
	/// Builds only if not yet initialized, using m_sNumberString + "_number" as the prefix for the
	/// digit object names.
	/// </summary>
	void Start () 
	{
		if(!m_bHasInit)
		{
			init(m_sNumberString+"_number", m_sNumberString, m_fScale, m_eAlignment);
		}
	}
	
	/// <summary>
	/// name prefixes each digit GameObject, n is the text to show, and scale is applied uniformly
	/// to this transform at the end.
	/// </summary>
	public void init(string name, string n, float scale, NumberAlign align)
	{
		Transform pivotTransform = transform.Find("Align_Pivot");
		GameObject pivotObj = pivotTransform != null ? pivotTransform.gameObject : null;
		if(pivotObj == null)
		{
			pivotObj = new GameObject("Align_Pivot");
		}
	
		alignPivot = pivotObj.transform;
		// Destroys old digit objects before new ones are made, so calling init again does not
		// stack sprites.
		clearChild(alignPivot);
	
		alignPivot.parent = transform;
		alignPivot.localPosition = Vector3.zero;
		alignPivot.localScale = Vector3.one;
	
		m_eAlignment = align;
		numberName = name;
		m_sNumberString = n;
		if(spriteList == null)
		{
			spriteList = new List<UISprite>();		
		}
		else
		{
			spriteList.Clear();
		}
	
		// Creates one sprite per character. A character with no matching case in updateNumber
		// keeps the "0" sprite name set here and adds no advance.
		for(int i = 0; i < n.Length; ++i)
		{
			createDigit(i);	
		}
	
		updateNumber();
	
		transform.localScale = Vector3.one * scale;
		m_bHasInit = true;
	}
	
	/// <summary>
	/// The left pivot makes localPosition.x the glyph's left edge, which is what updateNumber's
	/// running x assumes.
	/// </summary>
	void createDigit(int idx)
	{
		GameObject digit_obj = new GameObject(numberName + "_" + idx);
		digit_obj.transform.parent = alignPivot;
		digit_obj.transform.localPosition = new Vector3(0,0,0);
		
		digit_obj.AddComponent<UISprite>();
		UISprite digit_sprite = digit_obj.GetComponent<UISprite>();
		string path = UtilityConfig.instance.getUIComponentPath() + "WorldUI" + "/Atlas" +  "/UI_MainUINumberAtlas";
		UIAtlas myAtlas = Resources.Load(path, typeof(UIAtlas)) as UIAtlas;
		digit_sprite.atlas = myAtlas;
		digit_sprite.spriteName = NUMBER_PREFIX + "0";
		digit_sprite.pivot = UIWidget.Pivot.Left;
		digit_sprite.depth = spriteDepth;
		spriteList.Add(digit_sprite);
	}
	
	/// <summary>
	/// When the length matches, sprites are only renamed and repositioned; otherwise every sprite
	/// is destroyed and recreated.
	/// </summary>
	public void setNumber(string s)
	{
		if(s.Length != spriteList.Count)
		{
			if(spriteList == null)
			{
				spriteList = new List<UISprite>();		
			}
			else
			{
				spriteList.Clear();
			}
		
		
			alignPivot = transform.Find("Align_Pivot");
			clearChild(alignPivot);
		
			for(int i = 0; i < s.Length; ++i)
			{
				createDigit(i);	
			}
		}
		
		m_sNumberString = s;
		updateNumber();		
	}
	
	
	/// <summary>
	/// Collects the children first, then detaches them, then destroys them. Outside play mode it
	/// uses DestroyImmediate, because Destroy cannot be used in edit mode.
	/// </summary>
	void clearChild(Transform pivot)
	{
		if(pivot == null)
			return;
			
		
		List<GameObject> objList = new List<GameObject>();
	
		foreach(Transform t in pivot)
		{
			if(t != null)
			{
				objList.Add(t.gameObject);
			}
		}
		
		// Detaching removes the children from the pivot at once, so later lookups and child loops
		// do not see them while a deferred Destroy is still pending.
		pivot.DetachChildren();
		
		foreach(GameObject o in objList)
		{
			if(!Application.isPlaying)
			{
				DestroyImmediate(o);
			}
			else
			{
				Destroy(o);
			}
		}		
	}
	
	/// <summary>
	/// Puts each sprite at the running x, then advances by that glyph's width. For example, "1:2"
	/// places sprites at 0, 27 and 43, for a total width of 72.
	/// </summary>
	void updateNumber()
	{
		if(alignPivot == null)
		{
			alignPivot = transform.Find("Align_Pivot");
		}
		if(alignPivot == null)
		{
			GameObject obj = new GameObject();
			obj.name = "Align_Pivot";
			obj.transform.parent = transform;
			alignPivot = obj.transform;
		}
		
		int xpos = 0;
		alignPivot.localPosition = Vector3.zero;
		
		for(int i = 0; i < m_sNumberString.Length; ++i)
		{
			
			Vector3 pos = spriteList[i].transform.localPosition;
			pos.x = xpos;
			spriteList[i].transform.localPosition = pos;
			
			switch(m_sNumberString[i])
			{
				case '0':
					spriteList[i].spriteName= NUMBER_PREFIX + "0";
					xpos += SPRITE_LENGTH_0;
					break;
				case '1':
					spriteList[i].spriteName = NUMBER_PREFIX + "1";
					xpos += SPRITE_LENGTH_1;
					break;
				case '2':
					spriteList[i].spriteName = NUMBER_PREFIX + "2";
					xpos += SPRITE_LENGTH_2;
					break;
				case '3':
					spriteList[i].spriteName = NUMBER_PREFIX + "3";
					xpos += SPRITE_LENGTH_3;
					break;
				case '4':
					spriteList[i].spriteName = NUMBER_PREFIX + "4";
					xpos += SPRITE_LENGTH_4;
					break;
				case '5':
					spriteList[i].spriteName = NUMBER_PREFIX + "5";
					xpos += SPRITE_LENGTH_5;
					break;
				case '6':
					spriteList[i].spriteName = NUMBER_PREFIX + "6";
					xpos += SPRITE_LENGTH_6;
					break;
				case '7':
					spriteList[i].spriteName = NUMBER_PREFIX + "7";
					xpos += SPRITE_LENGTH_7;
					break;
				case '8':
					spriteList[i].spriteName = NUMBER_PREFIX + "8";
					xpos += SPRITE_LENGTH_8;
					break;
				case '9':
					spriteList[i].spriteName = NUMBER_PREFIX + "9";
					xpos += SPRITE_LENGTH_9;
					break;
				case ':':
					spriteList[i].spriteName = NUMBER_PREFIX + "colon";
					xpos += SPRITE_LENGTH_COLON;
					break;
				case '/':
					spriteList[i].spriteName = NUMBER_PREFIX + "slash";
					xpos += SPRITE_LENGTH_SLASH;
					break;

			}
			spriteList[i].MakePixelPerfect();
		}
		
		
		// Center shifts the pivot left by half the total width; integer division rounds toward
		// zero, so 72 gives -36. Right shifts by the full width, so the text ends at the origin.
		if(m_eAlignment == NumberAlign.CENTER)
		{
				alignPivot.localPosition += new Vector3(-xpos / 2, 0, 0);
		}
		else if(m_eAlignment == NumberAlign.RIGHT)
		{
				alignPivot.localPosition += new Vector3(-xpos, 0, 0);
		}
		

	}
	
	
	/// <summary>
	/// This loop, like those in hideNumber and showNumber, runs over m_sNumberString.Length and
	/// expects spriteList to have at least that many entries.
	/// </summary>
	public void	setNumberIconAlpha(float alpha)
	{
		for(int i = 0; i <m_sNumberString.Length; ++i)
		{
			spriteList[i].alpha = alpha;
		}		
	}
	
	void setNumberScale(float scale)
	{
		transform.localScale = Vector3.one * m_fScale;	
	}
	
	
	/// <summary>
	/// In edit mode Update runs when the scene changes, so this is how inspector edits to the
	/// string, scale or alignment get applied.
	/// </summary>
	void Update () 
	{
		if(m_bGenerateNow)
		{
			if(!m_bHasInit)
			{
				init(m_sNumberString+"_number", m_sNumberString, m_fScale, m_eAlignment);
			}
			else
			{
				setNumber(m_sNumberString);
				setNumberScale(m_fScale);
			}
			m_bGenerateNow = false;
		}
	}
	
	public void hideNumber()
	{
		for(int i = 0; i < m_sNumberString.Length; ++i)
		{
			spriteList[i].enabled = false;
		}
	}
	
	public void showNumber()
	{
		for(int i = 0; i < m_sNumberString.Length; ++i)
		{
			spriteList[i].enabled = true;
		}		
	}


}
