// Stands in for NGUI's UILabel: a widget showing text; it keeps the text, fonts, size, spacing,
// effect colour and alignment set on it. With no font renderer, the link lookup lays the glyphs
// out as cells of fontSize by fontSize.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] Font mTrueTypeFont;
	[SerializeField] UIFont mFont;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] int mSpacingX = 0;
	[SerializeField] int mSpacingY = 0;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = value; }
	}

	/// <summary>The size the text is drawn at; no shrinking is done here.</summary>
	public int finalFontSize
	{
		get { return mFontSize; }
	}

	public int spacingX
	{
		get { return mSpacingX; }
		set { mSpacingX = value; }
	}

	public int spacingY
	{
		get { return mSpacingY; }
		set { mSpacingY = value; }
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont; }
		set { mTrueTypeFont = value; }
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set { mFont = value; }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { mEffectColor = value; }
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set { mAlignment = value; }
	}

	/// <summary>The text as it is laid out; with no font to wrap it by, the text itself.</summary>
	public string processedText
	{
		get { return mText; }
	}

	/// <summary>Lays the text out now; there is no font here, so nothing changes.</summary>
	public void ProcessText()
	{
	}

	/// <summary>The url of the [url=...] link under the given world position, or null when none is there.</summary>
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		string shown = processedText;
		if (string.IsNullOrEmpty(shown) || mFontSize <= 0) return null;

		Vector3 local = transform.InverseTransformPoint(worldPos);
		Vector3[] c = localCorners;
		if (local.x < c[0].x || local.x > c[2].x || local.y < c[0].y || local.y > c[2].y) return null;
		int line = Mathf.FloorToInt((c[2].y - local.y) / mFontSize);
		int column = Mathf.FloorToInt((local.x - c[0].x) / mFontSize);

		// Walks the text with the markup taken out, tracking the link each visible character is in.
		string url = null;
		int row = 0, col = 0;
		for (int i = 0; i < shown.Length; )
		{
			Match m = s_tag.Match(shown, i);
			if (m.Success && m.Index == i)
			{
				if (m.Groups["url"].Success) url = m.Groups["url"].Value;
				else if (m.Value.ToLowerInvariant() == "[/url]") url = null;
				i += m.Length;
				continue;
			}
			char ch = shown[i++];
			if (ch == '\n') { ++row; col = 0; continue; }
			if (row == line && col == column) return url;
			++col;
		}
		return null;
	}

	static readonly Regex s_tag = new Regex(@"\[(?:url=(?<url>[^\]]*)|/url|[0-9A-Fa-f]{6}|[0-9A-Fa-f]{8}|-|/?[bisuc]|sub|/sub|sup|/sup)\]", RegexOptions.IgnoreCase);
}
