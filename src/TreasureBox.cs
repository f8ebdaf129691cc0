#region Usings

using UnityEngine;

#endregion Usings

/// <summary>
/// 宝箱アイコン処理.
/// </summary>
public class TreasureBox : GMonoBehaviour
{
	#region Defines

	/// <summary>
	/// ドロップカテゴリー.
	/// </summary>
	enum eDropItemCate
	{
		NONE = 0,
		UNIT,
		MATERIAL
	}

	#endregion Defines

	#region Fields & Properties

	/// <summary>
	/// 親アイコンアタッチポイントパス.
	/// </summary>
	const string PARENT_ICON_ATTACH = "AnimRoot/Attach";

	/// <summary>
	/// ドロップアイテム情報.
	/// </summary>
	private GameClass.DropItemInfo m_drop_item_data;

	/// <summary>
	/// アニメーター.
	/// </summary>
	private Animator mAnimator;
	
	/// <summary>
	/// アニメーターアクセス用プロパティ.
	/// </summary>
	private Animator anm
	{
		get
		{
			if( mAnimator == null )
			{
				// The Animator is looked up once on first use and cached; it needs a child named
				// AnimRoot.
				mAnimator	= transform.FindChild( "AnimRoot" ).GetComponent<Animator>();
			}
			return mAnimator;
		}
	}

	/// <summary>
	/// アニメーションの終了まで.
	/// </summary>
	private bool m_anm_end_flag = true;

	private GameObject mFlagAnimEnd;
	private GameObject flagAnmEnd
	{
		get
		{
			if( mFlagAnimEnd == null )
			{
				// The animation is taken as finished when the clip turns on the FlagAnimEnd
				// object; this needs that child under AnimRoot.
				mFlagAnimEnd	= transform.FindChild( "AnimRoot/FlagAnimEnd" ).gameObject;
			}
			return mFlagAnimEnd;
		}
	}

	#endregion Fields & Properties

	#region Public Method

	#region Set & Get

	/// <summary>
	///  ドロップアイテムデータのセット
	/// </summary>
	/// <param name="_item_data">ドロップアイテム情報</param>
	public void SetDropItemData( GameClass.DropItemInfo _item_data )
	{
		m_drop_item_data = _item_data;
		CreateIcon();
	}

	/// <summary>
	///  ドロップアイテムデータの取得
	/// </summary>
	/// <returns>ドロップアイテム情報</returns>
	public GameClass.DropItemInfo GetDropItemData( )
	{
		return m_drop_item_data;
	}

	#endregion Set & Get

	#region Event

	/// <summary>
	/// 初期化処理.
	/// </summary>
	void Awake()
	{
		// Each chest loads the frame in Awake and unloads it in OnDestroy, so loads and unloads
		// stay paired for every instance.
		IconItem.LoadFrame();
	}
	
	/// <summary>
	/// 終了時処理.
	/// </summary>
	private void OnDestroy()
	{
		IconItem.UnloadFrame();
		GlobalObject.RequestGC();
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	void Update()
	{
		// 汎用アニメーション終了後
		if( m_anm_end_flag == true ) return;

		// アニメーション終了したかどうか
		if( flagAnmEnd.activeSelf == true )
		{
			// 終了まで(ポップアップ開封)
			m_anm_end_flag = true;
		}
	}

	#endregion Event

	#region 生成

	/// <summary>
	/// ドロップアイテムアイコンの取得
	/// </summary>
	private void CreateIcon()
	{
		Transform parent = transform.FindChild( PARENT_ICON_ATTACH );

		IconItem icon = IconItem.Create( parent, "Icon" );
		icon.SetData( m_drop_item_data );
		icon.SetActive_Count(true, m_drop_item_data.get_count);
		OKUtility.SetLayerRecursive(icon.gameObject, "Main2D");

		// アイテムボタンの入力イベント追加
		var	item_data	= ServerCache.cacheGameData.itemInfo.Find( m_drop_item_data.item_id );
		icon.SetButtonEvent(this, "OpenPopupItemInfo", item_data );
		EventDelegate del = new EventDelegate(this, "OpenPopupItemInfo");
		del.parameters[0].value = item_data;
		icon.SetLongPress( del );
	}

	/// <summary>
	/// アイテム情報ポップアップ表示
	/// </summary>
	/// <param name="_item">アイテム情報</param>
	void OpenPopupItemInfo( GameClass.ItemInfo.ItemData _item )
	{
		// アイテム情報ポップアップ表示
		if (!PopupListManager.instance.hasOpenedPopup<PopupItemInfo>())
		{
			SoundUtil.PlaySE_PositiveButton();
			PopupListManager.instance.Open<PopupItemInfo>( _item, null );
		}
	}

	/// <summary>
	/// キャラのアイコン作成メソッド.
	/// </summary>
	/// <param name="_parent">親</param>
	/// <param name="_unit_data">キャラクターデータ</param>
	/// <param name="_name">名前</param>
	private void CreateUnitIcon( Transform _parent, GameClass.UserUnit _unit_data, string _name )
	{
	}

	#endregion 生成

	#region 演出

	/// <summary>
	///  宝箱開封アニメーション
	/// </summary>
	/// <param name="_anm_name">アニメーション名</param>
	public void SetTreasureAnm( string _anm_name, float _start_time = 0f )
	{
		// 宝箱オープンSEの再生
		SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_RELEASE_CHEST );

		// 演出の再生.
		anm.enabled = true;
		anm.Play( _anm_name, 0, _start_time );
		// Updating the Animator at once applies the first frame now, so the chest does not show
		// its old pose for a frame.
		anm.Update( Time.deltaTime);
		// Clearing the end flag after Play makes Update watch FlagAnimEnd again until the clip
		// turns it on.
		m_anm_end_flag = false;
	}

	/// <summary>
	/// 演出スキップ
	/// </summary>
	public void SkipDirection()
	{
		// 再生されていないなら.
		if( IsPlayAnm() == false )
		{
			// 演出の手前まで移動
			SetTreasureAnm( "Open", 0.0f );
		}

		// 演出の最後まで移動.
		anm.SetTime(1.0f);
		// The end flag is set directly, so skipping never depends on FlagAnimEnd.
		m_anm_end_flag = true;
	}

	/// <summary>
	/// アニメーション再生中某か
	/// </summary>
	/// <returns>アニメーションが再生中ならtrueを返す</returns>
	public bool IsPlayAnm()
	{
		// バトル画面では再生アニメがひとつと限られているため、レイヤー番目はハードコーディングした.
		var is_play = ( anm.GetCurrentAnimatorStateInfo( 0 ).normalizedTime > 0.0f ) ? true : false;

		return is_play;
	}

	/// <summary>
	/// アニメーション終了まで
	/// </summary>
	/// <returns>アニメが終了・・・がしたかどうか</returns>
	public bool IsEndTreasureAnm()
	{
		// 終了してると判定.
		var is_end = m_anm_end_flag;
		return is_end;
	}

	#endregion 演出

	#endregion Public Method
}
