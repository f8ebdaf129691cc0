/*
 * Shows a popup gauge for windmill and warehouse production. Init counts the stored amount up from
 * the base number toward base plus gained, capped at warehouse capacity, and shows the icon for
 * the item type. InitCountOver shows a storage-full message instead. Both set STANDBY and call
 * _Open, which blocks town touch and plays the Open animation. Update animates the number and
 * gauge and, unless the wait flag is set, closes when the wait time runs out; with the flag set,
 * CloseWareHouseGauge must close it. _Close plays Close, sets END, restores touch and invokes the
 * callback.
 */
using UnityEngine;


/// <summary>
/// 風車と倉庫の生産時間ゲージUIの制御
/// </summary>
public class WareHouseGauge : GMonoBehaviour {
	/// <summary>
	/// 更新終了
	/// </summary>
	public bool isEnd
	{
		get{ return m_state == eState.END;}
	}

	public delegate void OnCloseFunc ();

	/// <summary>
	/// 系統
	/// </summary>
	public enum eType
	{ 
		WindMill,
		WareHouse,
	}


	/// <summary>
	/// Times in seconds. WAIT_TIME is the normal display time. OVER_WAIT_TIME is used for the full
	/// message unless a level-up is possible. ANM_TIME is the length of the count-up animation.
	/// </summary>
	private const float WAIT_TIME = 1.5f;
	private const float OVER_WAIT_TIME = 0.75f;
	private const float ANM_TIME = 0.75f;

	// 風車の建物ID.
	private const int WINDMILL_BUILDING_ID = 53;
	// 倉庫の建物ID.
	private const int WAREHOUSE_BUILDING_ID = 54;


	// おこわれの描画.
	[SerializeField] private GameObject	m_obj_over_count;
	// 普通の描画
	[SerializeField] private GameObject	m_obj_bolow_count;

	//?アイテムの描画
	[SerializeField] private GameObject m_obj_flower;
	[SerializeField] private GameObject m_obj_material;
	[SerializeField] private GameObject m_obj_highgrade;

	//倉庫のレベルセット
	[SerializeField] private UILabel m_label_warehouse_level;

	//仕込まれた数のUILabelセット
	[SerializeField] private UILabel m_label_item_num;  // 現在
	[SerializeField] private UILabel m_label_item_max;  // 最大

	//ゲージを描画する
	[SerializeField] private UISprite m_spr_gauge;

	[SerializeField] private UISprite m_sprite_warehouse;

	//ハイグレード倉庫関連
	[SerializeField] private GameObject m_obj_high_grade;
	[SerializeField] private UILabel m_label_high_warehouse_level;

	//仕込まれた数のUILabelセット
	[SerializeField] private UILabel m_label_high_item_num;  // 現在
	[SerializeField] private UILabel m_label_high_item_max;  // 最大
	[SerializeField] private UISprite m_high_spr_gauge;

	[SerializeField] private UISprite m_high_sprite_warehouse;

	[SerializeField] private GameObject m_high_item_grid;

	// 現在の生産数.
	private int m_capacity_now = 0;
	// 生産する最大量.
	private int m_capacity_max = 0;

	private int m_warehouse_capacity = 0;

	//経過時間
	private float m_wait_time = 0.0f;
	//経過時間
	private float m_anm_time = 0.0f;

	//表示状態を判断
	private GameClass.eProductionItemType m_type;


	//状態
	private enum eState {
		STANDBY = 0,
		END,
	}
	/// <summary>
	/// Starts in END, so Update does nothing before the first Init call.
	/// </summary>
	private eState m_state = eState.END;

	//アニメーションを操作するAnimatorクラス
	private Animator	m_anim = null;

	private bool m_wait_flag;

    private OnCloseFunc m_on_close_func;
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="_type">Type.</param>
	/// <param name="_num">Number.</param>
	public void Init( GameClass.eProductionItemType _type, int _base_num, int _get_num, System.Collections.Generic.List<HighGradeMaterialMenu.CreatingItemData> _item_data = null, bool wait_flag = false )
	{
        // The Init path never sets a close callback, so a callback left from an earlier
        // InitCountOver is cleared.
        m_on_close_func = null;
        m_type = _type;
		m_wait_time = WAIT_TIME;
		m_state = eState.STANDBY;
		m_wait_flag = wait_flag;

		m_obj_bolow_count.SetActive(true);
		m_obj_high_grade.SetActive(false);
		m_obj_flower.SetActive(false);
		m_obj_material.SetActive(false);
		m_obj_highgrade.SetActive(false);
		m_obj_over_count.SetActive(false);
		switch(m_type)
		{
		case GameClass.eProductionItemType.NONE:
			//ハイグレード←倉庫に仕込まれた数ではなく、倉庫のランクを表示している
			m_obj_highgrade.SetActive(true);
		
			break;
		case GameClass.eProductionItemType.PRODUCTION_TYPE_FLOWER:
			//お花生産風車
			m_obj_flower.SetActive(true);
			break;
		case GameClass.eProductionItemType.PRODUCTION_TYPE_MATERIAL:
			//製造原料風車
			m_obj_material.SetActive(true);
			break;
		}


		//倉庫のレベルを取得、最大数を取得してセット
		int level = TownUtility.GetBuildingLevel( _type, TownUtility.eLevelupType.RECEIPT_NUM );
		m_warehouse_capacity = TownUtility.GetBuildingReceipt(_type);

		//最大値分生産が可能なので仕込まれる数を決定.
		m_capacity_now	= _base_num;
		// For example, base 80, gained 30 and capacity 100 give a max of 100, so the count
		// animates from 80 to 100.
		m_capacity_max = m_capacity_now + _get_num;
		if( m_capacity_max > m_warehouse_capacity )
		{
			m_capacity_max = m_warehouse_capacity;
		}
		m_anm_time = 0.0f;
		// Both branches currently set the same texts.
		if( m_type == GameClass.eProductionItemType.NONE ) {
			//ハイグレード
			m_label_warehouse_level.text      = level.ToString();
            m_label_item_max.text             = m_warehouse_capacity.ToString ();
		} else {
			//一般
			m_label_warehouse_level.text	= level.ToString();
			m_label_item_max.text= m_warehouse_capacity.ToString();
		}

		int receiptId = TownUtility.GetReceiptBuildingID(GameClass.eBuildingType.ITEMBOX);
		int level_Warehouse =  TownUtility.GetBuildingLevel(receiptId, TownUtility.eLevelupType.RECEIPT_NUM);
		// The grade is formatted with two digits, so grade 3 gives "Icon_WarehouseGrade03".
		m_sprite_warehouse.spriteName = string.Format("Icon_WarehouseGrade{0:00}" , TownUtility.GetBuildingGrade( receiptId , level_Warehouse, TownUtility.eLevelupType.RECEIPT_NUM ));

		_Open();
	}

