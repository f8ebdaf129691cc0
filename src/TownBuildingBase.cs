using UnityEngine;

/// <summary>
/// Base of the town buildings: holds the building's static and user data, shows the grade model
/// of the building ("Body/Grade1" ... under the building) and plays the tap animation. The
/// building kinds derive from it and override the touch, levelup and rebuild handling.
/// </summary>
public class TownBuildingBase : TownObjectBase
{
	/// <summary>
	/// Formats as a three-digit building number and a one-digit grade, e.g. (7, 2) gives
	/// "MBuild007_Tap_Grade2".
	/// </summary>
	private const string TAP_ANIME_NAME = "MBuild{0:D3}_Tap_Grade{1:D1}";
	private const string GRADE_OBJECT_PATH = "Body/Grade";
	private const int GRADE_MAX = 5;

	protected GameClass.UserTownBuilding	m_user_building		= null;
	protected GameClass.TownBuilding		m_static_building	= null;
	protected TownUnitBuilding				m_town_unit			= null;

	private int			m_grade		= 0;
	private Animator	m_animator	= null;
	private BoxCollider	m_collider	= null;
	private Vector3		m_collider_center;

	public override eType objType
	{
		get { return eType.Building; }
	}

	/// <summary>
	/// 建物ID（初期化前は0）
	/// </summary>
	public int buildingId
	{
		get { return m_static_building != null ? m_static_building.id : 0; }
	}

	/// <summary>
	/// 建物の種類
	/// </summary>
	public GameClass.eBuildingType buildingKind
	{
		get { return m_static_building != null ? m_static_building.type : default( GameClass.eBuildingType ); }
	}

	public GameClass.TownBuilding staticBuilding
	{
		get { return m_static_building; }
	}

	public GameClass.UserTownBuilding userBuilding
	{
		get { return m_user_building; }
	}

	/// <summary>
	/// 建物のレベル（ユーザーデータが無ければ0）
	/// </summary>
	public int level
	{
		get { return m_user_building != null ? m_user_building.level : 0; }
	}

	/// <summary>
	/// 表示しているグレード
	/// </summary>
	public int buildingGrade
	{
		get { return m_grade; }
	}

	/// <summary>
	/// 建物のAnimator（無ければnull）
	/// </summary>
	protected Animator animator
	{
		get { return m_animator; }
	}

	/// <summary>
	/// タップ時のアニメ名
	/// </summary>
	protected string tapAnimName
	{
		get { return string.Format( TAP_ANIME_NAME, buildingId, Mathf.Max( m_grade, 1 ) ); }
	}

	/// <summary>
	/// この建物に紐づいた町の人
	/// </summary>
	public TownUnitBuilding townUnit
	{
		get { return m_town_unit; }
	}

	/// <summary>
	/// True when the building shows its grade by switching the "Body/GradeN" objects.
	/// </summary>
	protected virtual bool isSwitchAttach
	{
		get { return true; }
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public virtual void Init( GameClass.UserTownBuilding _user_building, GameClass.TownBuilding _static_building )
	{
		m_user_building = _user_building;
		m_static_building = _static_building;
		m_animator = GetComponentInChildren<Animator>();
		m_collider = GetComponent<BoxCollider>();
		if( m_collider != null ) m_collider_center = m_collider.center;
		Setup( false );
	}

	/// <summary>
	/// パラメータ更新
	/// </summary>
	public virtual void UpdateParam( GameClass.UserTownBuilding _user_building, GameClass.TownBuilding _static_building )
	{
		m_user_building = _user_building;
		m_static_building = _static_building;
	}

	/// <summary>
	/// レベルアップの通知（表示を作り直す）
	/// </summary>
	public virtual void SendEventLevelup()
	{
		Setup( false );
	}

	/// <summary>
	/// 既にある建物の再構築
	/// </summary>
	public virtual void Rebuild()
	{
		Setup( false );
	}

	/// <summary>
	/// Shows the model of the building's current grade (I, II, III...), which its level gives.
	/// With _is_effect a changed grade plays the construction effect.
	/// </summary>
	public void Setup( bool _is_effect )
	{
		if( m_static_building == null ) return;

		int grade = 1;
		if( m_user_building != null ) {
			grade = TownUtility.GetBuildingGrade( m_static_building.id, m_user_building.level, TownUtility.eLevelupType.SPEED );
		}
		grade = Mathf.Clamp( grade, 1, GRADE_MAX );
		bool changed = grade != m_grade;
		m_grade = grade;

		if( isSwitchAttach ) {
			for( int i = 1; i <= GRADE_MAX; i++ ) {
				Transform grade_trans = transform.Find( GRADE_OBJECT_PATH + i );
				if( grade_trans != null ) {
					grade_trans.gameObject.SetActive( i == m_grade );
				}
			}
		}

		if( _is_effect && changed && TownFieldManager.instance != null ) {
			TownFieldManager.instance.PlayBuildingEffect( gameObject );
		}
	}

	/// <summary>
	/// 町の人を紐づける
	/// </summary>
	public void SetTownUnit( TownUnitBuilding _town_unit )
	{
		m_town_unit = _town_unit;
	}

	/// <summary>
	/// 町の人の注意アイコン（バッジ）の表示切替
	/// </summary>
	public void SetBadge( bool _sw )
	{
		if( m_town_unit != null ) m_town_unit.SetAttentionIconActivate( _sw );
	}

	/// <summary>
	/// タップ時のアニメを再生
	/// </summary>
	public void TapAnimation()
	{
		_PlayAnim( tapAnimName );
	}

	/// <summary>
	/// アニメを最初から再生
	/// </summary>
	protected void _PlayAnim( string _anim_name )
	{
		if( m_animator == null ) return;
		m_animator.Play( _anim_name, 0, 0.0f );
	}

	/// <summary>
	/// Moves the building's collider by _offset_z (toward the camera for a negative value), so it
	/// is hit before what stands in front of it; ResetColliderOffsetZ puts it back.
	/// </summary>
	protected void SetColliderOffsetZ( float _offset_z )
	{
		if( m_collider == null ) return;
		Vector3 center = m_collider_center;
		center.z += _offset_z;
		m_collider.center = center;
	}

	protected void ResetColliderOffsetZ()
	{
		if( m_collider == null ) return;
		m_collider.center = m_collider_center;
	}

	protected override void TappedAnimation()
	{
		TapAnimation();
	}
}
