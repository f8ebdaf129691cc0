// Stands in for NGUI's UILabel: a widget showing text; it keeps the text, font, size, effect
// colour and alignment set on it. With no font renderer, glyphs are laid out as fixed cells of
// fontSize by fontSize for the link lookup.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] Font mTrueTypeFont;
	[SerializeField] UIFont mFont;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] int mSpacingX = 0;
	[SerializeField] int mSpacingY = 0;

	string m_processed_text;

	public string text
	{
		get { return mText; }
		set
		{
			string v = value ?? "";
			if (mText != v)
			{
				mText = v;
				MarkAsChanged();
			}
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { if (mFontSize != value) { mFontSize = value; MarkAsChanged(); } }
	}

	/// <summary>The size the text is drawn at; no shrinking is done here.</summary>
	public int finalFontSize
	{
		get { return mFontSize; }
	}

	public int spacingX
	{
		get { return mSpacingX; }
		set { if (mSpacingX != value) { mSpacingX = value; MarkAsChanged(); } }
	}

	public int spacingY
	{
		get { return mSpacingY; }
		set { if (mSpacingY != value) { mSpacingY = value; MarkAsChanged(); } }
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont; }
		set { if (mTrueTypeFont != value) { mTrueTypeFont = value; MarkAsChanged(); } }
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set { if (mFont != value) { mFont = value; MarkAsChanged(); } }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { if (mEffectStyle != value) { mEffectStyle = value; MarkAsChanged(); } }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { if (mEffectColor != value) { mEffectColor = value; MarkAsChanged(); } }
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set { if (mAlignment != value) { mAlignment = value; MarkAsChanged(); } }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { if (mOverflow != value) { mOverflow = value; MarkAsChanged(); } }
	}

	/// <summary>The text as it is laid out, rebuilt after each change.</summary>
	public string processedText
	{
		get
		{
			if (m_processed_text == null) ProcessText();
			return m_processed_text;
		}
	}

	public override void MarkAsChanged()
	{
		base.MarkAsChanged();
		m_processed_text = null;
	}

	public void ProcessText()
	{
		m_processed_text = mText.Replace("\\n", "\n");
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
