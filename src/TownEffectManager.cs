/*
 * Keeps reusable town effect objects in pools, one per string key. Load switches to the Load phase
 * and starts a coroutine that loads each preload table entry, puts it under the preload container
 * and registers it as a pool template. Update moves to the Main phase once that coroutine sets the
 * loaded flag, and only then does CreateEffect hand out instances. CreateEffect takes an instance
 * from the pool or clones the template, activates it and tracks it. Each Main frame, ended effects
 * go back to their pool, and Release destroys everything and empties the pools.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// 街の画面内で利用する演出制御マネージャ.
/// 再生に時間がかかるため、シーン開始時にロードしておきましょうねお嬢さん.
/// 再生数の多い演出に関しては専用のプールを用意し、使い回すので安心安全の高性能☆
/// </summary>
public class TownEffectManager : GMonoBehaviour
{
	/*
	 * シーン中に利用する演出系はあらかじめロードしておいて使い回すことにしました
	 * おおよそ使われる演出はあらかじめリストを持っておくことにする
	 */

	private struct PreloadInfo
	{
		private string m_path;
		private string m_name;
		private string m_key;
		private System.Type m_type;

		public PreloadInfo(string _key, string _path, string _name, System.Type _type)
		{
			m_key = _key;
			m_path = _path;
			m_name = _name;
			m_type = _type;
		}

		public string path
		{
			get{ return m_path; }
		}

		public string name
		{
			get{ return m_name; }
		}

		public string key
		{
			get{ return m_key; }
		}

		public System.Type componentType
		{
			get { return m_type; }
		}
	}

	/// <summary>
	/// Holds an idle queue plus an inactive template that Pop clones when the queue is empty. The
	/// queue is a reference type, so the struct copies that the dictionary indexer returns share
	/// it, and Push and Pop through the indexer reach the stored pool.
	/// </summary>
	private struct PoolInfo
	{
		private string m_key;
		private string m_path;
		private string m_asset;
		private bool m_is_load_at_this;

		private Queue<TownEffect> m_queue;
		private GameObject m_go_original;
		private System.Type m_component;

		public PoolInfo(string _key, GameObject _original, System.Type _component)
		{
			m_path = m_asset = string.Empty;
			m_key = _key;
			m_queue = new Queue<TownEffect>();
			m_component = _component;
			// The template belongs to the preload container, so Release leaves it alone.
			m_is_load_at_this = false;
			m_go_original = _original;

			if (m_go_original != null)
			{
				m_go_original.SetActive(false);
			}
		}

		public PoolInfo(string _path, string _asset, System.Type _component)
		{
			m_path = _path;
			m_asset = _asset;
			// For example, path "Town" with asset "Eff/UI/Eff_UI_Item_Move" gives key
			// "Town/Eff/UI/Eff_UI_Item_Move", so this key never matches the short preload keys.
			m_key = m_path + "/" + m_asset;
			m_queue = new Queue<TownEffect>();
			m_component = _component;

			// This constructor instantiates its own template, so Release destroys it.
			m_is_load_at_this = true;
			m_go_original = TownEffectManager._LoadAssetBundle(m_path, m_asset);

			if (m_go_original != null)
			{
				m_go_original.SetActive(false);
			}
		}

		public string key
		{
			get { return m_key; }
		}

		public bool isExistObject
		{
			get { return m_queue.Count > 0; }
		}

		public void Release()
		{
			while(isExistObject)
			{
				TownEffect effect = m_queue.Dequeue();

				if (effect != null)
				{
					GameObject.Destroy(effect.gameObject);
				}
			}

			if (m_is_load_at_this && m_go_original != null)
			{
				GameObject.Destroy(m_go_original);
			}

			m_go_original = null;
		}

		public void Push(TownEffect _eff)
		{
			if (_eff != null)
			{
				m_queue.Enqueue(_eff);
			}
		}

		public TownEffect Pop()
		{
			if (isExistObject)
			{
				return m_queue.Dequeue();
			}

			TownEffect effect = null;

			if (m_go_original != null)
			{
				GameObject clone = GameObject.Instantiate(m_go_original) as GameObject;
				// The component type comes from the preload table or from T; if it is not a
				// TownEffect, Pop returns null.
				effect = clone.AddComponent(m_component) as TownEffect;

				if (effect != null)
				{
					// The key stamped here is how PhaseMainProc finds the pool to send the effect
					// back to when it ends.
					effect.key = key;
				}
			}

			return effect;
		}
	}

	private enum ePhase
	{
		Idle,
		Load,
		Main,
	}
	
	private ePhase m_phase;
	private bool m_is_loaded;

	private static TownEffectManager s_instance = null;
	public static TownEffectManager instance
	{
		get
		{
			return s_instance;
		}
	}

    private readonly PreloadInfo[] PRELOAD_ITEM_TBL = new PreloadInfo[]
    {
        new PreloadInfo("expMove", "Town", "Eff/UI/Eff_UI_Exp_Move", typeof(TownEffectSpline)),
		new PreloadInfo("itemMove", "Town", "Eff/UI/Eff_UI_Item_Move", typeof(TownEffect)),
        new PreloadInfo("objectIn", "Town", "Eff/UI/Eff_ObjectIn", typeof(TownEffect)),
		new PreloadInfo("itemHalo", "Town", "Eff/UI/Eff_UI_ItemHalo", typeof(TownEffect)),
		new PreloadInfo("occurrence", "Town", "Eff/Building/Eff_MBuild001_01D_Occurrence01", typeof(TownEffect)),
		new PreloadInfo("kirakira", "Town", "Eff/Building/Eff_Town_Kirakira01_L", typeof(TownEffect)),

		new PreloadInfo("bookmark", "Town", "Eff/Building/Eff_MBuild001_01D_Bookmark", typeof(TownEffect)),
	};


    private List<TownEffect> m_active_effect_list = new List<TownEffect>();
    private Dictionary<string, PoolInfo> m_pool_dict = new Dictionary<string, PoolInfo>();


	void Awake()
	{
		s_instance = this;
		m_phase = ePhase.Idle;
	}

	void Update()
	{
		switch(m_phase)
		{
		case ePhase.Idle:
			break;
		case ePhase.Load:
			// CreateEffect returns null until this switch to Main happens.
			if (IsLoaded())
			{
				OnLoaded();
				m_phase = ePhase.Main;
			}
			break;
		case ePhase.Main:
			PhaseMainProc();
			break;
		}
	}

	private void PhaseMainProc()
	{
        if (m_active_effect_list.Count > 0)
        {
            TownEffect eff = null;

            for (int i = 0, imax = m_active_effect_list.Count; i < imax; i++)
            {
                eff = m_active_effect_list[i];

                if (eff != null && eff.isEnd)
                {
                    // An ended effect whose key has no pool is simply dropped from the list by the
                    // RemoveAll below.
                    if (m_pool_dict.ContainsKey(eff.key))
                    {
                        m_pool_dict[eff.key].Push(eff);
                    }
                }
            }

            m_active_effect_list.RemoveAll(o => o.isEnd);
        }
	}

	//	まとめて演出関係のオブジェクトを削除します
	public void Release()
	{
        if (m_active_effect_list.Count > 0)
        {
            foreach(TownEffect effect in m_active_effect_list)
            {
                if (effect != null)
                {
                    GameObject.Destroy(effect.gameObject);
                }
            }

            m_active_effect_list.Clear();
        }

        if (m_pool_dict.Count > 0)
        {
            foreach(var pair in m_pool_dict)
            {
                pair.Value.Release();
            }

            m_pool_dict.Clear();
        }
	}

	//	re	あらかじめ演出をロードしておきます
	public void Load()
	{
		m_phase = ePhase.Load;
		m_is_loaded = false;
		StartCoroutine(_Load());
	}

	//	re	ロードが完了しているかどうか
	public bool IsLoaded()
	{
		return m_is_loaded;
	}

	private IEnumerator _Load()
	{
		// The first yield defers loading to the next frame, and each entry then yields once, so
		// the seven entries take eight yields before the loaded flag is set.
		yield return null;

		int i = 0, max = PRELOAD_ITEM_TBL.Length;

		while(i < max)
		{
			PreloadInfo loadInfo = PRELOAD_ITEM_TBL[i];

			GameObject obj = TownUtility.LoadAssetBundle(loadInfo.path, loadInfo.name);

			if (obj != null)
			{
				// Passing false keeps the prefab's local transform values under the container.
				obj.transform.SetParent(TownManager.instance.preloadContainer, false);
				string key = loadInfo.key;
				// Add throws on a key that is already present, so a second Load needs a Release
				// first.
				m_pool_dict.Add(key, new PoolInfo(key, obj, loadInfo.componentType));
			}

			yield return null;
			++i;
		}

		m_is_loaded = true;
	}

	private void OnLoaded()
	{
	}


	//	re	エフェクトキーを指定して演出オブジェクトを引っ張ってきます
	public T CreateEffect<T>(string _key) where T : TownEffect
	{
        if (m_phase != ePhase.Main)    return null;

		return _CreateEffect<T>(_key);
	}

	//	re	エフェクトキーをアセット名から検索
	public T CreateEffect<T>(string path, string assetName) where T : TownEffect
	{
        if (m_phase != ePhase.Main)    return null;

		string key = path + "/" + assetName;

		// The first request for an asset builds its pool lazily, and later requests reuse it.
		if (!m_pool_dict.ContainsKey(key))
		{
			m_pool_dict.Add(key, new PoolInfo(path, assetName, typeof(T)));
		}

		return _CreateEffect<T>(key);
	}

	//	re	実際に演出オブジェクトを作成します
	private T _CreateEffect<T>(string _key) where T : TownEffect
	{
        if (m_pool_dict.ContainsKey(_key))
        {
            // "as T" yields null when the pooled component is of a different type, and such a
            // clone is then neither activated nor tracked.
            T clone = m_pool_dict[_key].Pop() as T;

            if (clone != null)
            {
                // Clones of the inactive template start inactive, so they must be switched on
                // here.
                clone.gameObject.SetActive(true);
                m_active_effect_list.Add(clone);
            }

            return clone;
        }

        return null;
	}

	//	re	使い捨てにする演出をロードする場合に使う
	private static GameObject _LoadAssetBundle(string path, string assetName)
	{
		// A null or empty path or asset name gives no template, so Pop on that pool returns null.
		if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(assetName))
		{
			return null;
		}

		GameObject prefab = TownUtility.LoadAssetBundle(path, assetName);
		GameObject obj = null;

		if (prefab != null)
		{
			obj = GameObject.Instantiate(prefab) as GameObject;
		}

		return obj;
	}
}
