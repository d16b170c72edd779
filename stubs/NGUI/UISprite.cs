// Stand-in for NGUI's UISprite, UIAtlas and UISpriteData: a widget showing one named sprite of an
// atlas. The atlas keeps its list of sprite entries; art that is absent reads as a blank sprite.
using System.Collections.Generic;
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	/// <summary>
	/// The atlas entry for the sprite name. The atlas art is absent here, so a sprite the atlas
	/// does not list (or with no atlas) reads as a blank one of the widget's own size.
	/// </summary>
	public UISpriteData GetAtlasSprite ()
	{
		UISpriteData sd = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
		if (sd == null)
		{
			sd = new UISpriteData();
			sd.name = mSpriteName;
			sd.width = mWidth;
			sd.height = mHeight;
		}
		return sd;
	}

	/// <summary>Sizes the widget to its sprite's pixels.</summary>
	public override void MakePixelPerfect ()
	{
		UISpriteData sd = GetAtlasSprite();
		if (sd != null) SetDimensions(sd.width, sd.height);
	}
}

[System.Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int x = 0;
	public int y = 0;
	public int width = 0;
	public int height = 0;
}

public class UIAtlas : MonoBehaviour
{
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

	public List<UISpriteData> spriteList
	{
		get { return mSprites; }
		set { mSprites = value; }
	}

	public UISpriteData GetSprite (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData sd in mSprites)
			if (sd != null && sd.name == name) return sd;
		return null;
	}
}
