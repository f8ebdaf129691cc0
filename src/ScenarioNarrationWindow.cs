/*
 * Narration text window that opens once and stays open while its text is cleared or replaced. The
 * label, key object and animator are found on first use under fixed child paths. Start stores the
 * label colour as a [RRGGBB] prefix that SetText puts before each text, and sets the label itself
 * to white. m_is_open makes Open and Close play their animations only when the state actually
 * changes.
 */
using UnityEngine;
using System;

public class ScenarioNarrationWindow: MonoBehaviour {

	UILabel mLabelText;
	UILabel labelText{
		get{
			if( mLabelText == null) {
				mLabelText = Common.ComponentFindChild<UILabel>( gameObject, "Anim/Pivot/Lbl1_Serif");
			}
			return mLabelText;
		}
	}

	GameObject mPeriodObject;
	GameObject m_period_object{
		get{
			if( mPeriodObject == null) {
				mPeriodObject = Common.GoFindChild( gameObject, "Anim/Pivot/Key");
			}
			return mPeriodObject;
		}
	}

	Animator mAnimator;
	Animator m_animator{
		get{
			if( mAnimator == null) {
				mAnimator = Common.ComponentFindChild<Animator>( gameObject, "Anim");
			}
			return mAnimator;
		}
	}

	string m_label_default_color;
	/// <summary>
	/// Set by Open and Close and reported by IsOpened.
	/// </summary>
	bool m_is_open = false;
	
	void Start(){
		Color c = labelText.color;
		byte[] colors = new byte[] {(byte)(int)(c.r*255), (byte)(int)(c.g*255), (byte)(int)(c.b*255)};
		m_label_default_color = "[" + BitConverter.ToString(colors).Replace("-", string.Empty) + "]";
		mLabelText.color = Color.white;
	}

	/// <summary> ラベルにテキストを流し込む </summary>
	public void SetText(string text) {
		labelText.text = m_label_default_color + text;
	}

	/// <summary> 外部から開閉させるためのメソッド。 </summary>
	public void Open(){
		if (m_is_open == false) {
			m_period_object.SetActive(false);
			labelText.text = string.Empty;
			m_animator.Play("Open");
			m_is_open = true;
		}
	}

	/// <summary> テキスト表示を消去しますが、閉じません。 </summary>
	public void ClearText()
	{
		// Unlike Open, this changes neither the animator nor m_is_open.
		m_period_object.SetActive(false);
		labelText.text = string.Empty;
	}

	/// <summary> 閉じます </summary>
	public void Close()
	{
		if (m_is_open == true) {
			m_animator.Play("Close");
			m_is_open = false;
		}
	}

	public bool IsOpened() {
		return m_is_open;
	}

	/// <summary> foreverの3点リーダが表示されるのを防ぐ為、一度falseにする必要があった。 </summary>
	public void ActivePeriod(bool flag)
	{
		m_period_object.SetActive(flag);
	}
}