	/// <summary>
	/// 倉庫がいっぱいの時の描画
	/// </summary>
	public void InitCountOver( eType houseType, OnCloseFunc _closeFunc = null )
	{
        m_on_close_func = null;
        m_wait_time = OVER_WAIT_TIME;
		m_state = eState.STANDBY;
		m_wait_flag = false;


		m_obj_bolow_count.SetActive(false);
		m_obj_high_grade.SetActive(false);
		m_obj_flower.SetActive(false);
		m_obj_material.SetActive(false);
		m_obj_highgrade.SetActive(false);
		m_obj_over_count.SetActive(true);

		UILabel label = m_obj_over_count.GetComponentInChildren<UILabel>();
		if( label != null ) {
			string text = string.Empty;
			// When the building can still level up, the "_Lv" text key is used and the display
			// lasts the longer WAIT_TIME.
			if( houseType == eType.WindMill ) {
				text = "WindMill_Limit";

				// レベルアップ可能な場合とで文言を分ける.
				if (TownUtility.CheckEnableLevelUpByRank(WINDMILL_BUILDING_ID, TownUtility.eLevelupType.RECEIPT_NUM))
				{
					text = "WindMill_Limit_Lv";
					m_wait_time = WAIT_TIME;
				}
			}

			else if( houseType == eType.WareHouse ) {
				text = "WareHouse_Limit";
				// レベルアップ可能な場合とで文言を分ける.
				if( TownUtility.CheckEnableLevelUpByRank( WAREHOUSE_BUILDING_ID, TownUtility.eLevelupType.RECEIPT_NUM ) )
				{
					text = "WareHouse_Limit_Lv";
					m_wait_time = WAIT_TIME;
				}
			}

			if( string.IsNullOrEmpty(text) == false ) {
				label.text = StaticTextLoader.GetCommonTextByKey(text);
			}
		}
        m_on_close_func = _closeFunc;
		_Open();
	}

	/// <summary>
	/// 開く
	/// </summary>
	private void _Open()
	{
		TownUtility.canTouch = false;
		gameObject.SetActive( true );

		// Requires an Animator on the same GameObject.
		m_anim = gameObject.GetComponent<Animator>();

		m_anim.Play("Open");
	}
	

	// Update is called once per frame
	protected void Update () {
		if( isEnd ) {
			return;
		}
		//経過時間を取得
		m_anm_time += Time.deltaTime;

		if( m_anm_time >= ANM_TIME ) {
			m_anm_time = ANM_TIME;
		}

		//数値のアニメーション
		float rate = m_anm_time / ANM_TIME;
		// Interpolates linearly between the start and end counts. With 80 and 100, at 0.375 s the
		// rate is 0.5, giving 90. The sound plays only on frames where the shown number changes.
		int num = (int)( (m_capacity_max-m_capacity_now) * rate + m_capacity_now );
		if ( m_capacity_now != num && m_label_item_num.text != num.ToString() ) {
			SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_INCREASE_GAUGE );
		}
		m_label_item_num.text = num.ToString();

		//ゲージのアニメーション
		m_spr_gauge.fillAmount =(float)num / (float)m_warehouse_capacity;

		// With the wait flag set, the gauge stays open after the animation until
		// CloseWareHouseGauge is called.
		if( !this.m_wait_flag  ) {
			m_wait_time -= Time.deltaTime;

			//時間になったら閉じる
			if( m_wait_time <= 0.0f )
			{
				_Close();
			}
		}
    }

	//処理を終了
	public void CloseWareHouseGauge()
	{
		if( isEnd ) {
			return;
		}

		// Does nothing without the wait flag, because Update closes those gauges on its own timer.
		if ( !m_wait_flag ) {
			return;
		}

		_Close();
	}

	/// <summary>
	/// ウェアハウスゲージのEnd状態に繊維
	/// </summary>
	private void _Close()
	{
		// The close callback runs after touch is re-enabled.
		m_anim.Play("Close");
		m_state = eState.END;
		TownUtility.canTouch = true;
        if (m_on_close_func != null)
        {
            m_on_close_func();
        }
    }
}
