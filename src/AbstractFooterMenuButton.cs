/*
 * Gives footer menu scenes a nested generic helper that links scene names to button types and
 * button types to UIButtons. A caller passes the name-to-type table to the constructor, registers
 * buttons with AddButton, then calls SetCurrentScene to switch on the "Select" child of the button
 * for the current scene. SetEnable turns one button's BoxCollider on or off.
 */
#region Usings

using UnityEngine;
using System.Collections.Generic;

#endregion Usings

/// <summary>
/// フッターメニューボタン抽象クラス.
/// </summary>
public class AbstractFooterMenuButton : MonoBehaviour
{
	/// <summary>
	/// ボタンを管理するnametypeのクラス
	/// </summary>
	protected class ButtonItem<T> where T : struct
	{
		/// <summary>
		/// Holds the caller's dictionary itself, not a copy, so later changes the caller makes to
		/// it also change these lookups.
		/// </summary>
		private Dictionary<string, T>	m_scene_name_list;
		private Dictionary<T, UIButton> m_button_item_list	= new Dictionary<T, UIButton>();
	
		/// <summary>
		/// コンストラクタ( Typeとシーン名を結び付ける )
		/// </summary>
		/// <param name="_scene_name_list">シーン名とTypeの対応表</param>
		public ButtonItem( Dictionary<string, T> _scene_name_list )
		{
			m_scene_name_list	= _scene_name_list;
		}

		/// <summary>
		/// ボタンの追加
		/// </summary>
		/// <param name="_type">ボタンのType</param>
		/// <param name="_button">ボタン</param>
		public void AddButton(
			T		_type,
			UIButton	_button
		){
			// Null or destroyed buttons are not registered. Dictionary.Add throws if the same type
			// is added twice.
			if (_button)
			{
				m_button_item_list.Add(_type, _button);
			}
		}

		/// <summary>
		/// ボタンの選択表示
		/// </summary>
		/// <param name="_current_scene_name">現在のシーン名</param>
		public void SetCurrentScene(string _current_scene_name)
		{
			// Both lookups must succeed. An unknown scene name, or a type with no registered
			// button, changes nothing.
			if(		m_scene_name_list.ContainsKey(_current_scene_name)
				 && m_button_item_list.ContainsKey(m_scene_name_list[_current_scene_name]) )
			{
				UIButton button = m_button_item_list[m_scene_name_list[_current_scene_name]];
				
				if (button)
				{
					Transform select = button.transform.FindChild("Select");
					
					if (select)
					{
						select.gameObject.SetActive(true);
					}
				}
			}
		}

		/// <summary>
		/// ボタンのアクティブを切り替えられるようにする
		/// </summary>
		/// <param name="_type">ボタンのType</param>
		/// <param name="_flag">有効にするかどうか</param>
		public void SetEnable( T _type, bool _flag )
		{
			// The indexer throws KeyNotFoundException for a type that was never added.
			if( m_button_item_list[_type] )
			{
				BoxCollider box = m_button_item_list[_type].GetComponent<BoxCollider>();
				if( box )
				{
					box.enabled = _flag;
					// Switching the object off and on runs its components' OnDisable and OnEnable
					// callbacks once after the collider change.
					box.gameObject.SetActive(false);
					box.gameObject.SetActive(true);
				}
			}
		}
	}

}
