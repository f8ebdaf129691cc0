/*
 * Shows one of three currency-style icons on a shared prefab. A static table maps MONEY, CAPSULE
 * and JEWEL to sprite names, and SetData looks the asset type up there and draws that sprite from
 * the common atlas. Load must run first: it fills the static atlas once and fetches the
 * "IconCommon" prefab that Create later instantiates through IconBase.Create. Unload drops the
 * atlas reference and releases the prefab.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 共通アイコンクラス
/// </summary>
public class IconCommon : IconBase {

    //定数
    public const string ICON_OBJECT_NAME = "CommonIcon";    //プレハブ
    private const string ATLAS_PATH = "Ui/CommonUi/NAtlas/CommonUiAtlas";    //共通アトラス

    /// <summary>
    /// Shared by every instance. It is null until Load runs and becomes null again after Unload.
    /// </summary>
    private static UIAtlas m_atlas = null;

    [SerializeField] private GameObject m_icon_info;

    /// <summary>
    /// Filled once by the static constructor. Asset types missing from it make SetData do nothing.
    /// </summary>
    private static Dictionary<GameClass.eAssetType , string> sprite_list;

	#region static event

    //static event
    static IconCommon(){
        //総合アイコンスプライトネーム記入
        
        Dictionary<GameClass.eAssetType , string> data = new Dictionary<GameClass.eAssetType, string>();
        data.Add( GameClass.eAssetType.MONEY , Constants.ICON_COIN_NAME );
        data.Add( GameClass.eAssetType.CAPSULE , Constants.ICON_CAPSULE_NAME );
        data.Add( GameClass.eAssetType.JEWEL , Constants.ICON_JEWEL_NAME );

        sprite_list = data;
    }

	#endregion
	#region public

    /// <summary>
    /// IconCommonのアトラスを返す
    /// </summary>
    static public UIAtlas iconAtlas {
        get { return IconCommon.m_atlas; }
    }

    /// <summary>
    /// 何を表示するか設定する
    /// </summary>
    public void SetData( GameClass.eAssetType _asset_type ) {

        // Any type other than the three added in the static constructor leaves the icon as it was.
        if(sprite_list.ContainsKey( _asset_type )){
            SetIcon(sprite_list[ _asset_type ] , iconAtlas);
        }
    }

	#endregion //... public

	#region static public

    /// <summary>
    /// Loadメソッド
    /// </summary>
    static public void Load() {

        // Only the first Load after start, or after an Unload, reads the atlas; later calls reuse
        // the stored one.
        if( m_atlas == null ) {
            m_atlas = ResourceManager.LoadToLocal<UIAtlas>( ATLAS_PATH );
        }

        ResourceABLoadList.GetLoadObject<GameObject>( OKUtility.PATH_ASSET_ITEM_ICON_PATH , "IconCommon" );
    }

    /// <summary>
    /// Unloadメソッド
    /// </summary>
    static public void Unload() {

        m_atlas = null;

        ResourceABLoadList.UnloadObject( OKUtility.PATH_ASSET_ITEM_ICON_PATH , "IconCommon" );
    }

    /// <summary>
    /// 共通アイコンを生成する
    /// </summary>
    static public IconCommon Create( Transform _parent , string _name = ICON_OBJECT_NAME , Vector3? _position = null) {

        GameObject obj = ResourceABLoadList.GetLoadObject<GameObject>(OKUtility.PATH_ASSET_ITEM_ICON_PATH , "IconCommon");

        return IconBase.Create<IconCommon>( obj , _parent , _name , _position );
    }
	#endregion //... static public
}
