/*
 * Shared state for projectile shells. Run refreshes the frame delta m_dt, and subclass Run methods
 * call base.Run first so m_dt is current when they use it. The Init overloads fill the attack info
 * that is later passed to damage and explosion code. PostDestroyRequest only raises a flag, and
 * the subclass Run and trigger methods test that flag before doing anything.
 */
using UnityEngine;

public class UnitShellBase : IUnitBase
{
	/// <summary>
	/// Frame rate used to turn per-frame amounts into per-second ones; for example, 60 units per
	/// frame becomes 1800 per second at 30.
	/// </summary>
	protected	float	m_default_fps	 = 30f;
	protected	float	m_dt	= 0;

	/// <summary>
	/// Only ever set, never cleared here, so once a shell has requested destruction it stays in
	/// that state.
	/// </summary>
	private		bool	m_post_destroy_request = false;

	protected	bool	m_is_enemy_shell	= false;
	protected	bool	m_is_hit			= false;
	protected	bool	m_is_force_run		= false;
	protected	AttackInfo	m_attack_info	= null;

	public	BattleSoundController m_battle_sound_controller;

	public bool isHit
	{
		get {
			return this.m_is_hit;
		}
	}

	public bool isForceRun
	{
		get {
			return this.m_is_force_run;
		}
	}

	public AttackInfo attackInfo
	{
		get {
			return this.m_attack_info;
		}
	}

	protected void InitDefaultFPS()
	{
		// A targetFrameRate of 0 or below means no explicit target, so 30 is used to keep frame-scaled
		// speeds and gravity finite.
		this.m_default_fps = UnityEngine.Application.targetFrameRate <= 0 ? 30f : UnityEngine.Application.targetFrameRate;
	}

	public virtual void Init(GameClass.UnitAttackCollision _atk_collision, bool _is_none_effect, GameClass.SpeciesKiller _killer = null)
	{
		this.m_attack_info = new AttackInfo(new System.Collections.Generic.List<GameClass.UnitAttackCollision>(new GameClass.UnitAttackCollision[1]
		{
			_atk_collision
		}), 0, _is_none_effect, _killer);
	}

	public virtual void Init(AttackInfo _atk_info)
	{
		// A null attack info leaves m_attack_info unset and marks the shell for destruction
		// instead of throwing.
		if (_atk_info == null)
		{
			Debug.LogError("UnitShellBase _atk_info is null");
			this.PostDestroyRequest();
		}
		else
		{
			this.m_attack_info = _atk_info.CloneByShallow();
		}
	}

	public virtual void Init(AttackInfo _atk_info, bool _is_none_effect)
	{
		if (_atk_info == null)
		{
			Debug.LogError("UnitShellBase _atk_info is null");
			this.PostDestroyRequest();
		}
		else
		{
			this.m_attack_info = _atk_info.CloneByShallow();
			this.m_attack_info.isNoneEffect = _is_none_effect;
		}
	}

	public bool isPostDestroyRequest
	{
		get
		{
			return this.m_post_destroy_request;
		}
	}

	public void SetForceRun(bool flg)
	{
		this.m_is_force_run = flg;
	}

	public override void Run()
	{
		this.m_dt = UnityEngine.Time.deltaTime;
	}

	public virtual void PostDestroyRequest()
	{
		this.m_post_destroy_request = true;
	}

	public virtual void SetPath(string _path) {}
	public virtual void SetParent(UnitBase u) {}
}
