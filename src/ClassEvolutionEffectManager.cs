/*
 * Runs the scene for the class evolution effect. Load waits until the global object reports
 * standby and then starts LoadExec. LoadExec finds the weapon, fills the effect over several
 * frames, runs a garbage collection and sets m_loaded. LoadWait polls that flag, then moves to
 * STANDBY and starts the animation. The first Done or Back press during the effect fades to its
 * end state. A later press goes to the ClassPowerUp scene and restores the BGM volume.
 */
using UnityEngine;
using System.Collections;
using System;

public class ClassEvolutionEffectManager : AbstractUIManager 
{
	private const string NEXT_SCENE_NAME = "ClassPowerUp";
	private static ClassEvolutionEffectManager _instance = null;
	[SerializeField] private TownBlinderPanel	m_blinder;
	private bool m_end = false;
	private bool m_loaded = false;

	/// <summary>
	/// This is write-only, so the effect's animation event can mark the end without holding a
	/// reference to the manager.
	/// </summary>
	public static bool endFlag{ set { if ( _instance ){ _instance.m_end = value; } }}
	//-----------------------------------------------------------
	private void Awake()
	{
		_instance = this;
	}

	//-----------------------------------------------------------
	protected override void Load()
	{
		// The state is left as it is until the global object is ready.
		if(GlobalObject.Instance.isStandby == false)
		{
			return;
		}
		
		m_loaded = false;
		StartCoroutine(LoadExec());
		m_state = eState.LOAD_WAIT;
	}
	
		//-----------------------------------------------------------
	protected override void LoadWait()
	{
		if(m_loaded == false)
		{
			return;
		}

		isLoaded = true;
		m_state = eState.STANDBY;

		ClassEvolutionEffect.AnimationStart();
	}

	private IEnumerator LoadExec()
	{
		HeaderMenuController.instance.SetActive(false);

		// ユニット取得
		GameClass.WeaponParams weapon;

		if (ClassPowerUpManager.evolutionUserWeaponId.HasValue)
		{
			// Array.Find returns null when no weapon matches, and InitializeEnumerator then ends
			// without changing anything.
			weapon = Array.Find(ServerCache.cacheGameData.userWeapons, w => w.id == ClassPowerUpManager.evolutionUserWeaponId.Value);
		}
		else
		{
			// No parameter...
			int sample_id = 52210;  // メアA+
			// With no evolution id set, the first owned weapon with this fixed weapon_id is used
			// instead.
			weapon = Array.Find(ServerCache.cacheGameData.userWeapons, w => w.weapon_id == sample_id);
		}

		yield return ClassEvolutionEffect.InitializeEnumerator(weapon);

		yield return null;

		// システムのガベコレ呼び出し
		System.GC.Collect();

		yield return null;	// 1Frameだけ確実に処理を止める

		m_loaded = true;
	}
	
	//-----------------------------------------------------------
	public void OnPressDone()
	{
		// The scene can be left either after a skip or fade has set m_end, or once the animator
		// itself has reached the end state.
		if (m_end || ClassEvolutionEffect.EndedAnimation())
		{
			SceneManager scene_manager = GameObject.FindGameObjectWithTag("SceneManager").GetComponent<SceneManager>();
			scene_manager.ChangeSceneWithAnimation(NEXT_SCENE_NAME, BlinderPanel.eBlindType.FADE_IN, string.Empty);

			ClassEvolutionEffect.ResetDefaultBgmVolume();
		}
		else
		{
			// 演出中
			m_end = true;
			// Setting m_end here means the next press leaves the scene, even though the fade is
			// still running.
			StartCoroutine(Fade());
		}
	}
	
	private IEnumerator Fade()
	{
		// The fade-in covers the screen. The effect jumps to its end state while it is hidden, and
		// the fade-out then shows it again.
		m_blinder.PlayAnimation(TownBlinderPanel.eBlindType.FADE_IN);
		yield return null;

		while(m_blinder.IsFade())
		{
			yield return null;
		}
		
		ClassEvolutionEffect.AnimationEnd();
		m_blinder.PlayAnimation(TownBlinderPanel.eBlindType.FADE_OUT);
	}
	
	public override bool OnPushBackButton()
	{
		if ( m_state!=eState.STANDBY ){ return false; }
		// アニメーション終了後か?
		if ( m_end )
		{
			// Back is ignored while a fade is running, so the scene does not change halfway
			// through a fade.
			if ( m_blinder.IsFade() ){ return false; }
			// 次シーンへ戻る
			SceneManager scene_manager = GameObject.FindGameObjectWithTag("SceneManager").GetComponent<SceneManager>();
			scene_manager.ChangeSceneWithAnimation(NEXT_SCENE_NAME, BlinderPanel.eBlindType.FADE_IN, string.Empty);
			ClassEvolutionEffect.ResetDefaultBgmVolume();
			return true;
		}
		// 演出中
		m_end = true;
		StartCoroutine(Fade());
		// Returns false while the effect is still playing, because this press only starts the
		// skip.
		return false;
	}
}
