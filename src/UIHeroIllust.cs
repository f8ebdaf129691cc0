/*
 * Loads a weapon's illustration prefab from an asset bundle and parents it under the IllustAttach
 * child of the wrapped root. The bundle path and name are chosen in the constructor and can be
 * switched by ChangeRedStar. Load places the plain prefab. LoadCutIn and LoadBookMark instead
 * place a variant built from the suffixed name and nest the plain prefab inside it. Each copy gets
 * a zeroed local position and rotation and a unit local scale, so the copy sits exactly on its
 * parent. The prefab copies placed under a variant take the attach object's layer. Unload releases
 * the plain asset and destroys everything under IllustAttach.
 */
using UnityEngine;

public class UIHeroIllust : UIGameObjectParser {
	const string ATTACH_OBJECT_NAME = "IllustAttach";
	const string CUTIN_NAME = "_CutIn";
	const string BOOKMARK_NAME = "_BookMark";

	GameClass.WeaponParams m_weapon;
	Transform m_attach_illust;
	GameObject m_resource;
	string m_illust_prefab_path = string.Empty;
	string m_illust_prefab_name = string.Empty;

	/// <summary>
	/// When _is_normal is true, false is passed to the path and name getters; otherwise their
	/// default argument is used.
	/// </summary>
	public UIHeroIllust( Transform _parent, GameClass.WeaponParams _weapon, bool _is_normal = false) : base( _parent) {
		if( !_is_normal) {
			m_illust_prefab_path = _weapon.illustABPath();
			m_illust_prefab_name = _weapon.illustABName();
		} else {
			m_illust_prefab_path = _weapon.illustABPath( false);
			m_illust_prefab_name = _weapon.illustABName( false);
		}
		m_weapon = _weapon;
	}

	/// <summary>
	/// Only changes the stored path and name, so it takes effect on the next Load. Call Unload
	/// first if the old asset should be released, since Unload uses the current name.
	/// </summary>
	public void ChangeRedStar( bool _is_red_star) {
		m_illust_prefab_path = m_weapon.illustABPath( _is_red_star);
		m_illust_prefab_name = m_weapon.illustABName( _is_red_star);
	}

	/// <summary>
	/// When IllustAttach isn't found, nothing is loaded and m_resource keeps its previous value.
	/// </summary>
	public void Load() {
		m_attach_illust = ParseObject<Transform>( ATTACH_OBJECT_NAME);
		if( m_attach_illust) {
			m_resource = Object.Instantiate( ResourceABLoadList.GetLoadObject<GameObject>(
										m_illust_prefab_path,
										m_illust_prefab_name
									)) as GameObject;
			m_resource.transform.SetParent( m_attach_illust);

			m_resource.transform.localPosition = Vector3.zero;	// position
			m_resource.transform.localRotation = Quaternion.identity;	// rotation
			m_resource.transform.localScale = Vector3.one;	// scale

			m_resource.name = m_illust_prefab_name;
			m_resource.SetActive( true);
			OKUtility.SetLayerRecursive( m_resource, m_attach_illust.gameObject.layer);
		}
	}

	/// <summary>
	/// The cut-in variant becomes m_resource, and the plain illustration is nested inside it at the
	/// origin.
	/// </summary>
	public void LoadCutIn() {
		m_attach_illust = ParseObject<Transform>( ATTACH_OBJECT_NAME);
		if( m_attach_illust) {
			m_resource = Object.Instantiate( ResourceABLoadList.GetLoadObject<GameObject>(
										m_illust_prefab_path,
										m_illust_prefab_name + CUTIN_NAME
									)) as GameObject;
			m_resource.transform.SetParent( m_attach_illust);

			m_resource.transform.localPosition = Vector3.zero;	// position
			m_resource.transform.localRotation = Quaternion.identity;	// rotation
			m_resource.transform.localScale = Vector3.one;	// scale

			m_resource.name = m_illust_prefab_name + CUTIN_NAME;
			m_resource.SetActive( true);

			GameObject normal = Object.Instantiate( ResourceABLoadList.GetLoadObject<GameObject>(
										m_illust_prefab_path,
										m_illust_prefab_name
									)) as GameObject;
			normal.transform.SetParent( m_resource.transform);

			normal.transform.localPosition = Vector3.zero;	// position
			normal.transform.localRotation = Quaternion.identity;	// rotation
			normal.transform.localScale = Vector3.one;	// scale

			normal.name = m_illust_prefab_name;
			normal.SetActive( true);
			OKUtility.SetLayerRecursive( normal, m_attach_illust.gameObject.layer);
		}
	}

	/// <summary>
	/// The plain illustration is placed under the variant's "Center" child; one is created at the
	/// origin when the variant has none.
	/// </summary>
	public void LoadBookMark() {
		m_attach_illust = ParseObject<Transform>( ATTACH_OBJECT_NAME);
		if( m_attach_illust) {
			m_resource = Object.Instantiate( ResourceABLoadList.GetLoadObject<GameObject>(
										m_illust_prefab_path,
										m_illust_prefab_name + BOOKMARK_NAME
									)) as GameObject;
			m_resource.transform.SetParent( m_attach_illust);

			m_resource.transform.localPosition = Vector3.zero;	// position
			m_resource.transform.localRotation = Quaternion.identity;	// rotation
			m_resource.transform.localScale = Vector3.one;	// scale

			m_resource.name = m_illust_prefab_name + BOOKMARK_NAME;
			m_resource.SetActive( true);

			Transform center = m_resource.transform.FindChild( "Center");
			if( !center) {
				GameObject centerObj = new GameObject( "Center");
				centerObj.transform.SetParent( m_resource.transform);

				centerObj.transform.localPosition = Vector3.zero;	// position
				centerObj.transform.localRotation = Quaternion.identity;	// rotation
				centerObj.transform.localScale = Vector3.one;	// scale
				center = centerObj.transform;
			}

			GameObject normal = Object.Instantiate( ResourceABLoadList.GetLoadObject<GameObject>(
										m_illust_prefab_path,
										m_illust_prefab_name
									)) as GameObject;
			normal.transform.SetParent( center);

			normal.transform.localPosition = Vector3.zero;	// position
			normal.transform.localRotation = Quaternion.identity;	// rotation
			normal.transform.localScale = Vector3.one;	// scale

			normal.name = m_illust_prefab_name;
			normal.SetActive( true);
			OKUtility.SetLayerRecursive( normal, m_attach_illust.gameObject.layer);
		}
	}

	/// <summary>
	/// Needs a prior Load call, since m_attach_illust is only set there.
	/// </summary>
	public void SetActiveIllust( bool _flag) {
		m_attach_illust.gameObject.SetActive( _flag);
	}

	public void SetView( bool _flag) {
		if( m_resource) {
			m_resource.SetActive( _flag);
		}
	}

	/// <summary>
	/// Releases the asset under the plain name only and then clears every child of the attach
	/// point, including any variant copies.
	/// </summary>
	public void Unload() {
		Transform attach_illust = ParseObject<Transform>( ATTACH_OBJECT_NAME);
		if( attach_illust) {
			// リソースアンロード
			ResourceABLoadList.UnloadObject( m_illust_prefab_path, m_illust_prefab_name);
			// 子要素の削除
			NGUITools.DestroyChildren( attach_illust);
		}
	}
}
