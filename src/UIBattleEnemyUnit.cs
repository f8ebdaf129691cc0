/*
 * Builds an enemy's on-screen model from an asset bundle under a given parent transform. The
 * constructor derives the bundle path and asset name from the enemy's data name. Load places the
 * skin directly under the parent. LoadInfo first places an info prefab and then nests the skin
 * under that prefab's Center child. Both keep the first Animator found, and Unload releases the
 * bundle asset before destroying every child of the parent.
 */
using UnityEngine;
using System;
using GameClass;

public class UIBattleEnemyUnit : UIGameObjectParser
{
    const string INFO_NAME = "_Info";

    // メンバ.
    string	m_ab_path;
    string	m_ab_name;
	/// <summary>
	/// Local position applied to the skin by Load; it is zero when the constructor receives no
	/// position.
	/// </summary>
	Vector3	m_local_pos;

	Animator m_animator;

	// 制作用
	Transform m_parent;

    /// <summary>コンストラクタ</summary>
    public UIBattleEnemyUnit(Transform _parent, StageEnemyInfo _enemy, Vector3? _local_pos = null) : base(_parent)
	{
		// Names containing _Msize keep their last 10 characters and all others keep their last 4.
		// For example, a data name ending in 0123 gives asset name Ene0123 and path
		// Unit/Ene/Ene0123. A name shorter than the taken length makes Substring throw.
		if (_enemy.data_name.Contains("_Msize"))
		{
			m_ab_name = "Ene" + _enemy.data_name.Substring(_enemy.data_name.Length - 10, 10);
		}
		else
		{
			m_ab_name = "Ene" + _enemy.data_name.Substring(_enemy.data_name.Length - 4, 4);
		}
        m_ab_path = "Unit/Ene/" + m_ab_name;
        m_local_pos = (_local_pos != null) ? _local_pos.Value : Vector3.zero;

		// ベースプレハブでFindすると重くなることがあるので保存しておく
		m_parent = _parent;
    }

	public Animator animator {get{return m_animator;}}

    public void	Load()
    {
		// Nothing is created when no parent was given.
		if (m_parent)
		{
			// UnitアタッチObjectが検索対象である
			// Prefabロード( Skin->UnitAttach )
			GameObject  pfb = ResourceABLoadList.GetLoadObject<GameObject>(
				m_ab_path,
				m_ab_name);
			GameObject resouce = GameObject.Instantiate(pfb) as GameObject;

			// 取得Prefabのセットアップ
			resouce.transform.SetParent(m_parent);
			// SetParent keeps the world transform, so the local values are reset afterwards to
			// place the model in the parent's own space.
			resouce.transform.localPosition = m_local_pos;
			resouce.transform.localRotation = Quaternion.identity;
			resouce.transform.localScale    = Vector3.one;
			resouce.name = m_ab_name;
			resouce.SetActive(true);

			// Children are searched as well, because the Animator may sit below the prefab root.
			m_animator = resouce.GetComponentInChildren<Animator>();

            // The parent's layer is copied to the whole model hierarchy, so the model is drawn on
            // the same layer as its parent.
            OKUtility.SetLayerRecursive(resouce, m_parent.gameObject.layer);
        }
    }

    public void LoadInfo()
    {
        if (m_parent)
        {
            Transform infoTransform;
            // InfoObjectロード
            GameObject infoPrefab = ResourceABLoadList.GetLoadObject<GameObject>(m_ab_path, m_ab_name + INFO_NAME);
            GameObject infoObject = GameObject.Instantiate(infoPrefab) as GameObject;
            OKUtility.SetParent(infoObject.transform, m_parent);
            infoObject.name = m_ab_name + INFO_NAME;
            infoObject.SetActive(true);

            // The skin is attached under the info prefab's Center child. An empty Center is
            // created when the prefab lacks one, so the skin always has an anchor.
            Transform center = infoObject.transform.FindChild("Center");
            if (!center)
            {
                GameObject centerObject = new GameObject("Center");
                OKUtility.SetParent(centerObject.transform, infoObject.transform);
                center = centerObject.transform;
            }
            infoTransform = center;

            // SkinObjectロード
            GameObject skinPrefab = ResourceABLoadList.GetLoadObject<GameObject>(m_ab_path, m_ab_name);
            GameObject skinObject = GameObject.Instantiate(skinPrefab) as GameObject;
            OKUtility.SetParent(skinObject.transform, infoTransform);
            skinObject.name = m_ab_name;
            skinObject.SetActive(true);

            // This replaces any Animator stored by an earlier Load.
            m_animator = skinObject.GetComponentInChildren<Animator>();

            OKUtility.SetLayerRecursive(skinObject, m_parent.gameObject.layer);
        }
    }

    public void	Unload()
    {
        // Asset解放
        ResourceABLoadList.UnloadObject(m_ab_path, m_ab_name);

	    // 子要素および生成物の削除
	    if (m_parent)
	    {
		    // AssetBundleを解放してからでないと
		    // このメソッドは反映されない
		    NGUITools.DestroyChildren(m_parent);
	    }
    }
}
