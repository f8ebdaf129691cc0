// Stands in for NGUI's UIAtlas: a texture (through its material) and the list of named sprites
// cut from it.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[SerializeField] Material material;
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

	public List<UISpriteData> spriteList
	{
		get { return mSprites; }
	}

	public Texture texture
	{
		get { return material != null ? material.mainTexture : null; }
	}

	internal UISpriteData GetSprite(string name)
	{
		return mSprites.Find(sd => sd != null && sd.name == name);
	}
}
