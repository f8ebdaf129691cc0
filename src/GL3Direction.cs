/*
 * Turns a target left or right while keeping its sprites and particle systems at the world depth
 * they had when facing right. The constructor collects every SpriteRenderer and ParticleSystem
 * under the target, including inactive ones. It replaces each with a stripped clone parented under
 * the original, and records a local z offset for it measured with the target flipped 180 degrees.
 * Change then sets the target's yaw to 0 or 180 and puts each clone at z 0 or at its recorded
 * offset.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 移動方向によって、子オブジェクトを
/// 持ち主の方向を向かせる仕組み
/// 面倒な子の向きはこっちに任せて下さい。
/// </summary>
public class GL3Direction
{


	// インスペクタで指定して持つのはターゲットのみ
	// コードのみで持つのはターゲット内のスプライトレンダラたち・・・
	Transform					m_target;			// パラメータユーザー（設定する先）
	/// <summary>
	/// Holds the clones, not the originals. Index i lines up with index i of m_target_SRDef_depth,
	/// because each loop pass adds exactly one entry to both.
	/// </summary>
	List<SpriteRenderer>		m_target_SRList;	// ターゲットが持つ全スプライトレンダラ
	/// <summary>
	/// Holds the originals found under the target. It is filled before any clone exists, so clones
	/// are never themselves cloned.
	/// </summary>
	List<SpriteRenderer>		m_target_SRList_tmp;	// ターゲットが持つ全スプライトレンダラ
	List<float>					m_target_SRDef_depth;	// スプライトレンダラ毎の、正面から見た時の深さを格納

	List<ParticleSystem>		m_target_PSList;	// ターゲットが持つ全パーティクル
	List<ParticleSystem>		m_target_PSList_tmp;	// ターゲットが持つ全パーティクル
	List<float>					m_target_PSDef_depth;	// パーティクル毎の、正面から見た時の深さを格納
	
	
	/// <summary>
	/// Order matters: GetDefaultDepth walks the lists that GetSpriteRendererInAllChildren fills.
	/// </summary>
	public GL3Direction (Transform _trm)
	{
		m_target     	        =_trm;
		GetSpriteRendererInAllChildren();
		GetDefaultDepth();
	}



	void GetSpriteRendererInAllChildren()
	{
		if (m_target == null) {
			Debug.LogError("GL3Direction : ターゲットのトランスフォームを設定してません！");
		} 
		
		if (m_target_SRList == null)
		{
			m_target_SRList = new List<SpriteRenderer>();
		}

		if (m_target_SRList_tmp == null)
		{
			m_target_SRList_tmp = new List<SpriteRenderer>();
		}

		if (m_target_PSList == null)
		{
			m_target_PSList = new List<ParticleSystem>();
		}

		if (m_target_PSList_tmp == null)
		{
			m_target_PSList_tmp = new List<ParticleSystem>();
		}

		// ディアクティアミも見るために…
		m_target.GetComponentsInChildren(true,m_target_SRList_tmp);		// 全ての子供のコンポーネントを納得
		m_target.GetComponentsInChildren(true,m_target_PSList_tmp);		// 全ての子供の パーティクルを取得
	}


	// 始点用意
	// 複製してチルダ消して現在位置から正面の位置を取得する
	// その後現在位置を、positionとして保持しておいて掛け算
	/// <summary>
	/// Gets the default depth.
	/// _trm=_trm.rotation.x,_trm.rotation.y+180,_trm.rotation.z
	/// </summary>
	void GetDefaultDepth()
	{
		if (m_target_SRDef_depth == null) {
			m_target_SRDef_depth = new  List<float> ();
		}

		if (m_target_PSDef_depth == null) {
			m_target_PSDef_depth = new  List<float> ();
		}


		// 左方向
		for (int i=0; i<m_target_SRList_tmp.Count; i++)
		{
			// まずは元あるオブジェクトを複製する
			SpriteRenderer _sr = m_target_SRList_tmp[i];
			// The clone is a full copy of the GameObject. Its children and every component except
			// SpriteRenderer, ParticleSystem and Transform are removed, leaving a bare visual
			// copy.
			GameObject _back_sr_object = UnityEngine.Object.Instantiate(_sr.gameObject) as GameObject;
			
			// 複製したゲームオブジェクトの子を消しておく
			NGUITools.DestroyChildren(_back_sr_object.transform);
			
			// ダミーのsrを作ります
			Component[] components = _back_sr_object.transform.GetComponentsInChildren<Component>(true);	// 非公開も含む
			foreach (Component _compo in components) {
				if (_compo as SpriteRenderer) {
					continue;
				}

				// Particle
				if (_compo as ParticleSystem) {
					continue;
				}

				if (_compo as Transform) {
					continue;
				}
				
				UnityEngine.Object.Destroy(_compo);
			}
			components = null;
			
			//　名前を変更します(今だけ)
			_back_sr_object.transform.parent = _sr.gameObject.transform;
			_back_sr_object.transform.localEulerAngles = Vector3.zero;
			_back_sr_object.transform.localPosition = Vector3.zero;
			_back_sr_object.transform.localScale = Vector3.one;
			// The target is then flipped to 180 degrees, the clone's world z is pinned to the
			// original's unflipped world z, and the clone's local z is recorded. Example: a sprite
			// directly under a target at the origin, at local z 1 with unit scale and no rotation
			// of its own, sits at world z -1 once flipped. Pinning the clone to world z 1 gives a
			// local z of -2. Change applies that value when facing left. Finally the original
			// SpriteRenderer is destroyed, so only the clone draws.
			_back_sr_object.name = _sr.gameObject.name + " (dummy)";
			
			// ==========================
			// _back_sr 回転させ始める
			// ---------------
			// 向かう先の奥行きを見る・・・ターゲット向いて終了
			// ---------------
			// 元に戻して終了

			// 当たりの深さ
			float position_z = _sr.transform.position.z;

			// 元の親を右向きにする
			m_target.localEulerAngles = new Vector3(0f,180f,0f);
			
			// ダミーだけ回転させる
			_back_sr_object.transform.position = new Vector3(_back_sr_object.transform.position.x,_back_sr_object.transform.position.y,position_z);
			
			// eulerAnglesの角度に置いてある、このダミーの深さを調べる
			m_target_SRDef_depth.Add(_back_sr_object.transform.localPosition.z);
			
			// losalPositionを戻す
			_back_sr_object.transform.localPosition = Vector3.zero;

			// 元に戻しておく
			m_target.localEulerAngles = Vector3.zero;
			
			// ここまで終わって、初めて目に見える状態にする
			_back_sr_object.SetActive(true);
			
			// リストに格納するのがダミーの方でいい・・・UVアニメーション制により
			m_target_SRList.Add(_back_sr_object.GetComponent<SpriteRenderer>());
			
			// 元のスプライトレンダラは消しておく
			GameObject.Destroy(m_target_SRList_tmp[i]);
		}



		// 左方向・・・particle
		for (int i=0; i<m_target_PSList_tmp.Count; i++)
		{
			// まずは元あるオブジェクトを複製する
			ParticleSystem _sr = m_target_PSList_tmp[i];
			GameObject _back_sr_object = UnityEngine.Object.Instantiate(_sr.gameObject) as GameObject;
			
			// 複製したゲームオブジェクトの子を消しておく
			NGUITools.DestroyChildren(_back_sr_object.transform);
			
			// ダミーのsrを作ります
			Component[] components = _back_sr_object.transform.GetComponentsInChildren<Component>(true);	// 非公開も含む
			
			foreach (Component _compo in components) {
				
				if ((_compo as SpriteRenderer) != null) {
					continue;
				}
				
				// Particle
				if ((_compo as ParticleSystem) != null) {
					continue;
				}
				
				
				if (_compo as Transform) {
					continue;
				}

				// 仕様パーティクルレンダラーのとき
				if (_compo as ParticleSystemRenderer) {
					continue;
				}

				UnityEngine.Object.Destroy(_compo);
			}
			components = null;
			
			//　名前を変更します(今だけ)
			_back_sr_object.transform.parent = _sr.gameObject.transform;
			_back_sr_object.transform.localEulerAngles = Vector3.zero;
			_back_sr_object.transform.localPosition = Vector3.zero;
			_back_sr_object.transform.localScale = Vector3.one;
			_back_sr_object.name = _sr.gameObject.name + " (dummy)";
			
			// ==========================
			// _back_sr 回転させ始める
			// ---------------
			// 向かう先の奥行きを見る・・・ターゲット向いて終了
			// ---------------
			// 元に戻して終了			
			
			// 当たりの深さ
			float position_z = _sr.transform.position.z;
			
			// 元の親を右向きにする
			m_target.localEulerAngles = new Vector3(0f,180f,0f);
			
			// ダミーだけ回転させる
			_back_sr_object.transform.position = new Vector3(_back_sr_object.transform.position.x,_back_sr_object.transform.position.y,position_z);
			
			// eulerAnglesの角度に置いてある、このダミーの深さを調べる
			m_target_PSDef_depth.Add(_back_sr_object.transform.localPosition.z);
			
			// losalPositionを戻す
			_back_sr_object.transform.localPosition = Vector3.zero;
			
			// 元に戻す
			m_target.localEulerAngles = Vector3.zero;
			
			// ここまで終わって、初めて目に見える状態にする
			_back_sr_object.SetActive(true);
			
			// リストに格納するのがダミーの方でいい・・・UVアニメーション制により
			m_target_PSList.Add(_back_sr_object.GetComponent<ParticleSystem>());
			
			// パーティクルのレンダラだけ消してやる
			if (m_target_PSList_tmp[i].gameObject.GetComponent<ParticleSystemRenderer>() != null) {
				// The original's renderer is destroyed, and then its ParticleSystem, leaving only
				// the clone visible.
				GameObject.Destroy(m_target_PSList_tmp[i].gameObject.GetComponent<ParticleSystemRenderer>());
			}

			// 元のパーティクルも消しておく
			GameObject.Destroy (m_target_PSList_tmp[i]);
		}
	}
	
	/// <summary>
	/// Find components from parameter transform.
	/// </summary>
	/// <param name="_trm">_trm.</param>
	/// <param name="_list">_list.</param>
	void FindComponentInAllChildren<T>(Transform _trm, ref List<T> _list) where T : Component
	{
		// Walks the tree depth-first and adds each T it finds; the starting transform itself is
		// not checked.
		if (_trm.childCount == 0) {
			return;
		}
		foreach (Transform t in _trm) {
			if (t.GetComponent<T> ()) {
				_list.Add (t.GetComponent<T> ());
			}
			FindComponentInAllChildren<T> (t, ref _list);		
		}
	}
	
	public void Change (UnitBase.eMoveDirection _dir)
	{
		// RIGHT maps to 0 and every other direction maps to 1, giving a yaw of 0 or 180; pitch and
		// roll keep their current values.
		int _i = _dir == UnitBase.eMoveDirection.RIGHT ? 0 : 1;
		m_target.transform.localEulerAngles = new Vector3 (
			m_target.transform.localEulerAngles.x,
			180*_i,
			m_target.transform.localEulerAngles.z );
		
		// Facing right puts each clone at z 0, on top of its original. Facing left applies the
		// recorded offset, so each clone keeps the world depth it had when facing right.
		for (int i=0; i<m_target_SRList.Count; i++)
		{
			// 右向きゼロ
			m_target_SRList[i].transform.localPosition = new Vector3(
				m_target_SRList[i].transform.localPosition.x,
				m_target_SRList[i].transform.localPosition.y,
				_dir == UnitBase.eMoveDirection.RIGHT ? 0f : m_target_SRDef_depth[i]
			);
		}

		// パーティクル
		for (int i=0; i<m_target_PSList.Count; i++)
		{
			// 右向きゼロ
			m_target_PSList[i].transform.localPosition = new Vector3(
				m_target_PSList[i].transform.localPosition.x,
				m_target_PSList[i].transform.localPosition.y,
				_dir == UnitBase.eMoveDirection.RIGHT ? 0f : m_target_PSDef_depth[i]
			);
		}

	}
}
