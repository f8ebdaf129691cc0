/*
 * Shows centred text in a full-screen window whose label, key object and animator are found on
 * first use under fixed child paths. Start turns the label's colour into a [RRGGBB] tag and sets
 * the label to white, so text set through SetText or Open keeps the original colour through that
 * tag. Open positions the label from the size of the text, then empties it and plays the open
 * animation.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class ScenarioFullScreenWindow : MonoBehaviour {

	UILabel mLabelText;
	UILabel labelText{
		get{
			return mLabelText ?? (mLabelText = Common.ComponentFindChild<UILabel>( gameObject, "Anim/Pivot/Lbl1_Serif"));
		}
	}

	GameObject mPeriodObject;
	GameObject m_period_object{
		get{
			return mPeriodObject ?? (mPeriodObject = Common.GoFindChild( gameObject, "Anim/Pivot/Key"));
		}
	}

	Animator mAnimator;
	Animator m_animator{
		get{
			return mAnimator ?? (mAnimator = Common.ComponentFindChild<Animator>( gameObject, "Anim"));
		}
	}

	string m_label_default_color;
	
	
	void Start(){
		Color c = labelText.color;
		// Each channel is scaled to 0-255 and truncated: colour (1, 0.5, 0) gives bytes FF, 7F, 00
		// and the tag [FF7F00].
		byte[] colors = new byte[] {(byte)(int)(c.r*255), (byte)(int)(c.g*255), (byte)(int)(c.b*255)};
		m_label_default_color = "[" + BitConverter.ToString(colors).Replace("-", string.Empty) + "]";
		mLabelText.color = Color.white;
	}

	/// <summary> ラベルにテキストを流し込む </summary>
	public void SetText(string text) {
		labelText.text = m_label_default_color + text;
	}

	/// <summary> 外部から開閉させるためのメソッド。 </summary>
	public void Open(string text)
	{
		m_period_object.SetActive(false);
		labelText.text = m_label_default_color + text;
		
		// The width uses the longest line with markup removed, since tags take up no visible
		// space.
		int maxTextCount = 0;
		string[] splits = text.Split('\n');
		foreach (var item in splits) {
			string text2 = RemoveBBCode(item);
			if( text2.Length > maxTextCount){
				maxTextCount = text2.Length;
			}
		}
		// Offsets the label so the text block is centred: font 20, no spacing, 10 characters and 3
		// lines give x = -100, y = 30.
		labelText.transform.localPosition = new Vector2(
			-(labelText.finalFontSize + labelText.spacingX) * maxTextCount / 2f,
			( labelText.finalFontSize + labelText.spacingY) * splits.Length / 2f - labelText.spacingY / 2f
		);
		// The label is emptied before the open animation plays.
		labelText.text = string.Empty;
		m_animator.Play("Open");
	}

	public void Close()
	{
		m_animator.Play("Close");
	}

	/// <summary> foreverの3点リーダが表示されるのを防ぐ為、一度falseにする必要があった。 </summary>
	public void ActivePeriod(bool _flag)
	{
		m_period_object.SetActive(_flag);
	}

	public static string RemoveBBCode(string _str)
	{
		// Each pattern unwraps one tag pair and keeps its content; .* is greedy, so the first
		// opening tag pairs with the last closing tag on the line. The last pattern removes
		// [rrggbb]...[-] colour tags.
		_str = Regex.Replace(_str, @"\[b\](.*)\[\/b\]", "$1", RegexOptions.IgnoreCase);
		_str = Regex.Replace(_str, @"\[i\](.*)\[\/i\]", "$1", RegexOptions.IgnoreCase);
		_str = Regex.Replace(_str, @"\[u\](.*)\[\/u\]", "$1", RegexOptions.IgnoreCase);
		_str = Regex.Replace(_str, @"\[s\](.*)\[\/s\]", "$1", RegexOptions.IgnoreCase);
		_str = Regex.Replace(_str, @"\[sub\](.*)\[\/sub\]", "$1", RegexOptions.IgnoreCase);
		_str = Regex.Replace(_str, @"\[sup\](.*)\[\/sup\]", "$1", RegexOptions.IgnoreCase);
		_str = Regex.Replace(_str, @"\[url=.*?\](.*)\[\/url\]", "$1", RegexOptions.IgnoreCase);
		_str = Regex.Replace(_str, @"\[[0-9a-f]{6}\](.*)\[\-\]", "$1", RegexOptions.IgnoreCase);
		return _str;
	}
}
