/*
 * Displays a unit's icon together with the back and front images of its medal for one town unit
 * action. Init opens the icon asset bundle only if it is not already open and records that it did,
 * then loads the atlas from it and picks the medal sprites by medal type. OnDestroy closes the
 * bundle only when this component opened it, then requests garbage collection.
 */
using UnityEngine;

/// <summary>
/// ゲットしたメダルを表示する
/// </summary>
public class GetMedals : MonoBehaviour
{
    [SerializeField]
    GameObject	m_prent_unit_icon;	// アイコンの親
    [SerializeField]
    UISprite	m_unit_icon;		// ユニットアイコン
    [SerializeField]
    UISprite	m_medal_icon_back;	// メダル画像(背面部分)
    [SerializeField]
    UISprite	m_medal_icon_fore;	// メダル画像(メダルアイコン部分)
    
	bool			m_load_ab  = false;
	GameClass.UserTownUnitAction m_unit_action;

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init( GameClass.UserTownUnitAction _unit_action )
    {
		m_unit_action = _unit_action;
		
		if(!ResourceManager.IsOpenAB(m_unit_action.ICON_AB_PATH)){
			ResourceManager.OpenAB( m_unit_action.ICON_AB_PATH );
			m_load_ab = true;
		}
		UIAtlas _atlas = ResourceManager.LoadToAB<UIAtlas>( m_unit_action.ICON_AB_PATH, m_unit_action.ICON_AB_NAME,	true );
		// If the atlas does not load, the unit sprite keeps its current atlas but still receives
		// the new sprite name.
		if( _atlas != null ){
       		m_unit_icon.atlas = _atlas;
        }
        m_unit_icon.spriteName = _unit_action.ICON_AB_NAME;
        m_medal_icon_fore.spriteName = TownUtility.MEDAL_SPRITE_NAME[_unit_action.medal_type] + "_Mask";
        m_medal_icon_back.spriteName = TownUtility.MEDAL_SPRITE_NAME[_unit_action.medal_type] + "_Chara";
    }

	void OnDestroy(){
		if(m_load_ab){
			ResourceManager.CloseAB( m_unit_action.ICON_AB_PATH );
			m_load_ab = false;
		}
		GlobalObject.RequestGC();
	}
}
