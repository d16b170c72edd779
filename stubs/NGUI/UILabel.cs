// Stand-in for NGUI's UILabel: a text widget that keeps its text and alignment; no font is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;

	public string text
	{
		get { return mText; }
		set { mText = value != null ? value : ""; }
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set { mAlignment = value; }
	}

	/// <summary>Readies the text settings for measuring; with no font there is nothing to ready.</summary>
	public void UpdateNGUIText () { }
}
