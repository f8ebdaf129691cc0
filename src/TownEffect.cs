/*
 * Base component for a town effect that finishes itself once its child particle systems and
 * animators are done. Awake caches the transform and all ParticleSystems and Animators beneath it.
 * Each Update checks that no non-looping particle system is still playing and that every
 * animator's layer 0 has reached normalized time 1. If so, and noCheckEnd is not set, the effect
 * ends normally. Ending sets isEnd, calls endFunc only for a normal end, and deactivates the
 * GameObject, while RequestStart only clears the end flag.
 */
using UnityEngine;

public class TownEffect : GMonoBehaviour
{
	public delegate void OnEndFunc();

	#region フィールド
	private string				m_key 			= string.Empty;
	private bool			m_is_end		= false;
	private bool			m_no_check_end	= false;
	private ParticleSystem[]	m_particles 	= null;
	private Animator[]			m_animators 	= null;
	private Transform			m_cache_trans 	= null;
	private OnEndFunc			m_end_func		= null;
	#endregion

	#region プロパティ
	public string key{
		get{ return m_key; }
		set{ m_key = value; }
	}
	public bool isEnd{
		get{ return m_is_end; }
	}
	public bool noCheckEnd{
		set{ m_no_check_end = value; }
	}
	protected Transform cacheTrans{
		get{ return m_cache_trans; }
	}
	public OnEndFunc endFunc{
		set{ m_end_func = value; }
	}
	#endregion

	#region モノビヘイビア
	protected virtual void Awake()
	{
		m_cache_trans = this.transform;

		m_particles = this.GetComponentsInChildren<ParticleSystem>();
		m_animators = this.GetComponentsInChildren<Animator>();
	}

	protected virtual void Update()
	{
		if(IsEndParticle() == false)	return;
		if(IsEndAnimation() == false)	return;

		// With noCheckEnd set, the effect stays active after everything finishes until
		// RequestEndForce or a subclass ends it.
		if(m_no_check_end == false)		RequestEnd(false);
	}
	#endregion

	#region メソッド
	/// <summary>
	/// 開始リクエスト
	/// </summary>
	public virtual void RequestStart()
	{
		m_is_end = false;
	}
	/// <summary>
	/// 終了リクエスト
	/// </summary>
	/// <param name="isForce">強制終了</param>
	protected virtual void RequestEnd(bool isForce)
	{
		m_is_end = true;
		// A forced end skips the callback.
		if(m_end_func != null && isForce == false)	m_end_func();
		// Deactivation stops Update, so a finished effect does not end again unless it is
		// reactivated.
		this.gameObject.SetActive(false);
	}
	/// <summary>
	/// 終了リクエスト（強制終了）
	/// </summary>
	public void RequestEndForce()
	{
		RequestEnd(true);
	}
	/// <summary>
	/// パーティクルが終了しているか
	/// </summary>
	/// <returns>パーティクルが終了している場合true</returns>
	public bool IsEndParticle()
	{
		if(m_particles != null && m_particles.Length > 0){
			foreach(ParticleSystem p in m_particles){
				// Looping systems never block the end, and an effect with no particle systems
				// counts as finished.
				if(p.loop == false && p.isPlaying == true)	return false;
			}
		}
		
		return true;
	}
	/// <summary>
	/// アニメーションが終了しているか
	/// </summary>
	/// <returns>アニメーションが終了している場合true</returns>
	public bool IsEndAnimation()
	{
		if(m_animators != null && m_animators.Length > 0){
			foreach(Animator a in m_animators){
				// Only layer 0 is checked. A looping state's normalized time keeps growing past 1,
				// so it counts as finished after its first cycle.
				if(a.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)	return false;
			}
		}
		
		return true;
	}
	/// <summary>
	/// 親を設定する
	/// </summary>
	/// <param name="parent">親</param>
	public void SetParent(Transform parent)
	{
		// With worldPositionStays set to false, the local position, rotation and scale are kept
		// relative to the new parent.
		m_cache_trans.SetParent(parent, false);
	}
	/// <summary>
	/// 位置を設定する
	/// </summary>
	/// <param name="pos">位置</param>
	public void SetPos(Vector3 pos)
	{
		m_cache_trans.position = pos;
	}
	/// <summary>
	/// ローカル位置を設定する
	/// </summary>
	/// <param name="pos">ローカル位置</param>
	public void SetLocalPos(Vector3 pos)
	{
		m_cache_trans.localPosition = pos;
	}
	/// <summary>
	/// 大きさを設定する
	/// </summary>
	/// <param name="scale">大きさ</param>
	public void SetScale(Vector3 scale)
	{
		m_cache_trans.localScale = scale;
	}
	/// <summary>
	/// アクティブを設定する
	/// </summary>
	/// <param name="active">アクティブ</param>
	public void SetActive(bool active)
	{
		this.gameObject.SetActive(active);
	}
	#endregion
}
