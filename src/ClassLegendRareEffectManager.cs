/*
 * Runs the scene for the red-star legend rare effect. Start saves the BGM and SE volumes and
 * lowers the BGM. LoadWait finds the weapon, loads two bookmarks and a battle unit, sets the name
 * and plays an animator state chosen by totalRarity. AnimationCheck sets m_end once that state has
 * finished one full pass. Update swaps the Done and Skip buttons and restores the SE volume after
 * the voice ends. Skip jumps to the end of the state, and Done moves to ClassSpecialPowerUp once
 * m_end is set.
 */
using UnityEngine;
using System;
using System.Collections;


//-----------------------------------------------------------
public class ClassLegendRareEffectManager : AbstractUIManager
{
	#region 定数

	private const string NEXT_SCENE_NAME = "ClassSpecialPowerUp";
	
	#endregion

	#region 変数
	
	[SerializeField] private Transform m_bookmark_main;
	[SerializeField] private Transform m_bookmark_sub;
	[SerializeField] private Transform m_battle_unit;
	[SerializeField] private UILabel m_charactor_name_label;
	[SerializeField] private UIButton m_done_button;
	[SerializeField] private UIButton m_skip_button;
	[SerializeField] private Animator m_animator;
	[SerializeField] private PlaySE m_play_se;
	private bool m_end = false;
	/// <summary>
	/// This is true from the moment the voice callback lowers the SE volume until Update restores
	/// it.
	/// </summary>
	private bool m_is_se_vol_down = false;

	float m_default_volume = 1f;
	float m_default_se_volume = 1f;

	private GameClass.WeaponParams m_weapon = null;
	
	#endregion
	
	//---------------------------------------------------------------
	#region MonoBehaviour関数

	protected override void Start()
	{
		base.Start();

		m_default_volume = GlobalObject.Instance.soundManager.GetBgmVolume();
		m_default_se_volume = GlobalObject.Instance.soundManager.GetSeVolume();
		GlobalObject.Instance.soundManager.SetBgmVolume(m_default_volume * 0.2f);
	}
	
	protected override void Update()
	{
		base.Update();

		// The SE volume is only restored after the scene reaches STANDBY and no voice is playing.
		if (m_state == eState.STANDBY && 
			m_is_se_vol_down && 
			!GlobalObject.Instance.soundManager.IsVoicePlaying())
		{
			GlobalObject.Instance.soundManager.ChangeSEVolume(SoundInfo.eSeId.GACHA_GET_SSR, m_default_se_volume);
			m_is_se_vol_down = false;
		}
		
		if ( this.m_weapon == null )
		{
			return;
		}
		
		var ai = this.m_animator.GetCurrentAnimatorStateInfo(0);
		
		// 終了アニメが再生されていたらボタンの表示切替
		if ( this.m_done_button != null )
		{
			// The two buttons are always in opposite states: Skip shows while the effect state is
			// current, and Done shows otherwise. A totalRarity of 4 checks "LegendRareEffect_R4",
			// and any other value checks "LegendRareEffect".
			this.m_done_button.gameObject.SetActive( ai.IsName( this.m_weapon.totalRarity==4? "LegendRareEffect_R4" : "LegendRareEffect" )==false );
		}

		if ( this.m_skip_button != null )
		{
			this.m_skip_button.gameObject.SetActive( ai.IsName( this.m_weapon.totalRarity==4? "LegendRareEffect_R4" : "LegendRareEffect" )==true );
		}
	}
	#endregion
	
