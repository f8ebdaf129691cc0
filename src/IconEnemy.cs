/*
 * Displays an enemy icon built from a stage enemy record. SetData derives the icon object name
 * from the tail of the record's data name, loads it from the enemy atlas folder, and shows the
 * boss symbol when boss_flag is 1. LoadFrame fetches the frame prefab that Create instantiates,
 * and UnloadFrame releases it.
 */
using UnityEngine;

/// <summary>
/// 敵アイコンクラス
/// </summary>
public class IconEnemy : IconBase {

    //定数
    public const string ICON_OBJECT_NAME = "EnemyIcon";   //オブジェクト名
    private const string PREFAB_NAME = "IconEnemy";    //プレハブ名

    [SerializeField] private GameObject m_boss_symbol;  //ボスシンボル

	#region public

    /// <summary>
    /// 敵データを設定し、表示する
    /// </summary>
    public void SetData( GameClass.StageEnemyInfo _enemy ) {
		//Msize以外のデータは_Lsizeを削る(4桁)_Msizeの場合(10桁)
		string temp_object_name = string.Empty;
		// Names containing "_Msize" keep their last 10 characters and all others keep their last
		// 4. For example, "enemy_0012" becomes "EnemyIcon0012".
		if(_enemy.data_name.Contains("_Msize")){
			temp_object_name = ICON_OBJECT_NAME + _enemy.data_name.Substring(_enemy.data_name.Length - 10 , 10);
		}else{
        	temp_object_name = ICON_OBJECT_NAME + _enemy.data_name.Substring(_enemy.data_name.Length - 4 , 4);
		}
        // The same derived name goes to SetIcon twice: once inside the asset path and once as its
        // second argument.
        string path = "IconUnit/Enemy/NAtlas/" + temp_object_name;

        //ボスシンボル表示
        m_boss_symbol.SetActive( _enemy.boss_flag == 1);

        //アイコン表示
        SetIcon( path , temp_object_name , string.Empty );
    }

    /// <summary>
    /// フレームをロードする
    /// </summary>
    static public void LoadFrame() {
        ResourceABLoadList.GetLoadObject<GameObject>( OKUtility.PATH_ASSET_ENEMY_ICON_PATH , PREFAB_NAME );
    }

    /// <summary>
    /// フレームをアンロードする
    /// </summary>
    static public void UnloadFrame() {
        ResourceABLoadList.UnloadObject( OKUtility.PATH_ASSET_ENEMY_ICON_PATH , PREFAB_NAME );
    }

    /// <summary>
    /// 生成処理
    /// </summary>
    static public IconEnemy Create( Transform _parent , string _name = ICON_OBJECT_NAME , Vector3? _position = null ) {

        GameObject obj = ResourceABLoadList.GetLoadObject<GameObject>( OKUtility.PATH_ASSET_ENEMY_ICON_PATH , PREFAB_NAME );
        return IconBase.Create<IconEnemy>( obj , _parent , _name , _position );
    }

	#endregion //... public
}
