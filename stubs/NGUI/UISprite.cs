// Stand-in for NGUI's UISprite, UIAtlas and UISpriteData: a widget showing one named sprite of an
// atlas. The atlas art is absent, so every sprite reads as a blank one.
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
	/// The atlas entry for the sprite name. The atlas art is absent here, so every sprite reads as
	/// a blank one of the widget's own size.
	/// </summary>
	public UISpriteData GetAtlasSprite ()
	{
		UISpriteData sd = new UISpriteData();
		sd.width = mWidth;
		sd.height = mHeight;
		return sd;
	}

	/// <summary>Sizes the widget to its sprite's pixels: a blank sprite has the widget's size already.</summary>
	public void MakePixelPerfect () { }
}

[System.Serializable]
public class UISpriteData
{
	public int width = 0;
	public int height = 0;
}

/// <summary>The atlas the sprites come from; its art is absent here.</summary>
public class UIAtlas : MonoBehaviour
{
}