	//---------------------------------------------------------------
	#region AbstractUIManager
	//---------------------------------------------------------------
	// 読み込み後処理
	// @param Nothing
	protected override void LoadWait()
	{
		base.LoadWait();
		
		HeaderMenuController.instance.SetActive(false);

		// ユニット取得
		if ( ClassSpecialPowerUpManager.redStarWeaponId != null )
		{
			// The weapon is matched on weapon_id, not on the user weapon id, and the result is
			// null if nothing matches.
			this.m_weapon = Array.Find( ServerCache.cacheGameData.userWeapons, w => w.weapon_id == ClassSpecialPowerUpManager.redStarWeaponId.Value );
		}
		else
		{
			// No parameter...
			int sample_id = 35200;  // マシロ・A+
			this.m_weapon = Array.Find( ServerCache.cacheGameData.userWeapons, w => w.weapon_id == sample_id );
			
			// The sample id is written back so that the shared field holds a value from now on.
			ClassSpecialPowerUpManager.redStarWeaponId = sample_id;
		}

		// ブックマークを取得する
		var main_book_mark = new UIHeroIllust( this.m_bookmark_main, this.m_weapon, false);
		// The main bookmark shows the normal star and the sub bookmark shows the red star, giving
		// a before-and-after pair.
		main_book_mark.ChangeRedStar(false);
		main_book_mark.LoadBookMark();
        var sub_book_mark = new UIHeroIllust( this.m_bookmark_sub, this.m_weapon, false);
		sub_book_mark.ChangeRedStar(true);
		sub_book_mark.LoadBookMark();
		
		// バトルユニットを取得する
		var battle_unit = new UIBattleUnit( this.m_battle_unit, this.m_weapon, null, false );
		battle_unit.ChangeRedStar(true);
		battle_unit.Load(true);


		// 名前の設定
		if ( this.m_weapon != null && this.m_weapon.id > 0 )
		{
			if ( this.m_charactor_name_label != null )
			{
				UIUnitName ui_unit_name = new UIUnitName(this.m_charactor_name_label.transform.parent);
				ui_unit_name.SetName(this.m_weapon);
			}
			
			// 演出を再生する
			if ( this.m_animator != null )
			{
				// Starts layer 0 from normalized time 0, which is the beginning of the state
				// chosen by rarity.
				this.m_animator.Play( this.m_weapon.totalRarity==4? "LegendRareEffect_R4" : "LegendRareEffect", 0, 0.0f );
				var play_se = this.m_animator.GetComponent<PlaySE>();
				if ( play_se != null ) {
					// When the animation triggers the voice, the SE is lowered to 30% of the saved
					// level, for example from 1.0 to 0.3, and Update is told to restore it later.
					play_se.playVoiceFunc = ()=>{
							GlobalObject.Instance.soundManager.ChangeSEVolume(SoundInfo.eSeId.GACHA_GET_SSR, m_default_se_volume * 0.3f);
							battle_unit.PlayVoice(VoiceSoundController.VoiceId.GROW_ENHANCE);
							m_is_se_vol_down = true;
					};
				}
			}
		}

		StartCoroutine( this.AnimationCheck() );
	}

	//---------------------------------------------------------------
	// 演出アニメ再生チェック
	// @param Nothing
	private IEnumerator AnimationCheck()
	{
		// 1Frame待機
		yield return null;
		
		var ai = this.m_animator.GetCurrentAnimatorStateInfo(0);
		// A normalized time of 1 marks the end of the first pass. Because Skip jumps to 1.0, this
		// loop also ends right after a skip.
		while( ai.normalizedTime < 1.0f )
		{
			yield return null;
			ai = this.m_animator.GetCurrentAnimatorStateInfo(0);
		}

		// アニメーション終了
		this.m_end = true;
	}

	//---------------------------------------------------------------
	// 完了ボタンのイベント
	// @param Nothing
	public void OnClickDone()
	{
		// アニメーション終了後のみ次シーンへ
		if ( this.m_end )
		{
			SoundUtil.StopAllVoice();
			// Restores the BGM volume saved in Start before the scene changes.
			GlobalObject.Instance.soundManager.SetBgmVolume(m_default_volume);
			SceneManager scene_manager = GameObject.FindGameObjectWithTag("SceneManager").GetComponent<SceneManager>();
			scene_manager.ChangeSceneWithAnimation(NEXT_SCENE_NAME, BlinderPanel.eBlindType.FADE_IN, string.Empty);
		}
	}

	//---------------------------------------------------------------
	// スキップボタンのイベント
	// @param Nothing
	public void OnClickSkip()
	{
		// 終了アニメが再生されていたら処理しない
		if ( this.m_end )
		{
			return;
		}

		// ユニットが取得できていなかったら処理しない
		if ( this.m_weapon == null )
		{
			return;
		}
		
		// SEは再生中の物を止めて再生し直す
		if ( this.m_play_se != null )
		{
			// Stops the SE and voice and plays them again, so the sound restarts along with the
			// jumped animation.
			SoundUtil.StopSE(SoundInfo.eSeId.GACHA_GET_SSR, 0.0f);
			SoundUtil.StopAllVoice();
			this.m_play_se.PlaySe(SoundInfo.eSeId.GACHA_GET_SSR);
			this.m_play_se.PlayVoice();
		}

		// 終了アニメを再生する
		this.m_animator.Play( (this.m_weapon.totalRarity==4? "LegendRareEffect_R4" : "LegendRareEffect"), 0, 1.0f );
	}
	#endregion
}
