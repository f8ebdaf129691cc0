/*
 * Shows a unit option icon and its description. SetData opens the asset bundle named after the
 * option's sprite if it is not already open, loads the atlas from it and sets the sprite. It then
 * fills the description label when that child exists. OnDestroy closes that same bundle if it is
 * still open and requests garbage collection, tying the bundle's lifetime to this object.
 */
using UnityEngine;
using GameClass;

/// <summary>
/// UnitOptionアイコンクラス
/// </summary>
public class IconUnitOption : GMonoBehaviour {

	//オプションのアトラスパス
	private const string ATLAS_AB_PATH = "IconOption/NAtlas/";

	//説明文が入っている子オブジェクトのパス
	private const string PATH_CONTENT = "Lbl1_Content";           

	#region variable

	[SerializeField] private UISprite m_icon;                         //アイコン
	[SerializeField] private GameObject m_select;                    //セレクト
	private GameClass.UnitOptionData m_option_data = null;                  //オプションデータ

	#endregion // variable

	#region function

	#region unity
	//固有データを場合によっては解放する
	void OnDestroy() {

		// When SetData never stored data, nothing was opened, so there is nothing to close.
		if( m_option_data != null ) {
			if( ResourceManager.IsOpenAB( ATLAS_AB_PATH + m_option_data.sprite_name ) ) {
				ResourceManager.CloseAB( ATLAS_AB_PATH + m_option_data.sprite_name );
				GlobalObject.RequestGC();
			}
		}
	}
	#endregion //... unity

	#region Initialize
	/// <summary>
	/// Unit強化オプションアイテコンのデータ設定
	/// バトルオプションの情報を渡して表示する
	/// </summary>
	public void SetData( GameClass.UnitOptionData _option_data ) {
		if( _option_data == null ) {
			return;
		}

		m_option_data = _option_data;
		// The open check stops an already open bundle, such as one opened by another icon with the
		// same sprite name, from being opened again.
		if( !ResourceManager.IsOpenAB( ATLAS_AB_PATH + m_option_data.sprite_name ) ) {
			ResourceManager.OpenAB( ATLAS_AB_PATH + m_option_data.sprite_name );
		}	

		//アイコンのセット
		m_icon.atlas = ResourceManager.LoadToAB<UIAtlas>(ATLAS_AB_PATH + m_option_data.sprite_name,m_option_data.sprite_name, true);
		m_icon.spriteName = m_option_data.sprite_name;
		m_icon.gameObject.SetActive( true );

		//説明文のセット
		Transform child_node = transform.FindChild( PATH_CONTENT );
		// The description child is optional.
		if( child_node != null ) {
			child_node.GetComponent<UILabel>().text = m_option_data.desc; 
		}
	}
	/// <summary>
	/// 情報を返却する
	/// </summary>
	/// <returns>The data.</returns>
	public UnitOptionData GetData() {
		return m_option_data;
	}

	//オプションアイコンのスプライトを呼び出す(同じatlasのものが使用中でないか、ボタンフラッシュ等を調べる為に使用する)
	public UISprite GetSprite() {
		return m_icon;
	}
	#endregion //... Initialize

	#region ctrl
	/// <summary>
	/// 選択状態の更新
	/// </summary>
	public void SetActive_Select(bool _flag) {
		if(m_select == null){
			return;
		}
		m_select.SetActive(_flag);
	}

	/// <summary>
	/// アイコンを表示する。
	/// </summary>
	public void SetActive_Icon(bool _flag) {
		if(m_icon == null){
			return;
		}
		m_icon.gameObject.SetActive(_flag);
	}
	#endregion //... ctrl	

	#endregion //... function
}
