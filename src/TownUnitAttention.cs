/*
 * Shows an attention marker over a town unit by loading a prefab from the "Town" asset bundle. A
 * caller picks the marker with SetType, which moves the state machine to LOAD. On the next Update
 * the prefab is created under this transform and hidden, and the state becomes MAIN, which makes
 * isLoaded true. For the exclamation marker, the child icons are collected so that only the one
 * matching the icon type is visible. Only the first valid type is kept. The marker object is
 * destroyed along with this component.
 */
using UnityEngine;

//================================================================================
//================================================================================
public class TownUnitAttention : GMonoBehaviour
{
	//============================================================
	public	enum eType
	{
		EXCLAMATION = 0,	// "!"
		LIST_UPDATED,		// 愛情度アップ
		EXCHANGING,			// 交換所
		EXCHANG_ARRIVE,		// ランダム交換時の「！」＋「？」

		MAX,
		NONE,
	}
	public	enum eIconType
	{
		Quest = 0,	// クエストアイテムがあるとき
		Flower,		// 無料チケットがあるとき
		Material,	// 初素材アイテムがあるとき

		MAX,
	}
	/// <summary>
	/// Indexed by eType, so its order must match that enum; NONE and MAX have no entry.
	/// </summary>
	private	readonly string[]	PREFAB_NAME_TBL = {
		// "!"
		"AttentionIcon_01",
		// 愛情度アップ
		"AttentionIcon_02",
		// 交換所
		"AttentionIcon_03",
		// ランダム交換時の「！」＋「？」
		"AttentionIcon_04",
	};

	/// <summary>
	/// Indexed by eIconType; these are the child object names searched for in the exclamation
	/// prefab.
	/// </summary>
	private readonly string[]	ICON_OBJECT_NAME = { "Quest", "Flower", "Material", };
	private GameObject[]	m_icon_object_tbl = new GameObject[(int)eIconType.MAX];

	//============================================================
	//============================================================
	private enum eState
	{
		IDLE = 0,

		LOAD,
		MAIN,
	}

	//============================================================
	private	GameObject					m_emotion;
	/// <summary>
	/// Starts as Quest (0), so ChangeIconType(Quest) changes nothing before loading; the load step
	/// applies the visibility anyway.
	/// </summary>
	private	eIconType					m_icon_type;
	private	StateMachine< eState >		m_state = new StateMachine< eState >( eState.IDLE );
	private	eType						m_type = eType.NONE;

	public bool isLoaded { get { return m_state.stateCur == eState.MAIN; } }

	//============================================================
	// 何もしない
	private void StmIdleUpdate()
	{
	}

	//============================================================
	// 読み込む
	private void StmLoadUpdate()
	{
		// Entering LOAD with no type falls back to IDLE.
		if( m_type == eType.NONE ) {
			m_state.ChangeState( eState.IDLE );
			return;
		}

		GameObject prefab = TownUtility.LoadAssetBundle( "Town", "Emotion/" + PREFAB_NAME_TBL[(int)m_type] );
		if( prefab != null ) {
			m_emotion = OKUtility.SetupGameObject( prefab, transform, PREFAB_NAME_TBL[(int)m_type] );
			if( m_emotion != null ) {
				if( m_type == eType.EXCLAMATION ) {
					Transform tr = null;
					for( int i = 0, iLen = m_icon_object_tbl.Length; i < iLen; i++ ) {
						tr = m_emotion.transform.FindChild( ICON_OBJECT_NAME[i] );
						if( tr != null ) {
							m_icon_object_tbl[i] = tr.gameObject;
						}
					}
				}

				_ChangeIconObject();
			}

			// The marker starts hidden; a caller must call Activate(true) to show it.
			Activate( false );
		}
		TownUtility.CloseAssetBundle( "Town" );

		// MAIN is reached even when the prefab was not found, so isLoaded does not promise that
		// m_emotion exists.
		m_state.ChangeState( eState.MAIN );
	}

	//============================================================
	// メイン処理
	private void StmMainUpdate()
	{
	}

	//============================================================
	// 状態の設定
	public void SetType( eType _type )
	{
		SetType( _type, eIconType.Quest );
	}
	public void SetType( eType _type, eIconType _iconType )
	{
		if( _type == eType.NONE || _type == eType.MAX ) {
			return;
		}

		// m_type is set before ChangeIconType, because that method only acts when the type is
		// EXCLAMATION.
		if( m_type == eType.NONE ) {
			m_type = _type;

			ChangeIconType( _iconType );

			m_state.ChangeState( eState.LOAD );
		}
	}

	// 有効/無効の設定
	public void Activate( bool activate )
	{
		if( m_emotion != null ) {
			m_emotion.SetActive( activate );
		}
	}

	//============================================================
	// アイコンの種類を変更
	public void ChangeIconType( eIconType _iconType )
	{
		if( m_type != eType.EXCLAMATION ) {
			return;
		}

		if( m_icon_type != _iconType ) {
			m_icon_type = _iconType;

			_ChangeIconObject();
		}
	}
	private void _ChangeIconObject()
	{
		if( m_emotion == null ) {
			return;
		}

		for( int i = 0, iLen = m_icon_object_tbl.Length; i < iLen; i++ ) {
			if( m_icon_object_tbl[i] != null ) {
				// Example: with Flower (1), child 1 is shown and children 0 and 2 are hidden.
				m_icon_object_tbl[i].SetActive( (int)m_icon_type == i );
			}
		}
	}

	//============================================================
	private void Awake()
	{
		m_state.Add( eState.IDLE, this.StmIdleUpdate );
		m_state.Add( eState.LOAD, this.StmLoadUpdate );
		m_state.Add( eState.MAIN, this.StmMainUpdate );

		m_state.ChangeStateImmediate( eState.IDLE );
	}

	private void Update()
	{
		m_state.ExecUpdate();
	}

	private void OnDestroy()
	{
		if( m_emotion != null ) {
			Destroy( m_emotion );
			m_emotion = null;
			GlobalObject.RequestGC();
		}
	}
}
