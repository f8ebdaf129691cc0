/*
 * Shows a hero unit icon with its level and optional overlays for set-deck membership, frames and
 * one stat group. SetData draws the unit's artwork and builds IconObjects by finding marker
 * children on the icon and stat groups under m_icon_info. It then stores the unit and writes its
 * level. Every SetView and SetActive method reads those found objects, so SetData must come first.
 * SetActiveSetDeck also scans ServerCache.cacheGameData.decks through IsSetDeck. LoadFrame fetches
 * the prefab that Create instantiates, and Create returns null when that prefab has not been
 * loaded.
 */
using UnityEngine;
using GameClass;

/// <summary>
/// ユニットアイコンクラス
/// 必要な情報はinfoからとること
/// </summary>
public class IconUnit : IconBase {
	#region Constant

	public const string ICON_OBJECT_NAME = "UnitIcon";    //オブジェクト名

	#endregion // Constant

	/// <summary>
	/// Root of the Level, Atk, Def and Hp groups; IconObjects searches under it rather than under
	/// the icon root.
	/// </summary>
	[SerializeField] private GameObject m_icon_info; //ヒーロー情報のグループ

	#region variable
	/// <summary>
	/// Holds the reference passed to SetData, and IsSetDeck reads its unit_id.
	/// </summary>
	private GameClass.UserUnit m_unit_data = null;    //ディープコピーデータ保持
	//ユニットアイコンが所持する構成要素
	private IconObjects m_icon_objects;
	#endregion // variable

	#region property

    public GameClass.UserUnit unitData { get{return m_unit_data;} }

	#endregion // property

	#region function

	#region initialize
	/// <summary>
	/// ユニットデータを渡して表示する
	/// </summary>
	public void SetData(GameClass.UserUnit _unit_data) {
		base.SetIcon(_unit_data.ICON_AB_PATH , _unit_data.ICON_AB_NAME); //アイコンの表示

		// Rebuilt on every SetData call, so the child lookups reflect the current hierarchy.
		m_icon_objects = new IconObjects(transform, m_icon_info.transform);
		m_unit_data = _unit_data;
		// Expects the Level group and its label to exist under m_icon_info.
		m_icon_objects.label_level.text = m_unit_data.level.ToString(); //レベルの表示
	}

	/// <summary>
	/// ユニットアイコンのviewの処理
	/// </summary>
	public void SetView(UnitItemReduction.eUnitParameter? _unit_param = null){
		// Only the group matching the parameter stays visible, and with no parameter all four are
		// hidden. For example, HP shows only the Hp group.
		if(m_icon_objects.obj_info_level){
			m_icon_objects.obj_info_level.gameObject.SetActive(_unit_param.HasValue && _unit_param == UnitItemReduction.eUnitParameter.WEAPON_LEVEL );
		}
		if(m_icon_objects.obj_info_hp){
			m_icon_objects.obj_info_hp.gameObject.SetActive(_unit_param.HasValue && _unit_param == UnitItemReduction.eUnitParameter.HP );
		}
		if(m_icon_objects.obj_info_atk){
			m_icon_objects.obj_info_atk.gameObject.SetActive(_unit_param.HasValue && _unit_param == UnitItemReduction.eUnitParameter.ATK );
		}
		if(m_icon_objects.obj_info_def){
			m_icon_objects.obj_info_def.gameObject.SetActive(_unit_param.HasValue && _unit_param == UnitItemReduction.eUnitParameter.DEF );
		}
	}

	/// <summary>
	/// ヒーローにセットデッキが有るかで表示
	/// </summary>
	public void SetActiveSetDeck(bool _flag) {
		if( m_icon_objects.obj_set_deck == null ) {
			return;
		}

		// A false flag hides the marker without scanning the decks. A true flag shows it only when
		// some deck holds this unit.
		bool flg = ( _flag ) ? IsSetDeck() : false;
		m_icon_objects.obj_set_deck.gameObject.SetActive( flg );
	}
	/// <summary>
	/// フレームの表示
	/// </summary>
	public void SetActiveFrame(bool _flag) {
		if( m_icon_objects.obj_frame == null ) {
			return;
		}

		m_icon_objects.obj_frame.gameObject.SetActive( _flag );
	}

	/// <summary>
	/// ステータスフレーム
	/// </summary>
	public void SetActiveStatusFrame(bool _flag) {
		if( m_icon_objects.obj_status_frame == null ) {
			return;
		}

		m_icon_objects.obj_status_frame.gameObject.SetActive( _flag );
	}

	/// <summary>
	/// レベルを表示
	/// </summary>
	public void SetActiveLevel(bool _flag) {
		// Like the other SetActive methods here, this returns quietly when the prefab has no such
		// child.
		if(m_icon_objects.obj_info_level == null ) {
			return;
		}

		m_icon_objects.obj_info_level.gameObject.SetActive( _flag );
	}
	/// <summary>
	/// hpを表示
	/// </summary>
	public void SetActiveHp(bool _flag) {
		if( m_icon_objects.obj_info_hp == null ) {
			return;
		}

		m_icon_objects.obj_info_hp.gameObject.SetActive( _flag );
	}
	/// <summary>
	/// atkを表示
	/// </summary>
	public void SetActiveAtk(bool _flag) {
		if( m_icon_objects.obj_info_atk == null ) {
			return;
		}

		m_icon_objects.obj_info_atk.gameObject.SetActive( _flag );
	}
	/// <summary>
	/// Defを表示
	/// </summary>
	public void SetActiveDef(bool _flag) {
		if( m_icon_objects.obj_info_def == null ) {
			return;
		}

		m_icon_objects.obj_info_def.gameObject.SetActive( _flag );
	}


	#endregion // initialize

	#region private function

