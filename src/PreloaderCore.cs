/*
 * Keeps loaded GameObjects in a dictionary keyed by "path/name", under an inactive container, so
 * they can be copied on demand. _preload opens each listed asset bundle if needed, loads single or
 * numbered entries and yields after every fourth index. Afterwards it closes only the bundles it
 * opened itself that match no keep-open prefix. Instantiate copies a stored object; on a miss it
 * falls back to a local resource and then to an asset bundle, storing a copy under the requested
 * key. Clear empties the dictionary and destroys the container.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PreloaderCore
{
	/// <summary>
	/// A yield follows indices 4, 8, 12 and so on, so items 0 to 4 load in the first frame and then
	/// four items load per frame.
	/// </summary>
	const int PRELOADING_MAX_OBJECT_PER_FRAME = 4;

	private Preloader.PreloadItem[] preloadList;
	private Transform container;
	private bool preloaded;
	/// <summary>
	/// Prefixes matched by CheckKeepOpen; a bundle whose path starts with any entry stays open
	/// after a preload pass.
	/// </summary>
	private List<string>	keep_open = new List<string>(){ "Eff" };	// 開けっぱなしでよいABPath

	public Dictionary<string, GameObject> handles;

	/**
	 * コンストラクタ
	 */
	public PreloaderCore( Preloader.PreloadItem[] _itemList, Transform _container )
	{
		container = _container;
		if( container != null ) {
			// Deactivating the container keeps every stored object under it inactive.
			container.gameObject.SetActive(false);
		}
		preloadList = _itemList;
		handles = new Dictionary<string, GameObject>();
	}

	/** プリロード完了したか */
	public bool isPreloaded { get { return preloaded; } }


	/**
	 * 今挙動で必要になったアセットを先読みしておく
	 * 引数はABフォルダへのフルパス
	 * 
	 * ex.) PreloadSingleObject( "Quest/Se100/Candle" );
	 */
	public void PreloadSingleObject( string full_path )
	{
		// フォルダの記号で区切る
		if( !full_path.Contains("/") ) {
			return;
		}

		// Splits at the last slash: "A/B/C" gives path "A/B" and file "C"; a path without a slash
		// returns above without loading anything.
		string path = full_path.Substring( 0, full_path.LastIndexOf("/" ) );
		string filename = full_path.Substring( full_path.LastIndexOf("/") +1 );

		ABLoader.PathAndFile pf = ABLoader.GetABPathAndFile( path, filename );
		// A bundle opened here is not closed by this method.
		if( !ResourceManager.IsOpenAB( pf.path ) ) {
			ResourceManager.OpenAB( pf.path );
		}

		PreloadSingleObject( pf.path, pf.file );
	}
	/**
	 * 単独で必要になったリソースをプリロードしておく
	 */
	public void PreloadSingleObject( string path, string name )
	{
		string key = path + "/" + name;
		// Duplicate keys are ignored, so the first object loaded for a key is kept.
		if( handles.ContainsKey(key) ) {
			return;
		}

		// ロード
		GameObject src = ResourceManager.LoadToAB<GameObject>( path, name, true );
		if( src == null ) {
			return;
		}

		Vector3	store_pos = src.transform.localPosition;
		Vector3	store_euler = src.transform.localEulerAngles;
		Vector3	store_scale = src.transform.localScale;

		// After reparenting under the container, the local position and rotation read above are
		// restored, and the scale ends as Vector3.one.
		src.transform.parent = container;
		src.transform.localPosition = store_pos;
		src.transform.localEulerAngles = store_euler;
		src.transform.localScale = store_scale;
		src.transform.localScale = Vector3.one;

		handles.Add( key, src );
	}
	/**
	 * 完成済みオブジェクトをコピーしてアクセスしやすいキーで保管しておく
	 */
	public void PreloadSingleObject( GameObject src, string key )
	{
		if( handles.ContainsKey(key) ) {
			return;
		}

		// Stores a copy, so the caller's src stays a separate object.
		GameObject go = Object.Instantiate(src) as GameObject;

		Vector3	store_pos = go.transform.localPosition;
		Vector3	store_euler = go.transform.localEulerAngles;
		Vector3	store_scale = go.transform.localScale;

		go.transform.parent = container;
		go.transform.localPosition = store_pos;
		go.transform.localEulerAngles = store_euler;
		go.transform.localScale = store_scale;
		go.transform.localScale = Vector3.one;

		handles.Add( key, go );
	}
	/**
	 * プリロード作業
	 */
	private IEnumerator _preload()
	{
		preloaded = false;
		
		yield return null;
		
		int length = preloadList.Length;

		List<string>	closeABList = new List<string>();

		for( int i=0; i<length; i++ ) {
			// Only bundles this pass had to open go into closeABList, and those matching a
			// keep-open prefix are left out, so bundles that were already open stay open.
			if( !ResourceManager.IsOpenAB( preloadList[i].path ) ) {
				if( !CheckKeepOpen( preloadList[i].path ) ) {// 開けっぱなしでよいのではないならリストに登録
					closeABList.Add( preloadList[i].path );
				}
				ResourceManager.OpenAB( preloadList[i].path );
			}

			bool is_mul = ( preloadList[i].numberer.z > 0.0f );//連番展開ならtrue.
			if( is_mul ) {//連番展開

				string path = null;

				// Example: name "Fx@" with x 1, y 3 and z 2 loads "Fx01", "Fx02" and "Fx03".
				for( int j=(int)preloadList[i].numberer.x; j<=preloadList[i].numberer.y; j++ ){
					path = preloadList[i].name.Replace( "@", j.ToString("D"+(int)preloadList[i].numberer.z) );
					PreloadSingleObject( preloadList[i].path, path );
				}

			}
			else {
				PreloadSingleObject( preloadList[i].path, preloadList[i].name );
			}

			// InstantiateのCall間隔を空けて動作を軽くする
			if( i > 0 && i % PRELOADING_MAX_OBJECT_PER_FRAME == 0 ) {
				yield return null;
			}
		}
		length = closeABList.Count;
		for( int i=0; i<length; i++ ) {
			ResourceManager.CloseAB( closeABList[i] );
		}
		closeABList.Clear();

		preloaded = true;
	}

	/**
	 * コルーチンからコールして使う場合はこちら
	 * 
	 */
	public IEnumerator PreloadAsync()
	{
		yield return _preload();
	}

	/**
	 * 呼び出されたアセットをインスタンスする
	 */
	public GameObject Instantiate( string key )
	{
		GameObject	go = null;

		try {
			// A missing key throws KeyNotFoundException, which is swallowed so the fallbacks below
			// run.
			go = Object.Instantiate( handles[ key ] ) as GameObject;
		}
		catch( System.Exception ) {
		}
		if( go == null ) {
			GameObject src = ResourceManager.LoadToLocal<GameObject>( key );
			if( src != null ) {
				go = Object.Instantiate( src ) as GameObject;
				// The copy from the local resource is stored under key, so the next call finds it
				// in handles.
				PreloadSingleObject( go, key );
			}
		}

		// 見つからない場合は動的読み込みを行う
		if( go == null ) {
			ABLoader.PathAndFile pf = ABLoader.GetABPathAndFile( key.Substring( 0, key.LastIndexOf("/") ), key.Substring( key.LastIndexOf("/") +1 ) );
			if( pf != null ) {
				if( !ResourceManager.IsOpenAB( pf.path ) ) {
					ResourceManager.OpenAB( pf.path );
				}
				// The object loaded here is returned as is, and a copy of it is stored under key.
				go = ResourceManager.LoadToAB<GameObject>( pf.path, pf.file, false );
				if( go != null ) {
					// アクセスしやすいキーで複製して保管
					PreloadSingleObject( go, key );
				}
			}
		}

		return go;
	}

	public GameObject LoadPrefab (string key, Transform p)
	{
		GameObject go = Instantiate (key);
		if (go == null)
		{
			return null;
		}
		
		Vector3	store_pos = go.transform.localPosition;
		Vector3	store_euler = go.transform.localEulerAngles;
		Vector3	store_scale = go.transform.localScale;
		
		// The same reparenting as in preloading: local position and rotation are kept relative to
		// p, and the scale is set to one.
		go.transform.parent = p;
		go.transform.localPosition = store_pos;
		go.transform.localEulerAngles = store_euler;
		go.transform.localScale = store_scale;
		go.transform.localScale = Vector3.one;

		return go;
	}

	public void Release() {
		Clear();
	}

	public void Clear() {
		handles.Clear();
		if( container != null ) {
			// Destroying the container also destroys every stored object beneath it.
			UnityEngine.Object.Destroy( container.gameObject );
		}
	}

	public void AddKeepOpen( string _keep_path )
	{
		if( string.IsNullOrEmpty( _keep_path ) ) {
			return;
		}

		if( !CheckKeepOpen( _keep_path ) ) {
			keep_open.Add( _keep_path );
		}
	}
	public void ClearKeepOpen()
	{
		keep_open.Clear();
	}

	public bool CheckKeepOpen( string ab_path )
	{
		for( int ii=0; ii<keep_open.Count; ii++ ) {
			// Prefix match: with the default entry, any path that begins with "Eff" counts as
			// keep-open.
			if( ab_path.StartsWith( keep_open[ii] ) ) {
				return true;
			}
		}
		return false;
	}
}
