// Stands in for NGUI's UISprite: a widget showing one named sprite of an atlas; it keeps the
// atlas and sprite name set on it.
using UnityEngine;

public class UISprite : UIBasicSprite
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

	/// <summary>Also takes the sprite's own size from the atlas, for simple and filled sprites.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UISpriteData sd = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
		if (sd == null || (type != Type.Simple && type != Type.Filled)) return;
		width = sd.width;
		height = sd.height;
	}
}
