/*
 * Shows a name and description in two labels, taken from a skill id looked up in the server cache,
 * from option or ability info, or from raw strings. Any lookup that fails or yields an id of zero
 * or less falls back to shared default text, which is read from the text loader once and kept in
 * static fields. Independently, Update shows or hides a linked view object each frame depending on
 * whether the button's state is in a configurable list, which starts with only Pressed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkillMessage : MonoBehaviour
{
	public enum SkillType
	{
		/// <summary>
		/// きずなスキル
		/// </summary>
		KizunaSkill,
		/// <summary>
		/// 追加オプション
		/// </summary>
		Option,
	}

	[SerializeField]
	UILabel m_name_label;
	[SerializeField]
	UILabel m_content_label;
	[SerializeField]
	UIButton m_button;
	[SerializeField]
	GameObject m_view_object;  //このコンポーネントの持っていない情報を表示するオブジェクト

	/// <summary>
	/// Seeded with Pressed in the constructor, so by default the view object is visible only while
	/// the button is held; the Add, Remove and Clear methods edit this list.
	/// </summary>
	[SerializeField]
	readonly List<UIButtonColor.State> m_show_states;

	/// <summary>
	/// 表示するスキルのデータ
	/// </summary>
	struct SkillContent
	{
		public readonly int Id;
		public readonly string Name;
		public readonly string Desc;

		public SkillContent(int _id, string _name, string _desc)
		{
			Id = _id;
			Name = _name;
			Desc = _desc;
		}
	}

	/// <summary>
	/// Static, so the default texts are fetched once and shared by every instance; s_mLoadedDefault
	/// is set only after both are stored.
	/// </summary>
	private static string s_mDefaultName;
	private static string s_mDefaultContent;
	private static bool s_mLoadedDefault;

	public SkillMessage()
	{
		m_show_states = new List<UIButtonColor.State>
		{
			UIButtonColor.State.Pressed
		};
	}

	private static void LoadDefaultMessage()
	{
		string skillDefaultName = StaticTextLoader.GetCommonTextByKey("SkillMessage_DefaultName");
		s_mDefaultName = skillDefaultName;
		string skillDefaultContent = StaticTextLoader.GetCommonTextByKey("SkillMessage_DefaultContent");
		s_mDefaultContent = skillDefaultContent;
        s_mLoadedDefault = true;
	}

	/// <summary>
	/// 説明不明用のメッセージを出す
	/// </summary>
	private void SetMessageDefault()
	{
		if (!s_mLoadedDefault)
			LoadDefaultMessage();
		// Each label is optional, and an unassigned one is skipped.
		if (m_name_label)
			m_name_label.text = s_mDefaultName;
		if (m_content_label)
			m_content_label.text = s_mDefaultContent;
	}

	/// <summary>
	/// 情報を直接入力する
	/// </summary>
	/// <param name="_name"></param>
	/// <param name="_contents"></param>
	public void SetMessage(string _name, string _contents)
	{
		if (m_name_label)
			m_name_label.text = _name;
		if (m_content_label)
			m_content_label.text = _contents;
	}

	/// <summary>
	/// メッセージ表示
	/// </summary>
	/// <param name="_skill_id">スキルID</param>
	/// <param name="_skill_type"></param>
	public void SetMessage(int _skill_id, SkillType _skill_type = SkillType.KizunaSkill)
	{
		var skill_content = LoadSkill(_skill_id, _skill_type);
		// A not-found result carries id 0, so its placeholder strings are never shown; the default
		// text replaces them, as it does for any stored id of zero or less.
		if (skill_content.Id <= 0)
		{
			SetMessageDefault();
			return;
		}

		if (m_name_label)
			m_name_label.text = skill_content.Name;
		if (m_content_label)
			m_content_label.text = skill_content.Desc;
	}

	/// <summary>
	/// メッセージ表示
	/// </summary>
	/// <param name="_option_info"></param>
	public void SetMessage(GameClass.OptionInfo _option_info)
	{
		// Null info and ids of zero or less take the default message path.
		if (_option_info == null || _option_info.id <= 0)
		{
			SetMessageDefault();
			return;
		}

		SetMessage(_option_info.name, _option_info.desc);
	}

	/// <summary>
	/// メッセージ表示
	/// </summary>
	/// <param name="_skill_ability_info"></param>
	public void SetMessage(GameClass.SkillAbilityInfo _skill_ability_info)
	{
		if (_skill_ability_info == null || _skill_ability_info.id <= 0)
		{
			SetMessageDefault();
			return;
		}

		SetMessage(_skill_ability_info.name, _skill_ability_info.desc);
	}

	/// <summary>
	/// ベースとなるラベルを決めます
	/// </summary>
	/// <param name="_name_label">名称表示ラベル</param>
	/// <param name="_content_label">説明ラベル</param>
	public void SetLabel(UILabel _name_label, UILabel _content_label)
	{
		m_name_label = _name_label;
		m_content_label = _content_label;
	}

	/// <summary>
	/// ベースとなるボタン設定する
	/// </summary>
	/// <param name="_button"></param>
	public void SetButton(UIButton _button)
	{
		m_button = _button;
	}

	/// <summary>
	/// 操作対象になるゲームオブジェクトのセット
	/// </summary>
	/// <param name="_game_object"></param>
	public void SetViewObject(GameObject _game_object)
	{
		m_view_object = _game_object;
	}

	//ラベル、ボタンのアクセス
	public UIButton GetButton()
	{
		return m_button;
	}
	public UILabel GetNameLabel()
	{
		return m_name_label;
	}
	public UILabel GetContentLabel()
	{
		return m_content_label;
	}
	public GameObject GetViewObject()
	{
		return m_view_object;
	}

	/// <summary>
	/// _show_stateのステートを条件に追加する
	/// </summary>
	/// <param name="_show_state"></param>
	public void AddShowState(UIButtonColor.State _show_state)
	{
		// Duplicates are ignored, so each state is listed once.
		if (m_show_states.Contains(_show_state))
			return;
		m_show_states.Add(_show_state);
	}

	/// <summary>
	/// _show_stateのステートを条件から取り除く
	/// </summary>
	/// <param name="_show_state"></param>
	public void RemoveShowState(UIButtonColor.State _show_state)
	{
		if (m_show_states.Contains(_show_state))
			m_show_states.Remove(_show_state);
	}

	public void ClearShowState()
	{
		m_show_states.Clear();
	}

	public bool ContainsShowState(UIButtonColor.State _show_state)
	{
		return m_show_states.Contains(_show_state);
	}

	public UIButtonColor.State[] GetShowStates()
	{
		// Returns a new array, so changes to it leave the list untouched.
		return m_show_states.ToArray();
	}

	/// <summary>
	/// スキルを取得する
	/// </summary>
	/// <param name="_skill_id">スキルID</param>
	/// <param name="_skill_type"></param>
	/// <returns></returns>
	private SkillContent LoadSkill(int _skill_id, SkillType _skill_type)
	{
		switch (_skill_type)
		{
			case SkillType.KizunaSkill:
				// KizunaSkill reads the ability cache and Option searches option_datas for the
				// first matching id; any other type also yields id 0.
				var skill_ability = ServerCache.GetAbilitySkill(_skill_id);
				var skill = skill_ability != null ?
					new SkillContent(skill_ability.id, skill_ability.name, skill_ability.desc) :
					new SkillContent(0, "KizunaErrorName", "KizunaErrorDesc");
				return skill;
			case SkillType.Option:
					var option_info = ServerCache.cacheGameData.option_datas.FirstOrDefault(_option => _option.id == _skill_id);
				var option = option_info != null ?
					new SkillContent(option_info.id, option_info.name, option_info.desc) :
					new SkillContent(0, "OptionErrorName", "OptionErrorDesc");
				return option;
			default:
				return new SkillContent(0, "Error", "Error");
		}
	}

	/// <summary>
	/// 有効なボタンステートかどうか
	/// </summary>
	/// <returns></returns>
	private bool GetViewActive()
	{
		// True when the button's current state equals any listed state; an empty list always hides
		// the view object.
		foreach (var state in m_show_states)
			if (m_button.state == state)
				return true;
		return false;
	}

	public void Update()
	{
		// Without a view object nothing is toggled.
		if (m_view_object)
			m_view_object.SetActive(GetViewActive());
	}
}
