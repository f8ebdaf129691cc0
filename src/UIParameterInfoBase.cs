/*
 * Base for parameter panels that map each eLabelType to a child UILabel path and draw values a
 * subclass stores in m_label_values. A static constructor builds the type-to-path table once by
 * joining a section path with a label suffix. The SetLabel overloads take either the stored value
 * or a new one, write it as text, and optionally recolor the label or show/hide its object. Each
 * label is resolved through the inherited ParseObject on every call; nothing is cached per label.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIParameterInfoBase : UIGameObjectParser
{
	/// <summary>
	/// 表示オブジェクトの種類
	/// </summary>
	public enum eLabelType
	{
		/// <summary>		[string] 名前	</summary>
		NAME,
		/// <summary>		[number] 武器レベル・現在値	</summary>
		WEAPON_LEVEL_NOW,
		/// <summary>		[number] 武器レベル・限界突破で追加されるレベル	</summary>
		WEAPON_LEVEL_ORIGIN,
		/// <summary>		[number] 武器レベル・最大値	</summary>
		WEAPON_LEVEL_MAX,
		/// <summary>		[number] Hp・現在値	</summary>
		HP_NOW,
		/// <summary>		[number] Hp・限界突破分を除いた値	</summary>
		HP_ORIGIN,
		/// <summary>		[number] 攻撃力・現在値	</summary>
		ATK_NOW,
		/// <summary>		[number] 攻撃力・限界突破分を除いた値	</summary>
		ATK_ORIGIN,
		/// <summary>		[number] 属性攻撃力・現在値	</summary>
		ATK_ELEM_NOW,
		/// <summary>		[number] 属性攻撃力・限界突破分を除いた値	</summary>
		ATK_ELEM_ORIGIN,
		/// <summary>		[string] 属性攻撃力・属性名	</summary>
		ATK_ELEM_NAME,
		/// <summary>		[number] 防御力・現在値	</summary>
		DEF_NOW,
		/// <summary>		[number] 防御力・限界突破分を除いた値	</summary>
		DEF_ORIGIN,
		/// <summary>		[number] 必要エーテル・現在値	</summary>
		COST_ETHER_NOW,
		/// <summary>		[number] 必要エーテル・限界突破分を除いた値	</summary>
		COST_ETHER_ORIGIN,
		/// <summary>		[number] 限界突破回数・現在値	</summary>
		WEAPON_COST_LIB_RELEASE_NOW,
		/// <summary>		[number] 限界突破回数・制限値	</summary>
		WEAPON_COST_LIB_RELEASE_ORIGIN,
		/// <summary>		[string] 秘伝名	</summary>
		ARCANA_NAME,
		
		/// <summary>		[string] スキルタイプ名	</summary>
		ABILITY_TYPE_NAME,

		/// <summary>		[string] 性別タイプ名	</summary>
		GENDER,
	}

	/// <summary>
	/// 表示オブジェクトのパス
	/// </summary>
	public const string PATH_NAME				= "Name";
	public const string PATH_CLASS_LEVEL		= "ClassLevel";

	public const string PATH_HP					= "Hp";
	public const string PATH_ATK				= "Atk";
	public const string PATH_ATK_ATTR			= "Atk/TypeAtk";
	public const string PATH_DEF				= "Def";
	public const string PATH_COST				= "Cost";
	public const string PATH_COST_LIB_REMAIN	= "CostLib_Remained";

	public const string PATH_ARCANA				= "Arcana/Arcana1";
	public const string PATH_ABILITY_TYPE		= "StoryType/StoryType1";

	/// <summary>
	/// Suffixes appended to a section path to reach one label; PATH_HP + LABEL_NOW gives
	/// "Hp/Lbl1_Count".
	/// </summary>
	public const string LABEL_NOW				= "/Lbl1_Count";
	public const string LABEL_ORIGIN			= "/Lbl1_Origin";
	public const string LABEL_MAX				= "/Lbl1_Max";
	public const string LABEL_TYPE_NAME			= "/Lbl1_Type";
	public const string LABEL_NAME				= "/Lbl1_Name";

	/// <summary>
	/// The cost-liberation gauge roots and the air-attack icon path are not in the label table;
	/// subclasses pass them to ParseObject directly.
	/// </summary>
	public const string PATH_COSTLIB_HP			= "Hp/CostLiberation";
	public const string PATH_COSTLIB_ATK		= "Atk/CostLiberation";
	public const string PATH_COSTLIB_DEF		= "Def/CostLiberation";

	// 性別
	public const string PATH_GENDER				= "Sexuality/SexualityType1";
	public const string LABEL_GENDER			= "/Lbl1_Content";
	
	/// <summary>
	/// 空中攻撃可能かどうか表示するアイコンのパス
	/// </summary>
	public const string PATH_AIRATTACK				= "UnitAttackType";
	public const string ICON_AIRATTACK				= "/AirAttack";

	/// <summary>
	/// UILabelが格納されたDictionary
	/// </summary>
	protected Dictionary<eLabelType, object> m_label_values;

	/// <summary>
	/// 各labelのパス
	/// </summary>
	protected static readonly Dictionary<eLabelType, string> m_label_path_list;

	/// <summary>
	/// Leaves m_label_values unset. A subclass must fill it before any SetLabel call, since every
	/// overload reads it first.
	/// </summary>
	public UIParameterInfoBase(Transform _parent)
		: base(_parent)
	{
	}

	/// <summary>
	/// 初期化
	/// </summary>
	static UIParameterInfoBase()
	{
		// Each of the twenty eLabelType members gets exactly one entry here, so the path indexer
		// never misses. A duplicate Add would throw during type initialization.
		Dictionary<eLabelType, string> m_label_path_list_work = new Dictionary<eLabelType, string>();
		m_label_path_list_work.Add(eLabelType.NAME						, PATH_NAME + LABEL_NAME	);
		
		m_label_path_list_work.Add(eLabelType.WEAPON_LEVEL_NOW			, PATH_CLASS_LEVEL + LABEL_NOW		);
		m_label_path_list_work.Add(eLabelType.WEAPON_LEVEL_ORIGIN		, PATH_CLASS_LEVEL + LABEL_ORIGIN	);
		m_label_path_list_work.Add(eLabelType.WEAPON_LEVEL_MAX			, PATH_CLASS_LEVEL + LABEL_MAX		);

		m_label_path_list_work.Add(eLabelType.HP_NOW					, PATH_HP + LABEL_NOW		);
		m_label_path_list_work.Add(eLabelType.HP_ORIGIN					, PATH_HP + LABEL_ORIGIN	);
		
		m_label_path_list_work.Add(eLabelType.ATK_NOW					, PATH_ATK + LABEL_NOW		);
		m_label_path_list_work.Add(eLabelType.ATK_ORIGIN				, PATH_ATK + LABEL_ORIGIN	);
		
		// The elemental-attack labels sit one level deeper; ATK_ELEM_NAME resolves to
		// "Atk/TypeAtk/Lbl1_Type".
		m_label_path_list_work.Add(eLabelType.ATK_ELEM_NOW				, PATH_ATK_ATTR + LABEL_NOW		);
		m_label_path_list_work.Add(eLabelType.ATK_ELEM_ORIGIN			, PATH_ATK_ATTR + LABEL_ORIGIN	);
		m_label_path_list_work.Add(eLabelType.ATK_ELEM_NAME				, PATH_ATK_ATTR + LABEL_TYPE_NAME	);
		
		m_label_path_list_work.Add(eLabelType.DEF_NOW					, PATH_DEF + LABEL_NOW);
		m_label_path_list_work.Add(eLabelType.DEF_ORIGIN				, PATH_DEF + LABEL_ORIGIN);
		
		m_label_path_list_work.Add(eLabelType.COST_ETHER_NOW			, PATH_COST + LABEL_NOW);
		m_label_path_list_work.Add(eLabelType.COST_ETHER_ORIGIN			, PATH_COST + LABEL_ORIGIN);
		
		m_label_path_list_work.Add(eLabelType.WEAPON_COST_LIB_RELEASE_NOW	, PATH_COST_LIB_REMAIN + LABEL_NOW	);
		m_label_path_list_work.Add(eLabelType.WEAPON_COST_LIB_RELEASE_ORIGIN, PATH_COST_LIB_REMAIN + LABEL_ORIGIN);

		m_label_path_list_work.Add(eLabelType.ARCANA_NAME				, PATH_ARCANA + LABEL_NAME);

		m_label_path_list_work.Add(eLabelType.ABILITY_TYPE_NAME			, PATH_ABILITY_TYPE + LABEL_NAME);

		m_label_path_list_work.Add(eLabelType.GENDER			, PATH_GENDER + LABEL_GENDER);


		// readonly対応で、staticコンストラクタによる初期化に変更
		m_label_path_list = m_label_path_list_work;
	}

	/// <summary>
	/// 表示テキストを変更する
	/// </summary>
	/// <param name="_label_type">変更するType</param>
	/// <param name="_value">変更する文字</param>
	/// <param name="_color">カラー</param>
	public void SetLabel(eLabelType _label_type, object _value = null, Color? _color = null)
	{
		// A type with neither a stored value nor a new one is left untouched. A passed value is
		// drawn without replacing the stored one, so a later call with no value redraws the stored
		// value. A new value is also drawn for a type absent from m_label_values.
		if (!m_label_values.ContainsKey(_label_type) && _value == null)
			return;

		SetLabelValue(_label_type, _value??m_label_values[_label_type]);
		// Color is applied only when given; otherwise the label keeps its current color.
		if (_color != null)
			SetLabelColor(_label_type, (Color)_color);
	}

	/// <summary>
	/// 表示テキストを変更する
	/// </summary>
	/// <param name="_label_type">変更するType</param>
	/// <param name="_color">カラー</param>
	/// <remarks>値が渡されていない場合は現在の値を配置する</remarks>
	public void SetLabel(eLabelType _label_type, Color _color)
	{
		// Redraws the stored value and recolors it. A type with nothing stored is ignored
		// entirely, including the color.
		if (!m_label_values.ContainsKey(_label_type)) 
			return;
		
		SetLabelValue(_label_type, m_label_values[_label_type]);
		SetLabelColor(_label_type, _color);
	}


	/// <summary>
	/// 表示テキストを変更する(bool用)
	/// </summary>
	/// <param name="_label_type">変更するType</param>
	/// <param name="_flag">表示非表示</param>
	public void SetLabel(eLabelType _label_type, bool _flag)
	{
		// Requires a stored value even though only the label's GameObject is shown or hidden; a
		// missing object is skipped.
		if (!m_label_values.ContainsKey(_label_type))
			return;

		GameObject obj = GetLabelGameObject(_label_type);
		
		if (obj)
			obj.SetActive(_flag);
	}


	public GameObject GetLabelGameObject(eLabelType _label_type)
	{
		return ParseObject<GameObject>(m_label_path_list[_label_type]);
	}

	/// <summary>
	/// 表示label取得(差し替え用)
	/// </summary>
	/// <param name="_val">差し替える値</param>
	private void SetLabelValue(eLabelType _label_type, object _val)
	{
		// A label missing at the path is skipped silently.
		UILabel label = ParseObject<UILabel>(m_label_path_list[_label_type]);
		if (label != null)
		{
			switch ( _label_type )
			{
				// These types are parsed as integers and formatted by
				// OKUtility.ChangeParamToViewString, so their values must print as integer text or
				// int.Parse throws. All other types use ToString, which lets ATK_ELEM_NOW carry a
				// string such as "25%".
				case eLabelType.HP_NOW:
				case eLabelType.HP_ORIGIN:
				case eLabelType.ATK_NOW:
				case eLabelType.ATK_ORIGIN:
				case eLabelType.DEF_NOW:
				case eLabelType.DEF_ORIGIN:
					label.text = string.Empty + OKUtility.ChangeParamToViewString(int.Parse(_val.ToString()));
					break;
				default:
					label.text = _val.ToString();
					break;
			}
		}
	}

	/// <summary>
	/// 表示label取得(カラー変更用)
	/// </summary>
	/// <param name="_color">差し替えるカラー</param>
	private void SetLabelColor(eLabelType _label_type, Color _color)
	{
		UILabel label = ParseObject<UILabel>(m_label_path_list[_label_type]);
		if (label != null)
			label.color = _color;
	}

}
