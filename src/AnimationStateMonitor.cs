/*
 * Fires enter, update and exit callbacks for Animator states on every Animator on this GameObject.
 * Awake wraps each Animator in an AnimatorStateInfo that keeps last frame's and this frame's
 * fullPathHash per layer. Each Update refreshes the current hashes, matches them against the
 * registered events, then copies current into previous. Once any event has been added at runtime,
 * the serialized default list is ignored.
 */
using UnityEngine;
using System.Collections.Generic;

// アニメーションのステートを監視して何かすることが出来る
public class AnimationStateMonitor : MonoBehaviour {
	/// <summary>
	/// The state is identified only by the hash of "layer.state", e.g. "Base Layer.Run"; an event
	/// fires only when that hash equals the fullPathHash the Animator reports.
	/// </summary>
	public class StateEvent {
		public string	layer_name = string.Empty;
		public string	state_name = string.Empty;
		public int		full_path_hash;
		public	EventDelegate	enter_event;
		public	EventDelegate	update_event;
		public	EventDelegate	exit_event;
		public StateEvent(string _layer_name,string  _state_name, EventDelegate _enter, EventDelegate _update, EventDelegate _exit ) {
			full_path_hash = Animator.StringToHash(_layer_name + "." + _state_name);
			enter_event = _enter;
			update_event = _update;
			exit_event = _exit;
			layer_name = _layer_name;
			state_name = _state_name;
		}
		/// <summary>
		/// Builds the same hash as the constructor, so Remove can find an event by its names alone.
		/// </summary>
		public static int CreateFullHash(string _layer_name,string  _state_name ) {
			return Animator.StringToHash(_layer_name + "." + _state_name);
		}
	}
	/// <summary>
	/// Holds two rows of per-layer hashes for one Animator. When the Animator is null or has no
	/// layers, both rows stay null and layer_count stays 0, so every caller's layer loop runs zero
	/// times.
	/// </summary>
	private class AnimatorStateInfo {
		private int	m_layer_count;
		private enum hash_name {
			before,
			now,
		}
		private Animator			m_animator;
		private int[][]				m_hashes = new int[System.Enum.GetNames(typeof(hash_name)).Length][];
		public AnimatorStateInfo(Animator _animator) {
			if( _animator==null ) {
				return;
			}
			if( _animator.layerCount<=0 ) {
				return;
			}
			m_animator = _animator;
			m_layer_count = m_animator.layerCount;
			// Both rows start out equal, so the state that is already playing at Awake gives no
			// enter event on the first Update.
			m_hashes[(int)hash_name.now] = new int[m_layer_count];
			m_hashes[(int)hash_name.before] = new int[m_layer_count];
			for( int i = 0 ; i < m_layer_count ; ++i ) {
				m_hashes[(int)hash_name.before][i] = 
					m_hashes[(int)hash_name.now][i] = m_animator.GetCurrentAnimatorStateInfo(i).fullPathHash;
			}
		}
		public void LoadHash() {
			if( m_layer_count<=0 ) {
				return;
			}
			for( int i = 0 ; i < m_layer_count ; ++i ) {
				m_hashes[(int)hash_name.now][i] = m_animator.GetCurrentAnimatorStateInfo(i).fullPathHash;
			}
		}
		// _before = _now
		public void SaveHash() {
			if( m_layer_count<=0 ) {
				return;
			}
			// Copies into the existing array instead of swapping references, so now_hash and
			// before_hash keep pointing at separate arrays.
			m_hashes[(int)hash_name.now].CopyTo(m_hashes[(int)hash_name.before],0);
		}
		public int layer_count {
			get {
				return m_layer_count;
			}
		}
		public int[] now_hash {
			get {
				return m_hashes[(int)hash_name.now];
			}
		}
		public int[] before_hash {
			get {
				return m_hashes[(int)hash_name.before];
			}
		}
		// 安全な状況か
		public bool isValid() {
			if( m_animator==null ) {
				return false;
			}
			return m_animator.enabled;
		}
	}
	[SerializeField]
	private List<StateEvent>	m_default_event_list;		// デフォルトのイベントリスト
	private List<StateEvent>	m_state_event_list = new List<StateEvent>();
	private List<AnimatorStateInfo>		m_animator_state_info = new List<AnimatorStateInfo>();
	void Awake() {
		Animator[]	b_animators = GetComponents<Animator>();
		if( b_animators==null ) {
			enabled = false;
			return;
		}
		foreach( var _animator in b_animators ) {
			m_animator_state_info.Add( new AnimatorStateInfo(_animator) );
		}
	}
	/// <summary>
	/// The order LoadHash, dispatch, SaveHash is required for each Animator: dispatch needs last
	/// frame's row to detect a change, and without SaveHash every later frame would look like a
	/// transition.
	/// </summary>
	public void Update() {
		foreach( var _animator_info in m_animator_state_info ) {
			_animator_info.LoadHash();

			if( m_state_event_list.Count<=0 ) {
				// イベントがなければデフォルトを実行
				if( m_default_event_list!=null ) {
					StateExcute(_animator_info,m_default_event_list);
				}
			}
			else {
				// イベントを実行
				StateExcute(_animator_info,m_state_event_list);
			}
			_animator_info.SaveHash();
		}
	}
	// 状態をチェックして、イベントを実行する
	private void StateExcute(AnimatorStateInfo _animator_info,List<StateEvent> _state_event_list) {
		if( ! _animator_info.isValid() ) {
			return;
		}
		// Example for one layer moving from state A to B: the event for B runs enter and then
		// update in the same frame, and the event for A runs exit only. While the hash is
		// unchanged, only the matching event's update runs. Each event is checked on every layer.
		foreach( var _event in _state_event_list ) {
			for( int i = 0 ; i < _animator_info.layer_count ; ++i ) {
				// ステートが同じだったら継続動作（Update）
				if( _animator_info.now_hash[i]==_animator_info.before_hash[i] ) {
				} else {
					if( _animator_info.now_hash[i]==_event.full_path_hash ) {
						// 新規（Enter）
						if( _event.enter_event!=null ) {
							_event.enter_event.Execute();
						}
					}
					if( _animator_info.before_hash[i]==_event.full_path_hash ) {
						// 終了（Exit）
						if( _event.exit_event!=null ) {
							_event.exit_event.Execute();
						}
						continue;	// Exitしてたら、Updateもしない
					}
				}
				if( _animator_info.now_hash[i]==_event.full_path_hash ) {
					if( _event.update_event!=null ) {
						_event.update_event.Execute(); 
					}
				}
			}
		}
	}
	// ステートイベントを登録
	public void Add(string _layer_name,string _state_name,EventDelegate _enter,EventDelegate _update,EventDelegate _exit) {
		// Removing first replaces any earlier event for the same layer and state, so both sets of
		// callbacks never fire together.
		Remove(_layer_name, _state_name);
		m_state_event_list.Add( new StateEvent(_layer_name,_state_name,_enter,_update,_exit) );
	}
	// ステートイベントを削除
	public void Remove(string _layer_name, string _state_name) {
		int i = m_state_event_list.FindIndex(state => state.full_path_hash == StateEvent.CreateFullHash(_layer_name, _state_name));
		if( i>=0 ) {
			m_state_event_list.RemoveAt(i);
		}
	}
	// ステートイベントを削除
	public void Remove(StateEvent _stateevent) {
		m_state_event_list.Remove(_stateevent);
	}
}
