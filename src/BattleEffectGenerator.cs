/*
 * Queues effects with delays, and each Run call steps those delays and spawns the due effects
 * under this transform. ActiveEffectInfo records each renderer's sorting layer and order, plus the
 * root's z and active state. This lets cut scenes move effects onto a masked sorting order and
 * later restore them. OnCutSceneHide(true) captures all current children and OnCutSceneHide(false)
 * restores and forgets them; while the arts-range flag is set, each newly spawned effect is
 * captured at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleEffectGenerator : BattleBehaviour {
	
	private bool	m_is_arts_range_selecting	= false;

	public void SetmArtsRangeSelectingFlg(bool flg)
	{
		m_is_arts_range_selecting = flg;
	}

	private class EffectInfo {
		private float		m_delay			= 0.0f;
		private string		m_asset_path	= string.Empty;
		private string		m_asset_name	= string.Empty;
		private bool		m_is_play_once	= false;
		private GameObject	m_target		= null;
		private Vector3		m_target_offset	= Vector3.zero;
		private Vector3		m_world_pos		= Vector3.zero;
		private bool		m_preloaded		= false;

		public float		delay			{ get { return m_delay; } }
		public string		assetPath		{ get { return m_asset_path; } }
		public string		assetName		{ get { return m_asset_name; } }
		public bool			isPlayOnce		{ get { return m_is_play_once; } }
		public GameObject	target			{ get { return m_target; } }
		public Vector3		targetOffset	{ get { return m_target_offset; } }
		public Vector3		worldPos		{ get { return m_world_pos; } }
		public bool			preloaded		{ get { return m_preloaded; } }

		/// <summary>
		/// Only this overload stores a target and offset; CreateEffect places effects by worldPos
		/// alone.
		/// </summary>
		public void Init( string _asset_path, string _asset_name, GameObject _target, Vector3 _target_offset, float _delay=0.0f, bool _is_play_once=true, bool _is_preloaded=false ) {
			m_asset_path	= _asset_path;
			m_asset_name	= _asset_name;
			m_target		= _target;
			m_target_offset	= _target_offset;
			m_delay			= _delay;
			m_is_play_once	= _is_play_once;
			m_preloaded		= _is_preloaded;
		}

		public void Init( string _asset_path, string _asset_name, Vector3 _world_pos, float _delay=0.0f, bool _is_play_once=true, bool _is_preloaded=false ) {
			m_asset_path	= _asset_path;
			m_asset_name	= _asset_name;
			m_world_pos		= _world_pos;
			m_delay			= _delay;
			m_is_play_once	= _is_play_once;
			m_preloaded		= _is_preloaded;
		}

		public void Step() {
			// Clamped at zero so a due entry reads exactly 0 and passes the delay check in Run.
			m_delay		= Mathf.Max( 0.0f, m_delay - Time.deltaTime );
		}
	}

	public class ActiveEffectInfo {
		private Transform	m_root		= null;
		private bool		isLocal;
		private bool		isSetPosZero;
		private float		defaultZ;
		private bool		saveActive = true;
		private bool		wasActive = true;

		struct RendererInfo
		{
			public Renderer	renderer;
			public int		defaultOrder;
			public string	defaultLayer;
		}

		private List<RendererInfo>	m_renderer_list	= new List<RendererInfo>();

		/// <summary>
		/// The renderer list includes inactive children. Any renderer on the "EffectUI" layer marks
		/// the root for z zeroing, and that makes ResetOrder restore its z and active state.
		/// </summary>
		public ActiveEffectInfo( Transform root, bool local = false, bool _saveActive = true ) {
			m_root			= root;
			saveActive		= _saveActive;
			wasActive		= root.gameObject.activeSelf;
			if( local ) {
				isLocal = local;
				defaultZ = m_root.localPosition.z;
			}
			else {
				defaultZ = m_root.position.z;
			}

			var renderer		= m_root.GetComponentsInChildren<Renderer>( true );
			foreach( var it in renderer ) {
				RendererInfo	ri;
				ri.renderer			= it;
				ri.defaultOrder		= it.sortingOrder;
				ri.defaultLayer		= it.sortingLayerName;
				isSetPosZero |= ( it.sortingLayerName == "EffectUI" );
				m_renderer_list.Add( ri );
			}
		}

		public void SetOrderInLayer( int layer, int order, bool forceZero=false ) {
			if( m_root != null ) {
				// forceZero makes the zeroing sticky, so ResetOrder later restores the saved z
				// even for roots with no EffectUI renderer.
				if( isSetPosZero || forceZero ) {
					isSetPosZero = true;
					Vector3		pos	= m_root.position;
					pos.z = 0.0f;
					m_root.position = pos;
				}
			}

			foreach( var it in m_renderer_list ) {
				if( it.renderer != null ) {
					it.renderer.sortingLayerID	= layer;
					it.renderer.sortingOrder	= order;
				}
			}
		}

		public void ResetOrder() {
			// Position and active state are restored only for roots whose z was zeroed, and the
			// active state only when saveActive was requested.
			if( m_root != null && isSetPosZero ) {
				if( isLocal ) {
					Vector3 pos		= m_root.localPosition;
					pos.z			= defaultZ;
					m_root.localPosition = pos;
				}
				else {
					Vector3 pos		= m_root.position;
					pos.z			= defaultZ;
					m_root.position = pos;
				}
				if( saveActive ) {
					m_root.gameObject.SetActive( wasActive );
				}
			}

			foreach( var it in m_renderer_list ) {
				// Renderers destroyed since capture are skipped; the others get their original
				// layer name and order back.
				if( it.renderer != null ) {
					it.renderer.sortingLayerName	= it.defaultLayer;
					it.renderer.sortingOrder		= it.defaultOrder;
				}
			}
		}
	}

	private List<EffectInfo>	m_effect_info_list	= new List<EffectInfo>();

	public void Reserve( string _asset_path, string _asset_name, Vector3 _world_pos, float _delay=0.0f, bool _is_play_once=true, bool _is_preloaded=false ) {
		EffectInfo	info	= new EffectInfo();
		info.Init( _asset_path, _asset_name, _world_pos, _delay, _is_play_once, _is_preloaded );
		m_effect_info_list.Add( info );
	}

	public void ReservePreloaded( string _asset_path, Vector3 _world_pos ) {
		Reserve( _asset_path, string.Empty, _world_pos, 0.0f, true, true );
	}

	public void Run() {
		// The predicate always returns false, so Find never stops early and only walks the list.
		// Each visited entry has its delay stepped, and an entry whose delay has reached zero is
		// spawned and removed.
		m_effect_info_list.Find(
			delegate( EffectInfo info ) {
				if( info == null ) {
					m_effect_info_list.Remove( info );
					return false;
				}

				info.Step();

				if( info.delay > 0.0f ) return false;

				CreateEffect( info );

				m_effect_info_list.Remove( info );

				return false;
			}
		);
	}

	private void CreateEffect( EffectInfo _effect_info ) {
		// プリロード+Instantiateでの生成の場合.
		GameObject					effect	= null;
		// Preloaded entries are instantiated from the preloader first; when that yields nothing,
		// the asset bundle is opened if needed and the named asset is loaded.
		if( _effect_info.preloaded == true ) {
			effect	= preloader.Instantiate( _effect_info.assetPath );
		}
		
		if( effect == null ) {
			if( ResourceManager.IsOpenAB( _effect_info.assetPath ) == false ) {
				ResourceManager.OpenAB( _effect_info.assetPath );
			}
			effect = ResourceManager.LoadToAB<GameObject>( _effect_info.assetPath, _effect_info.assetName, true );
		}

		if( effect == null ) {
			return;
		}

		// Captured before reparenting so the prefab's own scale and rotation survive the parent
		// change.
		Vector3	default_scale	= effect.transform.localScale;
		Vector3	default_angle	= effect.transform.localEulerAngles;

		effect.transform.parent				= transform;
		// このローカル設定がないと画面内に出ない場合がある.
		effect.transform.localScale			= default_scale;
		effect.transform.localEulerAngles	= default_angle;

		if( _effect_info.isPlayOnce == true ) {
			effect.AddComponent<PlayOnceAndDelete>();
		}

		// Set after parenting and as a world position, so the parent's transform does not offset
		// it.
		effect.transform.position			= _effect_info.worldPos;

		if( m_is_arts_range_selecting )
		{
			AddCutSceneHide(effect.transform, false, true);
		}
	}

	public ActiveEffectInfo AddCutSceneHide( Transform trs, bool local=false, bool saveActive=true ) {
		// 同一フレームでアニメーションするゴプセル専用レイヤーに差し替え.
		var Info = new ActiveEffectInfo( trs, local, saveActive );
		// Uses sorting order MASK_ORDER_IN_LAYER_ARTS-1 and forces z to 0; the record stays in
		// m_saved_effects until OnCutSceneHide(false).
		Info.SetOrderInLayer( 0, OKUtility.MASK_ORDER_IN_LAYER_ARTS-1, true );

		m_saved_effects.Add( Info );

		return Info;
	}

	private List<ActiveEffectInfo>	m_saved_effects		= new List<ActiveEffectInfo>();

	public void OnCutSceneHide( bool on ) {
		// Captures each direct child with its current orders as defaults, so calls must alternate
		// true and false; a second true would record already-changed values.
		if( on ) {
			var count = transform.childCount;
			for( int i = 0; i < count; ++i ) {
				var child = transform.GetChild(i);
				var Info = new ActiveEffectInfo(child);
				Info.SetOrderInLayer(0, OKUtility.MASK_ORDER_IN_LAYER_ARTS-1, true);
				m_saved_effects.Add(Info);
			}
		}
		else {
			for(int i=0; i<m_saved_effects.Count; i++) {
				if( m_saved_effects[i] != null ) {
					m_saved_effects[i].ResetOrder();
				}
			}
			m_saved_effects.Clear();
		}
	}

}
