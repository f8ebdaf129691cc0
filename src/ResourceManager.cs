/*
 * Static helper around Resources.Load and ABLoader. Local loads are recorded in m_local_resources
 * so they can be unloaded one at a time or all together, and a conversion table gives a fallback
 * when a prefab path has moved. Asset bundle loads go through ABLoader path resolution, and the
 * materials of a loaded GameObject get their shaders re-bound. It also provides a list of bundles
 * excluded when closing, and texture unloading for destroyed objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// GameObjectを除くリソースの管理を行います。
/// </summary>
public class ResourceManager {

	#region class
	/// <summary>
	/// Pairs a loaded object with the path it was loaded from; lookup is by object reference, not
	/// by path.
	/// </summary>
	public class ResourceData {
		public string m_data_path;
		public System.Object m_data;

		public ResourceData( string _path, System.Object _data ) {
			m_data_path = _path;
			m_data = _data;
		}
	}
	#endregion
	
	#region カットアウトシェーダー対応
	/// <summary>
	/// Filled once by the static constructor and keyed by a material-name suffix such as
	/// "_Additive".
	/// </summary>
	static Dictionary<string, Shader> m_shader_dic;
	#endregion

	#region member
	static List<ResourceData> m_local_resources = new List<ResourceData>();
	/// <summary>
	/// Bundle paths that CloseABByIgonreList passes to ABLoader.Close together with true.
	/// </summary>
	static List<string> m_ignore_list = new List<string>();
	#endregion
	
	#region static method
	private static ABLoader.AbFileInfo info { get { return ABLoader.getFileInfo(); } }	//!< シーン情報取得

	/// <summary>
	/// Resource.Loadで読み込んだリソースの一覧を返却
	/// </summary>
	static public List<ResourceData> localResources { get { return m_local_resources; } }	//!< リソースリスト取得
	/// <summary>
	/// ABLoaderで読み込んでいるアセットバンドルの一覧を返却
	/// </summary>
	static public Dictionary<string, ABLoader.OpenedAB> ABResources { get { return ABLoader.OpendABTable; } }	//!< アセットバンドルリスト取得
 
	//　プレハブ名で変換が必要になったとき用
	static KeyValuePair<string, string>[] PrefabnameConvertDic =
	{
		new KeyValuePair<string, string>("Popup/PopupDebug", "Popup/Debug/PopupDebug"),
	};

	/// <summary>
	/// Tries each key as a path prefix: "Popup/PopupDebug" becomes "Popup/Debug/PopupDebug" before
	/// loading. A path shorter than a key logs a warning and skips that key, and if no key matches
	/// it returns null.
	/// </summary>
	static object Load_WithConvertDic( string path, Type type ){
		for(int i = 0; i < PrefabnameConvertDic.Length; i++){
			if(path.Length < PrefabnameConvertDic[i].Key.Length){
				Debug.LogWarning ("Load_WithConvertDic " + path + " is short with " + PrefabnameConvertDic[i].Key );
				continue;
			}
			if(path.Substring(0, PrefabnameConvertDic[i].Key.Length) == PrefabnameConvertDic[i].Key){
				string convert_path = path.Replace(PrefabnameConvertDic[i].Key, PrefabnameConvertDic[i].Value);
				return Resources.Load (convert_path, type);
			}
		}
		return null;
	}

	/// <summary>
	/// ローカルプレハブデータの読み込みを行います。
	/// </summary>
	static public T LoadToLocal<T>(string _path)
	{
		System.Object obj = Resources.Load ( _path, typeof(T) );
		if(obj == null){
			obj = Load_WithConvertDic( _path, typeof(T));
		}

		// The check compares references, so loading the same asset twice keeps one entry.
		if(FindInLocalResources(obj) == null){
			m_local_resources.Add(new ResourceData( _path, obj ));
		}

		return (T)obj;
	}


	/// <summary>
	/// アセットバンドルを開きます。
	/// </summary>
	/// <param name="_ab_path">　アセットバンドルのパスを指定してください。</param>
	static public bool OpenAB(string _ab_path)
	{
		// Resolves the bundle path with an empty file name and returns whether ABLoader opened it.
		ABLoader.PathAndFile pathFile = ABLoader.GetABPathAndFile(_ab_path, string.Empty);
		if ( !ABLoader.Open(pathFile.path) ) {
			return false;
		}
		return true;
	}


	//! アセットバンドルで読み込みを行います。
	static public T LoadToAB<T>( string _ab_path, string _obj_name, bool _check_path = true )
	{
		// With checking on, the path and object name are resolved through ABLoader, and an empty
		// path or file returns default(T) without loading.
		if(_check_path) {
			ABLoader.PathAndFile pathFile = ABLoader.GetABPathAndFile(_ab_path, _obj_name);
			if(string.IsNullOrEmpty(pathFile.path) || string.IsNullOrEmpty(pathFile.file)) {
				return default(T);
			}
			_ab_path = pathFile.path;
			_obj_name = pathFile.file;
		}
		 
		T t_obj = ABLoader.Load<T>(_ab_path, _obj_name);

		// カットアウトシェーダー対応
		if(t_obj is GameObject) {
			List<Material> mat_tmp = new List<Material>();
			GameObject g = t_obj as GameObject;
			Array.ForEach(g.GetComponentsInChildren<Renderer>(true),
			              delegate(Renderer _r) {
				            if(_r.sharedMaterial == null) {
								return;
							}
							
							if(mat_tmp.Contains(_r.sharedMaterial)) {
								return;
							}
					
							// シェーダーが適用されている場合は同名のシェーダーを再取得して差し替える
							if(_r.sharedMaterial.shader != null) {
								Shader shader_new = Shader.Find(_r.sharedMaterial.shader.name);
								// Reassigns only when Shader.Find returns a different object from
								// the one already set.
								if(shader_new != _r.sharedMaterial.shader) {
									_r.sharedMaterial.shader = shader_new;
								}
								
							} else {
								string[] str_tmp = _r.sharedMaterial.name.Split('_');
								
								if(str_tmp.Length <= 1) {
									return;
								}
								string ext = "_" + str_tmp[str_tmp.Length - 1];
								if(m_shader_dic.ContainsKey(ext) == false) {
									return;
								}
								_r.sharedMaterial.shader = m_shader_dic[ext];
							}
							
							mat_tmp.Add(_r.sharedMaterial);
						}
			);
			
			mat_tmp.Clear();
		}
		
		return t_obj;
	}

	/// <summary>
	/// アセットバンドルの開放を行います。
	/// </summary>
	/// <param name="_ab_path">　nullを指定した場合、現在のシーンパスをもとに開放処理を行います。</param>
	static public void CloseAB(string _ab_path = null)
	{
		ABLoader.PathAndFile pathFile = ABLoader.GetABPathAndFile(_ab_path, string.Empty);
		ABLoader.Close(pathFile.path);
	}

	/// <summary>
	/// CloseABByIgonreListでのクローズ対象の除外リストに追加
	/// </summary>
	public static void AddIgnoreList( string path ){
		// Keeps the list free of duplicates; removing a path that is not present does nothing.
		if( !m_ignore_list.Contains( path ) ){
			m_ignore_list.Add(path);
		}
	}

	/// <summary>
	/// CloseABByIgonreListでのクローズ対象の除外リストから除外
	/// </summary>
	public static void RemoveIgnoreList( string path ){
		if( m_ignore_list.Contains( path ) ){
			m_ignore_list.Remove(path);
		}
	}

	public static void CloseABByIgonreList(){
		ABLoader.Close(m_ignore_list, true);
	}

	static public bool IsOpenAB(string _ab_path)
	{
		ABLoader.PathAndFile pathFile = ABLoader.GetABPathAndFile(_ab_path, string.Empty);
		return ABLoader.IsOpen(pathFile.path);
	}

	/// <summary>
	/// グローバルで保持しているリソースの開放を行う
	/// </summary>
	/// <param name="target"> 解放するリソース</param>
	static public void UnloadToLocal( System.Object target )
	{
		// GameObject, Transform and MonoBehaviour entries are only removed from the list, because
		// Resources.UnloadAsset accepts assets but not GameObjects or components; any other object
		// is unloaded from memory first.
		ResourceData data = FindInLocalResources(target);
		if (data == null) {
			Debug.LogError( "リソース解放に失敗 => 指定したリソースが見つからない" );
			return;
		}

		if( target is GameObject || target is Transform )
		{
			m_local_resources.Remove(data);
			data = null;
		}
		else if(target is MonoBehaviour) 
		{
			m_local_resources.Remove(data);
			data = null;
		}
		else
		{
			Resources.UnloadAsset((UnityEngine.Object)data.m_data);
			m_local_resources.Remove(data);
			data = null;
		}
	}


	/// <summary>
	/// オブジェクトリスト、アセットバンドルリスト内でローカルリソースリストを全て解放する
	/// </summary>
	/// <returns></returns>
	static public AsyncOperation UnloadLocalAll()
	{
		// Works on a copy because UnloadToLocal removes entries from m_local_resources, and
		// changing a list during foreach throws.
		List<System.Object> pop_list = new List<System.Object>();
		foreach (var resource in m_local_resources) {
			pop_list.Add( resource.m_data );
		}
		foreach (var pop in pop_list) {
			UnloadToLocal( pop );
		}
		// Objects no longer referenced are then released by Resources.UnloadUnusedAssets, whose
		// operation is returned so callers can wait for it.
		GlobalObject.RequestGC();
		return Resources.UnloadUnusedAssets();
	}


	/// <summary>
	/// ゲームオブジェクトの削除だけでなく、テクスチャだけメモリから削除を行なってくれる関数です。
	/// </summary>
	static public void DestoryAndUnload( GameObject obj )
	{

		// Collects the distinct textures used by SpriteRenderers and NGUI UISprite atlases,
		// including inactive children, unloads them, and then destroys the object. A texture
		// shared with other objects is unloaded for them too.
		List<Texture> tex_list = new List<Texture>();

		// Sprite用のテクスチャ確認
		SpriteRenderer[] sp_list = obj.GetComponentsInChildren<SpriteRenderer>(true);
		foreach( var sp in sp_list ){
			// Unity's bool conversion skips both missing and destroyed sprites.
			if ( ! sp.sprite ) continue;
			if( tex_list.Contains(sp.sprite.texture) == false ){
				tex_list.Add(sp.sprite.texture);
			}
		}

		// NGUI用のテクスチャ確認
		UISprite[] sp_ng_list = obj.GetComponentsInChildren<UISprite>(true);
		foreach( var sp in sp_ng_list ){
			if ( ! sp.atlas ) continue;
			if( tex_list.Contains(sp.atlas.texture) == false ){
				tex_list.Add(sp.atlas.texture);
			}
		}
		
		foreach( var tex in tex_list ){
			Resources.UnloadAsset(tex);
		}
		
		UnityEngine.Object.Destroy(obj);
	}
	
	#region helper
	/// <summary>
	/// ローカルデータの取得
	/// </summary>
	/// <param name="target"></param>
	/// <returns></returns>
	static ResourceData FindInLocalResources(System.Object target)
	{
		// == on System.Object compares references, so only the same instance matches.
		foreach( var loc in m_local_resources ) {
			if(loc.m_data == target) return loc;
		}
		return null;
	}
	
	#endregion

	/// <summary>
	/// プロファイラ上の総予約メモリサイズを得る
	/// </summary>
	/// <returns></returns>
	public static uint GetTotalReservedMemory() {
		return Profiler.GetTotalReservedMemory();
	}	

	/// <summary>
	/// プロファイラ上の総割り当てメモリサイズを得る
	/// </summary>
	/// <returns></returns>
	public static uint GetTotalAllocatedMemory() {
		return Profiler.GetTotalAllocatedMemory();
	}
	#endregion

	#region カットアウトシェーダー対応
	/// <summary>
	/// Runs once, before the first use of ResourceManager; Shader.Find returns null for a shader
	/// that is not in the build, and that null is stored.
	/// </summary>
	static ResourceManager() {
		Dictionary<string, Shader> work = new Dictionary<string, Shader>();
		
		work.Add("_Alpha", Shader.Find("Mobile/Particles/Alpha Blended"));
		work.Add("_Additive", Shader.Find("Mobile/Particles/Additive"));
		work.Add("_Mask", Shader.Find("Unlit/Depth Cutout"));
		work.Add("_StdAlpha", Shader.Find("Particles/Alpha Blended"));
		work.Add("_StdAdditive", Shader.Find("Particles/Additive"));
		work.Add("_CutOut", Shader.Find("Unlit/Transparent Cutout"));
		work.Add("_Multiply", Shader.Find("Mobile/Particles/Multiply"));
		work.Add("_StdMultiply", Shader.Find("Particles/Multiply"));
		
		m_shader_dic = work;
		
	}
	#endregion
}