	/// <summary>
	/// ヒーローがセットデッキに編成されているかどうか
	/// </summary>
	private bool IsSetDeck() {

		// Stops at the first deck that holds the unit; with no decks, the result is false.
		foreach( DeckData it_deck_list in ServerCache.cacheGameData.decks ) {
			if( it_deck_list.isExistsUnit( m_unit_data.unit_id ) ) {
				return true;
			}
		}
		return false;
	}
	#endregion // private function

	#region static event
	#region initialize
	/// <summary>
	/// フレームをロードする
	/// </summary>
	static public void LoadFrame() {
		ResourceABLoadList.GetLoadObject<GameObject>( OKUtility.PATH_ASSET_HERO_ICON_PATH , OKUtility.PATH_ASSET_HERO_ICON_OBJECT );
	}

	/// <summary>
	/// フレームをアンロードする
	/// </summary>
	static public void UnloadFrame() {
		ResourceABLoadList.UnloadObject( OKUtility.PATH_ASSET_HERO_ICON_PATH , OKUtility.PATH_ASSET_HERO_ICON_OBJECT );
	}

	/// <summary>
	/// 生成処理
	/// </summary>
	static public IconUnit Create( Transform _parent , string _name , Vector3? _position = null ) {
		GameObject obj = ResourceABLoadList.GetLoadObject<GameObject>( OKUtility.PATH_ASSET_HERO_ICON_PATH , OKUtility.PATH_ASSET_HERO_ICON_OBJECT );
		// Returning null lets callers detect that LoadFrame has not run.
		if(obj == null){
			return null;
		}

		return IconBase.Create<IconUnit>( obj , _parent , _name , _position );

	}
	#endregion //... static public
	#endregion // static event
	#endregion // function

	#region IconObjects

	/// <summary>
	/// ユニットアイコンスクリプトが所持し、表示、非表示処理に使用する構成要素
	/// </summary>
	private class IconObjects {
		/// <summary>
		/// Marker paths are searched directly under the icon root.
		/// </summary>
		private const string PATH_SET_DECK = "SetDeck";            // セットデッキマーカーのパス
		private const string PATH_SET_DECK_TYPE = "SetDeck_Type";  // セットデッキマーカーの赤青判定パス
		private const string PATH_FRAME = "Frame";                 // 枠
		private const string PATH_STATUS_FRAME = "StatusFrame";    // ステータス枠

		/// <summary>
		/// Group paths are searched under the info root, and label paths under each group.
		/// </summary>
		private const string PATH_INFO_LEVEL = "Level";                 // レベルのパス
		private const string PATH_INFO_ATK = "Atk";                     // 攻撃力のパス
		private const string PATH_INFO_DEF = "Def";                     // 防御力のパス
		private const string PATH_INFO_HP = "Hp";                       // 体力のパス

		private const string LABEL_PATH_LEVEL = "Lbl1_Level"; //Unitの情報のLevelのパス
		private const string LABEL_PATH_ATK = "Lbl1_Atk";     //Unitの情報のAtkのパス
		private const string LABEL_PATH_DEF = "Lbl1_Def";     //Unitの情報のDefのパス
		private const string LABEL_PATH_HP = "Lbl1_Hp";       //Unitの情報のHpのパス
		private const string LABEL_PATH_COST = "Lbl1_Cost";  //バトルで編成時のコスト処理時に使用するパス

		public Transform obj_set_deck;      // セットデッキマーカー
		public Transform obj_set_deck_type; // 編成状態マーク
		public Transform obj_frame;         // 枠
		public Transform obj_status_frame;  // ステータス枠

		public Transform obj_info_level;    //ヒーロー情報のレベル部分
		public Transform obj_info_atk;      //ヒーロー情報のAtk部分
		public Transform obj_info_def;      //ヒーロー情報のDef部分
		public Transform obj_info_hp;       //ヒーロー情報のHp部分

		public UILabel label_level;    //ヒーロー用のレベル
		public UILabel label_atk;      //ヒーロー用の攻撃力
		public UILabel label_def;      //ヒーロー用の防御力
		public UILabel label_hp;       //ヒーロー用の生命力

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public IconObjects( Transform _parent , Transform _info ) {
			obj_set_deck = _parent.FindChild( PATH_SET_DECK );
			obj_set_deck_type = _parent.FindChild( PATH_SET_DECK_TYPE );
			obj_status_frame = _parent.FindChild( PATH_STATUS_FRAME );
			obj_frame = _parent.FindChild( PATH_FRAME );

			// Stat groups are found in a separate step because they live under a different parent.
			InfoSetting(_info);
		}

		/// <summary>
		/// ヒーロー情報のセットアップ
		/// </summary>
		private void InfoSetting(Transform _info){
			obj_info_level = _info.FindChild(PATH_INFO_LEVEL);
			obj_info_atk = _info.FindChild(PATH_INFO_ATK);
			obj_info_def = _info.FindChild(PATH_INFO_DEF);
			obj_info_hp = _info.FindChild(PATH_INFO_HP);

			// A missing group gives a null label instead of throwing, but a group that exists
			// without its label child throws.
			label_level = obj_info_level ? obj_info_level.FindChild( LABEL_PATH_LEVEL ).GetComponent<UILabel>() : null;
			label_atk = obj_info_atk ? obj_info_atk.FindChild( LABEL_PATH_ATK ).GetComponent<UILabel>() : null;
			label_def = obj_info_def ? obj_info_def.FindChild( LABEL_PATH_DEF ).GetComponent<UILabel>() : null;
			label_hp = obj_info_hp ? obj_info_hp.FindChild( LABEL_PATH_HP ).GetComponent<UILabel>() : null;
		}
	}
	#endregion //... IconObjects
}
