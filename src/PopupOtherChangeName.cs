/*
 * Runs the nickname entry popup. Load seeds the input from the cached nickname, or from the
 * default name text when the nickname is empty. OnChangeInput strips disallowed characters while
 * the player types. _UpdateInputName truncates the entry to eight characters and stores it in the
 * static m_name, which other code reads through setName. Agreeing plays a sound, commits the name
 * and calls yg's Execute when it is set, while back presses close the popup only in MULTI mode.
 */
using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// 名前変更ポップアップ.
/// </summary>
public class PopupOtherChangeName : PopupController
{
	const int MAX_NAME_LENGTH = 8;

	public enum eMode
	{
		MULTI = 0,
		SINGLE,
	}

	public static string setName
	{
		get { return m_name; }
	}

    [SerializeField] private UIInput					m_set_name;
    [SerializeField] private BoxCollider				m_cancel_button_hit; // 戻るボタンの入力を受けない為に必要.

	[SerializeField] private GameObject					m_multi;
	[SerializeField] private GameObject					m_single;

	/// <summary>
	/// This field is static, so the committed name outlives the popup instance; Load clears it and
	/// then sets it to the starting value.
	/// </summary>
	static string                                       m_name;

	/// <summary>
	/// Exactly one of the two layouts is active, and only MULTI lets the back actions close the
	/// popup.
	/// </summary>
	public void SetMode(eMode _mode)
	{
		m_multi.SetActive(_mode == eMode.MULTI);
		m_single.SetActive(_mode == eMode.SINGLE);
	}

	protected override void Load()
	{
		base.Load();
		m_name = null;

		if( string.IsNullOrEmpty( ServerCache.cacheUserData.nickname ) )
		{
			string defaultName = StaticTextLoader.GetCommonTextByKey( "DefaultName" );
			m_set_name.value = defaultName.Trim();
		}
		else
		{
			m_set_name.value = ServerCache.cacheUserData.nickname;
		}

		// The starting name also becomes the input's placeholder text.
		m_set_name.defaultText = m_set_name.value;
		m_name                 = m_set_name.value;
	}

    public void OnInputString()
    {
        _UpdateInputName();
    }

	void _UpdateInputName()
	{
		// For example, a 10-character entry becomes its first 8 characters, and that text is
		// written back into the field so the display and the stored name agree.
		if( m_set_name.value.Length <= MAX_NAME_LENGTH )
		{
			m_name = m_set_name.value;
		}
		else
		{
			m_name = m_set_name.value.Substring( 0, MAX_NAME_LENGTH );
			m_set_name.value = m_name;
		}
	}

    public void OnPressAgree()
    {
        SoundUtil.PlaySE_PositiveButton();
        _UpdateInputName();
        if( yg != null )
        {
			yg.Execute();
        }
    }

    public void OnPressBack()
    {
		// Android の入力パネルを閉じ、入力中の値が残ってしまう仕様に対応.
		if( m_set_name.value.Length > MAX_NAME_LENGTH )
		{
			m_set_name.value = m_set_name.value.Substring( 0, MAX_NAME_LENGTH );
		}

		// In SINGLE mode, back only truncates the text and the popup stays open.
		if( m_multi.activeInHierarchy )
		{
	        SoundUtil.PlaySE_NegativeButton();
	        Close( false );
		}
    }

	public override bool OnPushBackButton()
	{
		// This returns true only when the popup handled the back press by closing.
		if( !IsOpened() )
		{
			return false;
		}

		// Android の入力パネルを閉じ、入力中の値が残ってしまう仕様に対応.
		if( m_set_name.value.Length > MAX_NAME_LENGTH )
		{
			m_set_name.value = m_set_name.value.Substring( 0, MAX_NAME_LENGTH );
		}

		if( m_multi.activeInHierarchy )
		{
			SoundUtil.PlaySE_NegativeButton();
			Close( false );
			return true;
		}

		return false;
	}

	public void SetCancelButtonHitFlag( bool _flag )
	{
		// This switches the cancel button's collider, which decides whether the button receives
		// taps.
		m_cancel_button_hit.enabled = _flag;
	}

	public void OnChangeInput()
	{
		// Removes whitespace, UTF-16 surrogate code units (and so every character outside the
		// Basic Multilingual Plane), variation selectors and the other listed code point ranges.
		m_set_name.value = Regex.Replace(m_set_name.value, @"[\u2580-\u2E7F\u20E3\uD800-\uDFFF\uFE00-\uFE0F\s]", string.Empty);

		// Typing is capped at 12 characters here, looser than the 8 kept by _UpdateInputName,
		// which trims further on agree or back.
		if( m_set_name.value.Length > 12 )
		{
			m_set_name.value = m_set_name.value.Substring( 0, 12 );
		}
	}
}
