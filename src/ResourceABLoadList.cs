/*
 * Caches assets loaded from asset bundles under one scene object and reference-counts the bundles
 * it opens. The static GetLoadObject and UnloadObject forward to the instance set in Awake,
 * returning null or doing nothing when none exists. Load opens or counts the bundle, loads each
 * path-and-name pair once, parks GameObjects inactive under this transform and returns T or a
 * component of type T. Unload decrements the count and, at the last release, closes the bundle and
 * drops the cached asset.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceABLoadList : MonoBehaviour {
	private static ResourceABLoadList _instance;

	private Dictionary<string,Object> resource_list = new Dictionary<string, Object>();
	private Dictionary<string,int> ab_open_counter = new Dictionary<string, int>();
	// Use this for initialization
	void Awake () {
		_instance = this;
	}

	void OnDestroy(){
		
		//削除
		if( 0 < this.resource_list.Count ){
			var keys = new List<string>( this.resource_list.Keys );
			foreach(string key in keys){
				if(this.resource_list[key] != null){
					if(this.resource_list[key] is GameObject){
						// Only GameObjects are destroyed; cached atlases are just released from
						// the table.
						Destroy(this.resource_list[key]);
					}
					this.resource_list[key] = null;
				}
			}
			this.resource_list.Clear();
		}
		
		//ResourceManagerで読み込まれているAB削除
		ResourceManager.CloseABByIgonreList();
		
		//破棄
		this.ab_open_counter.Clear();
	}

	/// <summary>
	/// リソースをロード
	/// </summary>
	/// <returns>The load.</returns>
	/// <param name="_ab_path">Ab path.</param>
	/// <param name="_ab_name">Ab name.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	T Load<T>(string _ab_path, string _ab_name) where T : class {

		//新規リスト作成
		if(!this.ab_open_counter.ContainsKey(_ab_path)){
			// A bundle already opened elsewhere gets no counter entry, so Unload for it only drops
			// the cached asset and leaves the bundle open.
			if(!ResourceManager.IsOpenAB(_ab_path)){
				ResourceManager.OpenAB(_ab_path);
				this.ab_open_counter.Add(_ab_path, 1);
			}
		}else{
			//使用カウンター更新
			this.ab_open_counter[_ab_path]++;
		}

		//ロードされたことがあるか確認
		string ab_load_id = _ab_path + _ab_name;
		// The cache key is the path followed by the name; the null placeholder makes the following
		// check load the asset.
		if(!this.resource_list.ContainsKey(ab_load_id)) this.resource_list.Add(ab_load_id, null);

		//オブジェクトを取得していなければ
		if(!this.resource_list[ab_load_id]){
			//取得したことがないので、ロードする
			if(typeof(T) == typeof(UIAtlas)){
				// UIAtlas is requested as its own type; any other T is loaded as a GameObject and
				// resolved by GetComponent at the end.
				this.resource_list[ab_load_id] = ResourceManager.LoadToAB<UIAtlas>(_ab_path, _ab_name, true);
			}else{
				// If this load also fails, an empty GameObject is cached instead, so later calls
				// for the same key do not load again.
				this.resource_list[ab_load_id] = ResourceManager.LoadToAB<GameObject>(_ab_path, _ab_name, true);
			}

			// それでもロードされていなければ
			if(!this.resource_list[ab_load_id]){
				//からっぽのリソースを作る
				this.resource_list[ab_load_id] = new GameObject();
			}

			//指定されたリソースがGameObjectならば
			var resource_object = this.resource_list[ab_load_id];
			// Local position, scale and rotation are saved and restored around SetParent so the
			// cached object keeps its own values under this transform, and it is then kept
			// inactive.
			if(resource_object != null && resource_object is GameObject){
				//ハンドリングして、自分が親になるように調整
				var trans = (resource_object as GameObject).transform;
				var local_pos = trans.localPosition;
				var local_scale = trans.localScale;
				var local_euler = trans.localEulerAngles;

				trans.SetParent(this.transform);

				trans.localPosition = local_pos;
				trans.localScale = local_scale;
				trans.localEulerAngles = local_euler;

				trans.gameObject.SetActive(false);

			}
		}

		//ロードしたリソースが存在すれば
		var item = this.resource_list[ab_load_id];
		if(item != null){
			if(item is T){
				return (item as T);
			}else{
				var obj = (item as GameObject);
				if(obj != null){
					// Reached for GameObjects when T is a component type; returns null if the
					// object lacks that component.
					return obj.GetComponent<T>();
				}else{
					return null;
				}
			}

		}else{
			//空で返す
			return null;
		}
	}




	/// <summary>
	/// Only a count of one closes the bundle and removes the cached asset; higher counts are just
	/// decremented and the asset stays cached.
	/// </summary>
	void Unload(string _ab_path, string _ab_name){

		//ロードしたことがあるAB名だったら
		if(this.ab_open_counter.ContainsKey(_ab_path)){
			//[1]以上だったら
			if(1 < this.ab_open_counter[_ab_path]){
				//インクリメント解除返す
				this.ab_open_counter[_ab_path]--;
			}else{
				//使用回数カウンターを0にしたいので、ABを閉じて、カウンターを消す
				if(ResourceManager.IsOpenAB(_ab_path)){
					ResourceManager.CloseAB(_ab_path);
				}
				this.ab_open_counter.Remove(_ab_path);
				//リソースを削除
				UnLoadResource(_ab_path, _ab_name);
			}

		}else{
			//ロードしたことがないなら削除するだけ！
			UnLoadResource(_ab_path, _ab_name);
		}
	}

	void UnLoadResource(string _ab_path, string _ab_name){
		string ab_load_id = _ab_path + _ab_name;
		if(this.resource_list.ContainsKey(ab_load_id)){
			//削除
			if(this.resource_list[ab_load_id] != null){
				if(this.resource_list[ab_load_id] is GameObject){
					Destroy(this.resource_list[ab_load_id]);
				}
				this.resource_list[ab_load_id] = null;
			}

			//ロードリストから削除
			this.resource_list.Remove(ab_load_id);
		}
	}


	/// <summary>
	/// [スタティック] オブジェクトロード
	/// </summary>
	/// <returns>The load object.</returns>
	/// <param name="_ab_path">Ab path.</param>
	/// <param name="_ab_name">Ab name.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T GetLoadObject<T>(string _ab_path, string _ab_name) where T : class{
		if(_instance != null){
			return _instance.Load<T>(_ab_path, _ab_name);
		}else{
			return null;
		}
	}

	/// <summary>
	/// [スタティック] オブジェクトアンロード
	/// </summary>
	/// <param name="_ab_path">Ab path.</param>
	/// <param name="_ab_name">Ab name.</param>
	public static void UnloadObject(string _ab_path, string _ab_name){
		if(_instance != null){
			_instance.Unload (_ab_path, _ab_name);
		}
	}
}
