using UnityEngine;

public class SortId : MonoBehaviour
{
	/// <summary>
	/// 切替IDその他
	/// </summary>
	public enum eSortId : int
	{
		NONE = -1,		// 未設定

		// レアリティはカード一覧の一部で使われます
		// カードが追加されたら、このリストの下に追加してください

		// パラメータ項目
		PARAM_RARITY,	// カードに対するレアリティでソートする
		PARAM_LEVEL,	// カードに対するレベルでソートする
		PARAM_COST,		// カードに対するコストでソートする
		PARAM_HP,		// カードに対するHPでソートする
		PARAM_ATK,		// カードに対するATKでソートする
		PARAM_DEF,		// カードに対するDEFでソートする
		PARAM_BASE_LEVEL, // カードに対する入手した時の基本レベルでソートする

		// 得意武器項目
		WEAPON_DUAL,	// カードに対する得意武器でソートする
		WEAPON_KNUCKLE,	// カードに対する得意武器でソートする
		WEAPON_SWORD,	// カードに対する得意武器でソートする
		WEAPON_HAMMER,	// カードに対する得意武器でソートする
		WEAPON_BOW,		// カードに対する得意武器でソートする
		WEAPON_STAFF,	// カードに対する得意武器でソートする
		WEAPON_SHIELD,	// カードに対する得意武器でソートする

		// 属性項目
		ATTR_NON,		// カードに対する属性でソートする
		ATTR_FIRE,		// カードに対する属性でソートする
		ATTR_WATER,		// カードに対する属性でソートする
		ATTR_WOOD,		// カードに対する属性でソートする
		ATTR_LIGHT,		// カードに対する属性でソートする

		// 付加項目
		ALL_ATTR,		// カードに対する属性全てでソートする
		ALL_WEAPON,		// カードに対する得意武器全てでソートする

		// エリザ専用ソートタイプ
		ITEM_TYPE,		// アイテムの種類でソートする
		ITEM_SALE,		// 売却価格でソートする
		ITEM_NUM,		// 手持ちアイテムの数でソートする

		/// <summary>
		/// This is the count of valid ids, because members count up from 0 after NONE.
		/// </summary>
		NUM,
	}

	//--------------------------------------
	// インスペクタ操作

	[SerializeField]
	private eSortId m_sort_id;			// ソートID


	//--------------------------------------
	// アクセサ

	// ソートIDの取得
	public eSortId GetId()
	{
		return m_sort_id;
	}

	// パラメータ操作
	public bool IsParam()
	{
		if(SortId.eSortId.PARAM_RARITY <= m_sort_id
		&& SortId.eSortId.PARAM_BASE_LEVEL >= m_sort_id)
		{
			return true;
		}
		return false;
	}

	// 武器系操作
	public bool IsWeapon()
	{
		if(SortId.eSortId.WEAPON_DUAL <= m_sort_id
		&& SortId.eSortId.WEAPON_SHIELD >= m_sort_id)
		{
			return true;
		}
		return false;
	}

	// 属性操作
	public bool IsElement()
	{
		if(SortId.eSortId.ATTR_NON <= m_sort_id
		&& SortId.eSortId.ATTR_LIGHT >= m_sort_id)
		{
			return true;
		}
		return false;
	}
}
