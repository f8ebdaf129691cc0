/*-----------------------------------*/
/**
 * 編成ユニットスクロールリスト用ユニットアイコンクラス
 */
using UnityEngine;

/// <summary>
/// An icon in the deck-edit unit list. It keeps its unit and an optional linked icon, and shows the
/// unit's level on a child label.
/// </summary>
public class EditDeckUnitIcon : MonoBehaviour
{
	/*-----------------------------------*/
	/* 定数 */
	/*-----------------------------------*/
	private const string LABEL_LEVEL	 = "LabelLevel";
	private const string LABEL_COST = "LabelMana";

	/*-----------------------------------*/
	/* メンバ変数 */
	/*-----------------------------------*/
	private GameClass.UserUnit		m_unit = null;
	/// <summary>
	/// Another icon linked to this one; it is set only through SetRelationIcon.
	/// </summary>
	private EditDeckUnitIcon		m_relation_icon = null;

	/*-----------------------------------*/
	/* プロパティ */
	/*-----------------------------------*/
	public GameClass.UserUnit		unit			{get{return m_unit;}}
	public EditDeckUnitIcon		relationIcon	{get{return m_relation_icon;}}
	/**
	 * 初期化
	 */
	public void Init(GameClass.UserUnit _unit, Transform _parent)
	{
		m_unit = _unit;
		// Setting transform.parent keeps the world position, so ResetTransform then zeroes the
		// local position, rotation and scale to place the icon at the parent's origin.
		this.transform.parent = _parent;
		ResetTransform();

		//表示設定
		SetLevel(m_unit.level);
	}

	/**
	 * Transformをリセット
	 */
	public void ResetTransform()
	{
		this.transform.localPosition = Vector3.zero;
		this.transform.localScale = Vector3.one;
		this.transform.localEulerAngles = Vector3.zero;
	}



	/**
	 * 関連アイコンをセット（表示用ユニットと関連付けするため）
	 */
	public void SetRelationIcon(EditDeckUnitIcon _relationIcon)
	{
		m_relation_icon = _relationIcon;
	}
	/*-----------------------------------*/
	/* 関数 */
	/*-----------------------------------*/
	/**
	 * コストセット
	 */
	private void SetCost(int _mana)
	{
		// Finds the direct child named LABEL_COST and writes the mana value; if that child has no
		// UILabel, the method returns without writing.
		UILabel	label = (this.transform.FindChild(LABEL_COST)).GetComponent<UILabel>();
		if (label == null)
		{
			return;
		}
		label.text = _mana.ToString();
	}

	/**
	 * レベルセット
	 */
	private void SetLevel(int _level)
	{
		// Same lookup as SetCost, but for the child named LABEL_LEVEL; Init calls this with the
		// unit's level.
		UILabel label = (this.transform.FindChild(LABEL_LEVEL)).GetComponent<UILabel>();
		if (label == null)
		{
			return;
		}
		label.text = _level.ToString();
	}
}
